/*
 * Builds a table of logged readings for the selected logging functions and shows it in a read-only
 * grid, with a legend list giving each function's minimum, maximum and mean. The table has one
 * time column and one text column per logging function, with rows at fixed reading-interval steps
 * from the report's MinDate to MaxDate. Printing goes through PrintHelpers: Print or PrintPreview
 * first sets the column count, the page setup handler then resets the cached widths and counts the
 * pages, and each page event draws the numbered legend on the first page and blocks of 12 readings
 * below it. PrintHelpers.StartItemIndex carries the reading position from one page to the next.
 * The toolbar copy button puts the whole table on the clipboard as tab-delimited text.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.CommonLib;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	/// <summary>
	/// Summary description for LoggedDataReportForm.
	/// </summary>
	public class LoggedDataReportForm : System.Windows.Forms.Form, DalleRex.PlugIn.IPlugInForm, DalleRex.PlugIn.IPlugInFormPrinting
    {
		#region Memeber Variables

		/// <summary>
		/// Time column first (index 0), then one string column per logging function in ReportInfo
		/// order; both the grid and the printout read from it.
		/// </summary>
		private System.Data.DataTable			m_DataTable;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		private System.Windows.Forms.ListView lsvReportLegend;
		private System.Windows.Forms.DataGridView dgReport;
		private System.ComponentModel.IContainer components;
		private static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", System.Reflection.Assembly.GetExecutingAssembly());

		private IPlugBI                 m_objSourcePlugIn;
		private PrintHelpers			m_objPrintHelpers = new PrintHelpers("");
		/// <summary>
		/// Number of table columns printed, including the time column; Print and PrintPreview set
		/// it to the full count, and GetBlockWidth lowers it when the columns do not fit across the
		/// page.
		/// </summary>
		private int						m_iNumColumnsOnPrintout = -1;
		private PageSettings			m_objPageSettings;
		private ConfigFile				m_objConfigFile = new ConfigFile();

		/// <summary>
		/// Each printed block holds this many consecutive rows, so blocks and pages are counted in
		/// steps of 12.
		/// </summary>
		private const int				NUM_READINGS_PER_BLOCK = 12;
		private const int				BLOCK_GAP_X = 20;
		private const int				BLOCK_GAP_Y = 10;
		/// <summary>
		/// Printed width of each column; null makes GetBlockWidth rebuild the array at the current
		/// column count.
		/// </summary>
		private int[]					m_arColumnWidths = null;
		/// <summary>
		/// Legend text for data column i is held at index i - 1, matching the column numbers
		/// printed in block headers.
		/// </summary>
		private string[]				m_arColumns = null;
		private PWToolBar				m_objToolBar;
		private ToolStripButton			m_btnCopy;
		/// <summary>
		/// Set back to true by the page setup handler so that only the first page printed gets the
		/// legend.
		/// </summary>
		private bool					m_bFirstPage = true;

		#endregion
		#region Constructor and Dispose

		public LoggedDataReportForm(string siteName, DalleRex.PlugIn.IPlugBI objSourcePlugIn, LoggedDataReport.ReportInfo objReportInfo)
		{
            try
            {
                m_objSourcePlugIn = objSourcePlugIn;

                InitializeComponent();

                // The print title has two lines, the site name and then the localized report name.
                m_objPrintHelpers.Title = siteName + "\r\n" + resourceManager.GetString("srLoggedDataReport");
                dgReport.ReadOnly = true;
                dgReport.BackgroundColor = this.BackColor;

                // Fills m_DataTable, the legend list and m_arColumns, and binds the table to the
                // grid.
                PopulateReportList(objReportInfo);

                m_objPrintHelpers.AllowSomePagesPrint = true;
                m_objPrintHelpers.ReportFont = new Font("Arial", 11);
                m_objPrintHelpers.PageSetupEvent += new PrintHelpers.PageSetupEventHandler(m_objPrintHelpers_PageSetupEvent);
                m_objPrintHelpers.PrintReportEvent += new PrintHelpers.PrintReportEventHandler(m_objPrintHelpers_PrintReport);
            }
            catch (System.Exception e)
            {
                // Any failure is only reported; the form is still created, possibly with a partly
                // filled table.
                ModelessMessageBox.Show(e.Message);
            }
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion
		#region Windows Forms Designer generated code

		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoggedDataReportForm));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lsvReportLegend = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.dgReport = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgReport)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            // 
            // lsvReportLegend
            // 
            resources.ApplyResources(this.lsvReportLegend, "lsvReportLegend");
            this.lsvReportLegend.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8});
            this.lsvReportLegend.GridLines = true;
            this.lsvReportLegend.Name = "lsvReportLegend";
            this.lsvReportLegend.SmallImageList = this.imageList1;
            this.lsvReportLegend.UseCompatibleStateImageBehavior = false;
            this.lsvReportLegend.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // columnHeader6
            // 
            resources.ApplyResources(this.columnHeader6, "columnHeader6");
            // 
            // columnHeader7
            // 
            resources.ApplyResources(this.columnHeader7, "columnHeader7");
            // 
            // columnHeader8
            // 
            resources.ApplyResources(this.columnHeader8, "columnHeader8");
            // 
            // dgReport
            // 
            this.dgReport.AllowUserToAddRows = false;
            this.dgReport.AllowUserToDeleteRows = false;
            this.dgReport.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgReport, "dgReport");
            this.dgReport.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgReport.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgReport.Name = "dgReport";
            this.dgReport.ReadOnly = true;
            this.dgReport.RowHeadersVisible = false;
            this.dgReport.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dgReport.RowTemplate.ReadOnly = true;
            this.dgReport.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dgReport.ShowEditingIcon = false;
            // 
            // LoggedDataReportForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.dgReport);
            this.Controls.Add(this.lsvReportLegend);
            this.Name = "LoggedDataReportForm";
            this.Load += new System.EventHandler(this.LoggedDataReportForm_Load);
            this.Resize += new System.EventHandler(this.LoggedDataReportForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dgReport)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
		#region Interface Properties and Methods

		IPlugBI IPlugInForm.SourcePlugIn
		{
			get
			{
				return m_objSourcePlugIn;
			}
		}

		bool IPlugInForm.CloseAfterCreate
		{
			get
			{
				return false;
			}
		}

		bool IPlugInFormPrinting.EnableFilePrint
		{
			get
			{
				return true;
			}
		}

		bool IPlugInFormPrinting.EnableFilePrintPreview
		{
			get
			{
				return true;
			}
		}

		void IPlugInFormPrinting.Print()
		{
			// Starts every print from the table's full column count, so a reduction made by
			// GetBlockWidth on a narrower page does not carry over.
			m_iNumColumnsOnPrintout = this.m_DataTable.Columns.Count;

			((IPlugInFormPrinting)this).PrinterSettings = m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, false, this.Icon);
		}

		void IPlugInFormPrinting.PrintPreview()
		{
			m_iNumColumnsOnPrintout = this.m_DataTable.Columns.Count;

			m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, true, this.Icon);
		}

		System.Drawing.Printing.PageSettings IPlugInFormPrinting.PrinterSettings
		{
			get
			{
				// Each read reloads the page settings saved under the "LoggedDataReport" key into
				// m_objPageSettings.
				PrintHelpers.LoadPrinterConfig("LoggedDataReport", ref m_objPageSettings);
				return m_objPageSettings;
			}
			set
			{
				m_objPageSettings = value;
				PrintHelpers.SavePrinterConfig("LoggedDataReport", ref m_objPageSettings);
			}
		}

        PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get
			{
				return null;
			}
		}

		PWToolBar[] IPlugInForm.ToolBars
		{
			get
			{
				// The toolbar and its copy button are created on first request; later calls return
				// the same instance.
				if (m_objToolBar == null)
				{
					m_objToolBar = new PWToolBar();
					m_btnCopy = new ToolStripButton();
					m_objToolBar.Items.AddRange(new ToolStripButton[] { m_btnCopy });
					m_objToolBar.Dock = DockStyle.Top;
					m_objToolBar.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
					m_objToolBar.ImageList = imageList1;
					m_objToolBar.Location = new System.Drawing.Point(0, 0);
					m_objToolBar.Name = "tlbrLoggedDataReport";
					m_objToolBar.Size = new System.Drawing.Size(0, 30);
					m_objToolBar.TabIndex = 1;
					m_objToolBar.ItemClicked += new ToolStripItemClickedEventHandler(this.ToolStripButtonClick);

					// Index 1 of imageList1 is the copy icon; index 0 is the icon shown on legend
					// rows.
					m_btnCopy.ImageIndex = 1;
					m_btnCopy.ToolTipText = resourceManager.GetString("srCopy");
				}
				return new PWToolBar[] { m_objToolBar };
			}
		}

		PWTabPage[] IPlugInForm.PropertyPages
		{
			get
			{
				return null;
			}
		}

		void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		#endregion
		#region Event Handlers

		private void m_objPrintHelpers_PageSetupEvent(object sender, ref PrintHelpers.PageSetupEventArgs e)
		{
			// Clearing the widths and the first-page flag here lets a new print run measure again
			// and draw the legend once more.
			m_arColumnWidths = null;
			m_bFirstPage = true;
			// Page count depends on the column widths, so this may also lower
			// m_iNumColumnsOnPrintout and show the too-many-channels warning.
			e.NumPages = GetNumberOfPages(e.Graphics, e.Bounds);
		}

		private void m_objPrintHelpers_PrintReport(object sender, PrintHelpers.PrintReportEventArgs e)
		{
			Rectangle rcBounds = e.Bounds;

			if(m_bFirstPage)
			{
				// The legend sits at the bottom of the page, so the table keeps the upper area
				// with the legend height removed.
				rcBounds.Height = rcBounds.Height - DrawLegend(e.Graphics, e.Bounds, false);

				m_bFirstPage = false;
			}

			// DrawReportTable advances StartItemIndex even when only measuring, which keeps page
			// positions in step.
			DrawReportTable(e.Graphics, rcBounds, e.MeasureOnly);
		}

		#endregion
		#region Private Methods

		private int GetBlockHeight()
		{
			// One header row, 12 text rows and a vertical gap; the gap is the space left below
			// each block.
			return (m_objPrintHelpers.GetTableRowHeight() + m_objPrintHelpers.ReportFont.Height * NUM_READINGS_PER_BLOCK + BLOCK_GAP_Y);
		}

		private int GetBlockWidth(Graphics objGraphics, Rectangle rcBounds)
		{
			bool bShowWarning = true;
			int iWidth;

			do
			{
				// The array is created only when null, so widths stay sized to the column count in
				// force when it was built.
				if (m_arColumnWidths == null)
				{
					m_arColumnWidths = new int[m_iNumColumnsOnPrintout];
				}

				// Every column is sized to fit this one sample string, so all printed columns are
				// equally wide.
				string strTestString = "21/10/2006--"; // The biggest date we should need

				iWidth = m_arColumnWidths[0] = (int)objGraphics.MeasureString(strTestString, m_objPrintHelpers.ReportFont).Width;

				for (int i = 1; i < m_arColumnWidths.Length; i++)
				{
					m_arColumnWidths[i] = (int)objGraphics.MeasureString(strTestString, m_objPrintHelpers.ReportFont).Width;
					iWidth += m_arColumnWidths[i];
				}

				// Example: page width 700, each column 100 and 8 columns gives 800 + 20 > 700, so
				// try 7 (720, still too wide), then 6 (620), which fits and returns 620.
				if (iWidth + BLOCK_GAP_X > rcBounds.Width)
				{
					m_arColumnWidths = null;
					m_iNumColumnsOnPrintout--;
					// The warning is shown at most once per call even when several columns are
					// dropped.
					if (bShowWarning)
					{
						ModelessMessageBox.Show(this, resourceManager.GetString("srTooManyChannelsToPrint"), resourceManager.GetString("srWarning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						bShowWarning = false;
					}
				}
			} while (iWidth + BLOCK_GAP_X > rcBounds.Width);

			// The returned width includes one horizontal gap, so block positions can step by this
			// value.
			return iWidth + BLOCK_GAP_X;
		}

		private int GetBlocksPerPage(Graphics objGraphics, Rectangle rcBounds, bool bIncludeLegend)
		{
			// The last block on a line needs no trailing gap, hence the added gap; e.g. width 1300
			// and block width 620 give 1320 / 620 = 2 blocks.
			int iNumBlocksPerLine = (rcBounds.Width + BLOCK_GAP_X) / GetBlockWidth(objGraphics, rcBounds);

			int iPageHeight = rcBounds.Height;
			if (bIncludeLegend)
			{
				// Only measures; the legend height comes from the column count, so the text is not
				// drawn here.
				iPageHeight = iPageHeight - DrawLegend(objGraphics, rcBounds, true);
			}

			int iBlockHeight = GetBlockHeight();

			// Same trick as the width: the last block row needs no gap below it.
			int iNumBlocksPerColumn = (iPageHeight + BLOCK_GAP_Y) / iBlockHeight;

			return iNumBlocksPerLine * iNumBlocksPerColumn;
		}

		private int GetNumberOfPages(Graphics objGraphics, Rectangle rcBounds)
		{
			// The first page holds fewer readings because the legend takes part of it. For
			// example, with 48 readings on page one, 72 on later pages and 200 rows: 1 + (152 / 72
			// rounded up = 3) = 4 pages.
			int iNumReadingsOnFirstPage = GetBlocksPerPage(objGraphics, rcBounds, true) * NUM_READINGS_PER_BLOCK ;
			int iNumPages = 1;
			// An empty table, or one that fits on the first page, gives a single page.
			if (m_DataTable.Rows.Count > iNumReadingsOnFirstPage)
			{
				int iNumReadingsPerPage = GetBlocksPerPage(objGraphics, rcBounds, false) * NUM_READINGS_PER_BLOCK;

				// Adding iNumReadingsPerPage - 1 before the integer division rounds the remaining
				// page count up.
				iNumPages = iNumPages + ((m_DataTable.Rows.Count - iNumReadingsOnFirstPage + iNumReadingsPerPage - 1) / iNumReadingsPerPage);
			}
			return iNumPages;
		}

		private string ConvertDoubleWithNoMoreThanXDecimalPlaces(double dValue, int iDecimalPlaces)
		{
            // The "F" format always gives exactly iDecimalPlaces digits after the point, e.g. 2.5
            // with 3 gives "2.500".
            return dValue.ToString("F" + iDecimalPlaces.ToString());
		}


		/// <summary>
		/// Draws a block of up to NUM_READINGS_PER_BLOCK readings: the time column and one column per logging function
		/// </summary>
		private void DrawBlock(Graphics objGraphics, Rectangle rcBounds, int iStartItem) 
		{
			LanguageConversion objLanguageConversion = new LanguageConversion();

			// A start index past the last row draws nothing, leaving an empty slot on the last
			// page.
			if (iStartItem < m_DataTable.Rows.Count)
			{
				objGraphics.DrawRectangle(m_objPrintHelpers.PrintLine, rcBounds);

				// Draw header line
				Rectangle r = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, m_objPrintHelpers.GetTableRowHeight());
				objGraphics.DrawLine(m_objPrintHelpers.PrintLine, rcBounds.Left, r.Bottom, rcBounds.Right, r.Bottom);
				
				// Draw headers
				StringFormat fmt = new StringFormat();
				fmt.LineAlignment = StringAlignment.Center;
				string txt = "";

				// The block header shows the date of the block's first row only; the rows below
				// show times.
				DateTime objDateTime = DateTime.Parse(m_DataTable.Rows[iStartItem][0].ToString());
				objGraphics.DrawString(objDateTime.ToShortDateString(), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, r, fmt);

				fmt.Alignment = StringAlignment.Center;
				// Data columns are numbered from 1 in the header, matching the "i - description"
				// lines in the legend.
				for (int i = 1; i < m_iNumColumnsOnPrintout; i++) 
				{
					// Each column's left edge is the previous column's left plus its width,
					// starting from the time column at the block's left.
					r.X = r.X + m_arColumnWidths[i - 1];
					r.Width = m_arColumnWidths[i];

					objGraphics.DrawString(i.ToString(), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, r, fmt);
					// A vertical rule is drawn at each data column's left edge through the whole
					// block height.
					objGraphics.DrawLine(m_objPrintHelpers.PrintLine, r.Left, rcBounds.Top, r.Left, rcBounds.Bottom);
				}

				fmt.LineAlignment = StringAlignment.Near;
				// Draw data
				for (int iLine = 0; iLine < NUM_READINGS_PER_BLOCK; iLine++) 
				{
					r = new Rectangle(
						rcBounds.Left, rcBounds.Top + m_objPrintHelpers.GetTableRowHeight() + m_objPrintHelpers.ReportFont.Height * iLine, m_arColumnWidths[0], m_objPrintHelpers.ReportFont.Height);
					// A block at the end of the table can hold fewer than 12 rows; drawing stops
					// at the last row.
					if (iStartItem + iLine >= m_DataTable.Rows.Count)
					{
						break;
					}

					objDateTime = DateTime.Parse(m_DataTable.Rows[iStartItem + iLine][0].ToString() );
					fmt.Alignment = StringAlignment.Near;
					// Times are left-aligned with a leading space; the values that follow are
					// right-aligned in their columns.
					objGraphics.DrawString(" " + objDateTime.ToLongTimeString(), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, r, fmt);

					fmt.Alignment = StringAlignment.Far;
					for (int i = 1; i < m_iNumColumnsOnPrintout; i++)
					{
						r.X = r.X + m_arColumnWidths[i - 1];
						r.Width = m_arColumnWidths[i];

						txt = m_DataTable.Rows[iStartItem+iLine][i].ToString();
						// Empty cells, such as steps before a function's first reading, are left
						// blank.
						if (txt.Length > 0)
						{
							objGraphics.DrawString(txt, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, r, fmt);
						}
					}

				}
			}
		}

		private void DrawReportTable(Graphics objGraphics, Rectangle rcBounds, bool bMeasureOnly)
		{
			// Set:
			//    Blocks Per Line, Lines Per Page and Blocks Per Page
            int iBlockWidth = this.GetBlockWidth(objGraphics, rcBounds);
            int iBlockHeight = this.GetBlockHeight();
			// Lines and blocks per page use the same gap rule as GetBlocksPerPage.
			int iBlocksPerLine = (rcBounds.Width + BLOCK_GAP_X) / iBlockWidth;			
			int iLinesPerPage = (rcBounds.Height + BLOCK_GAP_Y) / iBlockHeight;

            // This value is a count of readings per page. On page one rcBounds already leaves
            // room for the legend.
            int iNumReadingsPerPage = GetBlocksPerPage(objGraphics, rcBounds, false) * NUM_READINGS_PER_BLOCK;

			// The first reading on the current page is the first one the pages before it left.
			// For example, page 3 after pages of 48 and 72 readings starts at 120.
			int iCurrentItemIndex = m_objPrintHelpers.StartItemIndex;

			// Paginate Blocks
			Point pointAdjust = new Point((rcBounds.Width + BLOCK_GAP_X - iBlockWidth * iBlocksPerLine) / 2, (rcBounds.Height + BLOCK_GAP_Y -
				iBlockHeight * iLinesPerPage) / 2 ); 

			// Blocks are filled left to right across a line, then line by line down the page.
			for (int i = 0; i < iLinesPerPage; i++)
			{
				for (int j = 0; j < iBlocksPerLine; j++)
				{
					Rectangle rcCurrentBlockBounds = new Rectangle(
						pointAdjust.X + rcBounds.Left + iBlockWidth * j,
						pointAdjust.Y + rcBounds.Top + iBlockHeight * i,
						iBlockWidth - BLOCK_GAP_X,
						iBlockHeight - BLOCK_GAP_Y);

					// In measure-only mode the loops still run so iCurrentItemIndex and
					// StartItemIndex advance as for a printed page.
					if (!bMeasureOnly)
					{
						DrawBlock(objGraphics, rcCurrentBlockBounds, iCurrentItemIndex);
					}

					iCurrentItemIndex += NUM_READINGS_PER_BLOCK;
				}
			}

			// The next page event starts from here, so each page must move the index by exactly
			// the readings it holds.
			m_objPrintHelpers.StartItemIndex += iNumReadingsPerPage;
		}

		private int DrawLegend(Graphics objGraphics, Rectangle rcBounds, bool bMeasureOnly)
		{
			// The legend box sits at the bottom of the bounds and is one header-font line high per
			// printed column, one line more than the entries drawn.
			Rectangle rcLegend = new Rectangle(rcBounds.Left, rcBounds.Bottom - (m_objPrintHelpers.HeaderFont.Height * m_iNumColumnsOnPrintout),
				rcBounds.Width, m_objPrintHelpers.HeaderFont.Height * m_iNumColumnsOnPrintout);

			int iTop = rcLegend.Y;
			// Only the printed data columns are listed, so dropped columns also drop out of the
			// legend.
			for (int i = 1; i <= m_iNumColumnsOnPrintout - 1; i++) // Print table column headings by looping through to the last column index and printing the corresponding column heading index by one.
			{
				if (!bMeasureOnly)
				{
					objGraphics.DrawString(string.Format("{0} - {1}", i, m_arColumns[i - 1]), m_objPrintHelpers.HeaderFont, m_objPrintHelpers.PrintBrush, m_objPrintHelpers.PrintBounds.Left, iTop);
				}
				iTop = iTop + m_objPrintHelpers.HeaderFont.Height;
			}

			// The height is returned in both modes, so callers can subtract it without drawing.
			return rcLegend.Height;
		}

		/// <summary>
		/// This method gets the site name of the logging function and if there is more than one logging function
		/// for this site name then it retuns the suffix (n) to distinguish between them.
		/// </summary>
		private string GetLoggingFunctionSuffix (LoggingFunction objLoggingFunction, LoggedDataReport.ReportInfo objReportInfo)
		{
			// iIndex becomes the 1-based position of this function among those sharing its site
			// name; the iIndex == 0 test keeps the first match.
			int iIndex = 0;
			int iIndexTotal = 0;
			foreach (LoggingFunction objTempLoggingFunction in objReportInfo.LoggingFunctions)
			{
				if (objTempLoggingFunction.SiteName == objLoggingFunction.SiteName)
				{
					iIndexTotal = iIndexTotal + 1;
					if (objTempLoggingFunction == objLoggingFunction && iIndex == 0)
					{
						iIndex = iIndexTotal;
					}
				}
			}
			// Example: three functions at one site, this one the second, gives " (2)"; a site with
			// a single function gets no suffix.
			if (iIndexTotal <= 1)
			{
				return "";
			}
			return string.Format(" ({0})", iIndex);
		}

		/// <summary>
		/// This method adjusts the column widths to fit the content.  If only visible columns are checked
		/// the checks are ended after we find an item not displayed in the view (View=Details only).
		/// the methods returns the total width of the list including any extra space for a vertical scrollbar.
		/// </summary>
		private int AdjustColumnWidths(ListView objListView, bool bOnlyCheckVisibleItems)
		{
			int iTotalWidth = 0;
			for (int i = 0; i < objListView.Columns.Count; i++)
			{
				// Each column starts at the width of its header text and widens to the longest
				// label checked below.
				int iMaxSize = (int)objListView.CreateGraphics().MeasureString(objListView.Columns[i].Text, objListView.Font).Width;
				for (int j = objListView.TopItem.Index; j < objListView.Items.Count; j++)
				{
					// Only rows whose label lies inside the list's bounds are measured; with
					// bOnlyCheckVisibleItems the scan stops at the first row outside.
					if (objListView.Bounds.Contains(objListView.Items[j].GetBounds(ItemBoundsPortion.Label)))
					{
						ListViewItem.ListViewSubItem objListViewSubItem = objListView.Items[j].SubItems[i];
						if (objListViewSubItem != null)
						{
							iMaxSize = Math.Max(iMaxSize, (int)objListView.CreateGraphics().MeasureString(objListViewSubItem.Text, objListView.Font).Width);
						}
					}
					else if (bOnlyCheckVisibleItems)
					{
						break;
					}
				}

				// Add in a space for the small image if it's set.
				if (i == 0 && objListView.SmallImageList != null)
				{
					iMaxSize = iMaxSize + BLOCK_GAP_X;
				}
                // A "9 " width is added as padding to every column.
                objListView.Columns[i].Width = iMaxSize + (int)objListView.CreateGraphics().MeasureString("9 ", objListView.Font).Width;
				iTotalWidth = iTotalWidth + objListView.Columns[i].Width;
			}
			return iTotalWidth;
		}

		private void AdjustColumnWidths(DataGridView dg)
		{
			System.Drawing.Graphics g = this.CreateGraphics();
			if (g == null)
			{
				return;
			}

			// Make sure we have enough room to show all records
			// even the biggest possible date - with a few pixels left
			// to spare for the double click to adjust
			int iBiggestWidth = (int)g.MeasureString(DateTime.Now.ToString(), dg.Font).Width + 30;
			DataGridTableStyle tableColStyle = new DataGridTableStyle();
			tableColStyle.MappingName = m_DataTable.TableName;
			tableColStyle.GridColumnStyles[0].Width = iBiggestWidth;
			for (int i = 1; i < m_DataTable.Columns.Count; i++)
			{
				System.Data.DataColumn col = m_DataTable.Columns[i];
				iBiggestWidth = (int)g.MeasureString(col.ColumnName, dg.Font).Width + 30;
				tableColStyle.GridColumnStyles[i].Width = iBiggestWidth;
			}
			tableColStyle.RowHeaderWidth = 5;
		}

		private void AddLoggingFunctionToLegend(LoggingFunction objLoggingFunction, string strLoggingFunctionSuffix, LoggedDataReport.ReportInfo objReportInfo)
		{
			double dMinValue = double.MaxValue;
			double dMaxValue = double.MinValue;
			double dTotalValue = 0;

			double dMeanValue = 0;

			double dValue;
			int iReadingsCount = 0;

			DateTime objReadingTime;
			DataUnitsType objUnits = null;

			// Logged readings use the function's default units; other reading types use the units
			// set on the function.
			if (objLoggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Logged)
			{
				objUnits = new DataUnitsType(DataUnitsType.GetDefaultUnits(objLoggingFunction));
			}
			else
			{
				objUnits = objLoggingFunction.DataUnits;
			}
			// Statistics are gathered only if a first reading exists and is no later than MaxDate.
			if (objLoggingFunction.GetFirstReading(out dValue, out objReadingTime, objReportInfo.MinDate, objUnits, true, true) && objReadingTime <= objReportInfo.MaxDate)
			{
				bool bDoMove = true;

				do
				{
					// No-value readings, and steps where bDoMove is false, are left out of min,
					// max, total and count.
					if (bDoMove && !LoggingFunction.IsNoValueReading(dValue))
					{
						dMinValue = Math.Min(dMinValue, dValue);
						dMaxValue = Math.Max(dMaxValue, dValue);
						dTotalValue = dTotalValue + dValue;
						iReadingsCount++;
					}

				} while (objLoggingFunction.GetNextReading(out dValue, out objReadingTime, objReportInfo.MaxDate, ref bDoMove));
			}

			if (iReadingsCount > 0)
			{
				dMeanValue = dTotalValue / iReadingsCount;
			}
			else
			{
				// With no usable readings, min, max and mean all show as 0.000 rather than the
				// extreme start values.
				dMaxValue = dMinValue = 0;
			}

			ListViewItem objListViewItem = lsvReportLegend.Items.Add(new ListViewItem(objLoggingFunction.SiteName + strLoggingFunctionSuffix));
			objListViewItem.ImageIndex = 0;
			objListViewItem.StateImageIndex = 0;
			// The description column shows reading type, name and units, e.g. "Logged Flow (l/s)"
			// style text.
			objListViewItem.SubItems.Add(string.Format("{0} {1} ({2})", objLoggingFunction.ReadingsType, objLoggingFunction.Name, objUnits));
			objListViewItem.SubItems.Add(dMinValue.ToString("F3"));
			objListViewItem.SubItems.Add(dMaxValue.ToString("F3"));
			objListViewItem.SubItems.Add(dMeanValue.ToString("F3"));
		}

		private void PopulateReportList(LoggedDataReport.ReportInfo objReportInfo)
		{
			m_DataTable = new System.Data.DataTable("Data");
			lsvReportLegend.Items.Clear();

			if (objReportInfo.LoggingFunctions.Count > 0)
			{
				DataColumn colTime = new DataColumn(resourceManager.GetString("srTime"), typeof(DateTime));
				m_DataTable.Columns.Add(colTime);

				// Legend texts are collected here for the printout; the grid columns get shorter
				// site-based names.
				m_arColumns = new string[objReportInfo.LoggingFunctions.Count];
				int iColumnIndex = 0;
				foreach (LoggingFunction objLoggingFunction in objReportInfo.LoggingFunctions)
				{
					DataColumn col = m_DataTable.Columns.Add("", typeof(string));
					DataUnitsType objUnits = null;
					if (objLoggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Logged)
					{
						objUnits = new DataUnitsType(DataUnitsType.GetDefaultUnits(objLoggingFunction));
					}
					else
					{
						objUnits = objLoggingFunction.DataUnits;
					}
					m_arColumns[iColumnIndex] = string.Format("{0} {1}({2})", objLoggingFunction.SiteName, objLoggingFunction.FullDescription, objUnits.ToString());

					// The suffix keeps column names apart when several functions share a site
					// name.
					string strLoggingFunctionSuffix = GetLoggingFunctionSuffix(objLoggingFunction, objReportInfo);
					col.ColumnName = objLoggingFunction.SiteName + strLoggingFunctionSuffix;

					// Add this logging function to the legend
					AddLoggingFunctionToLegend(objLoggingFunction, strLoggingFunctionSuffix, objReportInfo);

					iColumnIndex++;
				}

				// Fill from start to end in report interval steps
				int iMaxRows = (int)((objReportInfo.MaxDate - objReportInfo.MinDate).TotalMilliseconds / objReportInfo.ReadingInterval.GetTimeSpan().TotalMilliseconds) + 1;

				// Rows are keyed by step time in ticks so every function writes into the same row
				// for the same time; whichever function first reaches a step creates its row.
				Hashtable objRowTable = new Hashtable();
				int iCurrentColumn = 1;
				foreach (LoggingFunction objLoggingFunction in objReportInfo.LoggingFunctions)
				{
					double dValue;

					DateTime objReadingTime = objReportInfo.MinDate;
					DateTime objStepTime = objReadingTime;

					DataUnitsType objUnits = null;
					if (objLoggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Logged)
					{
						objUnits = new DataUnitsType(DataUnitsType.GetDefaultUnits(objLoggingFunction));
					}
					else
					{
						objUnits = objLoggingFunction.DataUnits;
					}

                    bool isFilledReading;
                    // A function with no first reading adds no rows and leaves its column empty.
                    if (objLoggingFunction.GetFirstReading(out dValue, out objReadingTime, objReportInfo.MinDate, objUnits, true, true, out isFilledReading))
				    {
					    bool bDoMove = true;

					    for (int iRowIndex = 0; iRowIndex < iMaxRows; iRowIndex++)
					    {
						    DataRow dataRow = objRowTable[objStepTime.Ticks] as DataRow;
							if (dataRow == null)
							{
								dataRow = m_DataTable.NewRow();
								dataRow[0] = objStepTime;

								m_DataTable.Rows.Add(dataRow);
								objRowTable[objStepTime.Ticks] = dataRow;
							}

							// Set Cell Value
						    string strValue = "";
						    // The cell stays empty until the step time reaches the pending
						    // reading; then that reading is written and the next one fetched, so
						    // each step takes at most one reading.
						    if (objStepTime >= objReadingTime)
						    {
                                // Values too large for a 64-bit integer are treated as no value
                                // and shown blank.
                                if (dValue > (double)Int64.MaxValue)
                                {
                                    dValue = LoggingFunction.NO_VALUE;
                                }
							    strValue = LoggingFunction.IsZeroValue(dValue - (LoggingFunction.NO_VALUE - 1)) ? "" : dValue.ToString("F3");
							    strValue = LoggingFunction.IsNoValueReading(dValue) ? "" : dValue.ToString("F3");

                                // Filled readings get a localized marker after the value.
                                if (isFilledReading)
                                {
                                    strValue = strValue + " (" + resourceManager.GetString("srFilled") + ")";
                                }

							    // Move to next reading for this logging function
                                objLoggingFunction.GetNextReading(out dValue, out objReadingTime, objReportInfo.MaxDate, ref bDoMove, out isFilledReading);
						    }

						    // Keeps the write inside the table when a column index is past the
						    // last column.
						    if (iCurrentColumn < m_DataTable.Columns.Count)
						    {
							    dataRow[iCurrentColumn] = strValue;
						    }

						    // Step One Reading Interval
						    objStepTime = objStepTime.AddMilliseconds(objReportInfo.ReadingInterval.GetTimeSpan().TotalMilliseconds);
					    } // for (int iRowIndex = 0; iRowIndex < iMaxRows; iRowIndex++)
				    } // if (objLoggingFunction.GetFirstReading())

                    iCurrentColumn++;
				}
			}

			dgReport.DataSource = m_DataTable;
		}

		private void ToolStripButtonClick(object sender, ToolStripItemClickedEventArgs e)
		{
			try
			{
			    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				if (e.ClickedItem == this.m_btnCopy)
				{
					// Copy as tab delimited text
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					string strLine = "";
					// First line holds the column names, tab-separated, ending in "\n".
					for (int i = 0; i < m_DataTable.Columns.Count; i++)
					{
						if (i > 0)
						{
							strLine = strLine + "\t";
						}
						strLine = strLine + m_DataTable.Columns[i].ColumnName;
					}
					strLine = strLine + "\n";
					sb.Append(strLine);

					foreach (DataRow row in m_DataTable.Rows)
					{
						strLine = "";
						for (int i = 0; i < row.Table.Columns.Count; i++)
						{
							if (i > 0)
							{
								strLine = strLine + "\t";
							}
							strLine = strLine + row[i].ToString();
						}
						strLine = strLine + "\n";
						sb.Append(strLine);
					}
					System.Windows.Forms.Clipboard.SetDataObject(sb.ToString());
				}
			}
			catch(Exception ex)
			{
				ModelessMessageBox.Show(ex.Message);
			}
			// The cursor is reset after the catch, so it returns to normal even when copying
			// fails.
			Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		private void LoggedDataReportForm_Resize(object sender, EventArgs e)
		{
			this.dgReport.Left = 5;
			this.dgReport.Top = 5;
			// The grid fills the height left above the legend list, with 35 pixels left for
			// borders and margins.
			this.dgReport.Height = this.Height - this.lsvReportLegend.Height - 35;

			this.lsvReportLegend.Left = 5;
			// The legend list is placed directly under the grid.
			this.lsvReportLegend.Top = dgReport.Bottom;

			this.dgReport.Width = this.Width - 15;
			this.lsvReportLegend.Width = this.Width - 15;
		}

		private void LoggedDataReportForm_Load(object sender, EventArgs e)
		{
			// Ensure we have the grid dock/resized to the latest form size
			LoggedDataReportForm_Resize(this, null);
		}

		#endregion
	}
}
