/*
 * Drives the Rain Gauge report plug-in through the host and checks the per-gauge windows it opens.
 * A test reaches the plug-in either through the Report window or by sending reportdata directly
 * with Generate. Window then picks out each gauge's form by its site-name label, and Rows pumps
 * the message loop until the form's background load has finished. Application.OpenForms is shared
 * by all tests, so a test closes every report window before it generates again, and BothLoaded
 * must run before any Close because a disabled form ignores it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.Host;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Rain Gauge report over the sample's "Rain Logger" (Hillside Farm): gauge "Rain 1" has
	/// 0.20 mm a tip and 7, 0 and 3 tips on 4, 5 and 6 March 2024; "Rain 2" 0.50 mm and 2, 4, 0.
	/// </summary>
	public class RainGaugeReportTests : HostTestBase
	{

		/// <summary>
		/// The logger is looked up on every access instead of being cached, so each test sees the
		/// database opened by its own OpenHost call, which must come first.
		/// </summary>
		private PWObject Logger { get { return Host.Database.FindObject("Rain Logger", ObjectType.logger, null, false); } }

		/// <summary>Sends reportdata for the object to the Rain Gauge plug-in, as Generate does.</summary>
		private void Generate(BasePWObject objRange)
		{
			// Execute must return true even when the range holds no data, because the no-data test
			// at the end still passes through this assertion.
			Assert.True(Host.Execute(new PlugCmd(null, "RainGaugeReport", "reportdata", new ReportNativeArg("RainGauge", new ArrayList { objRange }))));
		}

		private static RainGaugeReportForm Window(string strGauge)
		{
			// Single fails when no window or more than one window matches, so this also checks
			// that each gauge has exactly one window open; the label reads the site name, a space
			// and the gauge name.
			return Application.OpenForms.OfType<RainGaugeReportForm>().Single(f => Find<Label>(f, "lblSiteName").Text == "Hillside Farm " + strGauge);
		}

		/// <summary>
		/// The rows once the form's background load has put them all on the list and enabled the
		/// form again, each as its cells with the first parsed back to a time.
		/// </summary>
		private static string[][] Rows(RainGaugeReportForm frmRain, int iCount)
		{
			ListView lsvReport = Find<ListView>(frmRain, "lsvReport");
			Stopwatch objWatch = Stopwatch.StartNew();
			// The loop waits until the form is enabled and the item count matches, for at most 10
			// seconds; DoEvents lets the load's updates reach the form. On timeout the asserts
			// below fail and report the actual count.
			while (!(frmRain.Enabled && lsvReport.Items.Count == iCount) && objWatch.ElapsedMilliseconds < 10000)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			Assert.Equal(iCount, lsvReport.Items.Count);
			Assert.True(frmRain.Enabled);
			// The time cell is parsed and rewritten as "dd HH:mm" so expectations don't depend on
			// the culture's date format; for example, midnight on 4 March becomes "04 00:00".
			return lsvReport.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>()
				.Select((s, n) => n == 0 ? DateTime.Parse(s.Text).ToString("dd HH:mm") : s.Text).ToArray()).ToArray();
		}

		/// <summary>Waits for both gauges' windows to load: Mono ignores Close on a disabled form.</summary>
		private static void BothLoaded(int iCount)
		{
			// The rows are discarded; the calls only wait for both windows to finish loading.
			Rows(Window("Rain 1"), iCount);
			Rows(Window("Rain 2"), iCount);
		}

		private static void SetHeightPerTip(RainGaugeReportForm frmRain, string strValue, bool bEnter)
		{
			TextBox txtHeightPerTip = Find<TextBox>(frmRain, "txtHeightPerTip");
			txtHeightPerTip.Text = strValue;
			// The Enter key path and the Update button path must both apply the typed value.
			if (bEnter)
			{
				Raise(txtHeightPerTip, "OnKeyPress", new KeyPressEventArgs('\r'));
			}
			else
			{
				Find<Button>(frmRain, "buttonUpdate").PerformClick();
			}
		}

		[Fact]
		public void TheReportWindowOpensOneWindowPerGaugeWithItsDaysTotalAndCopy()
		{
			OpenHost(null);
			ReportForm frmReport = OpenReportWindow();
			// The logger's only context menu item sends it to the Report window's grid.
			Assert.True(Host.SendObject(Host.ContextMenuItems(Logger).Single(), Logger));
			Find<ComboBox>(frmReport, "cmbFormat").SelectedItem = PlugIn("RainGaugeReport");
			Find<Button>(frmReport, "btnGenerate").PerformClick();

			// The logger has two gauges, so it gets one window per gauge.
			Assert.Equal(2, Application.OpenForms.OfType<RainGaugeReportForm>().Count());
			RainGaugeReportForm frmRain = Window("Rain 1");
			// Rows are newest first. 3 tips × 0.20 = 0.60 and 7 × 0.20 = 1.40. The average equals
			// the rainfall because a 24-hour interval shown in mm/day covers exactly one day.
			Assert.Equal(new[]
			{
				new[] { "06 00:00", "0.60", "0.60", "3" },
				new[] { "05 00:00", "0.00", "0.00", "0" },
				new[] { "04 00:00", "1.40", "1.40", "7" },
			}, Rows(frmRain, 3));
			// 10 tips × 0.20 mm = 2.00 mm.
			Assert.Equal("2.00 mm", Find<TextBox>(frmRain, "txtTotalRainfall").Text);
			Assert.Equal("0.20", Find<TextBox>(frmRain, "txtHeightPerTip").Text);
			ComboBox cboTimeInterval = Find<ComboBox>(frmRain, "cboTimeInterval");
			Assert.Equal("24 Hours", cboTimeInterval.Text);
			Assert.Equal("1 Minute", cboTimeInterval.Items[0].ToString());
			Assert.Equal("24 Hours", cboTimeInterval.Items[cboTimeInterval.Items.Count - 1].ToString());
			Assert.Equal("mm/day", Find<ComboBox>(frmRain, "cboAverageUnits").Text);

			RainGaugeReportForm frmRain2 = Window("Rain 2");
			// Rain 2 newest first: 0 tips, then 4 × 0.50 = 2.00, then 2 × 0.50 = 1.00; the total
			// is 6 × 0.50 = 3.00 mm.
			Assert.Equal(new[] { "0.00", "2.00", "1.00" }, Rows(frmRain2, 3).Select(r => r[1]));
			Assert.Equal("3.00 mm", Find<TextBox>(frmRain2, "txtTotalRainfall").Text);

			// Mono's PerformClick skips ItemClicked, which a real click on the button raises.
			PWToolBar objToolBar = ((IPlugInForm)frmRain).ToolBars.Single();
			Raise(objToolBar, "OnItemClicked", new ToolStripItemClickedEventArgs(objToolBar.Items[0]));
			DateTime dtDay = new DateTime(2024, 3, 4);
			// The expected text is built with the same culture calls, ToShortDateString and
			// ToLongTimeString of midnight, that the copy uses, so it holds in any locale.
			Assert.Equal("Date/Time\tRainfall (mm)\tAverage\tTips\n" +
				string.Format("{0} {1}\t0.60\t0.60\t3\n", dtDay.AddDays(2).ToShortDateString(), dtDay.ToLongTimeString()) +
				string.Format("{0} {1}\t0.00\t0.00\t0\n", dtDay.AddDays(1).ToShortDateString(), dtDay.ToLongTimeString()) +
				string.Format("{0} {1}\t1.40\t1.40\t7\n", dtDay.ToShortDateString(), dtDay.ToLongTimeString()),
				Clipboard.GetText());
			Assert.Empty(Messages());
		}

		[Fact]
		public void TheMainToolBarCopiesTheWindowClickedLastAndTheOtherOnceThatCloses()
		{
			OpenHost(null);
			// The main form shows the toolbar of whichever report window is active.
			MainForm frmMain = new MainForm(Host);
			frmMain.Show();
			Generate(Logger);
			BothLoaded(3);
			RainGaugeReportForm frmRain1 = Window("Rain 1");

			// A click on a window behind calls its window manager's Activate (Mono), not MdiChildActivate.
			object objWindowManager = typeof(Form).GetField("window_manager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frmRain1);
			objWindowManager.GetType().GetMethod("Activate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objWindowManager, null);
			Application.DoEvents();
			PWToolBar objShown = frmMain.Controls.OfType<PWToolBar>().Single();
			Raise(objShown, "OnItemClicked", new ToolStripItemClickedEventArgs(objShown.Items[0]));
			// The 1.40 row belongs only to Rain 1, so this proves the toolbar copied the window
			// that was activated last.
			Assert.Contains("\t1.40\t1.40\t7\n", Clipboard.GetText());

			frmRain1.Close();
			Application.DoEvents();
			// After the active window closes, the main form shows the remaining window's own
			// toolbar instance.
			Assert.Same(((IPlugInForm)Window("Rain 2")).ToolBars.Single(), frmMain.Controls.OfType<PWToolBar>().Single());
		}

		[Fact]
		public void IntervalAndUnitsReloadTheRowsAndHeadersSortThem()
		{
			OpenHost(null);
			Generate(Logger);
			BothLoaded(3);
			RainGaugeReportForm frmRain = Window("Rain 1");

			ComboBox cboTimeInterval = Find<ComboBox>(frmRain, "cboTimeInterval");
			// Three days at 6 hours per row gives 12 rows.
			cboTimeInterval.SelectedItem = cboTimeInterval.Items.Cast<ReadingInterval>().Single(i => i.ToString() == "6 Hours");
			// Index 10 is the second-oldest row. 5 tips × 0.20 = 1.00 mm in 6 hours, which
			// averages to 4.00 mm/day.
			Assert.Equal(new[] { "04 06:00", "1.00", "4.00", "5" }, Rows(frmRain, 12)[10]);
			Find<ComboBox>(frmRain, "cboAverageUnits").SelectedIndex = 0;
			string[][] arRows = Rows(frmRain, 12);
			Assert.Equal("mm/hr", Find<ComboBox>(frmRain, "cboAverageUnits").Text);
			// After switching to mm/hr, 1.00 / 6 = 0.167 and 0.20 / 6 = 0.033, shown to three
			// decimals.
			Assert.Equal(new[] { "04 00:00", "0.00", "0.000", "0" }, arRows[11]);
			Assert.Equal(new[] { "04 06:00", "1.00", "0.167", "5" }, arRows[10]);
			Assert.Equal(new[] { "06 18:00", "0.20", "0.033", "1" }, arRows[0]);
			// However the days are split, the tips still add up to the daily counts 7 + 0 + 3.
			Assert.Equal(10, arRows.Sum(r => int.Parse(r[3])));
			Assert.Equal("2.00 mm", Find<TextBox>(frmRain, "txtTotalRainfall").Text);

			// The list opens newest first; the time header turns that round, the tips header sorts by tips, ascending.
			ListView lsvReport = Find<ListView>(frmRain, "lsvReport");
			Raise(lsvReport, "OnColumnClick", new ColumnClickEventArgs(0));
			Assert.Equal("04 00:00", Rows(frmRain, 12)[0][0]);
			Raise(lsvReport, "OnColumnClick", new ColumnClickEventArgs(3));
			// With an ascending sort the last two rows hold the largest tip counts, 2 and 5, which
			// come from 4 March.
			Assert.Equal(new[] { "2", "5" }, Rows(frmRain, 12).Skip(10).Select(r => r[3]));
		}

		[Fact]
		public void ANewHeightPerTipIsStoredSavedAndUsedLaterWhileABadOneIsRefused()
		{
			OpenHost(null);
			Generate(Logger);
			BothLoaded(3);
			RainGaugeReportForm frmRain = Window("Rain 1");

			SetHeightPerTip(frmRain, "0.25", true);
			// At 0.25 mm a tip: 3 × 0.25 = 0.75 and 7 × 0.25 = 1.75, with a total of 10 × 0.25 =
			// 2.50 mm.
			Assert.Equal(new[] { "0.75", "0.00", "1.75" }, Rows(frmRain, 3).Select(r => r[1]));
			Assert.Equal("2.50 mm", Find<TextBox>(frmRain, "txtTotalRainfall").Text);
			Assert.Empty(Messages());

			SetHeightPerTip(frmRain, "abc", false);
			// A value that isn't a number is refused with a message; the rows keep 0.25 and the
			// box is put back to it.
			Assert.Equal(new[] { "Invalid value" }, Messages());
			Assert.Equal(new[] { "0.75", "0.00", "1.75" }, Rows(frmRain, 3).Select(r => r[1]));
			Assert.Equal("0.25", Find<TextBox>(frmRain, "txtHeightPerTip").Text);

			// Saved in the database file for the gauge's own block only, and used by the next report.
			DataBase objSaved = new DataBase(Host.Database.FileName);
			EventData objEvents = objSaved.GetEventData(objSaved.FindObject("Rain Logger", ObjectType.logger, null, false), EventDataBlockTypes.recorded_events_raw);
			Assert.Equal("0.25", objEvents.GetEventDataBlock(EventDataBlockTypes.OnOff, "Rain 1").ExtraParameters["HeightPerTip"]);
			Assert.Equal("0.50", objEvents.GetEventDataBlock(EventDataBlockTypes.OnOff, "Rain 2").ExtraParameters["HeightPerTip"]);
			// ToArray copies the list first, because closing a form changes Application.OpenForms
			// while it is enumerated.
			foreach (Form frmOpen in Application.OpenForms.OfType<RainGaugeReportForm>().ToArray())
			{
				frmOpen.Close();
			}
			Generate(Logger);
			BothLoaded(3);
			Assert.Equal(new[] { "0.75", "0.00", "1.75" }, Rows(Window("Rain 1"), 3).Select(r => r[1]));
		}

		[Fact]
		public void TheSitesRangeReachesItsLoggerAndARangeMissingTheLogGivesNoDataFound()
		{
			OpenHost(null);
			PWObject objSite = Host.Database.FindObject("Hillside Farm", ObjectType.Site, null, false);
			// A one-day range on the site covers only 6 March, so each gauge gets one daily row.
			objSite.SelectedDataStart = new DateTime(2024, 3, 6);
			objSite.SelectedDataEnd = new DateTime(2024, 3, 7);
			Generate(objSite);
			BothLoaded(1);
			Assert.Equal(new[] { new[] { "06 00:00", "0.60", "0.60", "3" } }, Rows(Window("Rain 1"), 1));
			Assert.Equal("0.60 mm", Find<TextBox>(Window("Rain 1"), "txtTotalRainfall").Text);
			foreach (Form frmOpen in Application.OpenForms.OfType<RainGaugeReportForm>().ToArray())
			{
				frmOpen.Close();
			}

			objSite.SelectedDataStart = new DateTime(2024, 3, 8);
			objSite.SelectedDataEnd = new DateTime(2024, 3, 9);
			Generate(objSite);
			// A range entirely after the log opens no window and reports the no-data message
			// instead.
			Assert.Empty(Application.OpenForms.OfType<RainGaugeReportForm>());
			Assert.Equal(new[] { s_objLanguage.GetString("srNoDataFound") }, Messages());

			// A range inside the log, which starts before it and ends after it.
			objSite.SelectedDataStart = new DateTime(2024, 3, 5);
			objSite.SelectedDataEnd = new DateTime(2024, 3, 5, 23, 59, 0);
			Generate(objSite);
			BothLoaded(1);
			// Rain 2's 4 tips on 5 March × 0.50 = 2.00 mm.
			Assert.Equal(new[] { new[] { "05 00:00", "2.00", "2.00", "4" } }, Rows(Window("Rain 2"), 1));
		}
	}
}
