/*
 * Runs the Overflow report as a user would: an object is sent to the Report window, the format is
 * chosen and Generate is pressed. The resulting OverflowReportForm windows are then read back
 * through their list, combo boxes, toolbar and status bar. Rows are flattened to pipe-joined
 * strings, so whole reports can be compared with fixed rows worked out from the sample log. The
 * tests check that interval and Active High/Low changes rebuild the list, that a change made while
 * the list fills leaves only its own rows, that the Active choice is stored in the database file,
 * and that the public helpers split a log into logging periods.
 */
using System;
using System.Collections;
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
	/// The Overflow report over the sample database's "Weir Street" event log (1 March 2024 09:15 to
	/// 4 March 16:30), run through the host stand-in, and the plug-in's public helpers.
	/// </summary>
	public class OverflowReportTests : HostTestBase
	{
		/// <summary>Channel 1's daily rows as the list opens, newest first.</summary>
		private static readonly string[] CHANNEL_1_DAYS =
		{
			"03/05/2024 00:00:00|02:20:00|14:10:00|2",
			"03/04/2024 00:00:00|00:00:00|1.00:00:00|0",
			"03/03/2024 00:00:00|01:50:00|22:10:00|1",
			"03/02/2024 00:00:00|02:15:00|12:30:00|2",
		};

		/// <summary>The object is sent to the Report window (its range starting at dtStart if given), Overflow chosen and Generate pressed.</summary>
		private OverflowReportForm[] Generate(string strName, ObjectType eType, DateTime? dtStart = null)
		{
			ReportForm frmReport = OpenReportWindow();
			PWObject objObject = Host.Database.FindObject(strName, eType, null, false);
			Assert.True(Host.SendObject(Host.ContextMenuItems(objObject).Single(), objObject));
			// Without dtStart, the object's own selected start is kept. The start is set after the
			// object is sent and before Generate.
			objObject.SelectedDataStart = dtStart ?? objObject.SelectedDataStart;
			Find<ComboBox>(frmReport, "cmbFormat").SelectedItem = PlugIn("OverflowReport");
			Find<Button>(frmReport, "btnGenerate").PerformClick();
			// All open Overflow windows are returned, including any opened earlier in the same
			// test, so callers pick with Single or Last.
			return Application.OpenForms.OfType<OverflowReportForm>().ToArray();
		}

		/// <summary>The report's rows, each as "end of interval|active|inactive|events".</summary>
		private static string[] Rows(OverflowReportForm frmReport)
		{
			return Find<ListView>(frmReport, "lsvReport").Items.Cast<ListViewItem>()
				.Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
		}

		private static void Choose(ComboBox cboChoice, string strText)
		{
			// Single fails the test if no item, or more than one, shows that text.
			cboChoice.SelectedItem = cboChoice.Items.Cast<object>().Single(o => o.ToString() == strText);
		}

		[Fact]
		public void AnEventLogOpensAWindowPerChannelWithADayPerRowThatSortsAndCopies()
		{
			OpenHost(null);
			OverflowReportForm[] arForms = Generate("Overflow log", ObjectType.EventLog);

			Assert.Empty(Messages());
			// The log has two channels, so two windows open, each titled with the site name and
			// its channel.
			Assert.Equal(new[] { "Weir Street 1", "Weir Street 2" }, arForms.Select(f => Find<Label>(f, "lblSiteName").Text));
			OverflowReportForm frmReport = arForms[0];
			Assert.Equal("24 Hours", Find<ComboBox>(frmReport, "cboTimeInterval").Text);
			Assert.Equal("Active High", Find<ComboBox>(frmReport, "cboActive").Text);
			// Rows are labelled by the end of each day, newest first. The first day, 1 March,
			// starts with the log at 09:15, so its times add to 14:45 (02:15 + 12:30). The last, 4
			// March, ends at 16:30 (02:20 + 14:10). Whole days add to 24 hours.
			Assert.Equal(CHANNEL_1_DAYS, Rows(frmReport));
			// The window hands the host a single status bar panel, and it is empty.
			Assert.Equal("", Host.StatusBarPanelsOf(frmReport).Single().Text);

			// A click on the Date/Time header, which the list is sorted on, reverses the order.
			Raise(Find<ListView>(frmReport, "lsvReport"), "OnColumnClick", new ColumnClickEventArgs(0));
			Assert.Equal(Enumerable.Reverse(CHANNEL_1_DAYS), Rows(frmReport));

			// A click on Copy, as the toolbar reports it (Mono's PerformClick does not raise ItemClicked).
			ToolStrip tlbReport = ((IPlugInForm)frmReport).ToolBars.Single();
			Raise(tlbReport, "OnItemClicked", new ToolStripItemClickedEventArgs(tlbReport.Items[0]));
			// The copy follows the list's current order: one tab-separated line per row after the
			// header, each ended by a newline.
			Assert.Equal("Date/Time\tActive time\tInactive time\tEvents\n" +
				string.Concat(Enumerable.Reverse(CHANNEL_1_DAYS).Select(r => r.Replace('|', '\t') + "\n")), Clipboard.GetText());
		}

		[Fact]
		public void ASiteWithoutAnEventLogSentWithTheLogLeavesTheLogsWindowsAndNoError()
		{
			OpenHost(null);
			OpenReportWindow();
			PWObject objSpare = Host.Database.FindObject("Spare", ObjectType.Site, null, false);
			// Spare has no event log. Sending it together with the log must still give the log's
			// two windows and no message.
			Assert.True(Host.SendObject(Host.ContextMenuItems(objSpare).Single(), objSpare));
			OverflowReportForm[] arForms = Generate("Overflow log", ObjectType.EventLog);

			Assert.Empty(Messages());
			Assert.Equal(new[] { "Weir Street 1", "Weir Street 2" }, arForms.Select(f => Find<Label>(f, "lblSiteName").Text));
		}

		[Fact]
		public void AnIntervalChosenWhileTheListIsBuiltGivesOnlyThatIntervalsRows()
		{
			OpenHost(null);
			OverflowReportForm frmReport = Generate("Overflow 1", ObjectType.Channel).Single();
			ComboBox cboInterval = Find<ComboBox>(frmReport, "cboTimeInterval");

			// The user's next choice waits in the queue and runs while the hourly rows are built.
			frmReport.BeginInvoke(new Action(() => Choose(cboInterval, "24 Hours")));
			Choose(cboInterval, "1 Hour");
			// Only daily rows remain: no hourly rows begun before the queued choice ran are left
			// in the list.
			Assert.Equal(CHANNEL_1_DAYS, Rows(frmReport));
		}

		[Fact]
		public void AnotherIntervalRebuildsTheRowsWithTheFirstAndLastCutToTheLoggingStartAndEnd()
		{
			OpenHost(null);
			OverflowReportForm frmReport = Generate("Overflow 1", ObjectType.Channel).Single();
			ComboBox cboInterval = Find<ComboBox>(frmReport, "cboTimeInterval");

			// The intervals run from 1 minute to 24 hours.
			Assert.Equal(new[] { "1 Minute", "5 Minutes", "15 Minutes", "30 Minutes", "1 Hour", "2 Hours", "3 Hours", "4 Hours", "6 Hours", "12 Hours", "24 Hours" },
				cboInterval.Items.Cast<object>().Select(o => o.ToString()));
			Choose(cboInterval, "1 Hour");

			string[] arRows = Rows(frmReport);
			// Hourly rows span 09:15 on 1 March to 16:30 on 4 March: 15 rows on 1 March (ending
			// 10:00 to 24:00), 48 over 2 and 3 March, and 17 on 4 March (ending 01:00 to 17:00),
			// 80 in all.
			Assert.Equal(3 * 24 + 8, arRows.Length);
			// The list is newest first, so the last row is the oldest. The row ending 10:00 holds
			// only the 45 minutes from 09:15, and the row ending 17:00 holds 16:00 to 16:30.
			Assert.Equal("03/01/2024 10:00:00|00:00:00|00:45:00|0", arRows[79]);
			Assert.Equal("03/01/2024 11:00:00|00:45:00|00:15:00|1", arRows[78]);
			Assert.Equal("03/01/2024 23:00:00|00:30:00|00:30:00|1", arRows[66]);
			// A row can hold active time with no event counted in it, as here, where activity from
			// an earlier hour runs on.
			Assert.Equal("03/02/2024 02:00:00|00:30:00|00:30:00|0", arRows[63]);
			Assert.Equal("03/04/2024 16:00:00|01:00:00|00:00:00|1", arRows[1]);
			Assert.Equal("03/04/2024 17:00:00|00:30:00|00:00:00|0", arRows[0]);

			// Going back to 24 hours rebuilds the daily rows exactly as they first were.
			Choose(cboInterval, "24 Hours");
			Assert.Equal(CHANNEL_1_DAYS, Rows(frmReport));
		}

		[Fact]
		public void ActiveLowCountsTheLowStateIsSavedInTheDatabaseFileAndOpensTheNextReport()
		{
			string[] arLow =
			{
				"03/05/2024 00:00:00|16:30:00|00:00:00|0",
				"03/04/2024 00:00:00|21:30:00|02:30:00|1",
				"03/03/2024 00:00:00|23:20:00|00:40:00|1",
				"03/02/2024 00:00:00|14:45:00|00:00:00|0",
			};
			OpenHost(null);
			OverflowReportForm frmReport = Generate("Overflow 2", ObjectType.Channel).Single();
			// Under Active High, 2 March on channel 2 is active for 00:40 and inactive for 23:20.
			Assert.Equal("03/03/2024 00:00:00|00:40:00|23:20:00|1", Rows(frmReport)[2]);

			// Index 1 is Active Low, so the same day reads 23:20 active and 00:40 inactive.
			Find<ComboBox>(frmReport, "cboActive").SelectedIndex = 1;
			Assert.Equal(arLow, Rows(frmReport));

			// A DataBase read from the file shows the choice saved as activeHigh "False" on
			// channel 2's Overflow block, while channel 1's block has no such parameter.
			DataBase objSaved = new DataBase(Host.Database.FileName);
			EventData objEventData = objSaved.GetEventData(objSaved.FindObject("Overflow 2", ObjectType.Channel, null, false), EventDataBlockTypes.ChannelOverflow);
			Assert.Equal("False", objEventData.GetEventDataBlock(EventDataBlockTypes.Overflow, "2").ExtraParameters["activeHigh"]);
			Assert.Null(objEventData.GetEventDataBlock(EventDataBlockTypes.Overflow, "1").ExtraParameters["activeHigh"]);

			// Generate is pressed again without sending anything. The new window reads Active Low
			// back and gives the same rows.
			Find<Button>(OpenReportWindow(), "btnGenerate").PerformClick();
			OverflowReportForm frmAgain = Application.OpenForms.OfType<OverflowReportForm>().Last();
			Assert.NotSame(frmReport, frmAgain);
			Assert.Equal("Active Low", Find<ComboBox>(frmAgain, "cboActive").Text);
			Assert.Equal(arLow, Rows(frmAgain));
		}

		[Fact]
		public void ARangeAfterTheLogSaysThereIsNoDataForThatChannel()
		{
			OpenHost(null);
			// The range starts on 10 March, after the log ends on 4 March: the window still opens,
			// empty, and one message names the channel.
			OverflowReportForm frmReport = Generate("Overflow 2", ObjectType.Channel, new DateTime(2024, 3, 10)).Single();

			Assert.Empty(Rows(frmReport));
			Assert.Equal(new[] { "No data to display for channel 2" }, Messages());
		}

		[Fact]
		public void ARemoteLogOpensAWindowPerChannel()
		{
			// A one-day remote log on channel 7, logging from midnight and active from 06:00 to
			// 07:30.
			OpenHost(@"<database name='Db'><object type='Site' name='Hill'><object type='EventLog' name='Log' remote='true'>
	<events start='2024-03-01' end='2024-03-02'>
		<block type='LoggerProgrammedChannel'><param name='Channel' value='7'/><logging t='2024-03-01T00:00'/></block>
		<block type='Overflow'><param name='Channel' value='7'/><state t='2024-03-01T06:00' state='OnTrue'/><state t='2024-03-01T07:30' state='OffTrue'/></block>
	</events>
</object></object></database>");
			// The log is the first child of the site Hill, which is the first child of the root.
			RemotePWObject objRemote = (RemotePWObject)((BasePWObject)Host.Database.Root.Children[0]).Children[0];
			IPlugInReport objOverflow = (IPlugInReport)PlugIn("OverflowReport");
			Assert.True(objOverflow.ContainsData(objRemote));

			// The plug-in is run directly, with the reportdata command and a ReportNativeArg
			// listing the log, without the Report window. Its single row covers 1 March: 01:30
			// active (06:00 to 07:30), 22:30 inactive and one event.
			Assert.True(PlugIn("OverflowReport").Exec(new PlugCmd(null, "OverflowReport", "reportdata", new ReportNativeArg("Overflow", new ArrayList { objRemote }))));

			Assert.Empty(Messages());
			Assert.Equal(new[] { "03/02/2024 00:00:00|01:30:00|22:30:00|1" }, Rows(Application.OpenForms.OfType<OverflowReportForm>().Single()));
		}

		[Fact]
		public void TheHelpersSplitAProgrammedChannelBlockAtItsLoggerFullEventsAndCheckARange()
		{
			DataBase objDataBase = OpenHost(null);
			PWObject objLog = objDataBase.FindObject("Overflow log", ObjectType.EventLog, null, false);
			// The programmed-channel events of the Weir Street log feed the helpers.
			EventData objEventData = objDataBase.GetEventData(objLog, EventDataBlockTypes.LoggerProgrammedChannel);
			// The three helpers run in this order: create one EventData per logging period, set
			// each period's start and end, then fill each period with its entries. Each result is
			// written as "start-end:" followed by its entry times.
			Func<EventDataBlock, string[]> Split = objBlock =>
			{
				EventData[] arLogs = OverflowReport.CreateEventDataObjects(objEventData, objBlock);
				OverflowReport.PopulateEventDataStartAndEndTimes(arLogs, objBlock);
				OverflowReport.PopulateEventDataEntries(arLogs, objBlock);
				// Every period keeps the site name and holds one block, for channel 1.
				Assert.All(arLogs, l => Assert.Equal("Weir Street", l.SiteName));
				Assert.All(arLogs, l => Assert.Equal("1", ((EventDataBlock)Assert.Single(l.EventDataBlocks)).Channel));
				return arLogs.Select(l => string.Format("{0:dd HH:mm}-{1:dd HH:mm}:", l.StartDate, l.EndDate) +
					string.Concat(((EventDataBlock)l.EventDataBlocks[0]).EventDataEntries.Cast<EventEntry>().Select(e => e.EventTime.ToString(" dd HH:mm")))).ToArray();
			};

			// Not logging, programmed, logging, not logging, programmed, logging: two periods.
			Assert.Equal(new[] { "01 09:15-02 08:00: 01 09:15 01 12:00 02 08:00", "03 09:00-04 16:30: 03 09:00 04 12:00 04 16:30" },
				Split(objEventData.GetEventDataBlock(EventDataBlockTypes.LoggerProgrammedChannel, "1")));

			// A first logging event ends a period that began with the log.
			EventDataBlock objLoggingFirst = new EventDataBlock(EventDataBlockTypes.LoggerProgrammedChannel);
			objLoggingFirst.ExtraParameters["Channel"] = "1";
			objLoggingFirst.EventDataEntries.AddRange(new EventEntry[]
			{
				new SystemEventEntry(new DateTime(2024, 3, 1, 12, 0, 0), "", SystemEventState.LoggerFullChannelLogging, 0),
				new EventEntry(new DateTime(2024, 3, 2, 10, 0, 0), "Between the periods"),
				new SystemEventEntry(new DateTime(2024, 3, 3, 9, 0, 0), "", SystemEventState.LoggerFullChannelNotLogging, 0),
				new SystemEventEntry(new DateTime(2024, 3, 4, 10, 0, 0), "", SystemEventState.LoggerFullChannelLogging, 0),
			});
			// The plain entry on 2 March lies between the two periods and is left out of both.
			Assert.Equal(new[] { "01 09:15-01 12:00: 01 12:00", "03 09:00-04 10:00: 03 09:00 04 10:00" }, Split(objLoggingFirst));

			// The log's start or end must fall in the selected range, both ends included.
			objLog.SelectedDataStart = new DateTime(2024, 3, 4, 16, 30, 0);
			objLog.SelectedDataEnd = new DateTime(2024, 3, 9);
			// A start of 16:30 on 4 March equals the log's end, and it counts.
			Assert.True(OverflowReport.CheckStartEndTimes(objEventData, objLog));
			objLog.SelectedDataStart = new DateTime(2024, 2, 1);
			objLog.SelectedDataEnd = new DateTime(2024, 3, 1, 9, 15, 0);
			// An end of 09:15 on 1 March equals the log's start and counts; one minute earlier,
			// the range misses the log.
			Assert.True(OverflowReport.CheckStartEndTimes(objEventData, objLog));
			objLog.SelectedDataEnd = new DateTime(2024, 3, 1, 9, 14, 0);
			Assert.False(OverflowReport.CheckStartEndTimes(objEventData, objLog));
		}
	}
}
