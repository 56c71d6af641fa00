/*
 * Lists the event entries of a report in a details list view, keeping only entries inside each
 * event's start and end dates whose type is ticked in one of four checkboxes, and exposes the
 * result to a plug-in host with a copy button and printing. The constructor builds the list, then
 * restores the checkbox states from the config file. Any restored state that differs from the
 * designer default raises CheckedChanged and rebuilds the list. Printing runs through
 * PrintHelpers: its page-setup event sizes the columns and counts pages, and its print event draws
 * one page of rows starting at the helper's StartItemIndex, then moves that index on. Checkbox
 * states and page settings are both stored under the "EventDataReport" section.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Printing;
using DalleRex.PlugIn;
using DalleRex.CommonLib;
using DalleRex.CommonData;
using Valmebex.Win32;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	/// <summary>
	/// Summary description for EventsReportForm. 
	/// </summary>
	public class EventsReportForm : System.Windows.Forms.Form, IPlugInForm, IPlugInFormPrinting
	{
		// Resource manager for language validation...
		static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());
		#region Member Variables

		private System.Windows.Forms.ColumnHeader columnSite;
		private System.Windows.Forms.ColumnHeader columnDateTime;
		private System.Windows.Forms.ColumnHeader columnEvent;
		private System.Windows.Forms.ColumnHeader columnChannel;
		private System.Windows.Forms.ColumnHeader columnThreshold;
		private System.Windows.Forms.ColumnHeader columnValue;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ListView lsvReport;
		private System.Windows.Forms.CheckBox chkDataLoggingEvents;
		private System.Windows.Forms.CheckBox chkThresholdEvents;
		private System.Windows.Forms.CheckBox chkChangeOfState;
		private System.Windows.Forms.CheckBox chkSystemEvents;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Host plug-in that opened this form, handed back unchanged through
		/// IPlugInForm.SourcePlugIn.
		/// </summary>
		private IPlugBI m_objSourcePlugIn;

		/// <summary>
		/// Built with the localized report title; the constructor later puts the site name in front
		/// of it.
		/// </summary>
		private PrintHelpers m_objPrintHelpers = new PrintHelpers(resourceManager.GetString("srEventReport"));
		/// <summary>
		/// Maps each printed column to a list-view subitem index from 0 to 5, so every row must
		/// carry at least six subitems. All six are centered.
		/// </summary>
		private PrintColumnInfo[] m_arPrintColumns = new PrintColumnInfo[] {
			new PrintColumnInfo(resourceManager.GetString("srSite"), StringAlignment.Center, 0),
			new PrintColumnInfo(resourceManager.GetString("srDateTime"), StringAlignment.Center, 1),
			new PrintColumnInfo(resourceManager.GetString("srEventAlarm"), StringAlignment.Center, 2),
			new PrintColumnInfo(resourceManager.GetString("srChannel"), StringAlignment.Center, 3),
			new PrintColumnInfo(resourceManager.GetString("srThreshold"), StringAlignment.Center, 4),
			new PrintColumnInfo(resourceManager.GetString("srEventValue"), StringAlignment.Center, 5)};
		/// <summary>
		/// Cache for page settings: the PrinterSettings getter reloads it from config on every
		/// read, and the setter saves it back.
		/// </summary>
		private PageSettings m_objPageSettings;
		/// <summary>
		/// Kept so that a checkbox change can rebuild the list from the same data.
		/// </summary>
		private EventsReport.ReportInfo m_objReportInfo;
		/// <summary>
		/// Stays null until the host first reads ToolBars.
		/// </summary>
		private PWToolBar m_objToolBar = null;
		private ToolStripButton m_btnCopy;
		/// <summary>
		/// One row at the top of each printed page is reserved for the column titles.
		/// </summary>
		private const int HEADER_ROWS = 1;

		// Print column information
		private class PrintColumnInfo
		{
			public readonly string Title = "";
			/// <summary>
			/// Filled in by AdjustColumnWidths before any page is drawn; stays 0 until then.
			/// </summary>
			public int Width = 0;
			public int Index = -1;
			public StringAlignment Alignment = StringAlignment.Center;

			public PrintColumnInfo(string strTitle, StringAlignment eAlignment, int iIndex)
			{
				Title = strTitle;
				Alignment = eAlignment;
				Index = iIndex;
			}
		}

		#endregion

		#region Constructor

		public EventsReportForm(string siteName, IPlugBI objSourcePlugIn, EventsReport.ReportInfo objReportInfo)
		{
			// Get reference to the plugin running this form...
			m_objSourcePlugIn = objSourcePlugIn;

			// Save the report class
			m_objReportInfo = objReportInfo;
			// The printed title is two lines: the site name, a CRLF, then the localized report
			// name.
			m_objPrintHelpers.Title = siteName + "\r\n" + resourceManager.GetString("srEventReport");

			// Required for Windows Form Designer support
			InitializeComponent();

			// Generate the report
			PopulateReportList(m_objReportInfo, true);

			// The helpers call back into this form: page setup sizes the columns and counts pages,
			// and print report draws one page.
			m_objPrintHelpers.AllowSomePagesPrint = true;
			m_objPrintHelpers.PageSetupEvent += new PrintHelpers.PageSetupEventHandler(m_objPrintHelpers_PageSetupEvent);
			m_objPrintHelpers.PrintReportEvent += new PrintHelpers.PrintReportEventHandler(m_objPrintHelpers_PrintReport);
			
			// Each saved flag falls back to the checkbox's current value. Setting Checked to a
			// different value raises CheckedChanged, which rebuilds the list without resizing the
			// window.
			Valmebex.Utilities.ConfigFile cfg = new Valmebex.Utilities.ConfigFile();
			chkChangeOfState.Checked = cfg.GetBoolean("EventDataReport", "showChangeOfStateEvents", chkChangeOfState.Checked);
			chkDataLoggingEvents.Checked = cfg.GetBoolean("EventDataReport", "showDataLoggingEvents", chkDataLoggingEvents.Checked);
			chkSystemEvents.Checked = cfg.GetBoolean("EventDataReport", "showSystemEvents", chkSystemEvents.Checked);
			chkThresholdEvents.Checked = cfg.GetBoolean("EventDataReport", "showThresholdEvents", chkThresholdEvents.Checked);

			// Add the sorter...
			this.lsvReport.ListViewItemSorter = new ListViewItemComparer(1, true, true);
			// A column-1 ascending sorter was just installed, so this synthetic click takes the
			// handler's same-column branch and replaces it with the opposite direction on the
			// date/time column.
			this.lsvReport_ColumnClick(null, new ColumnClickEventArgs(1));
		}
		#endregion

		#region IPlugBI Members

		IPlugBI IPlugInForm.SourcePlugIn
		{
			get { return m_objSourcePlugIn; }
		}

		#endregion

		#region Form Routines

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region IPlugInForm Members

		/// <summary>
		/// False keeps the form open once the host has created it.
		/// </summary>
		bool IPlugInForm.CloseAfterCreate
		{
			get { return false; }
		}

		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get { return null; }
		}

		PWToolBar[] IPlugInForm.ToolBars
		{
			get
			{
				// Built once on first access. Later reads return the same toolbar wrapped in a new
				// array.
				if (m_objToolBar == null)
				{
					m_objToolBar = new PWToolBar();
					this.m_btnCopy = new ToolStripButton();
					
					this.m_objToolBar.Items.AddRange(new ToolStripItem[] { this.m_btnCopy});

					this.m_objToolBar.Dock = System.Windows.Forms.DockStyle.Top;
					this.m_objToolBar.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
					this.m_objToolBar.ImageList = this.imageList1;
					this.m_objToolBar.Location = new System.Drawing.Point(0, 0);
					this.m_objToolBar.Name = "tlbrEventsReport";
					this.m_objToolBar.Size = new System.Drawing.Size(0, 30);
					this.m_objToolBar.TabIndex = 0;
					this.m_objToolBar.ItemClicked += new ToolStripItemClickedEventHandler(ToolStripButtonClick);
					// Uses the fifth image of imageList1, the last of its five keyed entries.
					this.m_btnCopy.ImageIndex = 4;
					this.m_btnCopy.ToolTipText = resourceManager.GetString("srCopy");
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
			// no properties for this plugin, so return nothing
		}

		#endregion

		#region IPlugInFormPrinting Members

		bool IPlugInFormPrinting.EnableFilePrint
		{
			get { return true; }
		}

		bool IPlugInFormPrinting.EnableFilePrintPreview
		{
			get { return true; }
		}

		/// <summary>
		/// The settings returned by PrintReport go through the PrinterSettings setter, so they are
		/// written to config. PrintPreview does not store them.
		/// </summary>
		void IPlugInFormPrinting.Print()
		{
			(this as IPlugInFormPrinting).PrinterSettings = m_objPrintHelpers.PrintReport((this as IPlugInFormPrinting).PrinterSettings, false, Icon);
		}

		void IPlugInFormPrinting.PrintPreview()
		{
			m_objPrintHelpers.PrintReport((this as IPlugInFormPrinting).PrinterSettings, true, Icon);
		}

		PageSettings IPlugInFormPrinting.PrinterSettings
		{
			get
			{
				// Passed by ref so the helper can fill or replace the cached object before it is
				// returned.
				PrintHelpers.LoadPrinterConfig("EventDataReport", ref m_objPageSettings);
				return (m_objPageSettings);
			}

			set
			{
				m_objPageSettings = value;
				PrintHelpers.SavePrinterConfig("EventDataReport", ref m_objPageSettings);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventsReportForm));
			this.lsvReport = new System.Windows.Forms.ListView();
			this.columnSite = new System.Windows.Forms.ColumnHeader();
			this.columnDateTime = new System.Windows.Forms.ColumnHeader();
			this.columnEvent = new System.Windows.Forms.ColumnHeader();
			this.columnChannel = new System.Windows.Forms.ColumnHeader();
			this.columnThreshold = new System.Windows.Forms.ColumnHeader();
			this.columnValue = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.chkDataLoggingEvents = new System.Windows.Forms.CheckBox();
			this.chkThresholdEvents = new System.Windows.Forms.CheckBox();
			this.chkChangeOfState = new System.Windows.Forms.CheckBox();
			this.chkSystemEvents = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// lsvReport
			// 
			this.lsvReport.AllowColumnReorder = true;
			resources.ApplyResources(this.lsvReport, "lsvReport");
			this.lsvReport.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnSite,
            this.columnDateTime,
            this.columnEvent,
            this.columnChannel,
            this.columnThreshold,
            this.columnValue});
			this.lsvReport.GridLines = true;
			this.lsvReport.Name = "lsvReport";
			this.lsvReport.SmallImageList = this.imageList1;
			this.lsvReport.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lsvReport.UseCompatibleStateImageBehavior = false;
			this.lsvReport.View = System.Windows.Forms.View.Details;
			this.lsvReport.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lsvReport_ColumnClick);
			// 
			// columnSite
			// 
			resources.ApplyResources(this.columnSite, "columnSite");
			// 
			// columnDateTime
			// 
			resources.ApplyResources(this.columnDateTime, "columnDateTime");
			// 
			// columnEvent
			// 
			resources.ApplyResources(this.columnEvent, "columnEvent");
			// 
			// columnChannel
			// 
			resources.ApplyResources(this.columnChannel, "columnChannel");
			// 
			// columnThreshold
			// 
			resources.ApplyResources(this.columnThreshold, "columnThreshold");
			// 
			// columnValue
			// 
			resources.ApplyResources(this.columnValue, "columnValue");
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			this.imageList1.Images.SetKeyName(4, "");
			// 
			// chkDataLoggingEvents
			// 
			resources.ApplyResources(this.chkDataLoggingEvents, "chkDataLoggingEvents");
			this.chkDataLoggingEvents.Checked = true;
			this.chkDataLoggingEvents.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDataLoggingEvents.Name = "chkDataLoggingEvents";
			this.chkDataLoggingEvents.CheckedChanged += new System.EventHandler(this.VisibleEventsCheckedChanged);
			// 
			// chkThresholdEvents
			// 
			resources.ApplyResources(this.chkThresholdEvents, "chkThresholdEvents");
			this.chkThresholdEvents.Checked = true;
			this.chkThresholdEvents.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkThresholdEvents.Name = "chkThresholdEvents";
			this.chkThresholdEvents.CheckedChanged += new System.EventHandler(this.VisibleEventsCheckedChanged);
			// 
			// chkChangeOfState
			// 
			resources.ApplyResources(this.chkChangeOfState, "chkChangeOfState");
			this.chkChangeOfState.Checked = true;
			this.chkChangeOfState.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkChangeOfState.Name = "chkChangeOfState";
			this.chkChangeOfState.CheckedChanged += new System.EventHandler(this.VisibleEventsCheckedChanged);
			// 
			// chkSystemEvents
			// 
			resources.ApplyResources(this.chkSystemEvents, "chkSystemEvents");
			this.chkSystemEvents.Checked = true;
			this.chkSystemEvents.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkSystemEvents.Name = "chkSystemEvents";
			this.chkSystemEvents.CheckedChanged += new System.EventHandler(this.VisibleEventsCheckedChanged);
			// 
			// EventsReportForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.chkSystemEvents);
			this.Controls.Add(this.chkChangeOfState);
			this.Controls.Add(this.chkThresholdEvents);
			this.Controls.Add(this.chkDataLoggingEvents);
			this.Controls.Add(this.lsvReport);
			this.Name = "EventsReportForm";
			this.Closed += new System.EventHandler(this.EventsReportForm_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		#region Print Routines

		/// <summary>
		/// The column widths must be settled first. AdjustColumnWidths may narrow and center
		/// e.Bounds, and the page count is then worked out from those adjusted bounds.
		/// </summary>
		private void m_objPrintHelpers_PageSetupEvent(object sender, ref PrintHelpers.PageSetupEventArgs e)
		{
			AdjustColumnWidths(e.Graphics, ref e.Bounds);
			e.NumPages = GetNumberOfPages(e.Bounds);
		}

		private void m_objPrintHelpers_PrintReport(object sender, PrintHelpers.PrintReportEventArgs e)
		{
			DrawReportTable(e.Graphics, e.Bounds, e.MeasureOnly);
		}

		/// <summary>
		/// Integer rows per page minus the header row. For example, a height of 1000 with a row
		/// height of 20 gives 1000 / 20 - 1 = 49 data rows.
		/// </summary>
		private int GetChannelItemsPerPage(Rectangle rcReport)
		{
			return (rcReport.Height / m_objPrintHelpers.GetTableRowHeight() - HEADER_ROWS);
		}

		/// <summary>
		/// Rounds the page count up. For example, 100 items at 49 per page gives 100 / 49 = 2, and
		/// the remainder of 2 adds a third page.
		/// </summary>
		private int GetNumberOfPages(Rectangle rcReport)
		{
			int iItemPerPage = GetChannelItemsPerPage(rcReport);
			int iNumPages = lsvReport.Items.Count / iItemPerPage;

			if (decimal.Remainder(lsvReport.Items.Count, iItemPerPage) != 0)
				iNumPages += 1;

			return (iNumPages);
		}

		/// <summary>
		/// Repeats until the summed column widths fit the report width. Each pass remeasures titles
		/// and cells with the current report font, padded by "99", and shrinks the font whenever
		/// the table is still too wide.
		/// </summary>
		private void AdjustColumnWidths(Graphics objGraphics, ref Rectangle rcReport)
		{
			bool bRedo = true;

			while (bRedo)
			{
				// Initialize column widths to the title widths
				foreach (PrintColumnInfo objColumnInfo in m_arPrintColumns)
					objColumnInfo.Width = (int)objGraphics.MeasureString(objColumnInfo.Title + "99", m_objPrintHelpers.ReportFont).Width;

				// Update table column widths...
				foreach (ListViewItem objItem in lsvReport.Items)
				{
					// Each column's width is the widest of its title and every row's cell at that
					// column's subitem index.
					for (int iPos = 0; iPos < m_arPrintColumns.Length; iPos++)
						m_arPrintColumns[iPos].Width = Math.Max(m_arPrintColumns[iPos].Width,
							(int)objGraphics.MeasureString(objItem.SubItems[m_arPrintColumns[iPos].Index].Text + "99",
							m_objPrintHelpers.ReportFont).Width);
				}

				// Adjust report size to match table width for centering...
				int iTableWidth = 0;

				foreach (PrintColumnInfo objColumnInfo in m_arPrintColumns)
					iTableWidth += objColumnInfo.Width;

				// A table exactly as wide as the bounds ends the loop and leaves the bounds
				// unchanged.
				bRedo = (iTableWidth > rcReport.Width);

				if (bRedo)
					m_objPrintHelpers.ShrinkReportFont();

				// A narrower table shrinks the bounds to the table width and shifts them right by
				// half the spare space. For example, a width of 800 and a table of 600 moves X by
				// 100 and sets the width to 600.
				if (iTableWidth < rcReport.Width)
				{
					int iCenter = (rcReport.Width - iTableWidth) / 2;	

					rcReport.Width = iTableWidth;
					rcReport.X += iCenter;
				}
			}
		}

		/// <summary>
		/// Sets the width to the summed column widths, draws the outer border, and writes each
		/// title centered in the top row. A vertical line is drawn at each column's right edge down
		/// to rcReport.Bottom, which the caller has already cut to this page's rows.
		/// </summary>
		private void DrawColumnsAndTable(Graphics objGraphics, ref Rectangle rcReport)
		{
			// Figure out the table width first...
			int iTableWidth = 0;

			foreach (PrintColumnInfo objColumnInfo in m_arPrintColumns)
				iTableWidth += objColumnInfo.Width;

			rcReport.Width = iTableWidth;
			objGraphics.DrawRectangle(m_objPrintHelpers.PrintLine, rcReport);

			// Draw text...
			StringFormat objStringFormat = new StringFormat();
			objStringFormat.Alignment = StringAlignment.Center;
			objStringFormat.LineAlignment = StringAlignment.Center;

			int iTableRowHt = m_objPrintHelpers.GetTableRowHeight();
			int iColumnLeft = rcReport.Left;

			// No need to adjust height here since we want headers to go on every page...
			foreach (PrintColumnInfo objColumnInfo in m_arPrintColumns)
			{
				Rectangle rcText =	new Rectangle(iColumnLeft, rcReport.Top,
					objColumnInfo.Width, iTableRowHt);

				iColumnLeft += objColumnInfo.Width;

				objGraphics.DrawLine(m_objPrintHelpers.PrintLine, iColumnLeft, rcReport.Top, iColumnLeft, rcReport.Bottom);

				objGraphics.DrawString(objColumnInfo.Title, m_objPrintHelpers.ReportFont,
					m_objPrintHelpers.PrintBrush , rcText, objStringFormat);
			}
		}

		/// <summary>
		/// Draws the rows that fit on this page, starting at the helper's shared StartItemIndex.
		/// For example, with 100 items, 49 per page and StartItemIndex 98, it draws min(49, 2) = 2
		/// rows in a table three rows high.
		/// </summary>
		private void DrawReportTable(Graphics objGraphics, Rectangle rcReport, bool bMeasureOnly)
		{
			int iTableRowHt = m_objPrintHelpers.GetTableRowHeight();
			int iVisibleItems = Math.Min(GetChannelItemsPerPage(rcReport), this.lsvReport.Items.Count - m_objPrintHelpers.StartItemIndex);

			// Cuts the height to the header plus this page's rows, so the border and column lines
			// stop at the last row.
			rcReport.Height = iTableRowHt * (iVisibleItems + HEADER_ROWS);

			DrawColumnsAndTable(objGraphics, ref rcReport);

			// Draw text...
			StringFormat objStringFormat = new StringFormat();
			objStringFormat.LineAlignment = StringAlignment.Center;

			// Each row's text is skipped in measure-only mode, but the grid lines are still drawn.
			for (int iRow = 0; iRow < iVisibleItems; iRow++)
			{
				// Show channel rows...
				int iColumnLeft = rcReport.Left;

				foreach (PrintColumnInfo objColumnInfo in m_arPrintColumns)
				{
					Rectangle rcText =	new Rectangle(iColumnLeft, rcReport.Top + (iTableRowHt * (iRow + HEADER_ROWS)),
						objColumnInfo.Width, iTableRowHt);

					iColumnLeft += objColumnInfo.Width;

					objStringFormat.Alignment = objColumnInfo.Alignment;

					// Near-aligned cells get a 5-pixel inset from the left line. Every column in
					// m_arPrintColumns is centered, so this branch is not taken for the current
					// columns.
					if (objStringFormat.Alignment == StringAlignment.Near)
					{
						rcText.X += 5;
						rcText.Width -= 5;
					}
					
					if (!bMeasureOnly)
						objGraphics.DrawString(lsvReport.Items[m_objPrintHelpers.StartItemIndex + iRow].SubItems[objColumnInfo.Index].Text,
							m_objPrintHelpers.ReportFont , m_objPrintHelpers.PrintBrush , rcText, objStringFormat);
				}

				// The line sits at the top of the row, dividing it from the header or from the row
				// above. The last row is closed by the outer border.
				int iHorzLineTop = rcReport.Top + (iTableRowHt * (iRow + HEADER_ROWS));

				objGraphics.DrawLine(m_objPrintHelpers.PrintLine, rcReport.Left, iHorzLineTop, rcReport.Right, iHorzLineTop);
			}

			// Moved on even when only measuring, so the next call continues from the first row not
			// yet placed.
			m_objPrintHelpers.StartItemIndex += iVisibleItems;
		}

		/// <summary>
		/// Sizes each column to the widest of its header text and the cells of rows whose labels
		/// lie inside the client area, then adds the width of "9 ". The first column gets 20 extra
		/// pixels for the small icon. Returns the sum of the new widths, or 0 when the list is
		/// empty.
		/// </summary>
		private int AdjustListViewColumnWidths(ListView objListView, bool bOnlyCheckVisibleItems)
		{
			int iTotal = 0;

			if (objListView.Items.Count > 0)
			{
				Graphics objGraphics = objListView.CreateGraphics();
				for (int iColumn = 0; iColumn < objListView.Columns.Count; iColumn++)
				{
					int iMaxSize = (int)objGraphics.MeasureString(objListView.Columns[iColumn].Text ,objListView.Font).Width;
					
					// This starts at the first visible row. With bOnlyCheckVisibleItems, it
					// stops at the first row whose label is not inside the control's client area.
					for (int iRow = objListView.TopItem.Index; iRow < objListView.Items.Count; iRow++)
					{
						if (objListView.ClientRectangle.Contains(objListView.Items[iRow].GetBounds(ItemBoundsPortion.Label)))
						{
							ListViewItem.ListViewSubItem objSubItem = objListView.Items[iRow].SubItems[iColumn];
							
							if (objSubItem != null)
								iMaxSize = Math.Max(iMaxSize, (int)objGraphics.MeasureString(objSubItem.Text, objListView.Font).Width);
						}
						else if (bOnlyCheckVisibleItems)
						{
							break;
						}
					}
				
					// If the first column and there is an image list, add pixel width...
					if (iColumn == 0 && objListView.SmallImageList != null)
						iMaxSize += 20;

					// Add a space to the calculated pixel width
					objListView.Columns[iColumn].Width = iMaxSize + (int)objGraphics.MeasureString("9 " , objListView.Font).Width ;

					iTotal += objListView.Columns[iColumn].Width;
				}
				objGraphics.Dispose();
			}

			return (iTotal);
		}

		#endregion

		#region Report Routines

		/// <summary>
		/// Rebuilds the rows from scratch, one row per event entry that passes the date and type
		/// filters. The rows hold site, date/time, description, channel, threshold and value, in
		/// that order.
		/// </summary>
		private void PopulateReportList(EventsReport.ReportInfo objReportInfo, bool bResizeWindow)
		{
			// Clear the current items
			lsvReport.Items.Clear();

			if (objReportInfo.Events.Count > 0)
			{
				ArrayList arEventItems = new ArrayList();

				foreach (EventsReport.EventInfo objEventInfo in objReportInfo.Events)
				{
					// Add each event entry to the list view...
					foreach (EventDataBlock objBlock in objEventInfo.EventData.EventDataBlocks)
					{
						foreach (EventEntry objEventEntry in objBlock.EventDataEntries)
						{
							// Both ends of the date range are inclusive.
							if (objEventEntry.EventTime >= objEventInfo.StartDate && objEventEntry.EventTime <= objEventInfo.EndDate)
							{
								if (chkDataLoggingEvents.Checked && objEventEntry.EventType == EventType.DataLoggingEvent ||
									chkThresholdEvents.Checked && objEventEntry.EventType == EventType.ThresholdEvent ||
									chkChangeOfState.Checked && objEventEntry.EventType == EventType.ChangeOfStateEvent ||
									chkSystemEvents.Checked && objEventEntry.EventType == EventType.SystemEvent)
								{
									ListViewItem objEventItem = new ListViewItem(objEventInfo.EventData.SiteName);

									// Setup the values for the subitems...
									ListViewItem.ListViewSubItem objChannelItem = new ListViewItem.ListViewSubItem(objEventItem, "");
									ListViewItem.ListViewSubItem objThresholdItem = new ListViewItem.ListViewSubItem(objEventItem, "");
									ListViewItem.ListViewSubItem objValueItem = new ListViewItem.ListViewSubItem(objEventItem, "");

									// Tag keeps the raw DateTime next to the formatted text in the
									// date/time cell.
									objEventItem.Tag = objEventEntry.EventTime;
									// The event type's numeric value picks the row icon from
									// imageList1.
									objEventItem.ImageIndex = (int)objEventEntry.EventType;
									objEventItem.StateImageIndex = objEventItem.ImageIndex;
									objEventItem.SubItems.Add(new ListViewItem.ListViewSubItem(objEventItem, objEventEntry.EventTime.ToString()));
									objEventItem.SubItems.Add(new ListViewItem.ListViewSubItem(objEventItem, objEventEntry.Description));

									switch (objEventEntry.EventType)
									{
										case EventType.ChangeOfStateEvent :
										case EventType.ThresholdEvent :
										{
											// A change-of-state event that is actually a
											// ThresholdEventEntry is filled in the same way as a
											// threshold event.
											if (objEventEntry is ThresholdEventEntry)
											{
												ThresholdEventEntry objThresholdEvent = (ThresholdEventEntry)objEventEntry;

												// Only fill in if initial event
												if (objThresholdEvent.EventState != ThresholdEventState.Inactive)
												{
													objThresholdItem.Text = objThresholdEvent.ThresholdValue.ToString("F2");
													objValueItem.Text = objThresholdEvent.Value.ToString("F2");
													objChannelItem.Text = objThresholdEvent.Channel;
												}
											}
											else if (objEventEntry is ChangeOfStateEventEntry)
											{
												objChannelItem.Text = ((ChangeOfStateEventEntry)objEventEntry).ChannelDescription;
											}

											break;
										}
										case EventType.SystemEvent :
										{
											SystemEventEntry objSystemEvent = objEventEntry as SystemEventEntry;

											if (objSystemEvent != null)
											{
												// Puts a fresh blank cell in the channel slot. Only
												// output-relay states fill it, with the localized
												// word for output followed by the output index.
												objChannelItem = new ListViewItem.ListViewSubItem(objEventItem, "");

												if (objSystemEvent.EventState == SystemEventState.OutputRelayActive ||
													objSystemEvent.EventState == SystemEventState.OutputRelayInactive)
													objChannelItem.Text = string.Format("{0} {1}" , resourceManager.GetString("srOutput") , objSystemEvent.OutputIndex);
											}

											break;
										}
									}
									
									if (objChannelItem != null)
										objEventItem.SubItems.Add(objChannelItem);

									if (objThresholdItem != null)
										objEventItem.SubItems.Add(objThresholdItem);

									if (objValueItem != null)
										objEventItem.SubItems.Add(objValueItem);

									arEventItems.Add(objEventItem);
								}
							}
						}
					}
				}

				// Rows are gathered first and then added to the list view in one pass.
				foreach (ListViewItem lvi in arEventItems)
				{
					lsvReport.Items.Add(lvi);
				}
			}

			if (bResizeWindow && lsvReport.Items.Count > 0)
			{
				// Column widths are taken from the rows that are visible now, and the window is
				// then fitted to the content.
				AdjustListViewColumnWidths(lsvReport, true);

				// Resize window to match width of content...
				ListViewItem objLastItem = lsvReport.Items[lsvReport.Items.Count - 1];

				// Grows or shrinks the form so that the list's client area ends 4 pixels below the
				// last row's bottom edge.
				this.Height = Height - lsvReport.Height + objLastItem.Bounds.Bottom + 4;
				// Width is the first row's full width plus the window frame, the system vertical
				// scrollbar width and 4 pixels of slack.
				this.Width = lsvReport.Items[0].GetBounds(ItemBoundsPortion.Entire).Width + (Bounds.Width - ClientSize.Width)
					+ Win32API.GetSystemMetrics(SystemMetrics.SM_CXVSCROLL) + 4;
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Clicking the column that is already sorted reverses its direction. Any other column
		/// starts ascending. The comparer's third argument is true only for the column at index 1,
		/// the date/time column.
		/// </summary>
		private void lsvReport_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			bool bAscending = true;

			// Set the sort order to ascending by default.
			if (lsvReport.ListViewItemSorter != null && lsvReport.ListViewItemSorter.GetType() == typeof(ListViewItemComparer) &&
				(lsvReport.ListViewItemSorter as ListViewItemComparer).Column == e.Column)
			{
				// Determine if clicked column is already the column that is being sorted.
				// Reverse the current sort direction for this column.
				bAscending = !(lsvReport.ListViewItemSorter as ListViewItemComparer).Ascending;
			}

			// Set the ListViewItemSorter property to a new ListViewItemComparer object.
			lsvReport.ListViewItemSorter = new ListViewItemComparer(e.Column, bAscending, lsvReport.Columns[e.Column].Index ==1);
		}

		/// <summary>
		/// Checkbox changes rebuild the list but keep the current window size.
		/// </summary>
		private void VisibleEventsCheckedChanged(object sender, System.EventArgs e)
		{
			PopulateReportList(m_objReportInfo, false);
		}

		/// <summary>
		/// Saves the four filters under the same keys the constructor reads, so the next report
		/// opens with the same event types shown.
		/// </summary>
		private void EventsReportForm_Closed(object sender, System.EventArgs e)
		{
			Valmebex.Utilities.ConfigFile cfg = new Valmebex.Utilities.ConfigFile();
			cfg.SetBoolean("EventDataReport", "showChangeOfStateEvents", chkChangeOfState.Checked);
			cfg.SetBoolean("EventDataReport", "showDataLoggingEvents", chkDataLoggingEvents.Checked);
			cfg.SetBoolean("EventDataReport", "showSystemEvents", chkSystemEvents.Checked);
			cfg.SetBoolean("EventDataReport", "showThresholdEvents", chkThresholdEvents.Checked);
		}
		#endregion

		#region Buttons clicked
		/// <summary>
		/// Copies every row as tab-separated text, with a header line built from the column titles
		/// and each line ending in "\n".
		/// </summary>
		private void ToolStripButtonClick(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem == m_btnCopy)
			{
				// Build the clipboard text
				string strCopy = "";
				bool bIsFirst = true;


				foreach (ColumnHeader col in lsvReport.Columns)
				{
					if (!bIsFirst) strCopy += "\t";
					strCopy += col.Text;
					bIsFirst = false;
				}
				strCopy += "\n";

				foreach (ListViewItem item in lsvReport.Items)
				{
					int i = 1;
					foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
					{
						string s = subItem.Text;
						if ( i > 1 )
							strCopy += "\t";
						// The second subitem is the date/time text. It is parsed back into a
						// DateTime and written as the short date plus the long time, so the copied
						// time always includes seconds.
						if ( i == 2 )
						{
							DateTime dt = DateTime.Parse(subItem.Text);
							s = string.Format("{0} {1}", dt.ToShortDateString(), dt.ToLongTimeString());
						}
						strCopy += s;
						i++;
					}
					strCopy += "\n";
				}
				// The whole table goes onto the clipboard as a single string.
				Clipboard.SetDataObject(strCopy);
			}
		}
		#endregion

	}
}
