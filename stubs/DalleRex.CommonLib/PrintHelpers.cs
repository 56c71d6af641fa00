// Stand-in for the host program's common library (DalleRex.CommonLib): the printing engine of the
// report forms, on System.Drawing.Printing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Forms;
using Valmebex.Utilities;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// Prints or previews a report. Each job starts from the report font the form set, raises
	/// PageSetupEvent once and then PrintReportEvent once per page in order; pages before the
	/// chosen range are raised with MeasureOnly set and drawn nowhere. Every page gets the title
	/// at the top, and FooterLeftText and "Page n of N" at the bottom.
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

		private Font m_objReportFont;
		private Font m_objJobFont;
		private int m_iNumPages;
		private Rectangle m_rcReport;

		public PrintHelpers(string strTitle)
		{
			Title = strTitle;
			ReportFont = new Font("Arial", 10f);
			HeaderFont = new Font("Arial", 12f, FontStyle.Bold);
		}

		/// <summary>The page title; a "\r\n" starts a second line.</summary>
		public string Title { get; set; }
		/// <summary>Text at the bottom left of every page; a tab stands for a gap.</summary>
		public string FooterLeftText { get; set; } = "";
		/// <summary>Lets the print dialog offer a page range.</summary>
		public bool AllowSomePagesPrint { get; set; }
		/// <summary>The font of the report; ShrinkReportFont makes it smaller for the job in hand, and every job starts again from the font set here.</summary>
		public Font ReportFont
		{
			get { return m_objJobFont; }
			set { m_objReportFont = m_objJobFont = value; }
		}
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

		/// <summary>Makes ReportFont a tenth smaller for this job; there is no lower limit.</summary>
		public void ShrinkReportFont()
		{
			m_objJobFont = new Font(m_objJobFont.FontFamily, m_objJobFont.SizeInPoints * 0.9f, m_objJobFont.Style);
		}

		/// <summary>
		/// Shows a print preview, or the print dialog (printer, page range, copies) and then the
		/// page setup dialog (paper, orientation, margins) and prints. Returns the page settings a
		/// print used, otherwise the settings given.
		/// </summary>
		public PageSettings PrintReport(PageSettings objSettings, bool bPreview, Icon objIcon)
		{
			using (PrintDocument objDocument = new PrintDocument())
			{
				if (objSettings != null)
				{
					objDocument.DefaultPageSettings = (PageSettings)objSettings.Clone();
				}
				objDocument.DocumentName = (Title ?? "").Replace("\r\n", " ");
				objDocument.BeginPrint += BeginPrint;
				objDocument.PrintPage += PrintPage;
				if (bPreview)
				{
					TurnLandscapePaper(objDocument);
					using (PrintPreviewDialog objDialog = new PrintPreviewDialog())
					{
						objDialog.Document = objDocument;
						objDialog.Text = objDocument.DocumentName;
						if (objIcon != null)
						{
							objDialog.Icon = objIcon;
						}
						objDialog.ShowDialog();
					}
					return objSettings;
				}
				objDocument.PrinterSettings.MinimumPage = 1;
				objDocument.PrinterSettings.FromPage = 1;
				objDocument.PrinterSettings.ToPage = 1;
				using (PrintDialog objDialog = new PrintDialog())
				{
					objDialog.Document = objDocument;
					objDialog.AllowSomePages = AllowSomePagesPrint;
					// Mono's dialog asks for no file name to print to.
					objDialog.AllowPrintToFile = false;
					objDialog.UseEXDialog = true;
					if (objDialog.ShowDialog() != DialogResult.OK)
					{
						return objSettings;
					}
				}
				// The print dialog offers no page settings under Mono; they are chosen here, for
				// the printer just chosen.
				objDocument.DefaultPageSettings.PrinterSettings = objDocument.PrinterSettings;
				using (PageSetupDialog objDialog = new PageSetupDialog())
				{
					objDialog.Document = objDocument;
					if (objDialog.ShowDialog() != DialogResult.OK)
					{
						return objSettings;
					}
				}
				PageSettings objChosen = objDocument.DefaultPageSettings;
				TurnLandscapePaper(objDocument);
				objDocument.Print();
				return objChosen;
			}
		}

		/// <summary>
		/// Mono draws a landscape page on a preview page of the paper's upright size, and hands
		/// CUPS a page already turned while asking it to turn the page as well, so pages come out
		/// cut or sideways. Under Mono a landscape page is printed as an upright page of paper
		/// turned on its side, with the same margins.
		/// </summary>
		private static void TurnLandscapePaper(PrintDocument objDocument)
		{
			PageSettings objSettings = objDocument.DefaultPageSettings;
			if (Type.GetType("Mono.Runtime") != null && objSettings.Landscape)
			{
				PageSettings objTurned = (PageSettings)objSettings.Clone();
				objTurned.Landscape = false;
				objTurned.PaperSize = new PaperSize(objSettings.PaperSize.PaperName, objSettings.PaperSize.Height, objSettings.PaperSize.Width);
				objDocument.DefaultPageSettings = objTurned;
			}
		}

		private void BeginPrint(object sender, PrintEventArgs e)
		{
			StartItemIndex = 0;
			CurrentPage = 0;
			m_iNumPages = -1;
			m_objJobFont = m_objReportFont;
		}

		private void PrintPage(object sender, PrintPageEventArgs e)
		{
			PrinterSettings objPrinter = ((PrintDocument)sender).PrinterSettings;
			bool bRange = objPrinter.PrintRange == PrintRange.SomePages;
			if (Type.GetType("Mono.Runtime") != null && !((PrintDocument)sender).PrintController.IsPreview)
			{
				// Mono's printer page is in points, and its text ignores the page unit: a page
				// unit of points scaled to hundredths of an inch puts text and lines where a
				// preview page (a bitmap of hundredths of an inch) puts them.
				e.Graphics.ResetTransform();
				e.Graphics.PageUnit = GraphicsUnit.Point;
				e.Graphics.ScaleTransform(0.72f, 0.72f);
			}
			PrintBounds = e.MarginBounds;
			if (m_iNumPages < 0)
			{
				PageSetupEventArgs objSetup = new PageSetupEventArgs
				{
					Graphics = e.Graphics,
					Bounds = Rectangle.FromLTRB(e.MarginBounds.Left, e.MarginBounds.Top + TitleHeight(e.Graphics), e.MarginBounds.Right, e.MarginBounds.Bottom - FooterHeight()),
					NumPages = 0
				};
				PageSetupEvent?.Invoke(this, ref objSetup);
				m_iNumPages = Math.Max(1, objSetup.NumPages);
				m_rcReport = objSetup.Bounds;
				// Pages before the range are laid out with nothing drawn, so the forms' item
				// index moves on to the first page printed.
				GraphicsState objState = e.Graphics.Save();
				e.Graphics.SetClip(Rectangle.Empty);
				while (bRange && CurrentPage + 1 < objPrinter.FromPage && CurrentPage + 1 < m_iNumPages)
				{
					CurrentPage++;
					RaisePrintReport(e.Graphics, true);
				}
				e.Graphics.Restore(objState);
			}
			CurrentPage++;
			DrawPageFrame(e.Graphics, e.MarginBounds);
			RaisePrintReport(e.Graphics, false);
			int iLastPage = bRange ? Math.Min(objPrinter.ToPage, m_iNumPages) : m_iNumPages;
			e.HasMorePages = CurrentPage < iLastPage;
		}

		private void RaisePrintReport(Graphics objGraphics, bool bMeasureOnly)
		{
			PrintReportEvent?.Invoke(this, new PrintReportEventArgs { Graphics = objGraphics, Bounds = m_rcReport, MeasureOnly = bMeasureOnly });
		}

		/// <summary>The title's lines and a gap of one line below them.</summary>
		private int TitleHeight(Graphics objGraphics)
		{
			return (int)Math.Ceiling(objGraphics.MeasureString(Title ?? "", HeaderFont).Height) + HeaderFont.Height;
		}

		/// <summary>A gap of one line, the rule and the footer line, in the job's starting font.</summary>
		private int FooterHeight()
		{
			return m_objReportFont.Height * 2;
		}

		private void DrawPageFrame(Graphics objGraphics, Rectangle rcMargins)
		{
			StringFormat objCentre = new StringFormat { Alignment = StringAlignment.Center };
			objGraphics.DrawString(Title ?? "", HeaderFont, PrintBrush, new RectangleF(rcMargins.Left, rcMargins.Top, rcMargins.Width, TitleHeight(objGraphics)), objCentre);
			int iFooterTop = rcMargins.Bottom - m_objReportFont.Height;
			objGraphics.DrawLine(PrintLine, rcMargins.Left, iFooterTop - 4, rcMargins.Right, iFooterTop - 4);
			StringFormat objFooter = new StringFormat();
			objFooter.SetTabStops(0, new float[] { 120 });
			objGraphics.DrawString(FooterLeftText ?? "", m_objReportFont, PrintBrush, rcMargins.Left, iFooterTop, objFooter);
			string strPage = string.Format("Page {0} of {1}", CurrentPage, m_iNumPages);
			objGraphics.DrawString(strPage, m_objReportFont, PrintBrush, new RectangleF(rcMargins.Left, iFooterTop, rcMargins.Width, m_objReportFont.Height), new StringFormat { Alignment = StringAlignment.Far });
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
				// The printer's own paper of that name and size, else a custom one.
				string[] arPaper = strPaper.Split(',');
				PaperSize objPaper = new PaperSize(arPaper[0], int.Parse(arPaper[1]), int.Parse(arPaper[2]));
				foreach (PaperSize objKnown in objSettings.PrinterSettings.PaperSizes)
				{
					if (objKnown.PaperName == objPaper.PaperName && objKnown.Width == objPaper.Width && objKnown.Height == objPaper.Height)
					{
						objPaper = objKnown;
					}
				}
				objSettings.PaperSize = objPaper;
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
