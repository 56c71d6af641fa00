using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using DalleRex.Host;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

// The tests show forms, which want one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// For tests over a database file: a temporary folder for the file and the settings
	/// (REPORTING_CONFIG), a host stand-in over the file, and every form closed afterwards.
	/// </summary>
	public abstract class HostTestBase : IDisposable
	{
		/// <summary>Objects of every kind: a logger with an event log (its channel lacks "EventDataType"), a channel with a function, and a remote site.</summary>
		protected const string DATABASE = @"<database name='Db'>
	<object type='Group' name='North'>
		<object type='Site' name='Main'>
			<object type='logger' name='Logger'>
				<events start='2024-03-01' end='2024-03-02'>
					<block type='Event'><logging t='2024-03-01T10:00' description='Logged'/></block>
					<block type='Pump'><param name='Channel' value='Ch2'/><param name='FlowRate' value='1.00'/></block>
				</events>
				<object type='EventLog' name='Events'/>
				<object type='Channel' name='Ch1'/>
			</object>
			<object type='Channel' name='Flow'>
				<object type='Function' name='Flow'>
					<function name='Flow' readings='Channel' interval='3600'><r t='2024-03-01T00:00' v='1'/><r t='2024-03-01T01:00' v='2'/></function>
				</object>
			</object>
		</object>
	</object>
	<object type='Group' name='South'>
		<object type='Site' name='Main'/>
		<object type='Site' name='Spare'/>
		<object type='Site' name='Remote' remote='true'/>
	</object>
</database>";

		private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly CultureInfo m_objCulture = Thread.CurrentThread.CurrentCulture;

		/// <summary>The reports write dates and numbers in the current culture: the tests expect the invariant one.</summary>
		protected HostTestBase()
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Directory.CreateDirectory(m_strFolder);
			Environment.SetEnvironmentVariable("REPORTING_CONFIG", Path.Combine(m_strFolder, "Reporting.ini"));
		}

		protected PlugInHost Host { get; private set; }

		/// <summary>Writes a database file; null writes a copy of the host's sample.xml.</summary>
		protected string WriteDataBase(string strXml)
		{
			string strFile = Path.Combine(m_strFolder, "database.xml");
			File.WriteAllText(strFile, strXml ?? File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xml")));
			return strFile;
		}

		protected DataBase OpenHost(string strXml)
		{
			Host = new PlugInHost(WriteDataBase(strXml));
			return Host.Database;
		}

		protected IPlugBI PlugIn(string strPlugID)
		{
			return Host.PlugIns.Single(p => p.PlugID == strPlugID);
		}

		protected static T Find<T>(Control objParent, string strName) where T : Control
		{
			return (T)objParent.Controls.Find(strName, true).Single();
		}

		protected static readonly ResourceManager s_objLanguage = new ResourceManager("DalleRex.Reporting.Language", typeof(ReportForm).Assembly);

		/// <summary>Reporting > Report, as the host's menu item is clicked; the window is reused while open.</summary>
		protected ReportForm OpenReportWindow()
		{
			IPlugBI objReport = PlugIn("Report");
			objReport.MenuItems.Single().PerformClick();
			return (ReportForm)Host.GetPlugInForm(objReport, 0);
		}

		/// <summary>
		/// Raises a control's event through its protected On... method, as the control does for
		/// the user's input (Mono's PerformClick does not raise a toolbar's ItemClicked).
		/// </summary>
		protected static void Raise(Control objControl, string strMethod, EventArgs objArgs)
		{
			objControl.GetType().GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { objArgs.GetType() }, null).Invoke(objControl, new object[] { objArgs });
		}

		protected static string[] Messages()
		{
			return Application.OpenForms.OfType<ModelessMessageBox>().Select(b => b.Message).ToArray();
		}

		public void Dispose()
		{
			Host?.Term();
			foreach (Form frmOpen in Application.OpenForms.Cast<Form>().ToArray())
			{
				frmOpen.Close();
			}
			Directory.Delete(m_strFolder, true);
			Thread.CurrentThread.CurrentCulture = m_objCulture;
		}
	}
}
