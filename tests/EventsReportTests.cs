using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using DalleRex.SamRange;
using Xunit;

namespace Tests
{
	/// <summary>The Events report, generated from the Report window of the host stand-in.</summary>
	public class EventsReportTests : HostTestBase
	{

		/// <summary>
		/// "Farm": a logger log over the turn of the year with an Event block, a block of the
		/// channel "Farm\Level" (named "LEVEL" under a lower-case key) and one of another channel;
		/// a remote channel with a log of its own. "Quiet": a log without events.
		/// </summary>
		private const string EVENTS = @"<database name='Db'>
	<object type='Site' name='Farm'>
		<events start='2023-12-31T00:00' end='2024-01-02T00:00'>
			<block type='Event'>
				<logging t='2023-12-31T08:00' description='Started'/>
				<threshold t='2023-12-31T12:00' description='High' state='Active' threshold='1.5' value='1.62' channel='Level'/>
				<threshold t='2023-12-31T13:00' description='High cleared' state='Inactive' threshold='1.5' value='1.4' channel='Level'/>
				<state t='2023-12-31T18:00' description='Gate opened' state='OnTrue' channel='Gate' channeldescription='Sluice gate'/>
				<system t='2024-01-01T06:00' description='Relay on' state='OutputRelayActive' output='2'/>
				<system t='2024-01-01T07:00' description='Memory full' state='LoggerFullChannelNotLogging'/>
				<logging t='2024-01-01T20:00' description='Stopped'/>
			</block>
			<block type='recorded_events_raw'>
				<param name='channel' value='LEVEL'/>
				<threshold t='2024-01-01T09:00' description='Low' state='Active' threshold='0.4' value='0.35' channel='Level'/>
			</block>
			<block type='recorded_events_raw'>
				<param name='Channel' value='Rain'/>
				<state t='2024-01-01T10:00' description='Tip' state='Activate' channel='Rain'/>
			</block>
		</events>
		<object type='Channel' name='Farm\Level'><value name='EventDataType' type='EventDataBlockTypes'>Event</value></object>
		<object type='Channel' name='Outfall' remote='true'>
			<events start='2024-01-01T00:00' end='2024-01-02T00:00'>
				<block type='Event'><logging t='2024-01-01T00:00' description='Remote started'/><logging t='2024-01-01T23:00' description='Remote stopped'/></block>
			</events>
		</object>
	</object>
	<object type='Site' name='Quiet'>
		<events start='2024-01-01' end='2024-01-02'><block type='Event'/></events>
		<object type='Channel' name='Level'><value name='EventDataType' type='EventDataBlockTypes'>Event</value></object>
	</object>
</database>";

		/// <summary>The object at that path of names from the root, local or remote.</summary>
		private BasePWObject Object(params string[] arNames)
		{
			BasePWObject objObject = Host.Database.Root;
			foreach (string strName in arNames)
			{
				objObject = objObject.Children.Cast<BasePWObject>().Single(o => o.Name == strName);
			}
			return objObject;
		}

		/// <summary>
		/// The objects sent to an emptied Report window, Events chosen and Generate pressed, as the
		/// user does; the Events report window that opened, or null.
		/// </summary>
		private EventsReportForm Generate(params BasePWObject[] arObjects)
		{
			ReportForm frmReport = OpenReportWindow();
			Find<SampleGridControl>(frmReport, "sampleGridControl1").Clear();
			foreach (BasePWObject objObject in arObjects)
			{
				// Local objects come by the context menu; remote ones are dropped onto the grid.
				if (objObject is PWObject)
				{
					Assert.True(Host.SendObject(Host.ContextMenuItems(objObject).Single(), objObject));
				}
				else
				{
					frmReport.AddItem(objObject);
				}
			}
			ComboBox cboFormat = Find<ComboBox>(frmReport, "cmbFormat");
			cboFormat.SelectedItem = PlugIn("EventReport");
			Assert.Same(PlugIn("EventReport"), cboFormat.SelectedItem);
			int iOpen = Application.OpenForms.OfType<EventsReportForm>().Count();
			Find<Button>(frmReport, "btnGenerate").PerformClick();
			return Application.OpenForms.OfType<EventsReportForm>().Skip(iOpen).SingleOrDefault();
		}

		private static ListView List(EventsReportForm frmEvents)
		{
			return Find<ListView>(frmEvents, "lsvReport");
		}

		private static string[] Column(EventsReportForm frmEvents, int iColumn)
		{
			return List(frmEvents).Items.Cast<ListViewItem>().Select(i => i.SubItems[iColumn].Text).ToArray();
		}

		private static DateTime Time(string strTime)
		{
			return DateTime.Parse(strTime, CultureInfo.InvariantCulture);
		}

		/// <summary>A row as the list shows it: site, time, description, channel, threshold, value.</summary>
		private static string[] Row(string strTime, string strDescription, string strChannel = "", double? dThreshold = null, double? dValue = null)
		{
			return new[] { "Brook Farm", Time(strTime).ToString(), strDescription, strChannel, dThreshold?.ToString("F2") ?? "", dValue?.ToString("F2") ?? "" };
		}

		[Fact]
		public void BrookFarmGivesOneRowPerEventInDateOrderAndCopyPutsTheListOnTheClipboard()
		{
			OpenHost(null);
			EventsReportForm frmEvents = Generate(Host.Database.FindObject("Brook Farm", ObjectType.Site, null, false));

			string strOutput = s_objLanguage.GetString("srOutput") + " 1";
			// The list opens newest first.
			string[][] arExpected = Enumerable.Reverse(new[] {
				Row("2024-03-05 09:00", "Logging started"),
				Row("2024-03-05 14:20", "High level alarm", "Level", 1.5, 1.62),
				Row("2024-03-05 14:20:05", "Output relay on", strOutput),
				Row("2024-03-05 18:45", "High level alarm cleared"),
				Row("2024-03-05 18:45:05", "Output relay off", strOutput),
				Row("2024-03-06 07:30", "Gate opened", "Sluice gate"),
				Row("2024-03-06 16:10", "Gate closed", "Sluice gate"),
				Row("2024-03-07 02:00", "Memory full, not logging"),
				Row("2024-03-07 10:15", "Logging again"),
				Row("2024-03-07 10:20", "Data downloaded"),
				Row("2024-03-07 21:30", "Low level alarm", "Level", 0.4, 0.35),
				Row("2024-03-08 06:10", "Low level alarm cleared"),
				Row("2024-03-08 12:00", "Logging stopped") }).ToArray();
			ListViewItem[] arItems = List(frmEvents).Items.Cast<ListViewItem>().ToArray();
			Assert.Equal(arExpected, arItems.Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()));
			// The icon is the event type's: data logging 0, threshold 1, change of state 2, system 3.
			Assert.Equal(Enumerable.Reverse(new[] { 0, 1, 3, 1, 3, 2, 2, 3, 3, 0, 1, 1, 0 }), arItems.Select(i => i.ImageIndex));
			// Each column is as wide as its longest text.
			ListView lsvReport = List(frmEvents);
			using (Graphics objGraphics = lsvReport.CreateGraphics())
			{
				for (int iColumn = 0; iColumn < 6; iColumn++)
				{
					Assert.True(lsvReport.Columns[iColumn].Width >= arItems.Max(i => objGraphics.MeasureString(i.SubItems[iColumn].Text, lsvReport.Font).Width));
				}
			}

			// A click on Copy, as the toolbar raises it (Mono's PerformClick does not reach ItemClicked).
			ToolStrip objToolBar = ((IPlugInForm)frmEvents).ToolBars.Single();
			Raise(objToolBar, "OnItemClicked", new ToolStripItemClickedEventArgs(objToolBar.Items[0]));

			string strCopied = "Site\tDate/Time\tEvent\tChannel\tThreshold\tValue\n" + string.Concat(arExpected.Select(r =>
				string.Join("\t", r[0], Time(r[1]).ToShortDateString() + " " + Time(r[1]).ToLongTimeString(), r[2], r[3], r[4], r[5]) + "\n"));
			Assert.Equal(strCopied, Clipboard.GetText());
		}

		[Fact]
		public void EachCheckBoxHidesItsEventTypeAndTheChoiceIsRestoredNextTime()
		{
			OpenHost(EVENTS);
			BasePWObject objLevel = Object("Farm", "Farm\\Level");
			EventsReportForm frmEvents = Generate(objLevel);
			Func<int[]> Types = () => List(frmEvents).Items.Cast<ListViewItem>().Select(i => i.ImageIndex).ToArray();
			Assert.Equal(new[] { 0, 1, 3, 3, 2, 1, 1, 0 }, Types());

			Find<CheckBox>(frmEvents, "chkDataLoggingEvents").Checked = false;
			Find<CheckBox>(frmEvents, "chkSystemEvents").Checked = false;
			Assert.Equal(new[] { 1, 2, 1, 1 }, Types());
			frmEvents.Close();

			frmEvents = Generate(objLevel);
			Assert.False(Find<CheckBox>(frmEvents, "chkDataLoggingEvents").Checked);
			Assert.False(Find<CheckBox>(frmEvents, "chkSystemEvents").Checked);
			Assert.Equal(new[] { 1, 2, 1, 1 }, Types());
			Find<CheckBox>(frmEvents, "chkThresholdEvents").Checked = false;
			Assert.Equal(new[] { 2 }, Types());
			Find<CheckBox>(frmEvents, "chkChangeOfState").Checked = false;
			Assert.Empty(Types());
			Find<CheckBox>(frmEvents, "chkSystemEvents").Checked = true;
			Assert.Equal(new[] { 3, 3 }, Types());
			frmEvents.Close();

			frmEvents = Generate(objLevel);
			Assert.Equal(new[] { false, false, false, true }, new[] { "chkDataLoggingEvents", "chkThresholdEvents", "chkChangeOfState", "chkSystemEvents" }
				.Select(s => Find<CheckBox>(frmEvents, s).Checked));
			Assert.Equal(new[] { 3, 3 }, Types());
		}

		[Fact]
		public void AColumnHeaderClickSortsByThatColumnAndASecondClickReverses()
		{
			OpenHost(EVENTS);
			EventsReportForm frmEvents = Generate(Object("Farm", "Farm\\Level"));
			Action<int> Click = iColumn => Raise(List(frmEvents), "OnColumnClick", new ColumnClickEventArgs(iColumn));

			// Another column's first click sorts it ascending.
			Click(2);
			string[] arDescriptions = Column(frmEvents, 2);
			Assert.Equal(arDescriptions.OrderBy(s => s, StringComparer.CurrentCulture), arDescriptions);
			Assert.Equal(8, arDescriptions.Distinct().Count());
			Click(2);
			Assert.Equal(Enumerable.Reverse(arDescriptions), Column(frmEvents, 2));

			// The date column sorts as dates: 12/31/2023 comes before 01/01/2024.
			Click(1);
			DateTime[] arTimes = Column(frmEvents, 1).Select(DateTime.Parse).ToArray();
			Assert.Equal(arTimes.OrderBy(t => t), arTimes);
			Click(1);
			Assert.Equal(Enumerable.Reverse(arTimes), Column(frmEvents, 1).Select(DateTime.Parse));
		}

		[Fact]
		public void OnlyEventsInsideTheRangeAndOfTheChannelAreListedAndNoneSayNoDataFound()
		{
			OpenHost(EVENTS);
			BasePWObject objLevel = Object("Farm", "Farm\\Level"), objRemote = Object("Farm", "Outfall");
			// Both ends of a local range count; a remote object brings its whole log.
			objLevel.SelectedDataStart = Time("2023-12-31 12:00");
			objLevel.SelectedDataEnd = Time("2024-01-01 09:00");
			objRemote.SelectedDataStart = Time("2024-01-01 12:00");
			objRemote.SelectedDataEnd = Time("2024-01-01 13:00");
			EventsReportForm frmEvents = Generate(objLevel, objRemote);
			Assert.Equal(new[] { "Remote stopped", "Low", "Memory full", "Relay on", "Remote started", "Gate opened", "High cleared", "High" }, Column(frmEvents, 2));
			Assert.Equal(new[] { "Farm" }, Column(frmEvents, 0).Distinct());
			Assert.Empty(Messages());

			// A range after the log, and a log without events, open no report.
			objLevel.SelectedDataStart = Time("2024-01-03 00:00");
			objLevel.SelectedDataEnd = Time("2024-01-04 00:00");
			Assert.Null(Generate(objLevel));
			Assert.Null(Generate(Object("Quiet")));
			Assert.Equal(new[] { s_objLanguage.GetString("srNoDataFound"), s_objLanguage.GetString("srNoDataFound") }, Messages());
		}
	}
}
