/*
 * Builds a rain gauge report for one channel by bucketing its on/off events into fixed time
 * intervals, counting OnTrue tips per bucket and multiplying by a height per tip, then lists
 * per-interval rainfall, average rate and tip count with a running total. Loading runs on a
 * BackgroundWorker started by RunWorker, which does nothing until the Shown event clears the
 * initialising flag. The worker hands each row back to the UI thread through UpdateItem and drives
 * the progress bar with State-tagged ReportProgress calls. Printing is driven by PrintHelpers
 * events: page setup sizes columns and counts pages, then each print call draws one page starting
 * at the shared StartItemIndex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Text;
using System.Resources;
using System.Drawing.Printing;
using System.Globalization;

using DalleRex.PlugIn;
using DalleRex.CommonLib;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using System.Threading;
using Valmebex.Utilities;
using System.Reflection;

namespace DalleRex.Reporting
{
	public class RainGaugeReportForm : System.Windows.Forms.Form, IPlugInForm, IPlugInFormPrinting
	{
        /// <summary>
        /// Static because the instance field initializer for m_objPrintHelpers below reads a string
        /// from it, and instance initializers cannot refer to other instance members.
        /// </summary>
        private static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ListView lsvReport;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cboTimeInterval;
		private RainGaugeReport.ReportInfo m_objReportInfo;
		/// <summary>
		/// The OnOff block for this channel, fetched once in the constructor; UpdateParameters
		/// writes the height per tip into it and hands it back to the event data before asking the
		/// host to save.
		/// </summary>
		private DalleRex.CommonData.EventDataBlock m_objEventDataBlock;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ComboBox cboAverageUnits;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtTotalRainfall;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtHeightPerTip;
		private DalleRex.PlugIn.IPlugBI m_objSourcePlugIn;
		private DalleRex.CommonLib.PrintHelpers m_objPrintHelpers = new DalleRex.CommonLib.PrintHelpers(resourceManager.GetString("srRainGaugeReport"));
		private System.Windows.Forms.Label lblSiteName;
		private System.Drawing.Printing.PageSettings m_objPageSettings;
		/// <summary>
		/// Last successfully parsed height per tip; UpdateParameters writes it back into the text
		/// box after every attempt, so a failed parse puts the previous value back on screen.
		/// </summary>
		private double m_dHeightPerTip = double.NaN;
		private System.ComponentModel.BackgroundWorker bwLoadListView;
		private System.ComponentModel.IContainer components;
		private ProgressBar progressBar1;
		private PWToolBar m_objToolBar;
		private ToolStripButton m_btnCopy;
		private string m_strChannel = "";
		/// <summary>
		/// Matches the subitem order built in PopulateReportList (date, rainfall, average, tip
		/// count), so index 2 is the average column whose print title gets the unit suffix.
		/// </summary>
		private const int AVERAGE_COLUMN_INDEX = 2;
		private const int HEADER_ROWS = 1;
		private PWStatusBarPanel m_objStatusBarPanel;
		/// <summary>
		/// Stays true until Shown; the constructor sets combo box selections, which raise
		/// SelectedIndexChanged, and this flag stops RunWorker from starting a load before the form
		/// is visible.
		/// </summary>
		private bool initialising = true;
        private PWStatusBarProgressBar m_objStatusBarProgressBar;
        private PWStatusBarProgressBar.PWStatusBarProgressBarProperties m_objPWStatusBarProgressBarProperties;
        private Button buttonUpdate;
        /// <summary>
        /// Tags passed as UserState to ReportProgress: Set makes the progress value the bar's
        /// Maximum, Update makes it the Value, Increment adds it to the Value.
        /// </summary>
        internal enum State { Set, Update, Increment };

		public RainGaugeReportForm(string siteName, IPlugBI objSourcePlugIn, RainGaugeReport.ReportInfo objReportInfo)
		{
			m_objSourcePlugIn = objSourcePlugIn;
			this.m_objReportInfo = objReportInfo;
			m_objPrintHelpers.Title = siteName + "\r\n" + resourceManager.GetString("srReport");
			this.m_strChannel = this.m_objReportInfo.Channel;
            // Fetched before InitializeComponent and kept for the form's lifetime so edits to the
            // height per tip go into this same block.
            this.m_objEventDataBlock = this.m_objReportInfo.EventData.GetEventDataBlock(EventDataBlockTypes.OnOff, this.m_strChannel);

			InitializeComponent();
			
			// The site and channel label is only filled when the report object is a PWObject;
			// otherwise it keeps its designer text.
			if (objReportInfo.PWObj is PWObject)
			{
				this.lblSiteName.Text = string.Format("{0} {1}", DataBase.GetAssociatedSite((PWObject)objReportInfo.PWObj).Name, this.m_strChannel);
			}

			m_objPrintHelpers.PageSetupEvent	  += new PrintHelpers.PageSetupEventHandler(m_objPrintHelpers_PageSetupEvent);
			m_objPrintHelpers.PrintReportEvent	  += new PrintHelpers.PrintReportEventHandler(m_objPrintHelpers_PrintReport);

			this.cboAverageUnits.Items.Add(new DataUnitsType(DataUnitsEnum.mm_per_hr));
			// Add returns the new item's index, so mm/day becomes the selected unit; the resulting
			// SelectedIndexChanged reaches RunWorker but is ignored while initialising.
			this.cboAverageUnits.SelectedIndex = this.cboAverageUnits.Items.Add(new DataUnitsType(DataUnitsEnum.mm_per_day));

			// Snapshot of column titles and alignments for printing; Index maps each print column
			// to the matching SubItems entry of every row.
			this.m_arPrintColumns = new PrintColumnInfo[this.lsvReport.Columns.Count];
			for (int index = 0; index < this.lsvReport.Columns.Count; index++)
				this.m_arPrintColumns[index] = new PrintColumnInfo(this.lsvReport.Columns[index].Text, this.lsvReport.Columns[index].TextAlign, index);

			this.cboTimeInterval.Items.Clear();
			ReadingInterval preferredReadingInterval = null;
			foreach (ReadingIntervalEnum interval in ReadingInterval.GetAvailableReadingIntervals(ReadingIntervalEnum.Minutes1440))
			{
				// Only intervals longer than 30 seconds are offered; the day-long 1440 minute
				// interval, when present, becomes the default.
				if (interval > ReadingIntervalEnum.Seconds30)
				{
					int index = cboTimeInterval.Items.Add(new ReadingInterval(interval));
					if ((preferredReadingInterval == null) 
						&& (interval == ReadingIntervalEnum.Minutes1440))
					{
						preferredReadingInterval = this.cboTimeInterval.Items[index] as ReadingInterval;
					}
				}
			}

			// If the day interval was not in the list this selects nothing, and RunWorker would
			// then fail when reading SelectedItem.
			this.cboTimeInterval.SelectedItem = preferredReadingInterval;

			this.lsvReport.ListViewItemSorter = new ListViewItemComparer(0, true, true);
			// The sorter was just set to column 0 ascending, so this simulated click on column 0
			// toggles it: the list starts sorted on the date column in descending order.
			this.lsvReport_ColumnClick(null, new ColumnClickEventArgs(0));
			// The list is still empty here, so the Items.Count check in AdjustListViewColumnWidths
			// skips all work and no widths change.
			this.AdjustListViewColumnWidths(this.lsvReport, true);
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RainGaugeReportForm));
            this.lsvReport = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.cboTimeInterval = new System.Windows.Forms.ComboBox();
            this.cboAverageUnits = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtTotalRainfall = new System.Windows.Forms.TextBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.txtHeightPerTip = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lblSiteName = new System.Windows.Forms.Label();
            this.bwLoadListView = new System.ComponentModel.BackgroundWorker();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lsvReport
            // 
            resources.ApplyResources(this.lsvReport, "lsvReport");
            this.lsvReport.AllowColumnReorder = true;
            this.lsvReport.CausesValidation = false;
            this.lsvReport.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader1,
            this.columnHeader5});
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
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cboTimeInterval
            // 
            resources.ApplyResources(this.cboTimeInterval, "cboTimeInterval");
            this.cboTimeInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTimeInterval.Name = "cboTimeInterval";
            this.cboTimeInterval.SelectedIndexChanged += new System.EventHandler(this.cboTimeInterval_SelectedIndexChanged);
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
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // txtTotalRainfall
            // 
            resources.ApplyResources(this.txtTotalRainfall, "txtTotalRainfall");
            this.txtTotalRainfall.Name = "txtTotalRainfall";
            this.txtTotalRainfall.ReadOnly = true;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            // 
            // txtHeightPerTip
            // 
            resources.ApplyResources(this.txtHeightPerTip, "txtHeightPerTip");
            this.txtHeightPerTip.Name = "txtHeightPerTip";
            this.txtHeightPerTip.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtHeightPerTip_KeyPress);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // lblSiteName
            // 
            resources.ApplyResources(this.lblSiteName, "lblSiteName");
            this.lblSiteName.Name = "lblSiteName";
            // 
            // bwLoadListView
            // 
            this.bwLoadListView.WorkerReportsProgress = true;
            this.bwLoadListView.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwLoadListView_DoWork);
            this.bwLoadListView.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwLoadListView_RunWorkerCompleted);
            this.bwLoadListView.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bwLoadListView_ProgressChanged);
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // buttonUpdate
            // 
            resources.ApplyResources(this.buttonUpdate, "buttonUpdate");
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // RainGaugeReportForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.txtHeightPerTip);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblSiteName);
            this.Controls.Add(this.txtTotalRainfall);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cboAverageUnits);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cboTimeInterval);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lsvReport);
            this.Name = "RainGaugeReportForm";
            this.Shown += new System.EventHandler(this.RainGaugeReportForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region PlugIn Overrides
		IPlugBI IPlugInForm.SourcePlugIn
		{
			get
			{
				return this.m_objSourcePlugIn;
			}
		}

		/// <summary>
		/// False keeps the form open after the host creates it.
		/// </summary>
		bool IPlugInForm.CloseAfterCreate
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// A new panel and progress bar are built on each read. The panel width is the measured
		/// width of "W" plus the progress text, plus 4 pixels of padding, measured with a throwaway
		/// StatusBar's graphics and font.
		/// </summary>
		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get
			{
				// Create the status bar panels
				m_objStatusBarPanel			= new PWStatusBarPanel();
				StatusBar sb				= new StatusBar();
				Graphics objGraphics		= sb.CreateGraphics();
				m_objStatusBarPanel.Width	= (int)objGraphics.MeasureString("W" + resourceManager.GetString("srReportProgress"), sb.Font).Width + 4;
				objGraphics.Dispose();
				sb.Dispose();

				// Create and initialise the status bar progress bar control
				this.m_objStatusBarProgressBar = new PWStatusBarProgressBar(this.m_objStatusBarPanel, ref this.m_objPWStatusBarProgressBarProperties);

				// Return the array of status bar panels required by this plug-in
				return new PWStatusBarPanel[] { this.m_objStatusBarPanel };
			}
		}

		/// <summary>
		/// Built once and cached, so repeated reads return the same toolbar and copy button.
		/// </summary>
		PWToolBar[] IPlugInForm.ToolBars
		{
			get
			{
				if (this.m_objToolBar == null)
				{
					m_objToolBar = new PWToolBar();
                    this.m_btnCopy = new ToolStripButton();

                    this.m_objToolBar.Items.AddRange(new ToolStripButton[] { this.m_btnCopy });
					
					// 
					// m_objToolBar (PWToolBar) Properties
					// 
					this.m_objToolBar.Dock = System.Windows.Forms.DockStyle.Top;
					this.m_objToolBar.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
					this.m_objToolBar.ImageList = this.imageList1;
					this.m_objToolBar.Location = new System.Drawing.Point(0, 0);
					this.m_objToolBar.Name = "tlbrLoggedDataReport";
					this.m_objToolBar.Size = new System.Drawing.Size(0, 30);
					this.m_objToolBar.TabIndex = 1;

                    //
                    // m_btnCopy (ToolStripButton) Properties
                    // 
                    this.m_objToolBar.ItemClicked += new ToolStripItemClickedEventHandler(ToolStripButtonClick);

					// Image 0 is the single image loaded into imageList1 by InitializeComponent.
					this.m_btnCopy.ImageIndex = 0;
					this.m_btnCopy.ToolTipText = resourceManager.GetString("srCopy");
				}

				return new PWToolBar[] { this.m_objToolBar };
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
			return;
		}
		#endregion

		#region IPlugInFormPrinting Members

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

		/// <summary>
		/// The unit suffix is appended only for the print run and the title is restored afterwards,
		/// so repeated prints do not pile up suffixes. The settings returned by PrintReport go
		/// through the PrinterSettings setter and are saved.
		/// </summary>
		void IPlugInFormPrinting.Print()
		{
			string strBackup = this.m_arPrintColumns[AVERAGE_COLUMN_INDEX].Title;
			this.m_arPrintColumns[AVERAGE_COLUMN_INDEX].Title += string.Format(" ({0})", (this.cboAverageUnits.SelectedItem as DataUnitsType).ToString());

			((IPlugInFormPrinting)this).PrinterSettings = m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, false, this.Icon);
			
			this.m_arPrintColumns[AVERAGE_COLUMN_INDEX].Title = strBackup;
		}

		/// <summary>
		/// Same temporary title change as Print, but the returned settings are not stored, so a
		/// preview does not save printer configuration.
		/// </summary>
		void IPlugInFormPrinting.PrintPreview()
		{
			string strBackup = this.m_arPrintColumns[AVERAGE_COLUMN_INDEX].Title;
			this.m_arPrintColumns[AVERAGE_COLUMN_INDEX].Title += string.Format(" ({0})", (this.cboAverageUnits.SelectedItem as DataUnitsType).ToString());
			
			m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, true, this.Icon);

			this.m_arPrintColumns[AVERAGE_COLUMN_INDEX].Title = strBackup;
		}

		/// <summary>
		/// Each read reloads the saved configuration under the "RainGaugeReport" key into the
		/// field, and each write saves it under that key.
		/// </summary>
		PageSettings IPlugInFormPrinting.PrinterSettings
		{
			get
			{
				PrintHelpers.LoadPrinterConfig("RainGaugeReport", ref this.m_objPageSettings);
				return this.m_objPageSettings;
			}
			set
			{
				this.m_objPageSettings = value;
				PrintHelpers.SavePrinterConfig("RainGaugeReport", ref this.m_objPageSettings);
			}
		}
		#endregion

		#region Private Event Handlers
		/// <summary>
		/// AdjustColumnWidths may shrink the font and narrow and centre the bounds, so the page
		/// count must be computed after it, from the adjusted bounds.
		/// </summary>
		private void m_objPrintHelpers_PageSetupEvent(object sender, ref DalleRex.CommonLib.PrintHelpers.PageSetupEventArgs e)
		{
			this.AdjustColumnWidths(e.Graphics, ref e.Bounds);
			e.NumPages = this.GetNumberOfPages(e.Bounds);
		}

		private void m_objPrintHelpers_PrintReport(object sender, DalleRex.CommonLib.PrintHelpers.PrintReportEventArgs e)
		{
			// Draws one page per call, starting at the helper's StartItemIndex, which
			// DrawReportTable advances.
			this.DrawReportTable(e.Graphics, e.Bounds, e.MeasureOnly);
		}

		/// <summary>
		/// Copies the header row and all list rows as tab-separated text with a newline after each
		/// row.
		/// </summary>
		private void ToolStripButtonClick(object sender, ToolStripItemClickedEventArgs e)
		{
            if (e.ClickedItem == this.m_btnCopy)
			{
				string strBuffer = "";

				// Put the Channel Title on the clipboard
				bool bFirst = true;
				foreach(ColumnHeader columnHeader in this.lsvReport.Columns)
				{
					if (!bFirst)
					{
						strBuffer += "\t";
					}
					strBuffer += columnHeader.Text;
					bFirst = false;
				}
				strBuffer += "\n";

				// Put the logged data on the clipboard
				foreach(ListViewItem itemLoggedData in this.lsvReport.Items)
				{
					bFirst = true;
					foreach(ListViewItem.ListViewSubItem subItem in itemLoggedData.SubItems)
					{
						string strData = subItem.Text;
						if (bFirst)
						{
							// The date text was produced by DateTime.ToString in the current
							// culture, so parsing it back in that culture round-trips; it is
							// rewritten as short date plus long time so seconds appear.
							DateTime dtDate = DateTime.Parse(subItem.Text);
							strData = string.Format("{0} {1}", dtDate.ToShortDateString(), dtDate.ToLongTimeString());
						}
						else
						{
							strBuffer += "\t";
						}
						
						strBuffer += strData;
						bFirst = false;
					}

					strBuffer += "\n";
				}
				Clipboard.SetDataObject(strBuffer);
			}
		}

		/// <summary>
		/// Enter saves the height per tip and reloads; setting Handled stops the key from reaching
		/// the text box. RunWorker returns right after starting the worker, so the box is
		/// re-enabled straight away while RunWorker keeps the form disabled.
		/// </summary>
		private void txtHeightPerTip_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				this.UpdateParameters();
				this.txtHeightPerTip.Enabled = false;
				this.RunWorker();
				e.Handled = true;
				this.txtHeightPerTip.Enabled = true;
			}
		}

		private void bwLoadListView_DoWork(object sender, DoWorkEventArgs e)
		{
			// Argument order must match the array built in RunWorker: the interval TimeSpan first,
			// then the selected average units.
			object[] args = (object[])e.Argument;
			TimeSpan tsInterval = (TimeSpan)args[0];
			DataUnitsType averageUnits = (DataUnitsType)args[1];
			this.PopulateReportList(tsInterval, averageUnits, this.m_objReportInfo);
		}

		private void bwLoadListView_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs when loading ends, whether it finished or threw, and re-enables the form and
			// hides the progress bar.
			this.SetEnabled(true);
		}

		private void bwLoadListView_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Marshals to the UI thread when raised from another thread, since the progress bar
			// may only be touched there.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new ProgressChangedCallback(this.bwLoadListView_ProgressChanged), new object[] { sender, e });
				return;
			}
			switch ((State)e.UserState)
			{
				case State.Set:
					this.progressBar1.Maximum = e.ProgressPercentage;
					break;
				case State.Update:
					this.progressBar1.Value = e.ProgressPercentage;
					break;
				case State.Increment:
					this.progressBar1.Value += e.ProgressPercentage;
					break;
			}
		}
		/// <summary>
		/// Same save-then-reload sequence as pressing Enter in the height per tip box.
		/// </summary>
		private void buttonUpdate_Click(object sender, EventArgs e)
		{
			this.UpdateParameters();
			this.txtHeightPerTip.Enabled = false;
			this.RunWorker();
			this.txtHeightPerTip.Enabled = true;
		}
		#endregion

		#region Private Class Members
		/// <summary>
		/// Per-column print layout: Width is filled in by AdjustColumnWidths, Title is the header
		/// text, and Index selects the row subitem to print.
		/// </summary>
		private class PrintColumnInfo
		{
			public int Width					= 0;
			public string Title					= "";
			public int Index					= -1;
			public HorizontalAlignment Alignment= HorizontalAlignment.Center;
			public PrintColumnInfo(string strTitle, HorizontalAlignment eAlignment, int iIndex)
			{
				this.Title = strTitle;
				this.Alignment = eAlignment;
				this.Index = iIndex;
			}
		}
		#endregion
		private PrintColumnInfo[] m_arPrintColumns;

		#region Private Drawing Functions
		private int GetChannelItemsPerPage(Rectangle rcReport)
		{
			// Rows that fit, minus the header row. For example, a 1000 pixel page with 20 pixel
			// rows gives 50 - 1 = 49 data rows.
			return (rcReport.Height / this.m_objPrintHelpers.GetTableRowHeight()) - HEADER_ROWS;
		}

		/// <summary>
		/// Rounds up, so a partial last page is counted: 100 rows at 49 per page gives 2 full pages
		/// plus a remainder of 2, so 3 pages.
		/// </summary>
		private int GetNumberOfPages(Rectangle rcReport)
		{
			int iChannelsItemsPerPage = this.GetChannelItemsPerPage(rcReport);
			int iNumPages = this.lsvReport.Items.Count / iChannelsItemsPerPage;
			if (decimal.Remainder(this.lsvReport.Items.Count, iChannelsItemsPerPage) != decimal.Zero)
				iNumPages++;

			return iNumPages;
		}

		/// <summary>
		/// Each column is as wide as its widest title or cell text plus "99" as padding. If the
		/// total is too wide the font is shrunk and everything is measured again until it fits; a
		/// narrower table is centred by moving the bounds right by half the spare width.
		/// </summary>
		private void AdjustColumnWidths(Graphics objGraphics, ref Rectangle rcReport)
		{
			bool bShrink = true;
			while (bShrink)
			{
				foreach (PrintColumnInfo columnInfo in this.m_arPrintColumns)
				{
					columnInfo.Width = (int)objGraphics.MeasureString(columnInfo.Title + "99", this.m_objPrintHelpers.ReportFont).Width;
				}

				foreach (ListViewItem item in this.lsvReport.Items)
				{
					for (int index = 0; index < this.m_arPrintColumns.Length; index++)
					{
						int width = (int)objGraphics.MeasureString(item.SubItems[this.m_arPrintColumns[index].Index].Text + "99", this.m_objPrintHelpers.ReportFont).Width;
						this.m_arPrintColumns[index].Width = Math.Max(this.m_arPrintColumns[index].Width, width);
					}
				}

				int iTotalColumnWidth = 0;
				foreach (PrintColumnInfo columnInfo in this.m_arPrintColumns)
				{
					iTotalColumnWidth += columnInfo.Width;
				}

				bShrink = (iTotalColumnWidth > rcReport.Width);

				if (bShrink)
					this.m_objPrintHelpers.ShrinkReportFont();
				
				// Now center the report on the page
				if (iTotalColumnWidth < rcReport.Width)
				{
					int width = (rcReport.Width - iTotalColumnWidth) / 2;
					rcReport.Width = iTotalColumnWidth;
					rcReport.X += width;
				}
			}
		}

		/// <summary>
		/// Draws the outer box at the height the caller set, then each header title centred in its
		/// cell, with a vertical line after each column running the full table height.
		/// </summary>
		private void DrawColumnsAndTable(Graphics objGraphics, ref Rectangle rcReport)
		{
			// Find out the report width
			int width = 0;
			
			foreach (PrintColumnInfo columnInfo in this.m_arPrintColumns)
			{
				width += columnInfo.Width;
			}

			rcReport.Width = width;
			objGraphics.DrawRectangle(this.m_objPrintHelpers.PrintLine, rcReport);

			
			// Create the string alignment formatter
			StringFormat fmtCenterAlign			= new StringFormat();
			fmtCenterAlign.Alignment			= StringAlignment.Center;
			fmtCenterAlign.LineAlignment		= StringAlignment.Center;
			int rowHeight						= this.m_objPrintHelpers.GetTableRowHeight();

			// Draw the header (columns with lines in between are easier to write than they are to comprehend)
			int left = rcReport.Left;
			foreach (PrintColumnInfo columnInfo in this.m_arPrintColumns)
			{
				Rectangle rcText		= new Rectangle(left, rcReport.Top, columnInfo.Width, rowHeight);
				left							+= columnInfo.Width;

				// Draw a line after the column
				objGraphics.DrawLine(this.m_objPrintHelpers.PrintLine, left, rcReport.Top, left, rcReport.Bottom);

				// Draw the title
				objGraphics.DrawString(columnInfo.Title, this.m_objPrintHelpers.ReportFont, this.m_objPrintHelpers.PrintBrush, rcText, fmtCenterAlign);
			}
		}

		private void DrawReportTable(Graphics objGraphics, Rectangle rcReport, bool bMeasureOnly)
		{
			int rowHeight			= this.m_objPrintHelpers.GetTableRowHeight();
			// Rows for this page are capped by what remains after StartItemIndex, so the last page
			// gets only the leftover rows.
			int iItemsToPrint		= Math.Min(this.GetChannelItemsPerPage(rcReport), this.lsvReport.Items.Count - this.m_objPrintHelpers.StartItemIndex);
			
			// Shrinks the box to the header plus the rows actually printed, so the last page's
			// border fits its rows.
			rcReport.Height			= (HEADER_ROWS + iItemsToPrint) * rowHeight;

			this.DrawColumnsAndTable(objGraphics, ref rcReport);

			// Draw the report
			StringFormat fmtVerticalCenterAlign = new StringFormat();
			fmtVerticalCenterAlign.LineAlignment= StringAlignment.Center;
			for (int index = 0; index < iItemsToPrint; index++)
			{
				int left				= rcReport.Left;
				foreach (PrintColumnInfo columnInfo in this.m_arPrintColumns)
				{
					// Row index + HEADER_ROWS skips the header row: with rows 20 pixels high and a
					// top of 100, data row 0 starts at 120.
					Rectangle rcText		= new Rectangle(left, rcReport.Top + (rowHeight * (index + HEADER_ROWS)), columnInfo.Width, rowHeight);
					left							+= columnInfo.Width;
					switch (columnInfo.Alignment)
					{
						case HorizontalAlignment.Right:
							fmtVerticalCenterAlign.Alignment = StringAlignment.Far;
							break;
						case HorizontalAlignment.Center:
							fmtVerticalCenterAlign.Alignment = StringAlignment.Center;
							break;
						default:
							fmtVerticalCenterAlign.Alignment = StringAlignment.Near;
							break;
					}
					if (fmtVerticalCenterAlign.Alignment == StringAlignment.Near)
					{
						// Left-aligned text is inset by 5 pixels so it does not touch the column
						// line.
						rcText.X += 5;
						rcText.Width -= 5;
					}
					if (!bMeasureOnly)
						objGraphics.DrawString(this.lsvReport.Items[this.m_objPrintHelpers.StartItemIndex + index].SubItems[columnInfo.Index].Text, this.m_objPrintHelpers.ReportFont, this.m_objPrintHelpers.PrintBrush, rcText, fmtVerticalCenterAlign);
				}

				// Draw the horizontal line under a row
				int ypos = rcReport.Top + (rowHeight * (index + HEADER_ROWS));
				// The line sits at the top of each data row, so row 0's line separates it from the
				// header; the box border closes the bottom of the last row.
				objGraphics.DrawLine(this.m_objPrintHelpers.PrintLine, rcReport.Left, ypos, rcReport.Right, ypos);
			}

			// Move Start Pointer
			this.m_objPrintHelpers.StartItemIndex	+= iItemsToPrint;
		}
		#endregion

		/// <summary>
		/// Sizes each column to the widest of its header and the measured item texts from TopItem
		/// onward. With bOnlyCheckVisibleItems, the scan stops at the first item whose label lies
		/// outside the list view's bounds. The first column gets 20 extra pixels when a small image
		/// list is set, and every column gets the width of "9 " as padding. Returns the summed
		/// width, or 0 for an empty list.
		/// </summary>
		private int AdjustListViewColumnWidths(ListView objListView, bool bOnlyCheckVisibleItems)
		{
			// Adjust each column wide enough to display the largest string in that column
			int totalWidth = 0;
			if (objListView.Items.Count > 0)
			{
				for (int index = 0; index < objListView.Columns.Count; index++)
				{
					int width = (int)objListView.CreateGraphics().MeasureString(objListView.Columns[index].Text, objListView.Font).Width;;
					for (int itemIndex = objListView.TopItem.Index; itemIndex < objListView.Items.Count; itemIndex++)
					{
						if (objListView.Bounds.Contains(objListView.Items[itemIndex].GetBounds(ItemBoundsPortion.Label)))
						{
							ListViewItem.ListViewSubItem subitem	= objListView.Items[itemIndex].SubItems[index];
							if (subitem != null)
							{
                                width = Math.Max(width, (int)objListView.CreateGraphics().MeasureString(subitem.Text, objListView.Font).Width);
							}
						}
						else if (bOnlyCheckVisibleItems)
							break;
					}

					if ((index == 0) && (objListView.SmallImageList != null))
					{
						width += 20;
					}
				    
                    objListView.Columns[index].Width = width + (int)objListView.CreateGraphics().MeasureString("9 ", objListView.Font).Width;
                    totalWidth += objListView.Columns[index].Width;
				}
			}
			return totalWidth;
		}

		/// <summary>
		/// Runs on the worker thread. Progress is reported in two phases, first while grouping
		/// events and then while rows are added, each phase starting with a Set for its own
		/// Maximum.
		/// </summary>
		private void PopulateReportList(TimeSpan tsInterval, DataUnitsType averageUnits, RainGaugeReport.ReportInfo objReportInfo)
		{
			int intProgress = 0;
			this.bwLoadListView.ReportProgress(intProgress, State.Update);

			double totalRainfall = 0;

			IAppInfo objAppInfo	= this.m_objSourcePlugIn.Host.GetAppInfo();
			IDataBase db = objAppInfo.Database;

			// Get the reading datablock and parameters
            EventDataBlock readingDataBlock = objReportInfo.EventData.GetEventDataBlock(EventDataBlockTypes.OnOff, objReportInfo.Channel);

            // Report that we need to calculate indices for number of times to add
            this.bwLoadListView.ReportProgress(readingDataBlock.EventDataEntries.Count, State.Set);

			// Read with the LanguageConversion number format so the stored text parses the same
			// regardless of the user's culture.
			double heightPerTip = Convert.ToDouble(readingDataBlock.ExtraParameters["heightpertip"], new LanguageConversion().NumberFormat);

			// Add in all the readings
			// Calculate indexes
			List<List<EventEntry>> listGroupedEvents = this.GroupEventsByInterval(tsInterval, readingDataBlock, objReportInfo.PWObj.SelectedDataStart, objReportInfo.PWObj.SelectedDataEnd, intProgress);
			this.bwLoadListView.ReportProgress(intProgress = 0, State.Update);

			// Report the no of items that we are going to group
			this.bwLoadListView.ReportProgress(listGroupedEvents.Count, State.Set);

			foreach (List<EventEntry> groupOfEvents in listGroupedEvents)
			{
				// Rows are labelled with the bucket start; empty buckets hold a placeholder entry
				// stamped at that start, so they get a row too.
				ListViewItem item = new ListViewItem(groupOfEvents[0].EventTime.RoundDateTimeDown(tsInterval).ToString());
				int intNumPulses = 0;
                foreach (EventEntry entry in groupOfEvents)
                    if (((ChangeOfStateEventEntry)entry).EventState == ChangeOfStateEventState.OnTrue)
                        intNumPulses++;

				// For example, 5 tips at 0.2 per tip in a 1-hour bucket gives 1.00, which is 24.00
				// as mm/day (value × 24 / 1) or 1.000 as mm/hr (value / 1).
				double value = heightPerTip * intNumPulses;
				totalRainfall += value;
				item.SubItems.Add(value.ToString("F2"));

                // Convert to the average units supplied
                double averageValue = 0;
                if (averageUnits.DataUnitsEnum == DataUnitsEnum.mm_per_day)
                {
                    averageValue = value * (24.0 / tsInterval.TotalHours);
                    item.SubItems.Add(averageValue.ToString("F2"));
                }
                if (averageUnits.DataUnitsEnum == DataUnitsEnum.mm_per_hr)
                {
                    averageValue = value / tsInterval.TotalHours;
                    item.SubItems.Add(averageValue.ToString("F3"));
                }


                item.SubItems.Add(intNumPulses.ToString());

				// Each row is pushed to the UI as soon as it is built, with the running total so
				// far.
				this.UpdateItem(item, totalRainfall, heightPerTip);
			}
		}

		/// <summary>
		/// Uses Invoke rather than BeginInvoke, so the worker waits until the row is in the list
		/// before building the next one. After adding the row it advances the progress bar by one,
		/// and DoEvents keeps the form repainting during a long load.
		/// </summary>
		private void UpdateItem(ListViewItem item, double totalRainfall, double heightPerTip)
		{
			if (this.InvokeRequired)
			{
				UpdateItemCallback callback = new UpdateItemCallback(UpdateItem);
				this.Invoke(callback, new object[] {item, totalRainfall, heightPerTip});
				return;
			}

			this.lsvReport.Items.Add(item);
            this.txtTotalRainfall.Text = totalRainfall.ToString("F2") + " mm";
            this.txtHeightPerTip.Text = heightPerTip.ToString("0.00");

			this.bwLoadListView.ReportProgress(1, State.Increment);
			Application.DoEvents();
		}

		/// <summary>
		/// Copies the entries, trims them to the inclusive selected range, then walks buckets of
		/// [start, start + interval) beginning at the selected start rounded down. Matched events
		/// are removed so later buckets scan fewer entries, and a bucket with no events gets a
		/// single OffTrue placeholder. The walk stops after the bucket whose end reaches the
		/// selected end: from 10:20 to 12:00 in 1-hour steps it yields 10:00 and 11:00. With no
		/// entries at all the result is empty and no rows appear.
		/// </summary>
		private List<List<EventEntry>> GroupEventsByInterval(TimeSpan tsInterval, EventDataBlock readingDataBlock, DateTime selectedStartDate, DateTime selectedEndDate, int intProgress)
		{
			List<List<EventEntry>> listResults = new List<List<EventEntry>>();

			if (readingDataBlock.EventDataEntries.Count > 0) 
			{
				List<EventEntry> remainingEvents = new List<EventEntry>();
				remainingEvents.AddRange((EventEntry[])readingDataBlock.EventDataEntries.ToArray(typeof(EventEntry)));


				// Trim result set to within report range
				TrimEventsByDate(remainingEvents, selectedStartDate, selectedEndDate);
				
				DateTime startDate = selectedStartDate.RoundDateTimeDown(tsInterval);
				DateTime thisEndDate;

				//get in bite sized chunks of tsInterval
				while (true)
				{
					thisEndDate = startDate.Add(tsInterval);

					List<EventEntry> groupOfItems = new List<EventEntry>();
					// Iterates a copy because entries are removed from remainingEvents inside the
					// loop; each entry must be a ChangeOfStateEventEntry or the cast in the
					// foreach throws.
					foreach (ChangeOfStateEventEntry thisEntry in new List<EventEntry>(remainingEvents))
					{
						if ((thisEntry.EventTime >= startDate) && (thisEntry.EventTime < thisEndDate))
						{
							groupOfItems.Add(thisEntry);
							remainingEvents.Remove(thisEntry);
							this.bwLoadListView.ReportProgress(intProgress++, State.Update);
						}
					}
					//there were no rain events during this time period, lets add an empty one in
					if (groupOfItems.Count == 0)
						groupOfItems.Add(new ChangeOfStateEventEntry(startDate, ChangeOfStateEventState.OffTrue, "", false));

					// Add group of items to the result
					listResults.Add(groupOfItems);

					//prepare for next lot of data
					startDate = thisEndDate;

					if (thisEndDate >= selectedEndDate)
						break;
				}
			}

			return listResults;
		}

		/// <summary>
		/// Removes entries outside the inclusive start to end range, iterating a copy so the list
		/// can be changed during the walk.
		/// </summary>
		private static void TrimEventsByDate(List<EventEntry> remainingEvents, DateTime selectedStartDate, DateTime selectedEndDate)
		{
			foreach (EventEntry thisEntry in new List<EventEntry>(remainingEvents))
			{
				if ((thisEntry.EventTime >= selectedStartDate) && (thisEntry.EventTime <= selectedEndDate))
					continue;
				//this is outside of the bounds of reporting, lets remove it
				remainingEvents.Remove(thisEntry);
			}
		}

		private void RunWorker()
		{

			// A load request is dropped while the form is initialising or a load is already
			// running, so changing a setting mid-load does not queue a second load.
			lock (this.bwLoadListView)
			{
				if ((!initialising) && (!this.bwLoadListView.IsBusy))
				{
					this.progressBar1.Visible = true;
					this.Enabled = false;
                    lsvReport.Items.Clear();
					// The list is cleared before the worker starts because rows are appended one
					// by one as they are built.
					this.bwLoadListView.RunWorkerAsync(new object[] { (this.cboTimeInterval.SelectedItem as ReadingInterval).GetTimeSpan(), this.cboAverageUnits.SelectedItem as DataUnitsType });
				}
			}
		}

		/// <summary>
		/// Parses the text in the current culture, stores it with two decimals in the
		/// LanguageConversion format, and asks the host to save the event parameters. A failure in
		/// any of these steps shows an error and returns focus to the box, leaving m_dHeightPerTip
		/// at its previous value.
		/// </summary>
		private void UpdateParameters()
		{
			try
			{
				this.m_dHeightPerTip = double.Parse(this.txtHeightPerTip.Text);
				
				// Store the numbers in en-GB format, since this is the "native" format of the database
				CultureInfo originalCultureInfo	= System.Threading.Thread.CurrentThread.CurrentCulture;
				try
				{
					this.m_objEventDataBlock.ExtraParameters["HeightPerTip"] = this.m_dHeightPerTip.ToString("F2", new LanguageConversion().NumberFormat);
				}
				catch (Exception exception)
				{
					throw exception;
				}
				finally
				{
					// Set the language back to whatever the user had as default
					System.Threading.Thread.CurrentThread.CurrentCulture= originalCultureInfo;
				}

				// Save the Event Data Block
				m_objReportInfo.EventData.SetEventDataBlock(this.m_objEventDataBlock);
                this.m_objSourcePlugIn.Host.Execute(new PlugCmd(this.m_objSourcePlugIn, "", "saveeventparameters", this.m_objReportInfo.EventData));
			}
			catch
			{
				string strInvalidMessage = resourceManager.GetString("srInvalidValue");
				ModelessMessageBox.Show(this, "Invalid value", resourceManager.GetString("srError"));
				this.txtHeightPerTip.Focus();
			}
			this.txtHeightPerTip.Text = this.m_dHeightPerTip.ToString("F2");
		}

		/// <summary>
		/// Delegates used to re-enter these methods on the UI thread through Invoke and
		/// BeginInvoke.
		/// </summary>
		private delegate void ProgressChangedCallback(object sender, ProgressChangedEventArgs e);
		private delegate void UpdateItemCallback(ListViewItem item, double totalRainfall, double heightPerTip);
		private delegate void SetEnabledCallback(bool enabled);

		/// <summary>
		/// Queued with BeginInvoke when called off the UI thread; the progress bar is shown only
		/// while the form is disabled.
		/// </summary>
		private void SetEnabled(bool enabled)
		{
			if (this.InvokeRequired)
			{
				SetEnabledCallback setEnabledCallback = new SetEnabledCallback(this.SetEnabled);
				this.BeginInvoke(setEnabledCallback, new object[] {enabled});
				return;
			}

			this.Enabled = enabled;
			this.progressBar1.Visible = !enabled;

		}

		/// <summary>
		/// Clicking the column already sorted reverses its direction; any other column starts
		/// ascending. The last comparer argument is true only for column 0.
		/// </summary>
		private void lsvReport_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			bool ascending = true;
			if ((this.lsvReport.ListViewItemSorter != null)
				&& (this.lsvReport.ListViewItemSorter.GetType() == typeof(ListViewItemComparer))
				&& ((this.lsvReport.ListViewItemSorter as ListViewItemComparer).Column == e.Column))
			{
				ascending = !(this.lsvReport.ListViewItemSorter as ListViewItemComparer).Ascending;
			}
			this.lsvReport.ListViewItemSorter = new ListViewItemComparer(e.Column, ascending, (this.lsvReport.Columns[e.Column].Index == 0));
		}

		/// <summary>
		/// Changing the interval reloads the whole report.
		/// </summary>
		private void cboTimeInterval_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.RunWorker();
		}

		/// <summary>
		/// The first load happens here rather than in the constructor, once the form is shown and
		/// its selections are in place.
		/// </summary>
		private void RainGaugeReportForm_Shown(object sender, EventArgs e)
		{
			this.initialising = false;
			this.RunWorker();
		}

		/// <summary>
		/// The average column's text is built during loading, so changing units needs a full
		/// reload.
		/// </summary>
		private void cboAverageUnits_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.RunWorker();
		}
	}
}
