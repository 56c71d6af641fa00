/*
 * Shows an overflow report for one channel as a list with one row per reading interval, giving
 * active time, inactive time and event count, and lets the user print it, preview it or copy it to
 * the clipboard. Choosing an interval in cboTimeInterval rebuilds the list through
 * PopulateReportList. Changing cboActive stores the active-high setting in the channel's event
 * data block, asks the host to save it and rebuilds the list. Printing runs through PrintHelpers:
 * its page-setup event sizes the columns and counts pages, then its print event draws one page per
 * call, starting at PrintHelpers.StartItemIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Printing;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using Valmebex.Utilities;
using Valmebex.Win32;

namespace DalleRex.Reporting
{
	/// <summary>
	/// Plug-in form hosted by the application; the host reads its status bar panels, toolbars and
	/// printer settings through the two interfaces.
	/// </summary>
	public class OverflowReportForm : System.Windows.Forms.Form, IPlugInForm,IPlugInFormPrinting
	{
		private static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly()); 
		/// <summary>
		/// One header row is reserved at the top of every printed page, both when counting rows per
		/// page and when placing rows.
		/// </summary>
		private const int HEADER_ROWS = 1;
		private PWStatusBarPanel m_objStatusBarPanel = null;
		private PWStatusBarProgressBar m_objStatusBarProgressBar = null;
		private PWStatusBarProgressBar.PWStatusBarProgressBarProperties m_objPWStatusBarProgressBarProperties = null;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ListView lsvReport;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ComboBox cboTimeInterval;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ImageList imageList1;

		private PrintHelpers m_objPrintHelpers = new PrintHelpers(resourceManager.GetString("srOverflowReport"));
		private System.ComponentModel.IContainer components;

		private OverflowReport.ReportInfo m_objReportInfo = null;
		private DalleRex.CommonData.EventDataBlock m_objEventDataBlock = null;
		private System.Windows.Forms.ComboBox cboActive;
		private System.Windows.Forms.Label lblSiteName;

		/// <summary>
		/// Stays true until the constructor ends, so that setting cboActive there does not send a
		/// save command or fill the list.
		/// </summary>
		private bool m_bInitialising = true;
		private System.Windows.Forms.Label lblActive;


		private IPlugBI m_objSourcePlugIn = null;
		PageSettings m_objPageSettings = null ;
		PrintColumnInfo [] m_arPrintColumns;
		PWToolBar m_objToolBar;
		ToolStripButton m_btnCopy;
		string m_strChannel="";
		bool m_blnNoData =false;
		TimeSpan m_tsOneDay = new TimeSpan(1,0,0,0);
		/// <summary>
		/// Counts calls to PopulateReportList; each fill keeps its own number and stops once a
		/// newer fill has begun.
		/// </summary>
		int m_iPopulations = 0;

		#region PrintColumnInfo class
		/// <summary>
		/// Column layout used for printing, captured from the list's columns when the form is
		/// built.
		/// </summary>
		private class PrintColumnInfo
		{
			public int Width = 0;
			public readonly string Title = "";
			/// <summary>
			/// Picks the subitem of each row that this column prints.
			/// </summary>
			public int Index = -1;
			public HorizontalAlignment Alignment = HorizontalAlignment.Center;

			public PrintColumnInfo(string strTitle, HorizontalAlignment eAlignment, int iIndex)
			{
				Title = strTitle;
				Alignment = eAlignment;
				Index = iIndex;
			}
		}
		#endregion

		public OverflowReportForm(string siteName, IPlugBI objSourcePlugIn,DalleRex.Reporting.OverflowReport.ReportInfo objReportInfo)
		{
			m_objSourcePlugIn = objSourcePlugIn;
			m_objReportInfo = objReportInfo;

			// The print title takes two lines: the site name, then the localised report name.
			m_objPrintHelpers.Title = String.Format("{0}\r\n{1}", siteName, resourceManager.GetString("srOverflowReport"));
			m_strChannel = objReportInfo.Channel;
			// The block holding this channel's overflow settings; cboActive reads and writes its
			// "activeHigh" entry.
			m_objEventDataBlock = m_objReportInfo.EventData.GetEventDataBlock(EventDataBlockTypes.Overflow,m_strChannel);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			if(objReportInfo.PWObj is PWObject)
			{
				lblSiteName.Text = String.Format("{0} {1}",DataBase.GetAssociatedSite((PWObject)objReportInfo.PWObj).Name,m_strChannel);
			}

			// A missing "activeHigh" entry counts as active high; a present one must be text that
			// bool.Parse accepts.
			bool activeHigh = m_objEventDataBlock.ExtraParameters.ContainsKey("activeHigh")?bool.Parse(m_objEventDataBlock.ExtraParameters["activeHigh"]):true;
			
			// Index 0 means active high and index 1 means active low. Setting it fires
			// cboActive_SelectedIndexChanged, which writes the value back to the block but, while
			// m_bInitialising is true, skips the save and the refill.
			cboActive.SelectedIndex = activeHigh?0:1;

			m_objPrintHelpers.PageSetupEvent += new PrintHelpers.PageSetupEventHandler(m_objPrintHelpers_PageSetupEvent);
			m_objPrintHelpers.PrintReportEvent += new PrintHelpers.PrintReportEventHandler(m_objPrintHelpers_PrintReport);

			// Titles, alignments and subitem indexes come from the columns as laid out now, so
			// reordering columns on screen later does not change the printed order.
			m_arPrintColumns = new PrintColumnInfo[lsvReport.Columns.Count];
			for(int i=0; i<lsvReport.Columns.Count; i++)
			{
				m_arPrintColumns[i] = new PrintColumnInfo(lsvReport.Columns[i].Text, lsvReport.Columns[i].TextAlign, i);
			}

			// The click call below compares against this sorter on column 0; if the comparer
			// reports that column as ascending, the click flips it, so the list starts sorted on
			// the first column in reverse order.
			lsvReport.ListViewItemSorter = new ListViewItemComparer(0, true, true);
			lsvReport_ColumnClick(null, new ColumnClickEventArgs(0));
			m_bInitialising = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region IPlugInForm Members

		
		IPlugBI IPlugInForm.SourcePlugIn
		{
			get { return m_objSourcePlugIn; }
		}

		
		bool IPlugInForm.CloseAfterCreate
		{
			get { return false; }

		}

		
		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get 
			{
				// A new panel and progress bar are made on every read. PopulateReportList writes
				// to the progress bar created here, so the host must read this property before the
				// first interval selection fills the list.
				m_objStatusBarPanel = new PWStatusBarPanel();
				// A temporary status bar supplies the font and graphics used to measure the label;
				// one extra "W" and 4 pixels pad the width.
				using(StatusBar objStatusBar = new StatusBar())
				using(Graphics objGraphics = objStatusBar.CreateGraphics())
					m_objStatusBarPanel.Width = (int)objGraphics.MeasureString("W" + resourceManager.GetString("srReportProgress"), objStatusBar.Font).Width + 4;
				m_objStatusBarProgressBar = new PWStatusBarProgressBar(m_objStatusBarPanel, ref m_objPWStatusBarProgressBarProperties);

				return new PWStatusBarPanel[] { m_objStatusBarPanel };
			}
		}

		
		PWToolBar[] IPlugInForm.ToolBars
		{
			get 
			{
				// The toolbar is built once and returned again on later reads; its single copy
				// button uses image 0 of imageList1.
				if(m_objToolBar == null)
				{			
					m_objToolBar = new PWToolBar();
					m_btnCopy = new ToolStripButton();

					m_objToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[]{m_btnCopy});
					
					m_objToolBar.Dock = DockStyle.Top;
					m_objToolBar.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((Byte) (0)));
					m_objToolBar.ImageList = this.imageList1;
					m_objToolBar.Location = new System.Drawing.Point(0, 0);
					m_objToolBar.Name = "tlbrOverflowReport";
					m_objToolBar.Size = new System.Drawing.Size(0, 30);
					m_objToolBar.TabIndex = 0;

					m_objToolBar.ItemClicked += new ToolStripItemClickedEventHandler(ToolStripButtonClick);
					
					m_btnCopy.ImageIndex = 0;
					m_btnCopy.ToolTipText = resourceManager.GetString("srCopy");			
				}

				return new PWToolBar[] { m_objToolBar };
			}
		}

		
		PWTabPage[] IPlugInForm.PropertyPages
		{
			get { return null; }
		}

		
		void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		#endregion

		#region Printing

		
		bool IPlugInFormPrinting.EnableFilePrint
		{
			get { return true; }
		}

		
		bool IPlugInFormPrinting.EnableFilePrintPreview
		{
			get { return true; }
		}


		
		/// <summary>
		/// The footer shows the active label and the chosen active option, separated by a tab. The
		/// settings returned from printing are stored back through PrinterSettings, which saves
		/// them.
		/// </summary>
		void IPlugInFormPrinting.Print()
		{
			m_objPrintHelpers.FooterLeftText = string.Format("{0}\t{1}",lblActive.Text,this.cboActive.Items[cboActive.SelectedIndex].ToString());
			((IPlugInFormPrinting) this).PrinterSettings = m_objPrintHelpers.PrintReport(((IPlugInFormPrinting) this).PrinterSettings, false, this.Icon);
		}

		
		/// <summary>
		/// Preview sets the same footer but does not store the returned settings.
		/// </summary>
		void IPlugInFormPrinting.PrintPreview()
		{
			m_objPrintHelpers.FooterLeftText = string.Format("{0}\t{1}",lblActive.Text,this.cboActive.Items[cboActive.SelectedIndex].ToString());
			m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, true, this.Icon);
		}

		/// <summary>
		/// Each read reloads the saved page settings under the key "OverflowReport"; each write
		/// saves them under that key.
		/// </summary>
		PageSettings IPlugInFormPrinting.PrinterSettings
		{
			get
			{
				PrintHelpers.LoadPrinterConfig("OverflowReport", ref m_objPageSettings);
				return m_objPageSettings;
			}
			set
			{
				m_objPageSettings = value;
				PrintHelpers.SavePrinterConfig("OverflowReport", ref m_objPageSettings);
				
			}
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OverflowReportForm));
			this.lsvReport = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.cboTimeInterval = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList( this.components );
			this.cboActive = new System.Windows.Forms.ComboBox();
			this.lblActive = new System.Windows.Forms.Label();
			this.lblSiteName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lsvReport
			// 
			this.lsvReport.AccessibleDescription = null;
			this.lsvReport.AccessibleName = null;
			resources.ApplyResources( this.lsvReport, "lsvReport" );
			this.lsvReport.AllowColumnReorder = true;
			this.lsvReport.BackgroundImage = null;
			this.lsvReport.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader5,
            this.columnHeader6} );
			this.lsvReport.Font = null;
			this.lsvReport.GridLines = true;
			this.lsvReport.Name = "lsvReport";
			this.lsvReport.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lsvReport.UseCompatibleStateImageBehavior = false;
			this.lsvReport.View = System.Windows.Forms.View.Details;
			this.lsvReport.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lsvReport_ColumnClick);
			// 
			// columnHeader2
			// 
			resources.ApplyResources( this.columnHeader2, "columnHeader2" );
			// 
			// columnHeader3
			// 
			resources.ApplyResources( this.columnHeader3, "columnHeader3" );
			// 
			// columnHeader5
			// 
			resources.ApplyResources( this.columnHeader5, "columnHeader5" );
			// 
			// columnHeader6
			// 
			resources.ApplyResources( this.columnHeader6, "columnHeader6" );
			// 
			// cboTimeInterval
			// 
			this.cboTimeInterval.AccessibleDescription = null;
			this.cboTimeInterval.AccessibleName = null;
			resources.ApplyResources( this.cboTimeInterval, "cboTimeInterval" );
			this.cboTimeInterval.BackgroundImage = null;
			this.cboTimeInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboTimeInterval.Font = null;
			this.cboTimeInterval.Name = "cboTimeInterval";
			this.cboTimeInterval.SelectedIndexChanged += new System.EventHandler( this.cboTimeInterval_SelectedIndexChanged );
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources( this.label1, "label1" );
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( "imageList1.ImageStream" ) ) );
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName( 0, "" );
			// 
			// cboActive
			// 
			this.cboActive.AccessibleDescription = null;
			this.cboActive.AccessibleName = null;
			resources.ApplyResources( this.cboActive, "cboActive" );
			this.cboActive.BackgroundImage = null;
			this.cboActive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboActive.Font = null;
			this.cboActive.Items.AddRange( new object[] {
            resources.GetString( "cboActive.Items" ),
            resources.GetString( "cboActive.Items1" )} );
			this.cboActive.Name = "cboActive";
			this.cboActive.SelectedIndexChanged += new System.EventHandler( this.cboActive_SelectedIndexChanged );
			// 
			// lblActive
			// 
			this.lblActive.AccessibleDescription = null;
			this.lblActive.AccessibleName = null;
			resources.ApplyResources( this.lblActive, "lblActive" );
			this.lblActive.Font = null;
			this.lblActive.Name = "lblActive";
			// 
			// lblSiteName
			// 
			this.lblSiteName.AccessibleDescription = null;
			this.lblSiteName.AccessibleName = null;
			resources.ApplyResources( this.lblSiteName, "lblSiteName" );
			this.lblSiteName.Font = null;
			this.lblSiteName.Name = "lblSiteName";
			// 
			// OverflowReportForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources( this, "$this" );
			this.BackgroundImage = null;
			this.Controls.Add( this.lblSiteName );
			this.Controls.Add( this.cboActive );
			this.Controls.Add( this.lblActive );
			this.Controls.Add( this.cboTimeInterval );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.lsvReport );
			this.Font = null;
			this.Name = "OverflowReportForm";
			this.Load += new System.EventHandler( this.OverflowReportForm_Load );
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Runs before printing: fits the columns to the page, narrowing e.Bounds by reference when
		/// the table is narrower, then reports the page count from the resulting bounds.
		/// </summary>
		private void m_objPrintHelpers_PageSetupEvent(object sender, ref PrintHelpers.PageSetupEventArgs e)
		{
			AdjustColumnWidths(e.Graphics, ref e.Bounds);
			e.NumPages = GetNumberOfPages(e.Bounds);
		}

		/// <summary>
		/// Draws one page per call; DrawReportTable moves StartItemIndex forward, so successive
		/// calls print successive pages.
		/// </summary>
		private void m_objPrintHelpers_PrintReport(object sender, PrintHelpers.PrintReportEventArgs e)
		{
			DrawReportTable(e.Graphics, e.Bounds,e.MeasureOnly);
		}

		/// <summary>
		/// Rows that fit on a page after the header, e.g. a 1000-pixel-high area with 20-pixel rows
		/// gives 1000/20 - 1 = 49.
		/// </summary>
		private int GetChannelItemsPerPage(Rectangle rcReport)
		{
			return (rcReport.Height / m_objPrintHelpers.GetTableRowHeight()) - HEADER_ROWS;
		}

		/// <summary>
		/// Rounds up: 100 rows at 49 per page gives 2 full pages plus a remainder of 2, so 3 pages.
		/// An empty list gives 0 pages.
		/// </summary>
		private int GetNumberOfPages(Rectangle rcReport)
		{
			int ChannelItemsPerPage = GetChannelItemsPerPage(rcReport);
			int intPages = lsvReport.Items.Count / ChannelItemsPerPage;

			if((lsvReport.Items.Count % ChannelItemsPerPage) != 0)
				++intPages;

			return intPages;
		}

		/// <summary>
		/// Repeats until the columns fit: each column gets the width of its widest text, header or
		/// cell, and if the sum exceeds the report width the report font is shrunk and everything
		/// is measured again.
		/// </summary>
		private void AdjustColumnWidths(Graphics objGraphics, ref Rectangle rcReport)
		{
			Boolean Big_reportFont = true;
			while (Big_reportFont)
			{// while aloop until the report Font is no longer wide than the Column size
				
				foreach(PrintColumnInfo objPrintColumnInfo in m_arPrintColumns)
				{// get the size of the Column Header
					// The "99" appended to every measured string adds padding to each column.
					objPrintColumnInfo.Width = (int)objGraphics.MeasureString(objPrintColumnInfo.Title + "99", m_objPrintHelpers.ReportFont).Width;
				}

				foreach(ListViewItem item in lsvReport.Items)
				{
					for(int i=0; i<m_arPrintColumns.Length; i++)
					{
						m_arPrintColumns[i].Width = Math.Max(m_arPrintColumns[i].Width, (int)objGraphics.MeasureString(item.SubItems[m_arPrintColumns[i].Index].Text + "99", m_objPrintHelpers.ReportFont).Width);
					}
				}//foreach(ListViewItem item in lsvReport.Items)
				
				int intColumnWidths = 0;
				foreach(PrintColumnInfo objPrintColumnInfo in m_arPrintColumns)
				{
					intColumnWidths += objPrintColumnInfo.Width;
				}

				Big_reportFont = (intColumnWidths > rcReport.Width);
				
				if (Big_reportFont)
				{//shrink the Font of the Header and List first
					m_objPrintHelpers.ShrinkReportFont();
				}

				// When the table is narrower, the rectangle shrinks to the table and is centred;
				// e.g. an 800-pixel width with 600 pixels of columns moves X right by 100 and sets
				// the width to 600.
				if(intColumnWidths < rcReport.Width)
				{
					int offset = (rcReport.Width - intColumnWidths)/2;
					rcReport.Width = intColumnWidths;
					rcReport.X += offset;
				}//if(intColumnWidths < rcReport.Width)
			}
		}//AdjustColumnWidths
		/// <summary>
		/// Draws the outer frame, the centred header titles and a vertical line after each column,
		/// running the full height of rcReport, so the caller must fit the height to the rows
		/// first.
		/// </summary>
		private void DrawColumnsAndTable(Graphics objGraphics, ref Rectangle rcReport)
		{// added seperate function for drawing the columns and their table, because we need to do it on 
			//every page
			int intColumnWidths = 0;
			foreach(PrintColumnInfo objPrintColumnInfo in m_arPrintColumns)
			{
				intColumnWidths += objPrintColumnInfo.Width;
			}
			// The frame is as wide as the sum of the column widths, not the page.
			rcReport.Width = intColumnWidths;
			objGraphics.DrawRectangle(m_objPrintHelpers.PrintLine, rcReport);

			StringFormat objStringFormat = new StringFormat();
			objStringFormat.Alignment = StringAlignment.Center;
			objStringFormat.LineAlignment = StringAlignment.Center;

			int intRowHeight = m_objPrintHelpers.GetTableRowHeight();
			int left = rcReport.Left;
			foreach(PrintColumnInfo objPrintColumnInfo in m_arPrintColumns)
			{
				Rectangle rcColumn = new Rectangle(left, rcReport.Top, objPrintColumnInfo.Width, intRowHeight);
				left += objPrintColumnInfo.Width;
				objGraphics.DrawLine(m_objPrintHelpers.PrintLine, left, rcReport.Top, left, rcReport.Bottom);
				objGraphics.DrawString(objPrintColumnInfo.Title, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, rcColumn, objStringFormat);
			}
			objStringFormat.Dispose();
		}//DrawColumnsAndTable
		/// <summary>
		/// Prints the rows that fit from StartItemIndex on. When MeasureOnly is set, cell text is
		/// skipped, but lines are still drawn and the index still advances.
		/// </summary>
		private void DrawReportTable(Graphics objGraphics, Rectangle rcReport, Boolean MeasureOnly)
		{
			int intRowHeight = m_objPrintHelpers.GetTableRowHeight();
			int ChannelItemsPerPage = GetChannelItemsPerPage(rcReport);

			// The last page holds only the remaining rows, and the table height is then cut to
			// those rows plus the header; e.g. 12 remaining rows of 20 pixels give 13 * 20 = 260.
			int intRowsOnPage = Math.Min(ChannelItemsPerPage, lsvReport.Items.Count - m_objPrintHelpers.StartItemIndex);

			// Fit the height to the number of rows instead of the page
			rcReport.Height = intRowHeight*(intRowsOnPage+HEADER_ROWS);
			DrawColumnsAndTable(objGraphics, ref rcReport);

			StringFormat objStringFormat = new StringFormat();
			objStringFormat.LineAlignment = StringAlignment.Center;

			for(int j = 0; j < intRowsOnPage; ++j)
			{
				int left = rcReport.Left;
				foreach(PrintColumnInfo objPrintColumnInfo in m_arPrintColumns)
				{
					Rectangle rcItem = new Rectangle(left, rcReport.Top + (intRowHeight * (j+HEADER_ROWS)), objPrintColumnInfo.Width, intRowHeight);
					left += objPrintColumnInfo.Width;
					
					switch(objPrintColumnInfo.Alignment)
					{
						case HorizontalAlignment.Right:
							objStringFormat.Alignment = StringAlignment.Far;
							break;
						case HorizontalAlignment.Center:
							objStringFormat.Alignment = StringAlignment.Center;
							break;
						default:
							objStringFormat.Alignment = StringAlignment.Near;
							break;
					}

					// Left-aligned cells are moved 5 pixels in from the column line so the text
					// does not touch it.
					if(objStringFormat.Alignment == StringAlignment.Near)
					{
						rcItem.X += 5;
						rcItem.Width -= 5;
					}
					if (!MeasureOnly)
					{
						objGraphics.DrawString(lsvReport.Items[m_objPrintHelpers.StartItemIndex + j].SubItems[objPrintColumnInfo.Index].Text, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, rcItem, objStringFormat);
					}
				}
				
				// This line is the top edge of row j; the bottom of the last row is drawn by the
				// outer frame.
				int Row = rcReport.Top + (intRowHeight * (j + HEADER_ROWS));
				objGraphics.DrawLine(m_objPrintHelpers.PrintLine, rcReport.Left, Row, rcReport.Right, Row);
			}//for(int j = 0; j < )
			objStringFormat.Dispose();
			// The next page begins after the rows placed on this one.
			m_objPrintHelpers.StartItemIndex += intRowsOnPage;
		}//DrawReportTable
		#region Populate event log report

		/// <summary>
		/// Rebuilds the list for the chosen interval. Readings are collected into a separate list
		/// and added to the list view in one step at the end. Because Application.DoEvents runs in
		/// the loop, this method can be re-entered by another selection.
		/// </summary>
		private void PopulateReportList(OverflowReport.ReportInfo objReportInfo, bool bResizeWindow)
		{
			int iCount = 1;
			int iPopulation = ++m_iPopulations;
			this.lsvReport.Items.Clear();

			ArrayList objReportItems = new ArrayList();
			
			lock(objReportItems)
			{
				// The selected interval sets both the row length and the step between rows.
				TimeSpan tsInterval = (cboTimeInterval.SelectedItem as DalleRex.CommonData.ReadingInterval).GetTimeSpan();
				GetTimeMulitplier(tsInterval);
				string strFormat = "dd/MM/yy HH:mm:ss";

				// Intervals under a minute use the default DateTime text format; longer ones use
				// the report's shared format.
				if(tsInterval.TotalSeconds<60.0)
				{
					strFormat = "";
				}//if(tsInterval.TotalSeconds<60.0)
				else
				{
					strFormat = ReportInterface.GetDateTimeFormat();
				}//esle if(tsInterval.TotalSeconds<60.0)

				LoggingFunction objLoggingFunction = null;
				
				objLoggingFunction = objReportInfo.EventData.CreateDerivedLoggingFunction(tsInterval, EventDataBlockTypes.Overflow, m_strChannel);

				m_objStatusBarProgressBar.Text = resourceManager.GetString("srReportProgress");
				m_objStatusBarProgressBar.Minimum = 0;
				// The progress range is the number of intervals in the logged data, e.g. 7 days of
				// data at a one-day interval gives 7.
				m_objStatusBarProgressBar.Maximum = (int)((objLoggingFunction.DataFinish - objLoggingFunction.DataStart).TotalSeconds / tsInterval.TotalSeconds);
				m_objStatusBarProgressBar.Value = 0;
				
				double dblValue;
				DateTime timReadingTime;

				// Rows start at the selected start rounded down to the interval; endDate is one
				// interval later.
				DateTime StartTime = Valmebex.Utilities.DateTimeUtilities.RoundDateTimeDown(objReportInfo.PWObj.SelectedDataStart,tsInterval);
				DateTime endDate =  Valmebex.Utilities.DateTimeUtilities.RoundDateTimeDown(objReportInfo.PWObj.SelectedDataStart,tsInterval)+tsInterval;
				
				if(objLoggingFunction.GetFirstReading(out dblValue, out timReadingTime, StartTime, true))
				{
					DateTime timCurrent = timReadingTime;
					DateTime timNext;
					// The loop continues while readings remain before one second before the
					// selected end, or while timCurrent is still before endDate. GetNextReading is
					// the left operand, so it is called on every pass.
					do
					{
						timNext = timCurrent.Add(tsInterval);
						// Each row is labelled with the end of its interval, e.g. a one-day
						// interval starting at midnight is labelled with the next midnight.
						ListViewItem lviReadingItem = new ListViewItem(timNext.ToString(strFormat));

						// Intervals without a value get three empty cells, so every row has a
						// subitem for each of the four columns that printing and copying index
						// into.
						if(LoggingFunction.IsNoValueReading(dblValue))
						{
							lviReadingItem.SubItems.Add(new ListViewItem.ListViewSubItem(lviReadingItem,""));
							lviReadingItem.SubItems.Add(new ListViewItem.ListViewSubItem(lviReadingItem,""));
							lviReadingItem.SubItems.Add(new ListViewItem.ListViewSubItem(lviReadingItem,""));
						}//if(LoggingFunction.IsNoValueReading(dblValue))
						else
						{
							// The reading packs two numbers: the upper 32 bits hold the event
							// count and the lower 32 bits hold the active seconds; e.g. 2 * 2^32 +
							// 3600 gives 2 events and 01:00:00 active.
							uint uiEventCount = ((uint)((ulong)dblValue>>32));
							uint uiActiveSeconds = ((uint)((ulong)dblValue&0x00000000FFFFFFFF));
							TimeSpan tsActive = new TimeSpan(0, 0, (int)uiActiveSeconds);
							// Inactive time is the rest of the interval, e.g. 1 day minus 01:00:00
							// gives 23:00:00.
							TimeSpan tsInactive = tsInterval - tsActive;
							lviReadingItem.SubItems.Add(new ListViewItem.ListViewSubItem(lviReadingItem,tsActive.ToString()));
							lviReadingItem.SubItems.Add(new ListViewItem.ListViewSubItem(lviReadingItem,tsInactive.ToString()));
							++iCount;
							
							lviReadingItem.SubItems.Add(new ListViewItem.ListViewSubItem(lviReadingItem,(uiEventCount).ToString()));
						}

						objReportItems.Add(lviReadingItem);
						m_objStatusBarProgressBar.Value = objReportItems.Count;
						
						// Keeps the window responsive while rows are built. A choice made meanwhile
						// has filled the list anew, so this older fill stops.
						Application.DoEvents();
						if(iPopulation != m_iPopulations)
							return;

						// Intervals of 28 to 364 days advance by whole months, one month per 28
						// days, e.g. 84 days gives 3 months. Shorter and longer intervals advance
						// by the interval itself.
						if(tsInterval.Days >= 28 && tsInterval.Days < 365)
							timCurrent = timCurrent.AddMonths((int)(tsInterval.TotalSeconds / 2419200 /*28 * 24 * 60 * 60*/));
						else
							timCurrent = timCurrent + tsInterval;
					}
					while(objLoggingFunction.GetNextReading(out dblValue, out timReadingTime,objReportInfo.PWObj.SelectedDataEnd.AddSeconds(-1)) || timCurrent<endDate);
				}
				
				// The first row's inactive time is recalculated from the logging start instead of
				// the whole interval; e.g. a row labelled at midnight with logging started at
				// 18:00 the day before gives 6 hours logged, and 1 hour active leaves 05:00:00
				// inactive. The label text is parsed back into a DateTime for this.
				if(objReportItems.Count>0)
				{
					//Adjust the first and the last entry to make them start at the logging start time and ends at teh logging end time
					ListViewItem lvi = (ListViewItem)objReportItems[0];
					DateTime startDate= DateTime.Parse(lvi.SubItems[0].Text);
					int iActive =1;
					int iInactive =2;
					DateTime CompareTime = (DateTime)objLoggingFunction.CustomValues["LoggingStartTime"];
					TimeSpan tsLoggedSpan = startDate.Subtract(CompareTime);
					TimeSpan tsActive =TimeSpan.Parse(lvi.SubItems[iActive].Text);
					TimeSpan tsInactive = tsLoggedSpan - tsActive;
					lvi.SubItems[iInactive].Text = tsInactive.ToString();
					// The last row is recalculated in the same way, up to the logging end time.
					lvi = (ListViewItem)objReportItems[objReportItems.Count-1];
					startDate= DateTime.Parse(lvi.SubItems[0].Text);
					startDate =startDate.Subtract(tsInterval);
					CompareTime = (DateTime)objLoggingFunction.CustomValues["LoggingEndTime"];
					// The last row counts from its interval start (label minus interval) up to the
					// logging end, shown as TimeSpan text like the other rows.
					tsLoggedSpan = CompareTime.Subtract(startDate);
					tsActive = TimeSpan.Parse(lvi.SubItems[iActive].Text);
					tsInactive = tsLoggedSpan - tsActive;
					lvi.SubItems[iInactive].Text = tsInactive.ToString();

					m_objStatusBarProgressBar.Clear();
					ListViewItem[] lviLogReportItems = new ListViewItem[objReportItems.Count];
					for(int i=0; i<objReportItems.Count; i++)
						lviLogReportItems[i] = objReportItems[i] as ListViewItem;

					this.lsvReport.Items.AddRange(lviLogReportItems);

					// Fits the form to the rows: the height grows or shrinks by the space below
					// the last item, and the width becomes the row width plus window borders, a
					// vertical scrollbar and 4 pixels.
					if(bResizeWindow && this.lsvReport.Items.Count > 0)
					{
						ListViewItem lviLast = this.lsvReport.Items[this.lsvReport.Items.Count - 1];
						this.Height = this.Height - this.lsvReport.Height + lviLast.Bounds.Bottom + 4;
						this.Width = (this.lsvReport.Items[0].GetBounds(ItemBoundsPortion.Entire)).Width + (this.Bounds.Width - this.ClientSize.Width) + Win32API.GetSystemMetrics(SystemMetrics.SM_CXVSCROLL) + 4;
					}//if(bResizeWindow && this.lsvReport.Items.Count > 0)
				}//if(objReportItems.Count>0)
				else
				{
					// display a message when there is no data
					ModelessMessageBox.Show(string.Format("{0} {1}",resourceManager.GetString("srNoDataToDisplay"),m_strChannel));
					this.m_blnNoData = true;
				}//else if(objReportItems.Count==0)
			}
		}
		/// <summary>
		/// Gives the number of intervals per day for whole-hour intervals shorter than a day, e.g.
		/// 3 hours gives 8. A day or longer, and intervals whose hour part is 0 or not listed (such
		/// as 30 minutes), give 1.
		/// </summary>
		private int GetTimeMulitplier(TimeSpan a_tsInterval)
		{
			int intIntervalsPerDay = 1;
			if (a_tsInterval< m_tsOneDay)
			{
				switch (a_tsInterval.Hours)
				{
					case 1:
						intIntervalsPerDay = 24;
						break;
					case 2:
						intIntervalsPerDay = 12;
						break;
					case 3:
						intIntervalsPerDay = 8;
						break;
					case 4:
						intIntervalsPerDay = 6;
						break;
					case 6:
						intIntervalsPerDay = 4;
						break;
					case 12:
						intIntervalsPerDay = 2;
						break;
				}
			}
			
			return intIntervalsPerDay;
		}
		#endregion

		#region lsvReport events
		private void lsvReport_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Clicking the column that is already sorted reverses its order; any other column
			// starts ascending.
			bool bAscending = true;

			// check to see if the column being sorted is already being sorted
			if((this.lsvReport.ListViewItemSorter != null) && this.lsvReport.ListViewItemSorter.GetType().Equals(typeof(ListViewItemComparer))
				&& ((this.lsvReport.ListViewItemSorter as ListViewItemComparer).Column == e.Column))
				bAscending = !((this.lsvReport.ListViewItemSorter as ListViewItemComparer).Ascending);

			// The third argument is true only for the first column.
			this.lsvReport.ListViewItemSorter = new ListViewItemComparer(e.Column, bAscending, (this.lsvReport.Columns[e.Column].Index == 0));
		}
		#endregion

		/// <summary>
		/// Fills cboTimeInterval with the available intervals above Seconds30 and selects the
		/// one-day interval. That selection fires cboTimeInterval_SelectedIndexChanged, which gives
		/// the first fill of the list.
		/// </summary>
		private void OverflowReportForm_Load(object sender, System.EventArgs e)
		{
			lock(this)
			{
				this.cboTimeInterval.Items.Clear();

				DalleRex.CommonData.ReadingInterval objDefaultInterval = null;

				foreach(ReadingIntervalEnum eReadingInterval in DalleRex.CommonData.ReadingInterval.GetAvailableReadingIntervals(ReadingIntervalEnum.Minutes1440))
					if (eReadingInterval > ReadingIntervalEnum.Seconds30)
					{
						int intIndex = this.cboTimeInterval.Items.Add(new DalleRex.CommonData.ReadingInterval(eReadingInterval));
						if (objDefaultInterval == null && eReadingInterval == ReadingIntervalEnum.Minutes1440)
							objDefaultInterval = this.cboTimeInterval.Items[intIndex] as DalleRex.CommonData.ReadingInterval;
					}

				cboTimeInterval.SelectedItem = objDefaultInterval;
				
				if (m_blnNoData)
				{
					m_blnNoData = false;
				}//if (m_blnNoData)

			}//lock 
		}

		/// <summary>
		/// Each new interval selection refills the list without resizing the form.
		/// </summary>
		private void cboTimeInterval_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.PopulateReportList(this.m_objReportInfo, false);
		}

		/// <summary>
		/// Copy puts the header titles and every row on the clipboard as tab-separated lines ending
		/// in "\n", in the list's current sorted order.
		/// </summary>
		private void ToolStripButtonClick(object sender, ToolStripItemClickedEventArgs e)
		{
			if(e.ClickedItem == m_btnCopy)
			{
				string strItems = "";
				bool bFirstColumn = true;

				foreach(ColumnHeader lviHeader in lsvReport.Columns)
				{
					if(!bFirstColumn)
						strItems += "\t";

					strItems += lviHeader.Text;
					bFirstColumn = false;
				}

				strItems += "\n";

				foreach(ListViewItem lviItem in lsvReport.Items)
				{
					bFirstColumn = true;

					foreach(ListViewItem.ListViewSubItem lvsItem in lviItem.SubItems)
					{
						string strText = lvsItem.Text;

						// The first cell is parsed as a date and rewritten as short date plus long
						// time.
						if(bFirstColumn)
						{
							DateTime objDate = DateTime.Parse(lvsItem.Text);
							strText = objDate.ToShortDateString() + " "
								+ objDate.ToLongTimeString();
						}
						else
							strItems += "\t";

						strItems += strText;
						bFirstColumn = false;
					}

					strItems += "\n";
				}

				Clipboard.SetDataObject(strItems);
			}
		}

		/// <summary>
		/// Any index other than 1 counts as active high. The value is always written into the event
		/// data block, but the host save and the refill only happen after construction.
		/// </summary>
		private void cboActive_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool activeHigh = this.cboActive.SelectedIndex!=1;
			m_objEventDataBlock.ExtraParameters["activeHigh"] = activeHigh.ToString();
			m_objReportInfo.EventData.SetEventDataBlock(m_objEventDataBlock);
			if(!m_bInitialising)
			{
				((IPlugInForm)this).SourcePlugIn.Host.Execute(new PlugCmd(((IPlugInForm)this).SourcePlugIn,"","saveeventparameters",m_objReportInfo.EventData));
				this.PopulateReportList(this.m_objReportInfo,false);
			}
		}
	}
}
