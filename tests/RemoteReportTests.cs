/*
 * These tests open the host, find remote objects in its database tree by name, and run report
 * plug-ins in one of two ways: through the Report window's format combo and Generate button, or by
 * executing a "reportdata" command directly. They then read the resulting form's lists, grids and
 * text boxes as "|"-joined rows. OpenHost must run before Remote, because Remote walks
 * Host.Database.Root. Loaded waits for the expected row and then requires Messages() to be empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The reports on the sample's remote objects: the remote site "Castle Mead" and its remote
	/// children, each carrying its own readings, event log or logger configuration.
	/// </summary>
	public class RemoteReportTests : HostTestBase
	{
		/// <summary>The remote object of that name anywhere in the tree.</summary>
		private RemotePWObject Remote(string strName)
		{
			// The delegate is declared before it is assigned so the lambda can call itself; it
			// yields each node and then its descendants, depth first.
			Func<BasePWObject, IEnumerable<BasePWObject>> funcAll = null;
			funcAll = o => new[] { o }.Concat(o.Children.Cast<BasePWObject>().SelectMany(funcAll));
			// Single throws when no remote object, or more than one, has the name, so each name
			// used here must be unique among remote objects.
			return funcAll(Host.Database.Root).OfType<RemotePWObject>().Single(o => o.Name == strName);
		}

		/// <summary>Every list row, grid row and text box of the form, a row as its cells joined by "|".</summary>
		private static IEnumerable<string> Texts(Control objParent)
		{
			foreach (Control objControl in objParent.Controls)
			{
				if (objControl is ListView)
				{
					foreach (ListViewItem objItem in ((ListView)objControl).Items)
						yield return string.Join("|", objItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
				}
				else if (objControl is DataGridView)
				{
					// If the grid allows adding rows, its blank new row also yields a string of
					// empty cells.
					foreach (DataGridViewRow objRow in ((DataGridView)objControl).Rows)
						yield return string.Join("|", objRow.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)));
				}
				else if (objControl is TextBox)
				{
					yield return objControl.Text;
				}
				// Recursion runs for every control whatever its type, so rows inside nested panels
				// or containers are found too.
				foreach (string strText in Texts(objControl))
					yield return strText;
			}
		}

		/// <summary>
		/// Each case gives the remote object, the plug-in expected in the format list, the form
		/// type that opens, and one row that must appear.
		/// </summary>
		[Theory]
		[InlineData("Castle Mead", "DailyStatisticsReport", typeof(DailyStatisticsReportForm), "Castle Mead|03/11/2024|Flow|5.00|2.60|02:30|8.60|13:10||152.56")]
		[InlineData("Downloads", "LoggedDataReport", typeof(LoggedDataReportForm), "03/11/2024 08:00:00|1.400|0.750")]
		[InlineData("Castle Mead", "EventReport", typeof(EventsReportForm), "Castle Mead|03/11/2024 13:10:00|High flow alarm|Flow|8.00|8.60")]
		[InlineData("Storm log", "OverflowReport", typeof(OverflowReportForm), "03/12/2024 00:00:00|01:30:00|22:30:00|1")]
		[InlineData("Lift pump", "PumpReport", typeof(PumpReportForm), "03/12/2024 00:00:00|01:15:00|22:45:00|12.50|18000.00|2")]
		[InlineData("Gauge logger", "RainGaugeReport", typeof(RainGaugeReportForm), "03/11/2024 00:00:00|0.60|0.60|3")]
		[InlineData("Castle Mead", "SiteConfigReport", typeof(SiteConfigForm), "CM-2207")]
		public void ARemoteObjectSentToTheReportWindowGeneratesItsReport(string strObject, string strPlugID, Type typForm, string strExpected)
		{
			OpenHost(null);
			RemotePWObject objRemote = Remote(strObject);
			// The object must offer exactly one context-menu item, and sending it should open the
			// Report plug-in's window at index 0.
			Assert.True(Host.SendObject(Host.ContextMenuItems(objRemote).Single(), objRemote));
			ReportForm frmReport = (ReportForm)Host.GetPlugInForm(PlugIn("Report"), 0);
			ComboBox cmbFormat = Find<ComboBox>(frmReport, "cmbFormat");
			Assert.Contains(PlugIn(strPlugID), cmbFormat.Items.Cast<object>());

			cmbFormat.SelectedItem = PlugIn(strPlugID);
			Find<Button>(frmReport, "btnGenerate").PerformClick();

			// Exactly one open form of the type must exist, so a window left open by an earlier
			// report would fail this.
			Loaded(Assert.Single(Application.OpenForms.Cast<Form>(), f => f.GetType() == typForm), strExpected);
		}

		/// <summary>Waits for the form to show the row (Rain Gauge loads in the background and enables its window when done).</summary>
		private static void Loaded(Form frmOut, string strExpected)
		{
			Stopwatch objWatch = Stopwatch.StartNew();
			// DoEvents lets a background load finish and update the form; after 10 seconds the
			// loop stops and the assertions below report the failure.
			while (!(frmOut.Enabled && Texts(frmOut).Contains(strExpected)) && objWatch.ElapsedMilliseconds < 10000)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			Assert.Empty(Messages());
			Assert.Contains(strExpected, Texts(frmOut));
		}

		[Fact]
		public void ARemoteGaugeLoggerReportsARangeInsideItsLog()
		{
			OpenHost(null);
			RemotePWObject objRemote = Remote("Gauge logger");
			// The selected range runs from 06:00 on 11 March to 18:00 on 12 March, both inside the
			// logged data.
			objRemote.SelectedDataStart = new DateTime(2024, 3, 11, 6, 0, 0);
			objRemote.SelectedDataEnd = new DateTime(2024, 3, 12, 18, 0, 0);
			Assert.True(Host.Execute(new PlugCmd(null, "RainGaugeReport", "reportdata", new ReportNativeArg("RainGauge", new ArrayList { objRemote }))));
			Loaded(Assert.Single(Application.OpenForms.OfType<RainGaugeReportForm>()), "03/12/2024 00:00:00|0.40|0.40|2");
		}

		[Fact]
		public void ARemoteLogOpensOverflowAndPumpWindowsOnlyForChannelsOfTheirKind()
		{
			OpenHost(null);
			// A pump log offers Overflow, and an overflow log offers Pump: no window, "No data found".
			foreach (var objCase in new[] { new { Log = "Lift pump", PlugID = "OverflowReport", Format = "Overflow" }, new { Log = "Storm log", PlugID = "PumpReport", Format = "Pump" } })
			{
				RemotePWObject objRemote = Remote(objCase.Log);
				// ContainsData accepts the log even though its channels are of the other kind; the
				// mismatch shows up only when the command runs.
				Assert.True(((IPlugInReport)PlugIn(objCase.PlugID)).ContainsData(objRemote));
				Assert.True(Host.Execute(new PlugCmd(null, objCase.PlugID, "reportdata", new ReportNativeArg(objCase.Format, new ArrayList { objRemote }))));
			}
			// Each case produces one message, so both must appear.
			Assert.Equal(new[] { "No data found.", "No data found." }, Messages());
			Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is OverflowReportForm || f is PumpReportForm);
		}
	}
}
