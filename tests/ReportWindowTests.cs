/*
 * Exercises the Report window plug-in. An object chosen from the context menu fills the window's
 * grid, and the format list offers only report plug-ins that find data for it. Generate hands the
 * grid to the chosen plug-in and shows the plug-in's failures through the host's error message.
 * All of this is driven through the host set up by the shared test base.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using DalleRex.SamRange;
using Xunit;

namespace Tests
{
	/// <summary>The Report window job, run through the host stand-in.</summary>
	public class ReportWindowTests : HostTestBase
	{
		/// <summary>Report on a tree object, as the host's context menu item is chosen.</summary>
		private void SendToReport(string strName, ObjectType eType)
		{
			PWObject objObject = Host.Database.FindObject(strName, eType, null, false);
			// Single also asserts that the host offers exactly one context menu item for the
			// object.
			Assert.True(Host.SendObject(Host.ContextMenuItems(objObject).Single(), objObject));
		}

		private static string[] Formats(ReportForm frmReport)
		{
			// The IDs are sorted so the check doesn't depend on the order the plug-ins were
			// loaded.
			return Find<ComboBox>(frmReport, "cmbFormat").Items.Cast<IPlugInReport>().Select(r => r.FormatID).OrderBy(s => s).ToArray();
		}

		[Fact]
		public void ASiteSentToTheReportWindowGeneratesItsLoggedDataAndClosingEmptiesTheGrid()
		{
			OpenHost(null);
			ReportForm frmReport = OpenReportWindow();
			SendToReport("Mill Lane", ObjectType.Site);
			// Opening again returns the same form, so only one Report window exists at a time.
			Assert.Same(frmReport, OpenReportWindow());
			SampleGridControl objGrid = Find<SampleGridControl>(frmReport, "sampleGridControl1");
			Assert.Equal("Mill Lane", Assert.IsAssignableFrom<BasePWObject>(Assert.Single(objGrid.Items)).Name);
			Assert.Equal(new[] { "DailyStatistics", "LoggedData" }, Formats(frmReport));

			Find<ComboBox>(frmReport, "cmbFormat").SelectedItem = PlugIn("LoggedDataReport");
			Find<Button>(frmReport, "btnGenerate").PerformClick();

			Assert.True(((Form)Host.GetPlugInForm(PlugIn("LoggedDataReport"), 0)).Visible);
			Assert.Empty(Messages());
			frmReport.Close();
			Assert.Empty(objGrid.Items);
			// Closing the window also unregisters it as the Report plug-in's form.
			Assert.Null(Host.GetPlugInForm(PlugIn("Report"), 0));
		}

		[Fact]
		public void ReportIsOfferedForEveryObjectLocalOrRemote()
		{
			OpenHost(DATABASE);
			List<BasePWObject> lstObjects = new List<BasePWObject>();
			// Every object's children are collected across the whole tree; the root itself isn't
			// added.
			Host.Database.RecurseObjects((objObject, objState, bStart) => { lstObjects.AddRange(objObject.Children.Cast<BasePWObject>()); return null; }, Host.Database.Root, null);

			foreach (BasePWObject objObject in lstObjects)
			{
				Assert.Equal(1, Host.ContextMenuItems(objObject).Count(i => i.Owner.PlugID == "Report"));
			}
			// This confirms that the loop above really covered remote objects.
			Assert.Contains(lstObjects, o => o is RemotePWObject);
		}

		[Fact]
		public void TheFormatListHoldsOnlyFormatsWithDataAndGenerateNeedsOne()
		{
			OpenHost(null);
			ReportForm frmReport = OpenReportWindow();
			Button btnGenerate = Find<Button>(frmReport, "btnGenerate");

			SendToReport("Spare", ObjectType.Site);
			// A site with no data gets no format, and Generate stays disabled.
			Assert.Empty(Formats(frmReport));
			Assert.False(btnGenerate.Enabled);

			SendToReport("Flow", ObjectType.Channel);
			Assert.Equal(new[] { "LoggedData" }, Formats(frmReport));
			Assert.True(btnGenerate.Enabled);
		}

		[Fact]
		public void GenerateWithAnEmptyGridSaysNoRangesAreSelected()
		{
			OpenHost(null);
			Button btnGenerate = Find<Button>(OpenReportWindow(), "btnGenerate");
			// The button is disabled while the grid is empty; the message is the guard behind it.
			btnGenerate.Enabled = true;
			btnGenerate.PerformClick();

			Assert.Equal(new[] { s_objLanguage.GetString("srNoRangesSelected") }, Messages());
		}

		[Fact]
		public void AnErrorInTheFormatsPlugInReachesTheHostsErrorMessage()
		{
			OpenHost(DATABASE);
			ReportForm frmReport = OpenReportWindow();
			SendToReport("Ch1", ObjectType.Channel);
			Assert.Equal(new[] { "Events" }, Formats(frmReport));

			// Events reads the channel's "EventDataType" value, which this channel lacks.
			Find<Button>(frmReport, "btnGenerate").PerformClick();

			// The host shows the bare message; ReportForm's own catch would add "Error: ".
			Assert.StartsWith("Object reference not set", Assert.Single(Messages()));
		}
	}
}
