using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Drawing.Printing;

using System.Windows.Forms;

using DalleRex.PlugIn;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.CommonLib;
using DalleRex.SamRange;

using Valmebex.Win32;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	/// <summary>
	/// Plug-in form showing the pump report for a channel.
	/// </summary>
	public class PumpReportForm : System.Windows.Forms.Form, IPlugInForm, IPlugInFormPrinting
	{
		static Valmebex.Utilities.ResourceManagerEx resourceManager = new Valmebex.Utilities.ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());

		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ListView lsvReport;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ComboBox cboTimeInterval;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ComboBox cboAverageUnits;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtTotalRunTime;
		private System.Windows.Forms.TextBox txtTotalVolume;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.TextBox txtFlowRate;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cboActive;
		private System.Windows.Forms.Label lblSiteName;
		private System.Windows.Forms.Label lblTotalRunTime;
		private System.Windows.Forms.Label lblTotalVolume;
		private System.Windows.Forms.Label lblActive;
		private System.ComponentModel.IContainer components;

		private EventDataBlock m_objEventDataBlock;

		private IPlugBI m_objSourcePlugIn = null;

		private PWStatusBarPanel m_objStatusBarPanel = null;
		private PWStatusBarProgressBar m_objStatusBarProgressBar = null;
		private PWStatusBarProgressBar.PWStatusBarProgressBarProperties m_objPWStatusBarProgressBarProperties;

		private PrintHelpers m_objPrintHelpers = new PrintHelpers(resourceManager.GetString("srPumpReport"));
		private PageSettings m_objPageSettings = null;
		
		/// <summary>
		/// NaN marks a flow rate not yet read from the event data block.
		/// </summary>
		private double m_dOriginalFlowRate = double.NaN;
		private double m_dFlowRate = double.NaN;

		/// <summary>
		/// Number of fills started. A fill that finds it changed after DoEvents was overtaken by a
		/// newer fill and stops.
		/// </summary>
		private int m_iFillCount = 0;
		
		private PWToolBar m_objToolBar = null;
		private ToolStripButton m_btnCopy;
		
		private PumpReport.ReportInfo m_objReportInfo;

		/// <summary>
		/// Number of rows in the header
		/// </summary>
		private const int HEADER_ROWS = 1;

		/// <summary>
		/// Information about a column for printing.
		/// </summary>
		private class PrintColumnInfo
		{
			public int Width;
			public readonly string Title = "";
			public int Index = -1;
			public System.Windows.Forms.HorizontalAlignment Alignment = HorizontalAlignment.Center;
      
			public PrintColumnInfo(string strTitle, System.Windows.Forms.HorizontalAlignment eAlignment, int iIndex)
			{
				this.Title = strTitle;
				this.Alignment = eAlignment;
				this.Index = iIndex;
			}
		}

		/// <summary>
		/// Information about the columns we are printing.
		/// </summary>
		private PrintColumnInfo[] m_arPrintColumns;


		public PumpReportForm(string siteName, IPlugBI objSourcePlugIn, PumpReport.ReportInfo objReportInfo)
		{
			this.m_strChannel = objReportInfo.Channel;
			this.m_objSourcePlugIn = objSourcePlugIn;
			this.m_objReportInfo = objReportInfo;
			
			// The print title puts the site name above the report name.
			this.m_objPrintHelpers.Title = string.Format("{0}\r\n{1}", siteName, resourceManager.GetString("srPumpReport"));
			
			this.m_objEventDataBlock = this.m_objReportInfo.EventData.GetEventDataBlock( EventDataBlockTypes.PumpedFlow, m_strChannel );

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			if (this.m_objReportInfo.PWObj is PWObject)
			{
				lblSiteName.Text = string.Format( "{0} {1}", DataBase.GetAssociatedSite((PWObject)this.m_objReportInfo.PWObj).Name, this.m_objReportInfo.Channel );
			}

			m_objPrintHelpers.PageSetupEvent += m_objPrintHelpers_PageSetupEvent;
			m_objPrintHelpers.PrintReportEvent += m_objPrintHelpers_PrintReport;

			this.cboAverageUnits.Items.Add(new DataUnitsType(DataUnitsEnum.litres_per_second));
			// Items.Add returns the new index, so litres per minute becomes the default. The
			// change handler this fires does nothing while the form is not yet visible.
			this.cboAverageUnits.SelectedIndex = this.cboAverageUnits.Items.Add(new DataUnitsType(DataUnitsEnum.litres_per_minute));

			this.lsvReport.Columns[3].Text = string.Format("{0} ({1})", resourceManager.GetString("srAverageFlow"), this.cboAverageUnits.Items[this.cboAverageUnits.SelectedIndex].ToString());

			this.lsvReport.ListViewItemSorter = new ListViewItemComparer(0, true, true);
			// The sorter is already on column 0 ascending, so this simulated click flips it. The
			// list therefore opens on column 0 with Ascending false.
			lsvReport_ColumnClick(null, new ColumnClickEventArgs(0));
			
			m_bInitialising = false;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region IPlugInForm Members

		IPlugBI IPlugInForm.SourcePlugIn { get { return m_objSourcePlugIn; } }

		bool IPlugInForm.CloseAfterCreate
		{
			get { return false; }
		}
    
		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get
			{
				// Every read of this property replaces the panel and the progress bar that filling
				// writes to.
				m_objStatusBarPanel = new PWStatusBarPanel( );
				// A throwaway StatusBar is used only to measure its font. The panel is the width
				// of "W" plus the progress text, plus 4 pixels.
				using( StatusBar objFontMeasureStatusBar = new StatusBar( ) )
				using( Graphics objGraphics = objFontMeasureStatusBar.CreateGraphics() )
				{
					m_objStatusBarPanel.Width = (int)objGraphics.MeasureString( "W" + resourceManager.GetString( "srReportProgress" ), objFontMeasureStatusBar.Font ).Width + 4;
				}
				m_objStatusBarProgressBar = new PWStatusBarProgressBar( m_objStatusBarPanel, ref this.m_objPWStatusBarProgressBarProperties );
				return new PWStatusBarPanel[]{m_objStatusBarPanel};
			}
		}
    
		PWToolBar[] IPlugInForm.ToolBars
		{
			get
			{
				// The toolbar is built on the first read and reused after that.
				if( m_objToolBar == null )
				{
					m_objToolBar = new PWToolBar( );
					m_btnCopy = new System.Windows.Forms.ToolStripButton();
					this.m_objToolBar.Items.AddRange(new ToolStripButton[] { m_btnCopy });
					//
					// m_objToolBar
					//
					this.m_objToolBar.Dock = System.Windows.Forms.DockStyle.Top;
					this.m_objToolBar.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
					this.m_objToolBar.ImageList = this.imageList1;
					this.m_objToolBar.Location = new System.Drawing.Point(0, 0);
					this.m_objToolBar.Name = "tlbrPumpReport";
					this.m_objToolBar.Size = new System.Drawing.Size(0, 30);
					this.m_objToolBar.TabIndex = 0;
					this.m_objToolBar.ItemClicked += new ToolStripItemClickedEventHandler(ToolStripButtonClick);
					// 
					// m_btnCopy
					// 
					this.m_btnCopy.ImageIndex = 0;
			        this.m_btnCopy.ToolTipText = resourceManager.GetString("srCopy");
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

		#region IPlugInFormPrinting Members

		bool IPlugInFormPrinting.EnableFilePrint { get { return true; } }
		
		bool IPlugInFormPrinting.EnableFilePrintPreview { get { return true; } }

		void IPlugInFormPrinting.Print( )
		{
			((IPlugInFormPrinting)this).PrinterSettings = m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, false, this.Icon);
		}

		void IPlugInFormPrinting.PrintPreview( )
		{
			m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, true, this.Icon);
		}

		PageSettings IPlugInFormPrinting.PrinterSettings
		{
			get
			{
				// Every read reloads the saved "PumpReport" settings, and every write saves them.
				PrintHelpers.LoadPrinterConfig( "PumpReport", ref this.m_objPageSettings );
				return this.m_objPageSettings;
			}
			set
			{
				this.m_objPageSettings = value;
				PrintHelpers.SavePrinterConfig( "PumpReport", ref this.m_objPageSettings );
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PumpReportForm));
			this.lsvReport = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.cboTimeInterval = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cboAverageUnits = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.lblTotalRunTime = new System.Windows.Forms.Label();
			this.txtTotalRunTime = new System.Windows.Forms.TextBox();
			this.txtTotalVolume = new System.Windows.Forms.TextBox();
			this.lblTotalVolume = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.txtFlowRate = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.cboActive = new System.Windows.Forms.ComboBox();
			this.lblActive = new System.Windows.Forms.Label();
			this.lblSiteName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lsvReport
			// 
			this.lsvReport.AllowColumnReorder = true;
			resources.ApplyResources(this.lsvReport, "lsvReport");
			this.lsvReport.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader1,
            this.columnHeader4});
			this.lsvReport.GridLines = true;
			this.lsvReport.Name = "lsvReport";
			this.lsvReport.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lsvReport.UseCompatibleStateImageBehavior = false;
			this.lsvReport.View = System.Windows.Forms.View.Details;
			this.lsvReport.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lsvReport_ColumnClick);
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// columnHeader3
			// 
			resources.ApplyResources(this.columnHeader3, "columnHeader3");
			// 
			// columnHeader5
			// 
			resources.ApplyResources(this.columnHeader5, "columnHeader5");
			// 
			// columnHeader6
			// 
			resources.ApplyResources(this.columnHeader6, "columnHeader6");
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader4
			// 
			resources.ApplyResources(this.columnHeader4, "columnHeader4");
			// 
			// cboTimeInterval
			// 
			resources.ApplyResources(this.cboTimeInterval, "cboTimeInterval");
			this.cboTimeInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboTimeInterval.Name = "cboTimeInterval";
			this.cboTimeInterval.SelectedIndexChanged += new System.EventHandler(this.cboTimeInterval_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cboAverageUnits
			// 
			resources.ApplyResources(this.cboAverageUnits, "cboAverageUnits");
			this.cboAverageUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAverageUnits.Name = "cboAverageUnits";
			this.cboAverageUnits.SelectedIndexChanged += new System.EventHandler(this.cboAverageUnits_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// lblTotalRunTime
			// 
			resources.ApplyResources(this.lblTotalRunTime, "lblTotalRunTime");
			this.lblTotalRunTime.Name = "lblTotalRunTime";
			// 
			// txtTotalRunTime
			// 
			resources.ApplyResources(this.txtTotalRunTime, "txtTotalRunTime");
			this.txtTotalRunTime.Name = "txtTotalRunTime";
			this.txtTotalRunTime.ReadOnly = true;
			// 
			// txtTotalVolume
			// 
			resources.ApplyResources(this.txtTotalVolume, "txtTotalVolume");
			this.txtTotalVolume.Name = "txtTotalVolume";
			this.txtTotalVolume.ReadOnly = true;
			// 
			// lblTotalVolume
			// 
			resources.ApplyResources(this.lblTotalVolume, "lblTotalVolume");
			this.lblTotalVolume.Name = "lblTotalVolume";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			// 
			// txtFlowRate
			// 
			resources.ApplyResources(this.txtFlowRate, "txtFlowRate");
			this.txtFlowRate.Name = "txtFlowRate";
			this.txtFlowRate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtFlowRate_KeyPress);
			this.txtFlowRate.Leave += new System.EventHandler(this.txtFlowRate_Leave);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// cboActive
			// 
			resources.ApplyResources(this.cboActive, "cboActive");
			this.cboActive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboActive.Items.AddRange(new object[] {
            resources.GetString("cboActive.Items"),
            resources.GetString("cboActive.Items1")});
			this.cboActive.Name = "cboActive";
			this.cboActive.SelectedIndexChanged += new System.EventHandler(this.cboActive_SelectedIndexChanged);
			// 
			// lblActive
			// 
			resources.ApplyResources(this.lblActive, "lblActive");
			this.lblActive.Name = "lblActive";
			// 
			// lblSiteName
			// 
			resources.ApplyResources(this.lblSiteName, "lblSiteName");
			this.lblSiteName.Name = "lblSiteName";
			// 
			// PumpReportForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.cboAverageUnits);
			this.Controls.Add(this.lblSiteName);
			this.Controls.Add(this.cboActive);
			this.Controls.Add(this.lblActive);
			this.Controls.Add(this.txtFlowRate);
			this.Controls.Add(this.txtTotalVolume);
			this.Controls.Add(this.txtTotalRunTime);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.lblTotalVolume);
			this.Controls.Add(this.lblTotalRunTime);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cboTimeInterval);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lsvReport);
			this.Name = "PumpReportForm";
			this.Load += new System.EventHandler(this.PumpReportForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
		/// <summary>
		/// Set up colum widths and anything else needed for printing.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void m_objPrintHelpers_PageSetupEvent( object sender, ref PrintHelpers.PageSetupEventArgs e )
		{
			// Set up the columns and the column titles.
			this.m_arPrintColumns = new PrintColumnInfo[lsvReport.Columns.Count];
			for( int iColumn = 0; iColumn < lsvReport.Columns.Count; iColumn++ )
			{
				// Index starts equal to the column's position and selects the SubItem that is
				// printed.
				m_arPrintColumns[iColumn] = new PrintColumnInfo( lsvReport.Columns[iColumn].Text, lsvReport.Columns[iColumn].TextAlign, iColumn );
			}

			// Adjust the column widths and get the width of the table.
			AdjustColumnWidths( e.Graphics, ref e.Bounds );

			// Calculate the number of pages needed to print the table.
			e.NumPages = GetNumberOfPages( e.Bounds );
		}


		/// <summary>
		/// Print the report
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void m_objPrintHelpers_PrintReport( object sender, PrintHelpers.PrintReportEventArgs e )
		{
			// Draw the report.
			DrawReportTable( e.Graphics, e.Bounds, e.MeasureOnly );
		}


		/// <summary>
		/// Calculate and return the number of items that fit on a page.
		/// </summary>
		/// <param name="rcReport"></param>
		/// <returns></returns>
		private int GetChannelItemsPerPage( System.Drawing.Rectangle rcReport )
		{
			// Whole rows that fit, minus the header row. For example, a height of 1000 with
			// 25-pixel rows gives 40 - 1 = 39 items. The bounds must hold at least two rows, or
			// GetNumberOfPages divides by zero.
			return rcReport.Height / m_objPrintHelpers.GetTableRowHeight( ) - HEADER_ROWS;
		}

		/// <summary>
		/// Calculate and return the number of pages needed to print the table.
		/// </summary>
		/// <param name="rcReport"></param>
		private int GetNumberOfPages( System.Drawing.Rectangle rcReport )
		{
			int iChannelItemsPerPage = GetChannelItemsPerPage( rcReport );
			int iNumPages = lsvReport.Items.Count / iChannelItemsPerPage;

			// Add another page of there are "extra" items that don't fill
			// a complete page.
			if( decimal.Remainder( lsvReport.Items.Count, iChannelItemsPerPage ) != 0 ) iNumPages++;
			return iNumPages;
		}


		/// <summary>
		/// Adjust the column widths to fit the column text and to fit in the window.
		/// </summary>
		/// <param name="objGraphics"></param>
		/// <param name="rcReport"></param>
		private void AdjustColumnWidths(System.Drawing.Graphics objGraphics, ref System.Drawing.Rectangle rcReport)
		{
			// If we can't fit the table on the page, try a smaller font.
			bool bNeedsToShrink = true;
			// The widths are re-measured at each smaller font until the table fits the page width.
			// The "99" adds padding to every cell.
			while( bNeedsToShrink ) 
			{
				// Set the widths to the size of the column titles.
				foreach( PrintColumnInfo colInfo in m_arPrintColumns )
				{
					colInfo.Width = (int) objGraphics.MeasureString( colInfo.Title + "99", m_objPrintHelpers.ReportFont ).Width;
				}

				// Set the widths to the size of the item values.
				foreach( ListViewItem objItem in lsvReport.Items )
				{
					for( int i = 0; i < m_arPrintColumns.Length; i++ )
					{
						m_arPrintColumns[i].Width = Math.Max( m_arPrintColumns[i].Width, (int)objGraphics.MeasureString( objItem.SubItems[m_arPrintColumns[i].Index].Text + "99", m_objPrintHelpers.ReportFont ).Width );
					}
				}

				// Add the column widths together to see if we can fit 
				// the table on one page. If we can't, try a smaller font.
				int iTableWidth = 0;
				foreach( PrintColumnInfo colInfo in m_arPrintColumns )
				{
					iTableWidth += colInfo.Width;
				}
				bNeedsToShrink = iTableWidth > rcReport.Width;
				if( bNeedsToShrink ) m_objPrintHelpers.ShrinkReportFont( );

				// Center the table on the page if it is small enough to do so.
				if( iTableWidth < rcReport.Width )
				{
					int iExtra = (rcReport.Width - iTableWidth) / 2;
					rcReport.Width = iTableWidth;
					rcReport.X += iExtra;
				}
			}
		}


		/// <summary>
		/// Draw the column titles and the table.
		/// </summary>
		/// <param name="objGraphics"></param>
		/// <param name="rcReport"></param>
		private void DrawColumnsAndTable(System.Drawing.Graphics objGraphics, ref System.Drawing.Rectangle rcReport)
		{
			// Adjust the width of the rectangle to fit the columns.
			int iWidth = 0;
			foreach( PrintColumnInfo colInfo in m_arPrintColumns )
			{
				iWidth += colInfo.Width;
			}
			rcReport.Width = iWidth;

			// Draw the outline of the table.
			objGraphics.DrawRectangle( m_objPrintHelpers.PrintLine, rcReport );

			// Create a StringFormat to draw the column titles centred.
			StringFormat objStringFormat = new StringFormat( );
			objStringFormat.Alignment = StringAlignment.Center;
			objStringFormat.LineAlignment = StringAlignment.Center;

			// Draw the column titles.
			int iRowHeight = m_objPrintHelpers.GetTableRowHeight( );
			int x = rcReport.Left;
			foreach( PrintColumnInfo colInfo in m_arPrintColumns )
			{
				Rectangle rcText = new Rectangle( x, rcReport.Top, colInfo.Width, iRowHeight );
				x += colInfo.Width;
				// Each column's right-hand line runs the full table height. The last one coincides
				// with the outline.
				objGraphics.DrawLine( m_objPrintHelpers.PrintLine, x, rcReport.Top, x, rcReport.Bottom );
				objGraphics.DrawString( colInfo.Title, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, rcText, objStringFormat );
			}
		}


		private void DrawReportTable(System.Drawing.Graphics objGraphics, System.Drawing.Rectangle rcReport, bool bMeasureOnly)
		{
			int iRowHeight = m_objPrintHelpers.GetTableRowHeight( );
			// This is the smaller of a full page and the items left. StartItemIndex advances by
			// this count at the end, even in measure-only passes, and that advance is what moves
			// printing through the pages.
			int iNumItemsToDraw = Math.Min(GetChannelItemsPerPage( rcReport ), lsvReport.Items.Count - m_objPrintHelpers.StartItemIndex );
			rcReport.Height = iRowHeight * ( iNumItemsToDraw + HEADER_ROWS );

			// Draw the outline of the table, column lines and labels.
			DrawColumnsAndTable(objGraphics, ref rcReport);

			// Create a StringFormat to draw the items vertically centred.
			StringFormat objStringFormat = new StringFormat( );
			objStringFormat.LineAlignment = StringAlignment.Center;

			// Loop through the items and draw them.
			for( int y = 0; y < iNumItemsToDraw; y++ )
			{
				// Draw the entries in the columns.
				int x = rcReport.Left;
				foreach( PrintColumnInfo colInfo in m_arPrintColumns )
				{
					Rectangle rcText = new Rectangle( x, rcReport.Top + iRowHeight * ( y + HEADER_ROWS ), colInfo.Width, iRowHeight );
					x += colInfo.Width;

					// Left maps to Near, Right to Far. Near cells get a 5-pixel inset from the
					// column line.
					objStringFormat.Alignment = colInfo.Alignment == HorizontalAlignment.Right ? StringAlignment.Far : colInfo.Alignment == HorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
					if( objStringFormat.Alignment == StringAlignment.Near)
					{
						rcText.X +=5;
						rcText.Width -= 5;
					}
					if( ! bMeasureOnly )
					{
						objGraphics.DrawString( lsvReport.Items[m_objPrintHelpers.StartItemIndex + y].SubItems[colInfo.Index].Text, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, rcText, objStringFormat );
					}
				}

				// Draw the bottom line.
				int iBottomY = rcReport.Top + iRowHeight * ( y + HEADER_ROWS );
				objGraphics.DrawLine( m_objPrintHelpers.PrintLine, rcReport.Left, iBottomY, rcReport.Right, iBottomY );

				// If this is a last item, print total information
				if (m_objPrintHelpers.StartItemIndex + y + 1 == lsvReport.Items.Count)
				{
					string strTotalRunTime = string.Format("{0}\t{1}",this.lblTotalRunTime.Text, this.txtTotalRunTime.Text);
					string strTotalVolume = string.Format("{0}\t{1}",this.lblTotalVolume.Text, this.txtTotalVolume.Text);
					string strSensor = string.Format("{0}\t{1}",this.lblActive.Text, this.cboActive.Items[this.cboActive.SelectedIndex].ToString());

					objGraphics.DrawString(string.Format("{0}\r\n{1}\r\n{2}", strTotalRunTime, strTotalVolume, strSensor), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, rcReport.Left, rcReport.Bottom + 4);
				}
			}
			m_objPrintHelpers.StartItemIndex += iNumItemsToDraw;
		}

		/// <summary>
		/// Size the list view columns to fit the header text and the visible items,
		/// returning the total width of the columns.
		/// </summary>
		/// <param name="objListView"></param>
		/// <param name="bOnlyCheckVisibleItems"></param>
		/// <returns></returns>
		private int AdjustListViewColumnWidths(ListView objListView, bool bOnlyCheckVisibleItems)
		{
			int iTotalWidth = 0; // to return so we can resize the parent dialog

			// With no items the widths are left as they are and 0 is returned.
			if (objListView.Items.Count > 0)
			{
				Graphics objGraphics = objListView.CreateGraphics();
				for (int i = 0; i < objListView.Columns.Count; i++)
				{
					// we need to get it for the column header first,
					// so if there are no items it will still work
					int iColWidthInPixels = (int)objGraphics.MeasureString(objListView.Columns[i].Text, objListView.Font).Width;

					// we only need to deal with those items that
					// show in the display area of the listview control.
					for( int j = objListView.TopItem.Index; j < objListView.Items.Count; j++ )
					{
						if( objListView.ClientRectangle.Contains( objListView.Items[j].GetBounds( ItemBoundsPortion.Label ) ) )
						{
							ListViewItem.ListViewSubItem objListViewSubItem = objListView.Items[j].SubItems[i];
							if (objListViewSubItem != null)
							{
								iColWidthInPixels = Math.Max(iColWidthInPixels, (int)objGraphics.MeasureString(objListViewSubItem.Text, objListView.Font).Width);
							}
						}
						else
						{
							// When only visible rows are checked, the scan stops at the first row
							// whose label lies outside the control.
							if( bOnlyCheckVisibleItems ) break;
						}
					}
					// The first column gets 20 extra pixels when a small image list is set.
					if( i == 0 && objListView.SmallImageList != null )
					{
						iColWidthInPixels += 20;
					}
					// because of the padding given to the text in the items
					// we need to add a little padding ourselves to make 
					// everything look good
					objListView.Columns[i].Width =iColWidthInPixels + (int)objGraphics.MeasureString("9 ", objListView.Font).Width;
					iTotalWidth += objListView.Columns[i].Width;
				}
				objGraphics.Dispose();
			}
			return iTotalWidth;
		}


		private void PopulateReportList(PumpReport.ReportInfo objReportInfo, bool bResizeWindow, string a_strChannel)
		{
			int iFill = ++m_iFillCount;
			lsvReport.Items.Clear();

			TimeSpan totalRunTime;
			totalRunTime = new TimeSpan();
			double flowVolume = 0.0;

			ArrayList aryListViewItems = new ArrayList();

			TimeSpan timeSpan = ((ReadingInterval)this.cboTimeInterval.SelectedItem).GetTimeSpan();

			string	strDateTimeFormatString = "dd/MM/yy HH:mm";
			// An empty format string gives the general date and time, which keeps seconds for
			// intervals under a minute.
			if (timeSpan.TotalSeconds < 60.0) strDateTimeFormatString = "";
			else strDateTimeFormatString = ReportInterface.GetDateTimeFormat();

			LoggingFunction loggingFunction = null;
			loggingFunction = objReportInfo.EventData.CreateDerivedLoggingFunction(timeSpan, EventDataBlockTypes.PumpedFlow, a_strChannel);

			// Setup progress bar
			this.m_objStatusBarProgressBar.Text = resourceManager.GetString("srReportProgress");
			this.m_objStatusBarProgressBar.Minimum = 0;
			// The maximum is the number of intervals in the data range. For example, 7 days at 1 h
			// gives 168.
			this.m_objStatusBarProgressBar.Maximum = (int)((loggingFunction.DataFinish - loggingFunction.DataStart).TotalSeconds / timeSpan.TotalSeconds);
			this.m_objStatusBarProgressBar.Value = 0;

			LanguageConversion objLanguageConversion = new LanguageConversion();

			// NaN means the flow rate has not been read yet, so the stored FlowRate is loaded only
			// on the first fill; later fills keep the edited value. A missing FlowRate gives 0.0.
			// The number format matches the one used when saving in UpdateParameters.
			if( double.IsNaN( this.m_dFlowRate ) ) 
			{
				this.m_dOriginalFlowRate = m_dFlowRate = this.m_objEventDataBlock.ExtraParameters.ContainsKey( "FlowRate" ) ? double.Parse( this.m_objEventDataBlock.ExtraParameters["FlowRate"], objLanguageConversion.NumberFormat ) : 0.0;
			}
			txtFlowRate.Text = this.m_dFlowRate.ToString( "F2" );

			// The range start is rounded down to an interval boundary. dtStart is one interval
			// later, and the loop runs at least until time reaches it.
			DateTime dtStartRange = Valmebex.Utilities.DateTimeUtilities.RoundDateTimeDown(objReportInfo.PWObj.SelectedDataStart, timeSpan);
			DateTime dtStart = Valmebex.Utilities.DateTimeUtilities.RoundDateTimeDown(objReportInfo.PWObj.SelectedDataStart, timeSpan) + timeSpan;
			
			double dValue; DateTime dtReading; 
			if (loggingFunction.GetFirstReading(out dValue, out dtReading, dtStartRange))
			{
				DateTime time = dtReading;
				do
				{
					if(!LoggingFunction.IsNoValueReading( dValue ))
					{
						DateTime nextTime = time + timeSpan;

						// Each row is labelled with the end of its period, not the start. The
						// dry-time corrections below and the copy command both parse this text
						// back with DateTime.Parse.
						ListViewItem objListViewItem = new ListViewItem(nextTime.ToString(strDateTimeFormatString));

						// incremental and non-incremental this is an instant value that we want to average over the reporting interval
						// so we divide by the amount of readings/intervals per hour
						// The reading is in l/s, and 1 l/s is 3.6 m3/h, so this is the volume in m3
						// that the volume column and the total convert to litres.
						double intervalVolume = dValue / (3600.0 / timeSpan.TotalSeconds);
						intervalVolume *= 3.6;

						flowVolume = flowVolume + intervalVolume;

						// Run time is the period's mean flow times the interval length, divided by
						// the pump's flow rate. For example, a reading of 2 over 3600 s at a flow
						// rate of 8 gives 900 s, shown as 00:15:00. The seconds are rounded to
						// whole seconds before the TimeSpan is built. A zero rate (none stored)
						// gives no run time.
						TimeSpan reportRunTime = new TimeSpan(0, 0, m_dFlowRate == 0.0 ? 0 : (int)Math.Round((dValue * timeSpan.TotalSeconds) / m_dFlowRate));
						totalRunTime = totalRunTime + reportRunTime; // add to running total


						// Dry time is whatever part of the interval the pump did not run. For
						// example, 3600 s minus 900 s of run time gives 00:45:00. It goes negative
						// when run time exceeds the interval.
						TimeSpan reportDryTime = timeSpan - reportRunTime;

						objListViewItem.SubItems.Add(new ListViewItem.ListViewSubItem(objListViewItem, reportRunTime.ToString()));
						objListViewItem.SubItems.Add(new ListViewItem.ListViewSubItem(objListViewItem, reportDryTime.ToString()));


						{
							objListViewItem.SubItems.Add(new ListViewItem.ListViewSubItem(objListViewItem, DalleRex.CommonData.DataUnitsType.ConvertUnits(dValue, DataUnitsEnum.litres_per_second, (DataUnitsEnum)(cboAverageUnits.SelectedItem as DataUnitsType)).ToString("F2")));
							objListViewItem.SubItems.Add(new ListViewItem.ListViewSubItem(objListViewItem, DalleRex.CommonData.DataUnitsType.ConvertUnits(intervalVolume, DataUnitsEnum.m3_per_hour, DataUnitsEnum.litres_per_hour).ToString("F2")));
							// Activate events are counted from the period start up to the period
							// end.
							int iEventCount = objReportInfo.EventData.GetEventCountForInterval( EventDataBlockTypes.PumpedFlow, ChangeOfStateEventState.Activate, time, time + timeSpan, objReportInfo.Channel );
							objListViewItem.SubItems.Add(new ListViewItem.ListViewSubItem(objListViewItem, iEventCount.ToString()));

							// Add the row to the array of items.
							aryListViewItems.Add(objListViewItem);
						}
					}

					// One row per interval, as the maximum counts them.
					this.m_objStatusBarProgressBar.Value = aryListViewItems.Count;

					// This lets queued UI events run during a long fill. Any handler that calls
					// PopulateReportList can therefore re-enter it mid-loop; that newer fill has
					// filled the list, the totals and the progress bar, so this one stops.
					System.Windows.Forms.Application.DoEvents();
					if (iFill != m_iFillCount) return;

					// Spans from 28 to 364 days step by calendar months rather than a fixed span.
					// The month count is the span divided by 28 days and truncated. For example,
					// 31 days gives 1 month, 56 days gives 2 and 90 days gives 3.
					if (timeSpan.Days >= 28 && timeSpan.Days < 365)
					{
						time = time.AddMonths((int)(timeSpan.TotalSeconds / (60.0 * 60.0 * 24.0 * 28.0)));
					}
					else
					{
						time = time.Add(timeSpan);
					}
				} while (loggingFunction.GetNextReading(out dValue, out dtReading, objReportInfo.PWObj.SelectedDataEnd.AddSeconds(-1.0)) || time < dtStart);
			}

			// Have a fudge for start and end data to make up the needed runtime so we can match with site details
			TimeSpan totalDryAtStart = new TimeSpan();
			if (aryListViewItems.Count > 0)
			{
				DateTime dtFirst = DateTime.Parse(((ListViewItem)aryListViewItems[0]).SubItems[0].Text);
				TimeSpan spanFromStart = dtFirst.Subtract((DateTime)loggingFunction.CustomValues["LoggingStartTime"]);

				TimeSpan spanRun = TimeSpan.Parse(((ListViewItem)aryListViewItems[0]).SubItems[1].Text);
				// This applies when logging started inside the first period. The first row's dry
				// time is then measured from the logging start instead of the whole interval. For
				// example, with a 1 h interval, a row labelled 10:00 and logging from 09:20, the
				// span is 40 min; with 15 min of run time, dry is 00:25:00.
				if (spanFromStart < timeSpan)
				{
					totalDryAtStart = spanFromStart - spanRun;

					((ListViewItem)aryListViewItems[0]).SubItems[2].Text = totalDryAtStart.ToString();
				}
			}		
			TimeSpan totalDryAtEnd = new TimeSpan();
			// This needs at least two rows, so a single row is only ever corrected at the start.
			// For example, a last row labelled 15:00 with a 1 h interval starts at 14:00. If
			// logging ended at 14:30 and the run was 10 min, dry becomes 00:20:00.
			if (aryListViewItems.Count > 1)
			{
				int idx = aryListViewItems.Count-1;
				DateTime dtLast = DateTime.Parse(((ListViewItem)aryListViewItems[idx]).SubItems[0].Text);
				// The label is the period end, so one interval is subtracted to get the period
				// start.
				dtLast = dtLast.Subtract(timeSpan);
				TimeSpan spanToEnd = ((DateTime)loggingFunction.CustomValues["LoggingEndTime"]).Subtract(dtLast);

				TimeSpan spanRun = TimeSpan.Parse(((ListViewItem)aryListViewItems[idx]).SubItems[1].Text);
				if (spanToEnd < timeSpan)
				{
					totalDryAtEnd = spanToEnd - spanRun;

					((ListViewItem)aryListViewItems[idx]).SubItems[2].Text = totalDryAtEnd.ToString();
				}
			}		

			m_objStatusBarProgressBar.Clear();

			// Add the Items to the ListView.

			ListViewItem[] aryListViewItemsList = new ListViewItem[aryListViewItems.Count];
			for(int i = 0; i < aryListViewItems.Count; i++)
			{
				aryListViewItemsList[i] = (ListViewItem)aryListViewItems[i];
			}

			this.lsvReport.Items.AddRange( aryListViewItemsList );

			// Resize the parent windows so items do not go off screen
			if ((bResizeWindow) && (this.lsvReport.Items.Count > 0))
			{
				AdjustListViewColumnWidths(lsvReport, true);
				ListViewItem lastItem = lsvReport.Items[lsvReport.Items.Count - 1];
				// The height grows or shrinks so the list is tall enough to show its last row. The
				// width adds the frame border and a vertical scroll bar to the first row's width.
				this.Height = this.Height - this.lsvReport.Height + lastItem.Bounds.Bottom + 4;
				this.Width = lsvReport.Items[0].GetBounds(ItemBoundsPortion.Entire).Width + (this.Bounds.Width - this.ClientSize.Width) + Win32API.GetSystemMetrics(SystemMetrics.SM_CXVSCROLL) + 4;
			}

			// Update the totals controls
			this.txtTotalRunTime.Text = totalRunTime.ToString();
			this.txtTotalVolume.Text = string.Format("{0,1:F2} {1}", DalleRex.CommonData.DataUnitsType.ConvertUnits(flowVolume, DataUnitsEnum.m3_per_hour, DataUnitsEnum.litres_per_hour), new DataUnitsType(DataUnitsEnum.litres_per_hour).ToString());
		}

		private void UpdateParameters()
		{
			try 
			{
				LanguageConversion objLanguageConversion = new LanguageConversion( );
				// If parsing or saving throws, the catch shows the error and the last line
				// restores the text from m_dFlowRate. A failed parse leaves the previous rate in
				// place. A failed save after a good parse keeps the new rate.
				m_dFlowRate = LanguageConversion.NumberSeparatorDouble( this.txtFlowRate.Text );
				// The rate is stored with two decimals in the LanguageConversion number format, so
				// the load in PopulateReportList can parse it back.
				m_objEventDataBlock.ExtraParameters[ "FlowRate" ] = m_dFlowRate.ToString( "F2", objLanguageConversion.NumberFormat );
				this.m_objReportInfo.EventData.SetEventDataBlock( m_objEventDataBlock );
				((IPlugInForm)this).SourcePlugIn.Host.Execute( new PlugCmd( ((IPlugInForm)this).SourcePlugIn, "", "saveeventparameters", this.m_objReportInfo.EventData ) );
				PopulateReportList( this.m_objReportInfo, false, m_strChannel );
			}
			catch
			{
				ModelessMessageBox.Show( this, "Invalid value", resourceManager.GetString("srError") );
				txtFlowRate.Focus( );
			}
			txtFlowRate.Text = this.m_dFlowRate.ToString( "F2" );
		}

		private void lsvReport_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			bool bAscending = true;//the default

			if (lsvReport.ListViewItemSorter!= null && lsvReport.ListViewItemSorter.GetType() == typeof(ListViewItemComparer))
			{
				if ((lsvReport.ListViewItemSorter as ListViewItemComparer).Column == e.Column)
				{
					bAscending = !(lsvReport.ListViewItemSorter as ListViewItemComparer).Ascending;
				}
			}

			// Clicking the current sort column toggles the direction; clicking any other column
			// starts ascending. The third argument is true only for column 0.
			lsvReport.ListViewItemSorter = new ListViewItemComparer(e.Column, bAscending, lsvReport.Columns[e.Column].Index == 0 );
		}

		private void PumpReportForm_Load(object sender, System.EventArgs e)
		{
			// Set this to true, so that the changed active event does not try and update
			// the report, this must and will always be done manually
			m_bInitialising = true;

			this.cboTimeInterval.Items.Clear();
			ReadingInterval selectedInterval = null;
			foreach( ReadingIntervalEnum readingInterval in ReadingInterval.GetAvailableReadingIntervals( ReadingIntervalEnum.Minutes1440 ) )
			{
				// Only intervals above Seconds30 are listed, and the first day entry is
				// preselected.
				if( (int)readingInterval > (int)ReadingIntervalEnum.Seconds30 )
				{
					int iIndex = cboTimeInterval.Items.Add( new ReadingInterval( readingInterval ) );
					if( selectedInterval == null && (int)readingInterval == (int)ReadingIntervalEnum.Minutes1440 )
					{
						selectedInterval = (ReadingInterval)this.cboTimeInterval.Items[iIndex];
					}
				}
			}
			// Setting the selection fires cboTimeInterval_SelectedIndexChanged, which fills the
			// list. That handler is not guarded by m_bInitialising. Filling uses
			// m_objStatusBarProgressBar, which only the StatusBarPanels getter creates, so the
			// host must read StatusBarPanels before the form loads.
			this.cboTimeInterval.SelectedItem = selectedInterval;

			AdjustListViewColumnWidths(lsvReport, true);

			// A missing activeHigh counts as true, which selects index 0. Any value other than
			// True or False makes bool.Parse throw.
			if (this.m_objEventDataBlock.ExtraParameters.ContainsKey("activeHigh") ? bool.Parse( this.m_objEventDataBlock.ExtraParameters["activeHigh"]) : true)
			{
				this.cboActive.SelectedIndex = 0;
			}
			else
			{
				this.cboActive.SelectedIndex = 1;
			}

			m_bInitialising = false;
		}
		
		private void cboTimeInterval_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			PopulateReportList(m_objReportInfo, false, m_strChannel);
		}

		private void cboAverageUnits_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int iIndex = 3;
			// This waits until the form is visible, because filling needs a selected interval and
			// the progress bar, which are not ready during construction. Column 3 is the average
			// flow column that carries the unit name.
			if( this.Visible )
			{
				this.lsvReport.Columns[iIndex].Text = string.Format("{0} ({1})", resourceManager.GetString("srAverageFlow"), this.cboAverageUnits.Items[this.cboAverageUnits.SelectedIndex].ToString());
				cboTimeInterval_SelectedIndexChanged( sender, e );
			}
		}

		private void ToolStripButtonClick(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem == m_btnCopy)
			{
				string strCopy = "";
				bool bIsFirst = true;
				foreach (ColumnHeader ch in lsvReport.Columns)
				{
					if (!bIsFirst) strCopy = strCopy + "\t";
					strCopy = strCopy + ch.Text;

					bIsFirst = false;
				}

				strCopy = strCopy + "\n";


				foreach (ListViewItem lvi in lsvReport.Items)
				{
					bIsFirst = true;
					foreach (ListViewItem.ListViewSubItem lvsi in lvi.SubItems)
					{
						string strText = lvsi.Text;
						if (bIsFirst) 
						{
							// The first column is reparsed and written as short date plus long
							// time, so the label must parse under the current culture.
							DateTime dt = DateTime.Parse(lvsi.Text);
							strText = string.Format("{0} {1}", dt.ToShortDateString(), dt.ToLongTimeString());
						}
						else
						{
							strCopy = strCopy + "\t";
						}
						strCopy = strCopy + strText;
						bIsFirst = false;
					}
					strCopy = strCopy + "\n";
				}

				System.Windows.Forms.Clipboard.SetDataObject(strCopy);		
			}
		}
		
		private void txtFlowRate_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter commits the rate. Marking the key handled keeps the carriage return out of the
			// text box. Leaving the box afterwards commits again.
			if (e.KeyChar == '\r')
			{
				UpdateParameters();
				e.Handled = true;
			}
		}

		private void txtFlowRate_Leave(object sender, System.EventArgs e)
		{
			UpdateParameters();
		}

		private bool m_bInitialising = true;
		private string m_strChannel = "";

		private void cboActive_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_bInitialising == false)
			{
				m_objEventDataBlock.ExtraParameters["activeHigh"] = (this.cboActive.SelectedIndex != 1).ToString();
				this.m_objReportInfo.EventData.SetEventDataBlock( m_objEventDataBlock );
				((IPlugInForm)this).SourcePlugIn.Host.Execute( new PlugCmd( ((IPlugInForm)this).SourcePlugIn, "", "saveeventparameters", this.m_objReportInfo.EventData ) );
				PopulateReportList( this.m_objReportInfo, false, m_strChannel );
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{

		}
	}
}
