using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Printing from the report windows over the sample database: the pages drawn are printed to
	/// a PostScript file on the installed printer (CUPS with cups-pdf) and read back as text with
	/// Ghostscript and pdftotext, in the order they were drawn, a page to each form feed.
	/// </summary>
	public class PrintTests : HostTestBase
	{
		public PrintTests()
		{
			OpenHost(null);
		}

		/// <summary>Sends reportdata for the sample's object (a path of names) through the host; the report window opened last.</summary>
		private Form Generate(string strPlugID, string strFormat, string strPath)
		{
			BasePWObject objObject = Host.Database.Root;
			foreach (string strName in strPath.Split('/'))
			{
				objObject = objObject.Children.Cast<BasePWObject>().First(o => o.Name == strName);
			}
			Assert.True(Host.Execute(new PlugCmd(null, strPlugID, "reportdata", new ReportNativeArg(strFormat, new System.Collections.ArrayList { objObject }))));
			return Host.ActiveForm;
		}

		/// <summary>Runs the action on each modal dialog that opens while the command runs.</summary>
		private static void WithDialogs(Action actCommand, Action<Form> actDialog)
		{
			using (System.Windows.Forms.Timer objTimer = new System.Windows.Forms.Timer { Interval = 200 })
			{
				objTimer.Tick += (sender, e) =>
				{
					foreach (Form frmDialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
					{
						actDialog(frmDialog);
					}
				};
				objTimer.Start();
				actCommand();
			}
		}

		/// <summary>The pages File > Print Preview shows, printed (pages iFrom to iTo when given) and read back: one string a page.</summary>
		private string[] PrintedPages(Form frmReport, int iFrom = 0, int iTo = 0)
		{
			string strFile = Path.ChangeExtension(Host.Database.FileName, ".ps");
			WithDialogs(((IPlugInFormPrinting)frmReport).PrintPreview, frmDialog =>
			{
				PrintDocument objDocument = ((PrintPreviewDialog)frmDialog).Document;
				objDocument.PrinterSettings.PrintToFile = true;
				objDocument.PrinterSettings.PrintFileName = strFile;
				objDocument.PrinterSettings.PrintRange = iFrom > 0 ? PrintRange.SomePages : PrintRange.AllPages;
				objDocument.PrinterSettings.FromPage = iFrom;
				objDocument.PrinterSettings.ToPage = iTo;
				objDocument.PrintController = new StandardPrintController();
				objDocument.Print();
				frmDialog.Close();
			});
			Run("gs", "-q -dNOPAUSE -dBATCH -dSAFER -sDEVICE=pdfwrite -sOutputFile=\"" + strFile + ".pdf\" \"" + strFile + "\"");
			// The fonts' ligatures come back as one character.
			return Run("pdftotext", "-raw \"" + strFile + ".pdf\" -").Replace("\uFB01", "fi").Replace("\uFB02", "fl").Split('\f').Where(p => p.Trim() != "").ToArray();
		}

		private static string Run(string strProgram, string strArguments)
		{
			using (Process objProcess = Process.Start(new ProcessStartInfo(strProgram, strArguments) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				string strOutput = objProcess.StandardOutput.ReadToEnd();
				objProcess.WaitForExit();
				Assert.Equal(0, objProcess.ExitCode);
				return strOutput;
			}
		}

		private static void AssertPageFrames(string[] arPages, params string[] arTitle)
		{
			for (int i = 0; i < arPages.Length; i++)
			{
				Assert.All(arTitle, s => Assert.Contains(s, arPages[i]));
				Assert.Contains(string.Format("Page {0} of {1}", i + 1, arPages.Length), arPages[i]);
			}
		}

		[Fact]
		public void LoggedDataOnLandscapePagesPrintsEveryReadingOnceInOrderAfterTheLegendOfPageOne()
		{
			// Landscape, saved as the print dialog saves it: page one has room for one line of
			// blocks above the legend of the two functions, later pages for two.
			File.WriteAllText(Environment.GetEnvironmentVariable("REPORTING_CONFIG"), "[Printer LoggedDataReport]\nLandscape=True\n");
			string[] arPages = PrintedPages(Generate("LoggedDataReport", "LoggedData", "Long Meadow/Outfall"));

			AssertPageFrames(arPages, "Long Meadow", "Logged Data Report");
			Assert.Contains("1 - Long Meadow Outfall flow, 15 minute(l/s)", arPages[0]);
			string[] arExpected = Enumerable.Range(0, 193).Select(i => new DateTime(2024, 4, 1).AddMinutes(15 * i).ToLongTimeString()).ToArray();
			Assert.Equal(arExpected, Regex.Matches(string.Join("\n", arPages), @"\b\d\d:\d\d:\d\d\b").Cast<Match>().Select(m => m.Value).ToArray());
			Assert.All(arPages, p => Assert.Matches(@"\b\d\d:\d\d:\d\d\b", p));
			Assert.True(arPages.Length > 2);
		}

		[Fact]
		public void APageRangePrintsOnlyThosePagesWithTheRowsTheyHoldInTheWholeReport()
		{
			Form frmEvents = Generate("EventReport", "Events", "Long Meadow");
			string[] arAll = PrintedPages(frmEvents);
			string[] arSecond = PrintedPages(frmEvents, 2, 2);

			AssertPageFrames(arAll, "Long Meadow", "Event Report");
			Assert.Equal(2, arAll.Length);
			Assert.Equal(Enumerable.Range(1, 48).Reverse().Select(i => string.Format("Download {0:00}", i)), Regex.Matches(string.Join("\n", arAll), @"Download \d\d").Cast<Match>().Select(m => m.Value));
			// Page one is laid out but not drawn, so page two starts where it starts in the whole report.
			Assert.Single(arSecond);
			Assert.Contains("Page 2 of 2", arSecond[0]);
			Assert.Equal(Regex.Matches(arAll[1], @"Download \d\d").Cast<Match>().Select(m => m.Value), Regex.Matches(arSecond[0], @"Download \d\d").Cast<Match>().Select(m => m.Value));
		}

		[Fact]
		public void SiteConfigurationCountsThePagesLostWhereAChannelBoxMovesToTheNextPage()
		{
			// Each of the four channel boxes is taller than half a page, so each takes a page.
			string[] arPages = PrintedPages(Generate("SiteConfigReport", "SiteConfig", "Long Meadow"));

			AssertPageFrames(arPages, "Long Meadow Site Configuration");
			Assert.Equal(new[] { "Channel 1 - Inlet flow", "Channel 2 - Outlet flow", "Channel 3 - Wet well level", "Channel 4 - Storm tank level" },
				arPages.Select(p => Regex.Match(p, @"Channel \d - [A-Za-z ]+?(?=\n)").Value));
		}

		[Fact]
		public void PumpTotalsArePrintedOnceBelowTheLastRow()
		{
			Form frmPump = Generate("PumpReport", "Pump", "Ash Grove PS/Pump 1");
			string strLastRow = Find<ListView>(frmPump, "lsvReport").Items.Cast<ListViewItem>().Last().Text;
			string strPage = PrintedPages(frmPump).Last();

			Assert.Single(Regex.Matches(strPage, "Total run time"));
			Assert.Single(Regex.Matches(strPage, "Total volume"));
			Assert.True(strPage.IndexOf("Total run time", StringComparison.Ordinal) > strPage.IndexOf(strLastRow, StringComparison.Ordinal));
		}

		[Fact]
		public void PageSettingsChosenWhenPrintingAreUsedAgainByTheNextPreview()
		{
			Form frmDaily = Generate("DailyStatisticsReport", "DailyStatistics", "Long Meadow");
			// Print: OK in the print dialog, then Landscape and OK in the page setup dialog.
			WithDialogs(((IPlugInFormPrinting)frmDaily).Print, frmDialog =>
			{
				foreach (RadioButton rdoLandscape in Descendants(frmDialog).OfType<RadioButton>().Where(r => r.Text.Replace("&", "") == "Landscape"))
				{
					rdoLandscape.Checked = true;
				}
				((Button)frmDialog.AcceptButton)?.PerformClick();
			});

			// A new window of the report previews on the settings saved.
			frmDaily.Close();
			frmDaily = Generate("DailyStatisticsReport", "DailyStatistics", "Long Meadow");
			PreviewPageInfo[] arPreview = null;
			WithDialogs(((IPlugInFormPrinting)frmDaily).PrintPreview, frmDialog =>
			{
				PrintDocument objDocument = ((PrintPreviewDialog)frmDialog).Document;
				PreviewPrintController objController = new PreviewPrintController();
				objDocument.PrintController = objController;
				objDocument.Print();
				arPreview = objController.GetPreviewPageInfo();
				frmDialog.Close();
			});
			Assert.All(arPreview, p => Assert.True(p.Image.Width > p.Image.Height));
			Assert.Equal(2, arPreview.Length);
		}

		private static System.Collections.Generic.IEnumerable<Control> Descendants(Control objParent)
		{
			return objParent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
		}
	}
}
