using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	/// <summary>The Logged Data report, run from the Report window through the host stand-in.</summary>
	public class LoggedDataReportTests : HostTestBase
	{
		private PWObject Object(string strName)
		{
			return Host.Database.RecurseObjects((o, s, b) => o.Name == strName ? o : null, Host.Database.Root, null);
		}

		/// <summary>Sends the objects to the Report window, chooses Logged Data and presses Generate; the report window, or null.</summary>
		private Form Generate(params PWObject[] arObjects)
		{
			ReportForm frmReport = OpenReportWindow();
			foreach (PWObject objObject in arObjects)
			{
				Assert.True(Host.SendObject(Host.ContextMenuItems(objObject).Single(), objObject));
			}
			Find<ComboBox>(frmReport, "cmbFormat").SelectedItem = PlugIn("LoggedDataReport");
			Find<Button>(frmReport, "btnGenerate").PerformClick();
			return (Form)Host.GetPlugInForm(PlugIn("LoggedDataReport"), 0);
		}

		private static DataTable Table(Form frmLogged)
		{
			return (DataTable)Find<DataGridView>(frmLogged, "dgReport").DataSource;
		}

		/// <summary>The value cells of a row, joined by "|".</summary>
		private static string Cells(DataRow objRow)
		{
			return string.Join("|", objRow.ItemArray.Skip(1));
		}

		private static string[] Legend(Form frmLogged)
		{
			return Find<ListView>(frmLogged, "lsvReportLegend").Items.Cast<ListViewItem>()
				.Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
		}

		[Fact]
		public void TwoSitesGiveAGridAtTheFinestIntervalWithALegendAndCopyPutsItOnTheClipboard()
		{
			OpenHost(null);
			// "Fern Hill" comes last and its readings span less: the grid still covers both sites.
			Form frmLogged = Generate(Object("Elm Park"), Object("Fern Hill"));

			Assert.Empty(Messages());
			Assert.True(frmLogged.Visible);
			Assert.True(Find<DataGridView>(frmLogged, "dgReport").ReadOnly);
			DataTable dtReport = Table(frmLogged);
			Assert.Equal(new[] { "Time", "Elm Park (1)", "Elm Park (2)", "Fern Hill" }, dtReport.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
			// Every 15 minutes (Inlet flow) from 00:00 to 06:00, although the functions log every
			// 15, 60 and 30 minutes.
			DateTime dtStart = new DateTime(2024, 3, 4);
			Assert.Equal(Enumerable.Range(0, 25).Select(i => dtStart.AddMinutes(15 * i)), dtReport.Rows.Cast<DataRow>().Select(r => (DateTime)r[0]));
			// Outlet flow is logged in m3/h and shown in l/s; Fern Hill has no readings at 02:00
			// and 02:30 and two filled readings after the gap.
			Assert.Equal("10.500|10.000|", Cells(dtReport.Rows[0]));
			Assert.Equal("11.250||", Cells(dtReport.Rows[1]));
			Assert.Equal("12.000||0.400", Cells(dtReport.Rows[2]));
			Assert.Equal("15.000|15.000|", Cells(dtReport.Rows[8]));
			Assert.Equal("16.250||", Cells(dtReport.Rows[10]));
			Assert.Equal("17.500|20.000|1.800 (Filled)", Cells(dtReport.Rows[12]));
			Assert.Equal("16.500||1.400 (Filled)", Cells(dtReport.Rows[14]));
			Assert.Equal("10.750|7.500|", Cells(dtReport.Rows[24]));

			Assert.Equal(new[]
			{
				"Elm Park (1)|Logged Inlet flow (l/s)|10.500|17.500|13.880",
				"Elm Park (2)|Logged Outlet flow (l/s)|7.500|25.000|15.357",
				"Fern Hill|Sample Rainfall (mm/hr)|0.000|2.600|1.000"
			}, Legend(frmLogged));

			// A click on Copy, as the toolbar reports it (Mono's PerformClick does not raise ItemClicked).
			ToolStrip tlbLogged = ((IPlugInForm)frmLogged).ToolBars.Single();
			Raise(tlbLogged, "OnItemClicked", new ToolStripItemClickedEventArgs(tlbLogged.Items[0]));
			string[] arLines = Clipboard.GetText().Split('\n');
			Assert.Equal(27, arLines.Length);
			Assert.Equal("Time\tElm Park (1)\tElm Park (2)\tFern Hill", arLines[0]);
			Assert.Equal(dtStart + "\t10.500\t10.000\t", arLines[1]);
			Assert.Equal(dtStart.AddHours(3) + "\t17.500\t20.000\t1.800 (Filled)", arLines[13]);
			Assert.Equal(dtStart.AddHours(6) + "\t10.750\t7.500\t", arLines[25]);
			Assert.Equal("", arLines[26]);

			// The grid and the legend below it follow the window's size.
			frmLogged.Size = new Size(1000, 760);
			DataGridView dgReport = Find<DataGridView>(frmLogged, "dgReport");
			ListView lsvLegend = Find<ListView>(frmLogged, "lsvReportLegend");
			Assert.Equal(new[] { 985, 985, 760 - 35 }, new[] { dgReport.Width, lsvLegend.Width, dgReport.Height + lsvLegend.Height });
			Assert.Equal(dgReport.Bottom, lsvLegend.Top);
		}

		[Fact]
		public void TheSelectedRangeBoundsRowsAndLegendAndIntervalsOfAnyLengthStep()
		{
			// 10 and 20 minutes are intervals that ReadingIntervalEnum does not name.
			OpenHost("<database name='Db'><object type='Site' name='Lock'>" +
				"<object type='Function' name='A'><function name='A' readings='Sample' units='litres_per_second' interval='600'>" +
				string.Concat(Enumerable.Range(0, 13).Select(i => $"<r t='2024-03-04T{i / 6:00}:{i % 6 * 10:00}' v='{i}'/>")) +
				"</function></object><object type='Function' name='B'><function name='B' readings='Sample' units='litres_per_second' interval='1200'>" +
				string.Concat(Enumerable.Range(0, 7).Select(i => $"<r t='2024-03-04T{i / 3:00}:{i % 3 * 20:00}' v='{10 * i}'/>")) +
				"</function></object></object></database>");
			PWObject objLock = Object("Lock");
			// As typed into the Report window's grid.
			objLock.SelectedDataStart = new DateTime(2024, 3, 4, 0, 30, 0);
			objLock.SelectedDataEnd = new DateTime(2024, 3, 4, 1, 30, 0);
			Form frmLogged = Generate(objLock);
			DataTable dtReport = Table(frmLogged);

			Assert.Equal(Enumerable.Range(0, 7).Select(i => objLock.SelectedDataStart.AddMinutes(10 * i)), dtReport.Rows.Cast<DataRow>().Select(r => (DateTime)r[0]));
			Assert.Equal(new[] { "3.000|", "4.000|20.000", "5.000|", "6.000|30.000", "7.000|", "8.000|40.000", "9.000|" }, dtReport.Rows.Cast<DataRow>().Select(Cells));
			// Readings outside the range count for neither minimum, maximum nor mean.
			Assert.Equal(new[] { "Lock (1)|Sample A (l/s)|3.000|9.000|6.000", "Lock (2)|Sample B (l/s)|20.000|40.000|30.000" }, Legend(frmLogged));
		}

		[Fact]
		public void AFunctionWithoutReadingsSaysNoDataFound()
		{
			OpenHost(null);
			Assert.Null(Generate(Object("Spare gauge")));
			Assert.Equal(new[] { "No data found." }, Messages());
		}
	}
}
