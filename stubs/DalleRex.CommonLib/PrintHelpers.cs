// Stand-in for the host program's common library (DalleRex.CommonLib): the printing engine of the
// report forms, on System.Drawing.Printing.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Forms;
using Valmebex.Utilities;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// Prints or previews a report. Each job raises PageSetupEvent once, then PrintReportEvent
	/// once per page in order, with MeasureOnly set for pages outside the chosen range. Every
	/// page gets the title at the top and FooterLeftText and "Page n of N" at the bottom.
	/// </summary>
	public class PrintHelpers
	{
		public struct PageSetupEventArgs
		{
			public Graphics Graphics;
			public Rectangle Bounds;
			public int NumPages;
		}

		public class PrintReportEventArgs : EventArgs
		{
			public Graphics Graphics;
			public Rectangle Bounds;
			public bool MeasureOnly;
		}

		public delegate void PageSetupEventHandler(object sender, ref PageSetupEventArgs e);
		public delegate void PrintReportEventHandler(object sender, PrintReportEventArgs e);

		public event PageSetupEventHandler PageSetupEvent;
		public event PrintReportEventHandler PrintReportEvent;

		private const float DEFAULT_FONT_SIZE = 10f;
		private int m_iNumPages;
		private Rectangle m_rcReport;

		public PrintHelpers(string strTitle)
		{
			Title = strTitle;
			ReportFont = new Font("Arial", DEFAULT_FONT_SIZE);
			HeaderFont = new Font("Arial", 12f, FontStyle.Bold);
		}

		/// <summary>The page title; a "\r\n" starts a second line.</summary>
		public string Title { get; set; }
		/// <summary>Text at the bottom left of every page; a tab stands for a gap.</summary>
		public string FooterLeftText { get; set; } = "";
		/// <summary>Lets the print dialog offer a page range.</summary>
		public bool AllowSomePagesPrint { get; set; }
		public Font ReportFont { get; set; }
		public Font HeaderFont { get; set; }
		public Brush PrintBrush { get; } = Brushes.Black;
		public Pen PrintLine { get; } = Pens.Black;
		/// <summary>The margin bounds of the page being printed.</summary>
		public Rectangle PrintBounds { get; private set; }
		/// <summary>The index of the first item of the next page; the forms advance it.</summary>
		public int StartItemIndex { get; set; }
		/// <summary>The page being printed, from 1.</summary>
		public int CurrentPage { get; private set; }

		/// <summary>The height of a table row in ReportFont.</summary>
		public int GetTableRowHeight()
		{
			return ReportFont.Height + 4;
		}

		/// <summary>Makes ReportFont a tenth smaller; there is no lower limit.</summary>
		public void ShrinkReportFont()
		{
			ReportFont = new Font(ReportFont.FontFamily, ReportFont.SizeInPoints * 0.9f, ReportFont.Style);
		}

		/// <summary>
		/// Shows a print preview, or the print dialog and then prints. Returns the page settings
		/// used by a print, otherwise the settings given.
		/// </summary>
		public PageSettings PrintReport(PageSettings objSettings, bool bPreview, Icon objIcon)
		{
			using (PrintDocument objDocument = new PrintDocument())
			{
				if (objSettings != null)
				{
					objDocument.DefaultPageSettings = (PageSettings)objSettings.Clone();
				}
				objDocument.DocumentName = Title.Replace("\r\n", " ");
				objDocument.BeginPrint += BeginPrint;
				objDocument.PrintPage += PrintPage;
				if (bPreview)
				{
					using (PrintPreviewDialog objDialog = new PrintPreviewDialog())
					{
						objDialog.Document = objDocument;
						if (objIcon != null)
						{
							objDialog.Icon = objIcon;
						}
						objDialog.ShowDialog();
					}
					return objSettings;
				}
				using (PrintDialog objDialog = new PrintDialog())
				{
					objDialog.Document = objDocument;
					objDialog.AllowSomePages = AllowSomePagesPrint;
					objDialog.UseEXDialog = true;
					if (objDialog.ShowDialog() != DialogResult.OK)
					{
						return objSettings;
					}
					objDocument.Print();
					return objDocument.DefaultPageSettings;
				}
			}
		}

		private void BeginPrint(object sender, PrintEventArgs e)
		{
			StartItemIndex = 0;
			CurrentPage = 0;
			m_iNumPages = -1;
		}

		private void PrintPage(object sender, PrintPageEventArgs e)
		{
			PrinterSettings objPrinter = ((PrintDocument)sender).PrinterSettings;
			bool bRange = objPrinter.PrintRange == PrintRange.SomePages;
			PrintBounds = e.MarginBounds;
			if (m_iNumPages < 0)
			{
				ReportFont = new Font(ReportFont.FontFamily, DEFAULT_FONT_SIZE, ReportFont.Style);
				int iTitleHeight = TitleHeight(e.Graphics);
				int iFooterHeight = ReportFont.Height * 2;
				PageSetupEventArgs objSetup = new PageSetupEventArgs
				{
					Graphics = e.Graphics,
					Bounds = Rectangle.FromLTRB(e.MarginBounds.Left, e.MarginBounds.Top + iTitleHeight, e.MarginBounds.Right, e.MarginBounds.Bottom - iFooterHeight),
					NumPages = 0
				};
				PageSetupEvent?.Invoke(this, ref objSetup);
				m_iNumPages = Math.Max(1, objSetup.NumPages);
				m_rcReport = objSetup.Bounds;
				// Pages before the range are measured only, so the forms' item index moves on.
				while (bRange && CurrentPage + 1 < objPrinter.FromPage && CurrentPage + 1 < m_iNumPages)
				{
					CurrentPage++;
					RaisePrintReport(e.Graphics, true);
				}
			}
			CurrentPage++;
			DrawPageFrame(e.Graphics, e.MarginBounds);
			RaisePrintReport(e.Graphics, false);
			int iLastPage = bRange ? Math.Min(objPrinter.ToPage, m_iNumPages) : m_iNumPages;
			e.HasMorePages = CurrentPage < iLastPage;
			if (!e.HasMorePages)
			{
				m_iNumPages = -1;
			}
		}

		private void RaisePrintReport(Graphics objGraphics, bool bMeasureOnly)
		{
			PrintReportEvent?.Invoke(this, new PrintReportEventArgs { Graphics = objGraphics, Bounds = m_rcReport, MeasureOnly = bMeasureOnly });
		}

		private int TitleHeight(Graphics objGraphics)
		{
			return (int)Math.Ceiling(objGraphics.MeasureString(Title ?? "", HeaderFont).Height) + HeaderFont.Height;
		}

		private void DrawPageFrame(Graphics objGraphics, Rectangle rcMargins)
		{
			StringFormat objCentre = new StringFormat { Alignment = StringAlignment.Center };
			objGraphics.DrawString(Title ?? "", HeaderFont, PrintBrush, new RectangleF(rcMargins.Left, rcMargins.Top, rcMargins.Width, TitleHeight(objGraphics)), objCentre);
			int iFooterTop = rcMargins.Bottom - ReportFont.Height;
			objGraphics.DrawLine(PrintLine, rcMargins.Left, iFooterTop - 4, rcMargins.Right, iFooterTop - 4);
			StringFormat objFooter = new StringFormat();
			objFooter.SetTabStops(0, new float[] { 120 });
			objGraphics.DrawString(FooterLeftText ?? "", ReportFont, PrintBrush, rcMargins.Left, iFooterTop, objFooter);
			string strPage = string.Format("Page {0} of {1}", CurrentPage, m_iNumPages);
			objGraphics.DrawString(strPage, ReportFont, PrintBrush, new RectangleF(rcMargins.Left, iFooterTop, rcMargins.Width, ReportFont.Height), new StringFormat { Alignment = StringAlignment.Far });
		}

		/// <summary>Loads the page settings saved under the report name into the settings, creating them when null.</summary>
		public static void LoadPrinterConfig(string strName, ref PageSettings objSettings)
		{
			if (objSettings == null)
			{
				objSettings = new PageSettings();
			}
			ConfigFile objConfig = new ConfigFile();
			string strSection = "Printer " + strName;
			string strMargins = objConfig.GetString(strSection, "Margins", null);
			if (strMargins != null)
			{
				string[] arMargins = strMargins.Split(',');
				objSettings.Margins = new Margins(int.Parse(arMargins[0]), int.Parse(arMargins[1]), int.Parse(arMargins[2]), int.Parse(arMargins[3]));
			}
			objSettings.Landscape = objConfig.GetBoolean(strSection, "Landscape", objSettings.Landscape);
			string strPaper = objConfig.GetString(strSection, "Paper", null);
			if (strPaper != null)
			{
				string[] arPaper = strPaper.Split(',');
				objSettings.PaperSize = new PaperSize(arPaper[0], int.Parse(arPaper[1]), int.Parse(arPaper[2]));
			}
		}

		/// <summary>Saves the margins, orientation and paper of the settings under the report name.</summary>
		public static void SavePrinterConfig(string strName, ref PageSettings objSettings)
		{
			if (objSettings == null)
			{
				return;
			}
			ConfigFile objConfig = new ConfigFile();
			string strSection = "Printer " + strName;
			Margins objMargins = objSettings.Margins;
			objConfig.SetString(strSection, "Margins", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", objMargins.Left, objMargins.Right, objMargins.Top, objMargins.Bottom));
			objConfig.SetBoolean(strSection, "Landscape", objSettings.Landscape);
			PaperSize objPaper = objSettings.PaperSize;
			objConfig.SetString(strSection, "Paper", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", objPaper.PaperName.Replace(",", " "), objPaper.Width, objPaper.Height));
		}
	}
}
