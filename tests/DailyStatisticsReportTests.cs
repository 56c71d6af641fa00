using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	/// <summary>The Daily Statistics report over the sample database's "Riverside Works" and "Hilltop Tank".</summary>
	public class DailyStatisticsReportTests : HostTestBase
	{
		public DailyStatisticsReportTests()
		{
			OpenHost(null);
		}

		/// <summary>Sends reportdata for the objects through the host, as Generate does; the report window, or null.</summary>
		private Form Generate(params object[] arObjects)
		{
			IPlugBI objPlugIn = PlugIn("DailyStatisticsReport");
			ArrayList arRanges = new ArrayList(arObjects.Select(o => o as BasePWObject ?? Host.Database.FindObject((string)o, ObjectType.Site, null, false)).ToArray());
			Assert.True(Host.Execute(new PlugCmd(null, objPlugIn.PlugID, "reportdata", new ReportNativeArg("DailyStatistics", arRanges))));
			return (Form)Host.GetPlugInForm(objPlugIn, 0);
		}

		private static string[] Column(ListView lsvList, int iColumn)
		{
			return lsvList.Items.Cast<ListViewItem>().Select(i => i.SubItems[iColumn].Text).ToArray();
		}

		[Fact]
		public void ASiteGivesARowPerChannelAndDayWithItsStatisticsAndCopyPutsThemOnTheClipboard()
		{
			Form frmReport = Generate("Riverside Works");
			// A click on Copy, as the toolbar reports it (Mono's PerformClick does not raise ItemClicked).
			ToolStrip tlbReport = ((IPlugInForm)frmReport).ToolBars.Single();
			Raise(tlbReport, "OnItemClicked", new ToolStripItemClickedEventArgs(tlbReport.Items[0]));

			// Newest day first. Flow: average from the six-hourly readings, recorded minimum and maximum, the meter
			// in HCF, the first day's volume from the flow (no earlier meter reading) and then the
			// meter's rise. Inflow: m3/h shown in l/s, volume from its Volume function. Level:
			// read once a day, so every day has its own row.
			Assert.Equal("Site name\tDate\tChannel\tAverage\tMin value\tMin time\tMax value\tMax time\tMeter reading\tVolume (HCF)\n" +
				"Riverside Works\t03/06/2024 00:00:00\tFlow\t3.00\t0.90\t02:45\t5.20\t14:10\t597\t91.54\n" +
				"Riverside Works\t03/06/2024 00:00:00\tLevel\t\t1.10\t08:00\t1.10\t08:00\t\t\n" +
				"Riverside Works\t03/05/2024 00:00:00\tFlow\t5.00\t2.70\t04:30\t7.30\t12:40\t506\t152.56\n" +
				"Riverside Works\t03/05/2024 00:00:00\tInflow\t3.00\t2.00\t00:00\t4.00\t12:00\t\t91.54\n" +
				"Riverside Works\t03/05/2024 00:00:00\tLevel\t\t1.35\t08:00\t1.35\t08:00\t\t\n" +
				"Riverside Works\t03/04/2024 00:00:00\tFlow\t4.00\t1.80\t03:15\t6.40\t13:20\t353\t122.05\n" +
				"Riverside Works\t03/04/2024 00:00:00\tInflow\t2.00\t1.00\t00:00\t3.00\t12:00\t\t61.02\n" +
				"Riverside Works\t03/04/2024 00:00:00\tLevel\t\t1.20\t08:00\t1.20\t08:00\t\t\n", Clipboard.GetText());

			// The legend gives the units the statistics are shown in.
			ListView lsvLegend = Find<ListView>(frmReport, "lsvLegend");
			Assert.Equal(new[] { "Flow", "Inflow", "Level" }, Column(lsvLegend, 1));
			Assert.Equal(new[] { "l/s", "l/s", "" }, Column(lsvLegend, 2));
		}

		[Fact]
		public void TheListOpensByDateAndAHeaderClickSortsByItsColumnASecondClickReversing()
		{
			ListView lsvReport = Find<ListView>(Generate("Riverside Works"), "lsvReport");
			Assert.Equal(Column(lsvReport, 1).OrderByDescending(d => DateTime.Parse(d)), Column(lsvReport, 1));

			Raise(lsvReport, "OnColumnClick", new ColumnClickEventArgs(2));
			string[] arFirst = Column(lsvReport, 2);
			Raise(lsvReport, "OnColumnClick", new ColumnClickEventArgs(2));

			string[] arSorted = { "Flow", "Flow", "Flow", "Inflow", "Inflow", "Level", "Level", "Level" };
			Assert.Equal(arSorted, arFirst);
			Assert.Equal(Enumerable.Reverse(arFirst), Column(lsvReport, 2));
		}

		[Fact]
		public void ARangeAboveSiteIsRefusedAndRangesWithoutChannelDataFindNoData()
		{
			BasePWObject objFunction = Host.Database.FindObject("Flow", ObjectType.Function, Host.Database.FindObject("Riverside Works", ObjectType.Site, null, false), false);

			Assert.Null(Generate("Riverside Works", objFunction));
			Assert.Equal(new[] { s_objLanguage.GetString("srUnableToPerformDailyStatsReportOnLoggingFunctions") }, Messages());

			Assert.Null(Generate("Hilltop Tank"));
			Assert.Equal(new[] { s_objLanguage.GetString("srUnableToPerformDailyStatsReportOnLoggingFunctions"), s_objLanguage.GetString("srNoDataFound") }, Messages());

			// A range after the channels' data.
			PWObject objSite = Host.Database.FindObject("Riverside Works", ObjectType.Site, null, false);
			objSite.SelectedDataStart = new DateTime(2024, 3, 8);
			objSite.SelectedDataEnd = new DateTime(2024, 3, 9);
			Assert.Null(Generate(objSite));
			Assert.Equal(s_objLanguage.GetString("srNoDataFound"), Messages().Last());
		}

		[Fact]
		public void AnInvalidReadingIsLeftOutOfTheAverageAndAChannelWithOnlyAnAverageHasNoLegendUnit()
		{
			OpenHost(@"<database name='Db'>
	<object type='Site' name='Works'>
		<object type='Channel' name='Flow'>
			<object type='Function' name='Flow'>
				<function name='Flow' type='Flow' readings='Channel' units='litres_per_second' interval='21600'>
					<r t='2024-03-04T00:00' v='2'/><r t='2024-03-04T06:00' v='9' valid='false'/><r t='2024-03-04T12:00' v='6'/>
				</function>
			</object>
		</object>
		<object type='Channel' name='Pressure'>
			<object type='Function' name='Pressure'>
				<function name='Pressure' readings='Average' interval='86400'><r t='2024-03-04T00:00' v='3'/></function>
			</object>
		</object>
	</object>
</database>");
			Form frmReport = Generate("Works");

			ListView lsvReport = Find<ListView>(frmReport, "lsvReport");
			Assert.Equal("4.00", lsvReport.Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == "Flow").SubItems[3].Text);
			Assert.Equal(new[] { "l/s", "" }, Column(Find<ListView>(frmReport, "lsvLegend"), 2));
		}
	}
}
