/*
 * Runs the Pump report through the host and checks its windows: daily and other interval rows,
 * totals, the flow rate the user types, the Active High/Low choice and list sorting. Generate
 * sends objects to the Report window by context menu and presses Generate; Rows, Totals and
 * StoredParameter read back the window or the saved database file. Expected rows give a day number
 * in place of the date, and DayRows turns it into a label in the report's own format. Volumes are
 * run seconds times the rate, and average flows divide the volume by the whole interval.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Pump report, run through the host stand-in over the sample's "Ash Grove PS": "Pump 1"
	/// pumps 2.50 l/s with a log from 4 March 09:20 to 7 March 15:10, "Pump 2" 3.20 l/s over 5 and
	/// 6 March.
	/// </summary>
	public class PumpReportTests : HostTestBase
	{
		/// <summary>The Pump 1 rows by day, newest first as the list opens: end of day, run time, dry time, l/min, volume (l), starts.</summary>
		private static readonly string[] s_arPump1Days =
		{
			"8|01:25:00|13:45:00|8.85|12750.00|1",
			"7|01:20:00|22:40:00|8.33|12000.00|2",
			"6|01:40:00|22:20:00|10.42|15000.00|2",
			"5|01:35:00|13:05:00|9.90|14250.00|3"
		};

		/// <summary>Sends the objects to the Report window, as the host's context menu does, and generates the Pump format.</summary>
		private PumpReportForm[] Generate(params string[] arNames)
		{
			ReportForm frmReport = OpenReportWindow();
			foreach (string strName in arNames)
			{
				// Each name is looked up as a pump first, then as a channel.
				PWObject objObject = Host.Database.FindObject(strName, ObjectType.Pump, null, false) ?? Host.Database.FindObject(strName, ObjectType.Channel, null, false);
				Assert.True(Host.SendObject(Host.ContextMenuItems(objObject).Single(), objObject));
			}
			Find<ComboBox>(frmReport, "cmbFormat").SelectedItem = PlugIn("PumpReport");
			Find<Button>(frmReport, "btnGenerate").PerformClick();
			// All open Pump windows are returned, so a test closes its old window before it
			// generates again.
			return Application.OpenForms.OfType<PumpReportForm>().ToArray();
		}

		private static string Label(int iDay, int iHour = 0)
		{
			// Labels use the report's own date format, so the expected rows match whatever that
			// format is.
			return new DateTime(2024, 3, iDay, iHour, 0, 0).ToString(ReportInterface.GetDateTimeFormat());
		}

		private static string[] Rows(PumpReportForm frmPump)
		{
			return Find<ListView>(frmPump, "lsvReport").Items.Cast<ListViewItem>()
				.Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
		}

		private static string[] DayRows(params string[] arDays)
		{
			// The first field, a day of March 2024, becomes the label for midnight on that day;
			// the rest of the row is kept as it is.
			return arDays.Select(s => Label(int.Parse(s.Split('|')[0])) + s.Substring(s.IndexOf('|'))).ToArray();
		}

		private static string Totals(PumpReportForm frmPump)
		{
			return Find<TextBox>(frmPump, "txtTotalRunTime").Text + " " + Find<TextBox>(frmPump, "txtTotalVolume").Text;
		}

		private static void TypeRate(PumpReportForm frmPump, string strRate)
		{
			TextBox txtRate = Find<TextBox>(frmPump, "txtFlowRate");
			txtRate.Text = strRate;
			// The typed rate takes effect on an Enter key press, which is raised directly.
			Raise(txtRate, "OnKeyPress", new KeyPressEventArgs('\r'));
		}

		private string StoredParameter(string strPump, string strName)
		{
			// A fresh DataBase is read from the file, so only values that were saved are seen.
			DataBase objSaved = new DataBase(Host.Database.FileName);
			PWObject objPump = objSaved.FindObject(strPump, ObjectType.Pump, null, false);
			return objSaved.GetEventData(objPump, EventDataBlockTypes.Event).GetEventDataBlock(EventDataBlockTypes.PumpedFlow, strPump).ExtraParameters[strName];
		}

		[Fact]
		public void GenerateOpensAWindowPerPumpWithDailyRowsTotalsAndCopy()
		{
			OpenHost(null);
			PumpReportForm[] arForms = Generate("Pump 1", "Pump 2");

			Assert.Equal(2, arForms.Length);
			PumpReportForm frmPump1 = arForms.Single(f => Find<Label>(f, "lblSiteName").Text == "Ash Grove PS Pump 1");
			PumpReportForm frmPump2 = arForms.Single(f => Find<Label>(f, "lblSiteName").Text == "Ash Grove PS Pump 2");
			Assert.Equal("2.50", Find<TextBox>(frmPump1, "txtFlowRate").Text);
			// Day 8 covers 7 March until the log ends at 15:10: 01:25 run plus 13:45 dry. Its
			// volume is 85 min × 60 × 2.50 = 12750, and its average is 12750 / 1440 min = 8.85,
			// taken over the whole day.
			Assert.Equal("Average flow (l/min)", Find<ListView>(frmPump1, "lsvReport").Columns[3].Text);
			// The first and last days are cut by the log's start and end, and their dry time with them.
			Assert.Equal(DayRows(s_arPump1Days), Rows(frmPump1));
			// Total run time is 85 + 80 + 100 + 95 = 360 minutes, shown as 06:00:00; the volume is
			// 21600 s × 2.50 = 54000.
			Assert.Equal("06:00:00 54000.00 l/h", Totals(frmPump1));
			// A log of whole days keeps the full dry time on its first and last rows.
			Assert.Equal(DayRows("7|00:20:00|23:40:00|2.67|3840.00|1", "6|01:00:00|23:00:00|8.00|11520.00|1"), Rows(frmPump2));
			// Pump 2 runs 80 minutes at 3.20: 4800 s × 3.20 = 15360. The 60 minutes on 5 March
			// give 11520, and 11520 / 1440 = 8.00.
			Assert.Equal("01:20:00 15360.00 l/h", Totals(frmPump2));
			Assert.Equal("3.20", Find<TextBox>(frmPump2, "txtFlowRate").Text);
			Assert.Empty(Messages());

			ToolStrip tlbPump1 = ((IPlugInForm)frmPump1).ToolBars.Single();
			// Copy is raised as an ItemClicked of the toolbar's first item.
			Raise(tlbPump1, "OnItemClicked", new ToolStripItemClickedEventArgs(tlbPump1.Items[0]));
			string[] arCopied = Clipboard.GetText().Split('\n');
			Assert.Equal("Date/Time\tRun time\tDry time\tAverage flow (l/min)\tVolume\tPump starts", arCopied[0]);
			DateTime dtFirst = new DateTime(2024, 3, 8);
			// The clipboard writes dates with the short date and long time patterns, not in the
			// list's label format.
			Assert.Equal(dtFirst.ToShortDateString() + " " + dtFirst.ToLongTimeString() + "\t01:25:00\t13:45:00\t8.85\t12750.00\t1", arCopied[1]);
			// The split gives the header, four rows and the empty piece after the last newline.
			Assert.Equal(6, arCopied.Length);
		}

		[Fact]
		public void ATypedRateIsStoredSavedAndUsedAtOnceAndLaterWhileABadOneIsRejected()
		{
			OpenHost(null);
			PumpReportForm frmPump = Generate("Pump 1").Single();

			// A comma is taken as the decimal separator and shown back as a point.
			TypeRate(frmPump, "2,45");
			Assert.Equal("2.45", Find<TextBox>(frmPump, "txtFlowRate").Text);
			// Run times come from the events, whole seconds whatever the rate; the average and
			// the volume from the rate.
			Assert.Equal(DayRows("8|01:25:00|13:45:00|8.68|12495.00|1", "7|01:20:00|22:40:00|8.17|11760.00|2",
				"6|01:40:00|22:20:00|10.21|14700.00|2", "5|01:35:00|13:05:00|9.70|13965.00|3"), Rows(frmPump));
			// At 2.45, 85 minutes give 5100 × 2.45 = 12495 and 8.68 per minute; the total is 21600
			// × 2.45 = 52920.
			Assert.Equal("06:00:00 52920.00 l/h", Totals(frmPump));
			Assert.Equal("2.45", StoredParameter("Pump 1", "FlowRate"));
			// A leading space is accepted; 21600 × 2.75 = 59400.
			TypeRate(frmPump, " 2.75");
			Assert.Equal("06:00:00 59400.00 l/h", Totals(frmPump));
			Assert.Empty(Messages());

			// Trailing letters, an empty box, a thousands separator and NaN are each refused with
			// an Invalid value message. The box goes back to 2.75, and the totals and the stored
			// rate stay unchanged.
			foreach (string strBad in new[] { "2,5x", "", "1,234.5", "NaN" })
			{
				TypeRate(frmPump, strBad);
				Assert.Equal("2.75", Find<TextBox>(frmPump, "txtFlowRate").Text);
			}
			Assert.Equal(Enumerable.Repeat("Invalid value", 4), Messages());
			Assert.Equal("06:00:00 59400.00 l/h", Totals(frmPump));
			Assert.Equal("2.75", StoredParameter("Pump 1", "FlowRate"));

			frmPump.Close();
			// With no names, nothing is sent and Generate is simply pressed again; the new window
			// reads the saved rate back.
			frmPump = Generate().Single();
			Assert.Equal("2.75", Find<TextBox>(frmPump, "txtFlowRate").Text);
			Assert.Equal("06:00:00 59400.00 l/h", Totals(frmPump));
		}

		[Fact]
		public void ActiveLowIsStoredSavedAndTurnsRunTimeIntoDryTime()
		{
			OpenHost(null);
			PumpReportForm frmPump = Generate("Pump 1").Single();
			ComboBox cboActive = Find<ComboBox>(frmPump, "cboActive");
			Assert.Equal(0, cboActive.SelectedIndex);

			cboActive.SelectedIndex = 1;
			// On 5 March the input was high for 01:40 h.
			string[] arLow = DayRows("6|22:20:00|01:40:00|139.58|201000.00|2");
			// Low counts the rest of 5 March as run time: 22:20 = 80400 s × 2.50 = 201000, and /
			// 1440 = 139.58. Skip(2) picks that day, the third row from the newest.
			Assert.Equal(arLow, Rows(frmPump).Skip(2).Take(1));
			Assert.Equal("False", StoredParameter("Pump 1", "activeHigh"));

			frmPump.Close();
			frmPump = Generate().Single();
			Assert.Equal(1, Find<ComboBox>(frmPump, "cboActive").SelectedIndex);
			Assert.Equal(arLow, Rows(frmPump).Skip(2).Take(1));
		}

		[Fact]
		public void IntervalUnitsAndColumnClicksRebuildAndReorderTheList()
		{
			OpenHost(null);
			PumpReportForm frmPump = Generate("Pump 1").Single();
			ComboBox cboInterval = Find<ComboBox>(frmPump, "cboTimeInterval");
			// The first four intervals are 1, 5, 15 and 30 minutes; the last is a day.
			Assert.Equal(new[] { 60, 300, 900, 1800 }, cboInterval.Items.Cast<ReadingInterval>().Take(4).Select(i => (int)i.GetTimeSpan().TotalSeconds));
			Assert.Equal(TimeSpan.FromDays(1), cboInterval.Items.Cast<ReadingInterval>().Last().GetTimeSpan());

			cboInterval.SelectedItem = cboInterval.Items.Cast<ReadingInterval>().Single(i => i.GetTimeSpan() == TimeSpan.FromHours(6));
			// Units index 0 switches the average to l/s and renames the column to match.
			Find<ComboBox>(frmPump, "cboAverageUnits").SelectedIndex = 0;
			ListView lsvReport = Find<ListView>(frmPump, "lsvReport");
			Assert.Equal("Average flow (l/s)", lsvReport.Columns[3].Text);
			string[] arRows = Rows(frmPump);
			// Six-hour rows span 09:20 on 4 March to 15:10 on 7 March: three on 4 March, eight
			// over 5 and 6 March, and three on 7 March. In the oldest row, 1800 s × 2.50 = 4500
			// over 21600 s gives 0.21 l/s.
			Assert.Equal(14, arRows.Length);
			// 06:00 to 12:00 on 4 March, logged from 09:20; the run of 23:30 on 6 March goes on
			// after midnight.
			Assert.Equal(Label(4, 12) + "|00:30:00|02:10:00|0.21|4500.00|1", arRows[13]);
			// The run started at 23:30 on 6 March adds 00:30 to the row ending at midnight and
			// carries on into the next row, which has run time but no start of its own. The newest
			// row holds only 12:00 to 15:10.
			Assert.Equal(Label(7, 0) + "|00:30:00|05:30:00|0.21|4500.00|1", arRows[3]);
			Assert.Equal(Label(7, 6) + "|00:45:00|05:15:00|0.31|6750.00|0", arRows[2]);
			Assert.Equal(Label(7, 18) + "|00:00:00|03:10:00|0.00|0.00|0", arRows[0]);
			Assert.Equal("06:00:00 54000.00 l/h", Totals(frmPump));

			// The first click on the Run time header sorts that column ascending as text; the
			// second reverses it.
			Raise(lsvReport, "OnColumnClick", new ColumnClickEventArgs(1));
			string[] arByRun = Rows(frmPump).Select(s => s.Split('|')[1]).ToArray();
			Raise(lsvReport, "OnColumnClick", new ColumnClickEventArgs(1));
			Assert.Equal(Enumerable.Reverse(arByRun), Rows(frmPump).Select(s => s.Split('|')[1]));
			Assert.Equal(arByRun.OrderBy(s => s), arByRun);
		}

		[Fact]
		public void AChangeTheUserMakesWhileTheListFillsLeavesOnlyTheRowsOfTheNewSetting()
		{
			OpenHost(null);
			PumpReportForm frmPump = Generate("Pump 1").Single();
			ComboBox cboInterval = Find<ComboBox>(frmPump, "cboTimeInterval");
			// The user picks 6 hours while the fill for the new units runs; the fill lets the pick run.
			frmPump.BeginInvoke((Action)(() => cboInterval.SelectedItem = cboInterval.Items.Cast<ReadingInterval>().Single(i => i.GetTimeSpan() == TimeSpan.FromHours(6))));
			Find<ComboBox>(frmPump, "cboAverageUnits").SelectedIndex = 0;
			string[] arRows = Rows(frmPump);

			// Raising the interval change again rebuilds the list. Identical rows show that
			// nothing of the interrupted fill was left behind, and 14 rows mean six-hour
			// intervals.
			Raise(cboInterval, "OnSelectedIndexChanged", EventArgs.Empty);
			Assert.Equal(14, arRows.Length);
			Assert.Equal(Rows(frmPump), arRows);
			Assert.Equal("06:00:00 54000.00 l/h", Totals(frmPump));
		}

		[Fact]
		public void APumpWithoutStoredFlowRateShowsNoRunTime()
		{
			OpenHost(@"<database name='Db'>
	<object type='Site' name='Works'>
		<object type='Pump' name='Station'>
			<value name='Channel'>P</value>
			<events start='2024-03-01' end='2024-03-02'>
				<block type='Pump'><param name='Channel' value='P'/><state t='2024-03-01T12:00' state='Activate'/><state t='2024-03-01T18:00' state='OffTrue'/></block>
				<block type='PumpedFlow'><param name='Channel' value='P'/><state t='2024-03-01T12:00' state='Activate'/><state t='2024-03-01T18:00' state='OffTrue'/></block>
			</events>
		</object>
	</object>
</database>");
			PumpReportForm frmPump = Generate("Station").Single();

			// No FlowRate parameter is stored, so the rate reads 0.00. The row shows no run time,
			// though the start at 12:00 is counted, and the whole day is dry.
			Assert.Equal("0.00", Find<TextBox>(frmPump, "txtFlowRate").Text);
			Assert.Equal(new[] { Label(2) + "|00:00:00|1.00:00:00|0.00|0.00|1" }, Rows(frmPump));
			Assert.Equal("00:00:00 0.00 l/h", Totals(frmPump));
		}

		[Fact]
		public void AnObjectWithoutChannelOpensOneWindowPerPumpBlockAndOneWithoutEventsSaysNoData()
		{
			OpenHost(@"<database name='Db'>
	<object type='Site' name='Works'>
		<object type='Pump' name='Station'>
			<events start='2024-03-01' end='2024-03-02'>
				<block type='Pump'><state t='2024-03-01T01:00' state='Activate'/></block>
				<block type='PumpedFlow'><param name='FlowRate' value='1.00'/><state t='2024-03-01T01:00' state='Activate'/></block>
				<block type='Pump'><param name='Channel' value='B'/></block>
				<block type='PumpedFlow'><param name='Channel' value='B'/><param name='FlowRate' value='2.00'/>
					<state t='2024-03-01T12:00' state='Activate'/><state t='2024-03-01T18:00' state='OffTrue'/></block>
			</events>
		</object>
		<object type='Pump' name='Spare'><value name='Channel'>C</value></object>
	</object>
</database>");
			// Station has no Channel value, so each Pump block gives its own window, titled with
			// that block's channel, which is empty for the first block. Spare has no events and
			// gives only a message.
			PumpReportForm[] arForms = Generate("Station", "Spare");

			Assert.Equal(new[] { "Works ", "Works B" }, arForms.Select(f => Find<Label>(f, "lblSiteName").Text).OrderBy(s => s));
			// Totals follow the window order. The first block activates at 01:00 and stays on to
			// the log's end at midnight: 23 h × 3600 × 1.00 = 82800. Block B runs from 12:00 to
			// 18:00: 21600 × 2.00 = 43200.
			Assert.Equal(new[] { "23:00:00 82800.00 l/h", "06:00:00 43200.00 l/h" }, arForms.Select(Totals));
			Assert.Equal(new[] { "No data found." }, Messages());
		}
	}
}
