/*
 * Builds a table of per-day statistics for every channel in a report request, shows it in a list
 * view with a legend of units, and prints it or copies it to the clipboard. The constructor fills
 * the list through PopulateReportList. That method walks each channel's logging functions day by
 * day, from the start date's midnight through the end date. For each day it fills a
 * DailyStatistics from recorded minimum, maximum, meter and volume readings, fills the gaps from
 * the channel's own statistics, and carries the last meter reading forward. Printing runs through
 * PrintHelpers events: page setup sizes the columns and counts pages, then each print event draws
 * one page of rows starting at the helper's StartItemIndex. Every list item keeps its
 * DailyStatistics in Tag, and printing and copying read values from there rather than from the
 * displayed text.
 */
using System;
using System.Collections;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using DalleRex.PlugIn;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using Valmebex.Utilities;

using ReportDataInfo = DalleRex.Reporting.DailyStatisticsReport.ReportInfo;
using ChannelDataInfo = DalleRex.Reporting.DailyStatisticsReport.ChannelInfo;

namespace DalleRex.Reporting
{
	public class DailyStatisticsReportForm : System.Windows.Forms.Form, IPlugInForm, IPlugInFormPrinting
	{
		/// <summary>
		/// The order of these values is the column order everywhere. The list view columns, the
		/// m_arPrintColumns array (indexed by these values in DrawColumnsAndTable), GetColumnValue
		/// and the enum walk in CopyReportData all depend on it, so a new column must be added in
		/// all of them at the same position.
		/// </summary>
		public enum ColumnID
		{
			SiteName = 0,
			Date,
			Channel,
			AvgFlow,
			MinValue,
			MinTime,
			MaxValue,
			MaxTime,
			MeterReading,
			Volume
		}
		/// <summary>
		/// The helper is created with the localized report title and owns the report font, brush,
		/// line pen, row height and StartItemIndex that the drawing methods share. It can use the
		/// static resourceManager here because static fields are initialized before instance field
		/// initializers run.
		/// </summary>
		private DalleRex.CommonLib.PrintHelpers m_objPrintHelpers = new DalleRex.CommonLib.PrintHelpers(resourceManager.GetString("srDailyStatisticsReport"));

		/// <summary>
		/// Passed to GetLoggingFunctionStatistics when CheckMissingValues computes a day's
		/// statistics from a logging function.
		/// </summary>
		private ConfigFile m_objConfigFile = new ConfigFile();

		/// <summary>
		/// The printed table has two header rows: group titles such as Minimum, Maximum and Volume
		/// on top, and the Value, Hour and Meter Reading titles beneath them. Rows per page and row
		/// positions subtract or skip these two.
		/// </summary>
		private const int HEADER_ROWS = 2;

		/// <summary>
		/// Column information used during printing
		/// </summary>
		private class PrintColumnInfo
		{
			/// <summary>
			/// Recomputed by AdjustColumnWidths at every page setup; DrawColumnsAndTable and
			/// DrawReportTable then lay out cells from it.
			/// </summary>
			public int Width;
			public readonly string Title = "";
			/// <summary>
			/// The ColumnID passed to GetColumnValue and used to choose the header layout of the
			/// column.
			/// </summary>
			public int Index = -1;
			public StringAlignment Alignment = StringAlignment.Center;

			public PrintColumnInfo(string strTitle, StringAlignment eAlignment, int iIndex)
			{
				Title = strTitle;
				Alignment = eAlignment;
				Index = iIndex;
			}
		}
		/// <summary>
		/// The Value and Hour titles repeat because the group title over each pair is drawn
		/// separately in DrawColumnsAndTable. Date is the only Near-aligned column, and
		/// DrawReportTable insets Near text by 5 units.
		/// </summary>
		private PrintColumnInfo[] m_arPrintColumns = new PrintColumnInfo[] { new PrintColumnInfo(resourceManager.GetString("srSitename"), StringAlignment.Center, (int)ColumnID.SiteName),
																				 new PrintColumnInfo(resourceManager.GetString("srDate"),     StringAlignment.Near, (int)ColumnID.Date),
																				 new PrintColumnInfo(resourceManager.GetString("srChannel"),  StringAlignment.Center, (int)ColumnID.Channel),
																				 new PrintColumnInfo(resourceManager.GetString("srAverage"),  StringAlignment.Center, (int)ColumnID.AvgFlow),
																				 new PrintColumnInfo(resourceManager.GetString("srValue"),    StringAlignment.Center, (int)ColumnID.MinValue),
																				 new PrintColumnInfo(resourceManager.GetString("srHour"),     StringAlignment.Center, (int)ColumnID.MinTime),
																				 new PrintColumnInfo(resourceManager.GetString("srValue"),    StringAlignment.Center, (int)ColumnID.MaxValue),
																				 new PrintColumnInfo(resourceManager.GetString("srHour"),     StringAlignment.Center, (int)ColumnID.MaxTime),
																				 new PrintColumnInfo(resourceManager.GetString("srMeterReading"), StringAlignment.Center, (int)ColumnID.MeterReading),
																				 new PrintColumnInfo(resourceManager.GetString("srValue"),    StringAlignment.Center, (int)ColumnID.Volume)};
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Returned unchanged through IPlugInForm.SourcePlugIn.
		/// </summary>
		private IPlugBI m_objSourcePlugIn;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView lsvLegend;
		private System.Windows.Forms.Panel pnlLegend;
		private System.Windows.Forms.Splitter splitReport;
		private System.Windows.Forms.Panel pnlReport;
		private System.Windows.Forms.ListView lsvReport;
		private System.Drawing.Printing.PageSettings m_objPageSettings = null;

		/// <summary>
		/// Supplies only the unit text in the list view and printed Volume headers. The conversions
		/// in CheckRecordedValues and the DailyStatistics constructors name HundredCubicFeet
		/// directly, so changing this constant changes the labels alone.
		/// </summary>
		private const DataUnitsEnum VOLUME_UNITS = DataUnitsEnum.HundredCubicFeet;

		#region IPlugInForm Members
		/// <summary>
        /// Dispose of the plug-ins resources.
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// The host plug-in that launched the form.
		/// </summary>
		IPlugBI IPlugInForm.SourcePlugIn
		{
			get
			{
				return m_objSourcePlugIn;
			}
		}
		/// <summary>
		/// True to call this form's Close method after it is created. 
		/// Useful when creating a form just to do something and then quickly closing it.
		/// </summary>
		bool IPlugInForm.CloseAfterCreate
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Status bar panels that can be made visible by the plug-in
		/// </summary>
		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get
			{
				return null;
			}
		}
		private PWToolBar m_objToolBar;
		private ToolStripButton m_btnCopy;

		/// <summary>
		/// Toolbars used by the Form when it is active.
		/// </summary>
		PWToolBar[] IPlugInForm.ToolBars
		{
			get
			{
				// The toolbar and its copy button are built on the first request and reused, so
				// later requests return the same toolbar inside a new array.
				if (m_objToolBar == null)
				{
					m_objToolBar = new PWToolBar();
					m_btnCopy = new ToolStripButton();
					m_objToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { m_btnCopy });
					// 
					// PWToolBar
					// 
					m_objToolBar.Dock = System.Windows.Forms.DockStyle.Top;
					m_objToolBar.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
					m_objToolBar.ImageList = this.imageList1;
					m_objToolBar.Location = new System.Drawing.Point(0, 0);
					m_objToolBar.Name = "tlbrDailyStatisticsReport";
					m_objToolBar.Size = new System.Drawing.Size(0, 30);
					m_objToolBar.TabIndex = 0;
          // Every item click goes to ToolStripButtonClick, which acts only when the item is
          // m_btnCopy.
          m_objToolBar.ItemClicked += new ToolStripItemClickedEventHandler(ToolStripButtonClick);

					// Image 2 of imageList1; report rows use image 0 and legend rows image 1.
					m_btnCopy.ImageIndex = 2;
					m_btnCopy.ToolTipText = resourceManager.GetString("srCopy");
				}
				return new PWToolBar[] { m_objToolBar };
			}
		}
		/// <summary>
		/// Tabbed property pages that the form wants to show on the main properties form.
		/// </summary>
		PWTabPage[] IPlugInForm.PropertyPages
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// Called by the main form to apply properties that the user has changed.
		/// </summary>
		void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		#endregion

		#region Printing properties and methods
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
			((IPlugInFormPrinting)this).PrinterSettings = m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, false, null);
		}

		void IPlugInFormPrinting.PrintPreview()
		{
			m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings, true, this.Icon);
		}
		System.Drawing.Printing.PageSettings IPlugInFormPrinting.PrinterSettings
		{
			get
			{
				// The settings are reloaded from the config on every read. Passing the field by
				// ref lets LoadPrinterConfig replace it.
				DalleRex.CommonLib.PrintHelpers.LoadPrinterConfig("DailyStatisticsReport", ref m_objPageSettings);
				return m_objPageSettings;
			}

			set
			{
				m_objPageSettings = value;
				DalleRex.CommonLib.PrintHelpers.SavePrinterConfig("DailyStatisticsReport", ref m_objPageSettings);
			}
		}

		#endregion

		/// <summary>
		/// Initialize from Designer
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DailyStatisticsReportForm));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.lsvReport = new System.Windows.Forms.ListView();
			this.lsvLegend = new System.Windows.Forms.ListView();
			this.pnlLegend = new System.Windows.Forms.Panel();
			this.splitReport = new System.Windows.Forms.Splitter();
			this.pnlReport = new System.Windows.Forms.Panel();
			this.pnlLegend.SuspendLayout();
			this.pnlReport.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = ((System.Drawing.Size)(resources.GetObject("imageList1.ImageSize")));
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lsvReport
			// 
			this.lsvReport.AccessibleDescription = resources.GetString("lsvReport.AccessibleDescription");
			this.lsvReport.AccessibleName = resources.GetString("lsvReport.AccessibleName");
			this.lsvReport.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("lsvReport.Alignment")));
			this.lsvReport.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lsvReport.Anchor")));
			this.lsvReport.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("lsvReport.BackgroundImage")));
			this.lsvReport.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lsvReport.Dock")));
			this.lsvReport.Enabled = ((bool)(resources.GetObject("lsvReport.Enabled")));
			this.lsvReport.Font = ((System.Drawing.Font)(resources.GetObject("lsvReport.Font")));
			this.lsvReport.FullRowSelect = true;
			this.lsvReport.GridLines = true;
			this.lsvReport.HideSelection = false;
			this.lsvReport.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lsvReport.ImeMode")));
			this.lsvReport.LabelWrap = ((bool)(resources.GetObject("lsvReport.LabelWrap")));
			this.lsvReport.Location = ((System.Drawing.Point)(resources.GetObject("lsvReport.Location")));
			this.lsvReport.MultiSelect = false;
			this.lsvReport.Name = "lsvReport";
			this.lsvReport.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lsvReport.RightToLeft")));
			this.lsvReport.Size = ((System.Drawing.Size)(resources.GetObject("lsvReport.Size")));
			this.lsvReport.SmallImageList = this.imageList1;
			this.lsvReport.TabIndex = ((int)(resources.GetObject("lsvReport.TabIndex")));
			this.lsvReport.Text = resources.GetString("lsvReport.Text");
			this.lsvReport.View = System.Windows.Forms.View.Details;
			this.lsvReport.Visible = ((bool)(resources.GetObject("lsvReport.Visible")));
			this.lsvReport.ColumnClick += new ColumnClickEventHandler(lsvReport_ColumnClick);
			// 
			// lsvLegend
			// 
			this.lsvLegend.AccessibleDescription = resources.GetString("lsvLegend.AccessibleDescription");
			this.lsvLegend.AccessibleName = resources.GetString("lsvLegend.AccessibleName");
			this.lsvLegend.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("lsvLegend.Alignment")));
			this.lsvLegend.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lsvLegend.Anchor")));
			this.lsvLegend.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("lsvLegend.BackgroundImage")));
			this.lsvLegend.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lsvLegend.Dock")));
			this.lsvLegend.Enabled = ((bool)(resources.GetObject("lsvLegend.Enabled")));
			this.lsvLegend.Font = ((System.Drawing.Font)(resources.GetObject("lsvLegend.Font")));
			this.lsvLegend.GridLines = true;
			this.lsvLegend.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lsvLegend.ImeMode")));
			this.lsvLegend.LabelWrap = ((bool)(resources.GetObject("lsvLegend.LabelWrap")));
			this.lsvLegend.Location = ((System.Drawing.Point)(resources.GetObject("lsvLegend.Location")));
			this.lsvLegend.Name = "lsvLegend";
			this.lsvLegend.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lsvLegend.RightToLeft")));
			this.lsvLegend.Size = ((System.Drawing.Size)(resources.GetObject("lsvLegend.Size")));
			this.lsvLegend.SmallImageList = this.imageList1;
			this.lsvLegend.TabIndex = ((int)(resources.GetObject("lsvLegend.TabIndex")));
			this.lsvLegend.Text = resources.GetString("lsvLegend.Text");
			this.lsvLegend.View = System.Windows.Forms.View.Details;
			this.lsvLegend.Visible = ((bool)(resources.GetObject("lsvLegend.Visible")));
			// 
			// pnlLegend
			// 
			this.pnlLegend.AccessibleDescription = resources.GetString("pnlLegend.AccessibleDescription");
			this.pnlLegend.AccessibleName = resources.GetString("pnlLegend.AccessibleName");
			this.pnlLegend.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pnlLegend.Anchor")));
			this.pnlLegend.AutoScroll = ((bool)(resources.GetObject("pnlLegend.AutoScroll")));
			this.pnlLegend.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("pnlLegend.AutoScrollMargin")));
			this.pnlLegend.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("pnlLegend.AutoScrollMinSize")));
			this.pnlLegend.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlLegend.BackgroundImage")));
			this.pnlLegend.Controls.Add(this.lsvLegend);
			this.pnlLegend.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pnlLegend.Dock")));
			this.pnlLegend.Enabled = ((bool)(resources.GetObject("pnlLegend.Enabled")));
			this.pnlLegend.Font = ((System.Drawing.Font)(resources.GetObject("pnlLegend.Font")));
			this.pnlLegend.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pnlLegend.ImeMode")));
			this.pnlLegend.Location = ((System.Drawing.Point)(resources.GetObject("pnlLegend.Location")));
			this.pnlLegend.Name = "pnlLegend";
			this.pnlLegend.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pnlLegend.RightToLeft")));
			this.pnlLegend.Size = ((System.Drawing.Size)(resources.GetObject("pnlLegend.Size")));
			this.pnlLegend.TabIndex = ((int)(resources.GetObject("pnlLegend.TabIndex")));
			this.pnlLegend.Text = resources.GetString("pnlLegend.Text");
			this.pnlLegend.Visible = ((bool)(resources.GetObject("pnlLegend.Visible")));
			// 
			// splitReport
			// 
			this.splitReport.AccessibleDescription = resources.GetString("splitReport.AccessibleDescription");
			this.splitReport.AccessibleName = resources.GetString("splitReport.AccessibleName");
			this.splitReport.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("splitReport.Anchor")));
			this.splitReport.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("splitReport.BackgroundImage")));
			this.splitReport.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("splitReport.Dock")));
			this.splitReport.Enabled = ((bool)(resources.GetObject("splitReport.Enabled")));
			this.splitReport.Font = ((System.Drawing.Font)(resources.GetObject("splitReport.Font")));
			this.splitReport.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("splitReport.ImeMode")));
			this.splitReport.Location = ((System.Drawing.Point)(resources.GetObject("splitReport.Location")));
			this.splitReport.MinExtra = ((int)(resources.GetObject("splitReport.MinExtra")));
			this.splitReport.MinSize = ((int)(resources.GetObject("splitReport.MinSize")));
			this.splitReport.Name = "splitReport";
			this.splitReport.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("splitReport.RightToLeft")));
			this.splitReport.Size = ((System.Drawing.Size)(resources.GetObject("splitReport.Size")));
			this.splitReport.TabIndex = ((int)(resources.GetObject("splitReport.TabIndex")));
			this.splitReport.TabStop = false;
			this.splitReport.Visible = ((bool)(resources.GetObject("splitReport.Visible")));
			// 
			// pnlReport
			// 
			this.pnlReport.AccessibleDescription = resources.GetString("pnlReport.AccessibleDescription");
			this.pnlReport.AccessibleName = resources.GetString("pnlReport.AccessibleName");
			this.pnlReport.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pnlReport.Anchor")));
			this.pnlReport.AutoScroll = ((bool)(resources.GetObject("pnlReport.AutoScroll")));
			this.pnlReport.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("pnlReport.AutoScrollMargin")));
			this.pnlReport.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("pnlReport.AutoScrollMinSize")));
			this.pnlReport.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlReport.BackgroundImage")));
			this.pnlReport.Controls.Add(this.lsvReport);
			this.pnlReport.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pnlReport.Dock")));
			this.pnlReport.Enabled = ((bool)(resources.GetObject("pnlReport.Enabled")));
			this.pnlReport.Font = ((System.Drawing.Font)(resources.GetObject("pnlReport.Font")));
			this.pnlReport.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pnlReport.ImeMode")));
			this.pnlReport.Location = ((System.Drawing.Point)(resources.GetObject("pnlReport.Location")));
			this.pnlReport.Name = "pnlReport";
			this.pnlReport.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pnlReport.RightToLeft")));
			this.pnlReport.Size = ((System.Drawing.Size)(resources.GetObject("pnlReport.Size")));
			this.pnlReport.TabIndex = ((int)(resources.GetObject("pnlReport.TabIndex")));
			this.pnlReport.Text = resources.GetString("pnlReport.Text");
			this.pnlReport.Visible = ((bool)(resources.GetObject("pnlReport.Visible")));
			// 
			// DailyStatisticsReportForm
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this.pnlReport);
			this.Controls.Add(this.splitReport);
			this.Controls.Add(this.pnlLegend);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "DailyStatisticsReportForm";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.pnlLegend.ResumeLayout(false);
			this.pnlReport.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public DailyStatisticsReportForm(IPlugBI objSourcePlugIn, DailyStatisticsReport.ReportInfo objReportInfo)
		{
			// InitializeComponent must run before PopulateReportList because it creates the list
			// views that get filled.
			m_objSourcePlugIn = objSourcePlugIn;
			InitializeComponent();
			PopulateReportList(objReportInfo);
			m_objPrintHelpers.AllowSomePagesPrint = true;
			m_objPrintHelpers.PageSetupEvent += new DalleRex.CommonLib.PrintHelpers.PageSetupEventHandler(m_objPrintHelpers_PageSetupEvent);
			m_objPrintHelpers.PrintReportEvent += new DalleRex.CommonLib.PrintHelpers.PrintReportEventHandler(m_objPrintHelpers_PrintReport);

			// The click handler below sees the same column, so it inverts this comparer's
			// Ascending value. The sort that takes effect on Date is the opposite of the direction
			// given here.
			lsvReport.ListViewItemSorter = new ListViewItemComparer((int)ColumnID.Date, true, true);
			lsvReport_ColumnClick(null, new ColumnClickEventArgs((int)ColumnID.Date));
		}

		private void m_objPrintHelpers_PageSetupEvent(object sender, ref DalleRex.CommonLib.PrintHelpers.PageSetupEventArgs e)
		{
			// Rectangle is a struct, so AdjustColumnWidths narrows and centres this copy without
			// changing e.Bounds. Only its height feeds the page count.
			Rectangle rcReport = e.Bounds;
			AdjustColumnWidths(e.Graphics, ref rcReport);
			// Adds to the count instead of assigning it, so pages from other sources in the same
			// print job are kept.
			e.NumPages += GetNumberOfPages(rcReport);
		}
		private void m_objPrintHelpers_PrintReport(object sender, DalleRex.CommonLib.PrintHelpers.PrintReportEventArgs e)
		{
			// In a measure-only pass the table frame is still drawn and StartItemIndex still
			// advances, but no cell text is drawn.
			DrawReportTable(e.Graphics, e.Bounds, e.MeasureOnly);
		}

		/// <summary>
		/// This function adjusts the column widths to fit and shrink the
		/// report font if it doesn't fit.  It also adjusts the report rectangle
		/// data.
		/// </summary>
		private void AdjustColumnWidths(Graphics objGraphics, ref Rectangle rcReport)
		{
			// Each pass remeasures every column with the current report font and shrinks the font
			// while the total is too wide. The loop ends on the first pass whose total width fits.
			bool bNeedsShrinking = true;

			while (bNeedsShrinking)
			{
				//
				// Initialize to the title column width
				//
				foreach (PrintColumnInfo column in m_arPrintColumns)
				{
					// The "99" is padding added to each measured string so that text does not
					// touch the cell borders.
					column.Width = (int)objGraphics.MeasureString(column.Title + "99", m_objPrintHelpers.ReportFont).Width;
				}

				foreach (ListViewItem lvli in lsvReport.Items)
				{
					for (int ii = 0; ii < m_arPrintColumns.Length; ii++)
					{
						// The array position ii is used as the column id here, which works because
						// m_arPrintColumns is in ColumnID order.
						string strInfo = (lvli.Tag as DailyStatistics).GetColumnValue(ii);
						strInfo += "99";
						m_arPrintColumns[ii].Width = Math.Max(m_arPrintColumns[ii].Width, (int)objGraphics.MeasureString(strInfo, m_objPrintHelpers.ReportFont).Width);
					}
				}
				//
				// See what the editable width is and see if the report font needs shrinking or jiggering
				//
				int iEditableWidth = 0;
				foreach (PrintColumnInfo column in m_arPrintColumns)
				{
					iEditableWidth += column.Width;
				}
				bNeedsShrinking = (iEditableWidth > rcReport.Width);
				if (bNeedsShrinking)
				{
					m_objPrintHelpers.ShrinkReportFont();
				}
				// Runs only in the final pass, since a narrower total also means no shrinking.
				// Example: bounds 1000 wide and columns totalling 800 give a delta of 100, so X
				// moves right by 100 and the width becomes 800. An exact fit leaves the rectangle
				// unchanged.
				if (iEditableWidth < rcReport.Width)
				{
					//
					// Center the report across the page horizontally
					//
					int iDeltaWidth = (rcReport.Width - iEditableWidth) / 2;
					rcReport.Width = iEditableWidth;
					rcReport.X += iDeltaWidth;
				}
			}
		}

		/// <summary>
		/// Draw
		/// </summary>
		private void DrawColumnsAndTable(Graphics objGraphics, ref Rectangle rcReport)
		{
			StringFormat objFormat = new StringFormat();
			objFormat.Alignment = StringAlignment.Center;
			objFormat.LineAlignment = StringAlignment.Center;

			// Every header and data row uses this height. HEADER_ROWS times it is the header band.
			int iRowHeight = m_objPrintHelpers.GetTableRowHeight();

			int iLeft = rcReport.Left;
			int tablewidth = 0;
			foreach (PrintColumnInfo column in m_arPrintColumns)
			{
				tablewidth += column.Width;
			}

			//Reset the rect width of the report to ignore the extra space from the columns not measured
			//in the AdjustColumnWidths function
			rcReport.Width = tablewidth;

			foreach (PrintColumnInfo column in m_arPrintColumns)
			{
				// For MinTime, MaxTime and Volume the left border starts one row down, because the
				// group title above spans these columns together with the column to their left.
				int iTop = rcReport.Top;
				if (column.Index == (int)ColumnID.MinTime || column.Index == (int)ColumnID.MaxTime || column.Index == (int)ColumnID.Volume)
				{
					iTop += iRowHeight;
				}
				int iYPos = rcReport.Top;
				// Columns after AvgFlow put their own title in the second header row. The first
				// four titles sit in the top row, and AvgFlow's cell is widened to both rows
				// below.
				if (column.Index > (int)ColumnID.AvgFlow)
				{
					iYPos += iRowHeight;
				}
				Rectangle objHeaderRect = new Rectangle(iLeft, iYPos, column.Width, iRowHeight);
				switch ((ColumnID)column.Index)
				{
					case ColumnID.AvgFlow:
						objHeaderRect = new Rectangle(iLeft, iYPos, column.Width, iRowHeight * HEADER_ROWS);
						objGraphics.DrawString(resourceManager.GetString("srAverage"), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objHeaderRect, objFormat);
						break;
					case ColumnID.MinValue:
						objGraphics.DrawString(column.Title, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objHeaderRect, objFormat);
						// The line under the group titles runs from the Min Value column to the
						// right edge, covering all three groups. It is drawn once, when the Min
						// Value column is reached.
						objGraphics.DrawLine(m_objPrintHelpers.PrintLine, iLeft, iTop + iRowHeight, rcReport.Right, iTop + iRowHeight);
						// The Minimum group title spans Min Value plus Min Time and sits one row
						// above the Value title.
						objHeaderRect = new Rectangle(iLeft, iYPos - iRowHeight, column.Width + m_arPrintColumns[(int)ColumnID.MinTime].Width, iRowHeight);
						objGraphics.DrawString(resourceManager.GetString("srMinimum"), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objHeaderRect, objFormat);
						break;
					case ColumnID.MaxValue:
						objGraphics.DrawString(column.Title, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objHeaderRect, objFormat);
						objHeaderRect = new Rectangle(iLeft, iYPos - iRowHeight, column.Width + m_arPrintColumns[(int)ColumnID.MaxTime].Width, iRowHeight);
						objGraphics.DrawString(resourceManager.GetString("srMaximum"), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objHeaderRect, objFormat);
						break;
					case ColumnID.MeterReading:
						objGraphics.DrawString(column.Title, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objHeaderRect, objFormat);
						// The Volume group title, with its units, spans the Meter Reading and
						// Volume columns.
						objHeaderRect = new Rectangle(iLeft, iYPos - iRowHeight, column.Width + m_arPrintColumns[(int)ColumnID.Volume].Width, iRowHeight);
						DataUnitsType dutVolume = new DataUnitsType(VOLUME_UNITS);
						objGraphics.DrawString(string.Format("{0} ({1})", resourceManager.GetString("srVolume"), dutVolume.ShortDescription), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objHeaderRect, objFormat);
						break;
					default:
						objGraphics.DrawString(column.Title, m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objHeaderRect, objFormat);
						break;
				}
				// Each column draws only its left border. The right edge of the last column comes
				// from the outline drawn after the loop.
				objGraphics.DrawLine(m_objPrintHelpers.PrintLine, iLeft, iTop, iLeft, rcReport.Bottom);
				iLeft += column.Width;
			}

			//
			// Draw the rectangle
			//
			objGraphics.DrawRectangle(m_objPrintHelpers.PrintLine, rcReport);
		}

		private void DrawReportTable(Graphics objGraphics, Rectangle rcReport, bool bMeasureOnly)
		{
			int iRowHeight = m_objPrintHelpers.GetTableRowHeight();
			//
			//  Limit the item count to the rows per page and the items still to print
			//
			int ii = 0;
			// Example: with 38 rows per page, 100 items and StartItemIndex 76, this page prints
			// min(38, 24) = 24 items.
			int iItemCount = Math.Min(GetChannelItemsPerPage(rcReport), lsvReport.Items.Count - m_objPrintHelpers.StartItemIndex);
			// The height is cut to the rows actually printed plus the two header rows, so column
			// lines and the outline end at the last row on a short final page.
			rcReport.Height = iRowHeight * (iItemCount + HEADER_ROWS);
			//
			//  Adjust the rectangle height to fit the number of rows we are going
			//  to print on each row.  Two rows are for the headers.
			//
			DrawColumnsAndTable(objGraphics, ref rcReport);
			StringFormat objFormat = new StringFormat();
			objFormat.LineAlignment = StringAlignment.Center;
			for (ii = 0; ii < iItemCount; ii++)
			{
				int iLeft = rcReport.Left;
				foreach (PrintColumnInfo column in m_arPrintColumns)
				{
					Rectangle objColumnRect = new Rectangle(iLeft, rcReport.Top + iRowHeight * (ii + HEADER_ROWS), column.Width, iRowHeight);
					iLeft += column.Width;

					objFormat.Alignment = column.Alignment;
					if (objFormat.Alignment == StringAlignment.Near)
					{
						// Near-aligned text is moved 5 units away from the left border.
						objColumnRect.X += 5;
						objColumnRect.Width -= 5;
					}

					if (!bMeasureOnly)
					{
						int iItemIndex = m_objPrintHelpers.StartItemIndex + ii;
						// The text comes from the DailyStatistics in Tag. StartItemIndex plus ii
						// walks the list in its current sorted order.
						objGraphics.DrawString(((DailyStatistics)lsvReport.Items[iItemIndex].Tag).GetColumnValue(column.Index), m_objPrintHelpers.ReportFont, m_objPrintHelpers.PrintBrush, objColumnRect, objFormat);
					}
				}
				// This is the top edge of row ii, so the first line also closes the header band.
				// The bottom of the last row is the outline.
				int iYPos = rcReport.Top + iRowHeight * (ii + HEADER_ROWS);
				objGraphics.DrawLine(m_objPrintHelpers.PrintLine, rcReport.Left, iYPos, rcReport.Right, iYPos);
			}
			// The next print event continues from the first item not yet printed.
			m_objPrintHelpers.StartItemIndex += iItemCount;
		}

		private int GetChannelItemsPerPage(Rectangle rcReport)
		{
			int iRowHeight = m_objPrintHelpers.GetTableRowHeight();
			// Integer division drops any partial row. Example: height 800 with rows 20 high gives
			// 40 rows, and 38 of them hold items.
			return rcReport.Height / iRowHeight - HEADER_ROWS;	// two rows for header
		}

		private int GetNumberOfPages(Rectangle rcReport)
		{
			int iChannelsPerPage = GetChannelItemsPerPage(rcReport);
			// This is a ceiling division. Example: 100 items at 38 per page gives 2 full pages,
			// and the remainder of 24 adds a third. An empty list gives 0 pages.
			int iPageCount = lsvReport.Items.Count / iChannelsPerPage;
			if (decimal.Remainder(lsvReport.Items.Count, iChannelsPerPage) != 0)
			{
				++iPageCount;
			}
			return iPageCount;
		}

		private int AdjustListViewColumnWidths(ListView objListView, bool bOnlyCheckVisibleItems)
		{
			int iWidth = 0;
			// Measuring starts at the first visible item. With bOnlyCheckVisibleItems set, it
			// stops at the first item whose label lies outside the control.
			int iFirstItem = objListView.TopItem != null ? objListView.TopItem.Index : 0;
			Graphics objGraphics = objListView.CreateGraphics();

			for (int ii = 0; ii < objListView.Columns.Count; ii++)
			{
				// The column starts at the width of its header text. Each visible cell then widens
				// it to its text width plus 3.
				int iColumnWidth = (int)objGraphics.MeasureString(objListView.Columns[ii].Text, objListView.Font).Width;
				for (int jj = iFirstItem; jj < objListView.Items.Count; jj++)
				{
					if (objListView.Bounds.Contains(objListView.Items[jj].GetBounds(ItemBoundsPortion.Label)))
					{
						ListViewItem.ListViewSubItem objSubItem = objListView.Items[jj].SubItems[ii];
						if (objSubItem != null)
						{
							iColumnWidth = Math.Max(iColumnWidth, (int)objGraphics.MeasureString(objSubItem.Text, objListView.Font).Width + 3);
						}
					}
					else if (bOnlyCheckVisibleItems)
					{
						break;
					}
				}

				if (ii == 0 && objListView.SmallImageList != null)
				{
					// The first column also holds the item's small image, so it gets 20 extra
					// units.
					iColumnWidth += 20;
				}
				// The width of "9 " is added to every column as a margin. The summed widths are
				// returned to the caller.
				objListView.Columns[ii].Width = iColumnWidth + (int)objGraphics.MeasureString("9 ", objListView.Font).Width;
				iWidth += objListView.Columns[ii].Width;
			}
			objGraphics.Dispose();
			return iWidth;
		}

		private void SetUpReportColumns()
		{
			// The report columns are cleared here, but the legend columns are only added.
			// PopulateReportList clears the legend before calling this.
			lsvReport.Columns.Clear();
			DataUnitsType dutVolume = new DataUnitsType(VOLUME_UNITS);

			// Ten report columns, added in ColumnID order to match the subitems built in
			// CreateDayList.
			lsvReport.Columns.Add(resourceManager.GetString("srSitename"), 100, HorizontalAlignment.Left);								//Site
			lsvReport.Columns.Add(resourceManager.GetString("srDate"), 100, HorizontalAlignment.Center);							//Date
			lsvReport.Columns.Add(resourceManager.GetString("srChannel"), 100, HorizontalAlignment.Left);								//Channel
			lsvReport.Columns.Add(resourceManager.GetString("srAverage"), 100, HorizontalAlignment.Center);							//Average
			lsvReport.Columns.Add(resourceManager.GetString("srMinValue"), 100, HorizontalAlignment.Right);						//Min Value
			lsvReport.Columns.Add(resourceManager.GetString("srMinTime"), 100, HorizontalAlignment.Center);							//Min Time
			lsvReport.Columns.Add(resourceManager.GetString("srMaxValue"), 100, HorizontalAlignment.Right);								//Max Value
			lsvReport.Columns.Add(resourceManager.GetString("srMaxTime"), 100, HorizontalAlignment.Center);							//Max Time
			lsvReport.Columns.Add(resourceManager.GetString("srVolMeterReading"), 100, HorizontalAlignment.Right);						//Meter Reading
			lsvReport.Columns.Add(resourceManager.GetString("srVolume") + " (" + dutVolume.ShortDescription + ")", 100, HorizontalAlignment.Right);	//Volume

			lsvLegend.Columns.Add(resourceManager.GetString("srSitename"), 100, HorizontalAlignment.Left);
			lsvLegend.Columns.Add(resourceManager.GetString("srChannel"), 100, HorizontalAlignment.Left);
			lsvLegend.Columns.Add(resourceManager.GetString("srUnits"), 100, HorizontalAlignment.Left);
		}

		private ReadingInfo GetReadingInfo(ArrayList a_arReadingInfo, ReadingsTypeEnum a_enReadingsTypeEnum)
		{
			// The first reading of the requested type wins, and null is returned when none
			// matches.
			foreach (ReadingInfo objReadingInfo in a_arReadingInfo)
			{
				if (objReadingInfo.CurrentLoggingFunction.ReadingsType.ReadingsTypeEnum == a_enReadingsTypeEnum)
				{
					return objReadingInfo;
				}
			}
			return null;
		}


		/// <summary>
		/// Channel, Minimum and Maximum units take priority, and the loop stops at the first of
		/// them. Otherwise the units of the last Meter or Volume reading seen are returned, or
		/// null. Example: [Meter, Maximum] gives the Maximum units, and [Volume, Meter] gives the
		/// Meter units.
		/// </summary>
		private DataUnitsType GetDataUnits(ArrayList a_arReadingInfo)
		{
			DataUnitsType dutMinMax = null;
			DataUnitsType dutMeter = null;
			foreach (ReadingInfo objReadingInfo in a_arReadingInfo)
			{
				switch (objReadingInfo.CurrentLoggingFunction.ReadingsType.ReadingsTypeEnum)
				{
					case ReadingsTypeEnum.Channel:
					case ReadingsTypeEnum.Minimum:
					case ReadingsTypeEnum.Maximum:
						dutMinMax = objReadingInfo.DataUnits;
						break;
					case ReadingsTypeEnum.Meter:
					case ReadingsTypeEnum.Volume:
						dutMeter = objReadingInfo.DataUnits;
						break;
				}
				if (dutMinMax != null)
				{
					break;
				}
			}
			return dutMinMax == null ? dutMeter : dutMinMax;
		}

		private void GetValues(ReadingInfo objReadingInfo, DateTime dtCurrent, DateTime dtEndDate)
		{
			// The reading moves on only when its current date falls within the day starting at
			// dtCurrent. A reading dated later stays in place for the day it belongs to.
			if (objReadingInfo.ReadingDate >= dtCurrent && objReadingInfo.ReadingDate < dtCurrent.AddDays(1))
			{
				objReadingInfo.GetNextReading(dtEndDate);
			}
		}


		/// <summary>
		/// Uses the first Minimum, Maximum, Meter and Volume readings, in that order. A valid
		/// current reading is stored after conversion, and then the reading is advanced. Returns
		/// true when any of these four types is present, whether or not it held a valid reading.
		/// </summary>
		private bool CheckRecordedValues(ReportDataInfo objReportInfo, DailyStatistics a_dsCurrent, DateTime dtCurrent, ArrayList arReadingInfo, double a_dLastMeterReading)
		{
			bool blnFound = false;
			ReadingInfo objReadingInfo = GetReadingInfo(arReadingInfo, ReadingsTypeEnum.Minimum);
			if (objReadingInfo != null)
			{
				DataUnitsEnum enUnits = DataUnitsType.GetDefaultUnits(objReadingInfo.CurrentLoggingFunction);
				if (objReadingInfo.ValidReading)
				{
					// Minimum and maximum are converted from the reading's own units to the
					// default units of its logging function.
					a_dsCurrent.SetMin(DataUnitsType.ConvertUnits(objReadingInfo.Reading, objReadingInfo.DataUnits.DataUnitsEnum, enUnits), objReadingInfo.ReadingDate);
				}
				GetValues(objReadingInfo, dtCurrent, objReportInfo.EndDate);
				blnFound = true;
			}
			objReadingInfo = GetReadingInfo(arReadingInfo, ReadingsTypeEnum.Maximum);
			if (objReadingInfo != null)
			{
				DataUnitsEnum enUnits = DataUnitsType.GetDefaultUnits(objReadingInfo.CurrentLoggingFunction);
				if (objReadingInfo.ValidReading)
				{
					a_dsCurrent.SetMax(DataUnitsType.ConvertUnits(objReadingInfo.Reading, objReadingInfo.DataUnits.DataUnitsEnum, enUnits), objReadingInfo.ReadingDate);
				}
				GetValues(objReadingInfo, dtCurrent, objReportInfo.EndDate);
				blnFound = true;
			}
			objReadingInfo = GetReadingInfo(arReadingInfo, ReadingsTypeEnum.Meter);
			if (objReadingInfo != null)
			{
				if (objReadingInfo.ValidReading)
				{
					a_dsCurrent.MeterReading = DataUnitsType.ConvertUnits(objReadingInfo.Reading, objReadingInfo.CurrentLoggingFunction.DataUnits, DataUnitsEnum.HundredCubicFeet);
				}
				// Volume is the difference from the previous day's meter reading. Example: last
				// 1200 and today 1250 give 50. A Volume reading handled below replaces this
				// difference when it is valid and convertible.
				if (!LoggingFunction.IsNoValueReading(a_dLastMeterReading) && !LoggingFunction.IsNoValueReading(a_dsCurrent.MeterReading))
				{
					a_dsCurrent.Volume = a_dsCurrent.MeterReading - a_dLastMeterReading;
				}
				GetValues(objReadingInfo, dtCurrent, objReportInfo.EndDate);
				blnFound = true;
			}
			objReadingInfo = GetReadingInfo(arReadingInfo, ReadingsTypeEnum.Volume);
			if (objReadingInfo != null)
			{
				if (objReadingInfo.ValidReading)
				{
					// The volume is set only when the function's units are among those convertible
					// to hundreds of cubic feet. Otherwise Volume keeps its earlier value.
					DataUnitsType[] aryDataUnits = DataUnitsType.GetConvertableUnits(objReadingInfo.CurrentLoggingFunction.Type.LoggingFunctionEnum, DataUnitsEnum.HundredCubicFeet);
					foreach (DataUnitsType dataUnits in aryDataUnits)
					{
						if (dataUnits.DataUnitsEnum == objReadingInfo.CurrentLoggingFunction.DataUnits.DataUnitsEnum)
						{
							a_dsCurrent.Volume = DataUnitsType.ConvertUnits(objReadingInfo.Reading, objReadingInfo.CurrentLoggingFunction.DataUnits.DataUnitsEnum, DataUnitsEnum.HundredCubicFeet);
							break;
						}
					}
				}
				GetValues(objReadingInfo, dtCurrent, objReportInfo.EndDate);
				blnFound = true;
			}
			return blnFound;
		}

		private void CheckMissingValues(DailyStatistics a_dsCurrent, DateTime dtCurrent, ArrayList arReadingInfo, double dLastMeterReading, bool a_blnRecordedFound)
		{
			// Fills only fields still holding NO_VALUE, so values from recorded readings always
			// take precedence over the channel's computed statistics.
			ReadingInfo objReadingInfo = GetReadingInfo(arReadingInfo, ReadingsTypeEnum.Channel);
			if (objReadingInfo != null)
			{
				LoggingFunction objLF = objReadingInfo.CurrentLoggingFunction;
				DailyStatistics objDailyStats = new DailyStatistics(dtCurrent, DataUnitsEnum.HundredCubicFeet);
				objDailyStats.GetLoggingFunctionStatistics(objLF, m_objConfigFile);
				// Flow functions also supply the average when none was recorded.
				if (objLF.Type == LoggingFunctionEnum.Flow && a_dsCurrent.Average == LoggingFunction.NO_VALUE)
				{
					a_dsCurrent.Average = objDailyStats.Average;
				}
				// Minimum, maximum and volume are taken only when the computed minimum falls
				// within this day, so statistics from another day are not copied in.
				if (objDailyStats.MinDate >= dtCurrent && objDailyStats.MinDate < dtCurrent.AddDays(1))
				{
					if (objLF.Type == LoggingFunctionEnum.Flow && a_dsCurrent.Volume == LoggingFunction.NO_VALUE)
					{
						a_dsCurrent.Volume = objDailyStats.Volume;
					}
					if (a_dsCurrent.Min == LoggingFunction.NO_VALUE)
					{
						a_dsCurrent.SetMin(objDailyStats.Min, objDailyStats.MinDate);
					}
					if (a_dsCurrent.Max == LoggingFunction.NO_VALUE)
					{
						a_dsCurrent.SetMax(objDailyStats.Max, objDailyStats.MaxDate);
					}
				}
				// The Channel reading is moved on here only when no recorded function was found,
				// to the first reading from the next midnight.
				if (!a_blnRecordedFound)
				{
					objReadingInfo.GetFirstReading(dtCurrent.AddDays(1));
				}
			}
			else
			{
				// Without a Channel function, a Volume function of type Flow can still supply
				// the average.
				objReadingInfo = GetReadingInfo(arReadingInfo, ReadingsTypeEnum.Volume);
				if (objReadingInfo != null)
				{
					LoggingFunction objLF = objReadingInfo.CurrentLoggingFunction;
					if (objLF != null)
					{
						DailyStatistics objDailyStats = new DailyStatistics(dtCurrent, DataUnitsEnum.HundredCubicFeet);
						objDailyStats.GetLoggingFunctionStatistics(objLF, m_objConfigFile);
						if (objLF.Type == LoggingFunctionEnum.Flow && a_dsCurrent.Average == LoggingFunction.NO_VALUE)
						{
							a_dsCurrent.Average = objDailyStats.Average;
						}
					}
					if (!a_blnRecordedFound)
					{
						objReadingInfo.GetNextReading(objReadingInfo.ReadingDate.AddDays(1));
					}
				}
			}
			//
			// Volume and meter calcs
			//  Only do this if a flow object was found
			//
			bool blnCalcRequired = false;
			foreach (ReadingInfo objRI in arReadingInfo)
			{
				if (objRI.CurrentLoggingFunction.Type.LoggingFunctionEnum == LoggingFunctionEnum.Flow)
				{
					blnCalcRequired = true;
					break;
				}
			}
			// Derivation runs only when some function on the channel is Flow. Meter is filled
			// first: last 1200 plus volume 50 gives 1250, and the second test then fails because
			// volume is set. With only a meter value, the second test gives volume = meter - last.
			if (blnCalcRequired)
			{
				if (a_dsCurrent.MeterReading == LoggingFunction.NO_VALUE && a_dsCurrent.Volume != LoggingFunction.NO_VALUE && !LoggingFunction.IsNoValueReading(dLastMeterReading))
				{
					a_dsCurrent.MeterReading = dLastMeterReading + a_dsCurrent.Volume;
				}
				if (a_dsCurrent.Volume == LoggingFunction.NO_VALUE && a_dsCurrent.MeterReading != LoggingFunction.NO_VALUE && !LoggingFunction.IsNoValueReading(dLastMeterReading))
				{
					a_dsCurrent.Volume = a_dsCurrent.MeterReading - dLastMeterReading;
				}
			}
		}

		/// <summary>
		/// Create a report list item for one day of statistics
		/// </summary>
		/// <param name="a_dsCurrent">The statistics of the day</param>
		/// <returns> ListViewItem type
		/// </returns>
		private ListViewItem CreateDayList(DailyStatistics a_dsCurrent)
		{
			// The site name forms the first column, and the subitems follow in ColumnID order
			// using the DailyStatistics display strings.
			ListViewItem lvItem = new ListViewItem(a_dsCurrent.SiteName);
			lvItem.ImageIndex = 0;
			lvItem.StateImageIndex = 0;
			lvItem.SubItems.AddRange(new string[] { a_dsCurrent.Date,
                                                    a_dsCurrent.Channel,
                                                    a_dsCurrent.AverageValue, 
                                                    a_dsCurrent.MinValue, 
                                                    a_dsCurrent.MinDateValue, 
                                                    a_dsCurrent.MaxValue, 
                                                    a_dsCurrent.MaxDateValue, 
                                                    a_dsCurrent.MeterValue, 
                                                    a_dsCurrent.VolumeValue });
			// Sorting, printing and copying read from this object, not from the displayed text.
			lvItem.Tag = a_dsCurrent;
			return lvItem;
		}

		private ListViewItem AddLegendItem(DataUnitsType a_dutUnits, string a_strSiteName, string a_strChannel)
		{
			ListViewItem lvItem = new ListViewItem(a_strSiteName);
			lvItem.ImageIndex = 1;
			lvItem.StateImageIndex = 0;
			// The units cell is empty when GetDataUnits found no units for the channel.
			lvItem.SubItems.AddRange(new string[] { a_strChannel, a_dutUnits == null ? "" : a_dutUnits.ShortDescription });
			return lvItem;
		}

		private void PopulateReportList(ReportDataInfo objReportInfo)
		{
			// Both list views are reset, so calling this again replaces the whole report.
			lsvReport.Columns.Clear();
			lsvReport.Items.Clear();
			lsvLegend.Items.Clear();
			lsvLegend.Columns.Clear();

			SetUpReportColumns();

			ArrayList arList = new ArrayList();
			ArrayList arLegend = new ArrayList();

			if (objReportInfo.Channels.Count > 0)
			{
				foreach (ChannelDataInfo channelInfo in objReportInfo.Channels)
				{
					ArrayList arReadingInfo = new ArrayList();
					foreach (LoggingFunction objLF in channelInfo.LoggingFunctions)
					{
						// Null entries are skipped. Every other function gets a ReadingInfo
						// positioned at its first reading from the start date.
						if (objLF != null)
						{
							ReadingInfo objReadingInfo = new ReadingInfo(objLF);
							objReadingInfo.GetFirstReading(objReportInfo.StartDate);
							arReadingInfo.Add(objReadingInfo);
						}
					}
					DataUnitsType dutUnits = GetDataUnits(arReadingInfo);
					arLegend.Add(AddLegendItem(dutUnits, channelInfo.SiteName, channelInfo.ChannelDesc));
					// Days start at midnight. Example: start 3 Mar 14:00 and end 5 Mar 00:00 give
					// days 3, 4 and 5, since day 5's midnight equals the end date.
					DateTime dtCurrent = new DateTime(objReportInfo.StartDate.Year, objReportInfo.StartDate.Month, objReportInfo.StartDate.Day, 0, 0, 0, 0);
					// Reset for each channel, so a channel's first day never gets a volume from
					// meter differences.
					double dLastMeterReading = LoggingFunction.NO_VALUE;
					while (dtCurrent <= objReportInfo.EndDate)
					{
						bool blnFound = false;
						foreach (ReadingInfo objRI in arReadingInfo)
						{
							// A day produces a row only when some reading's current date falls
							// within it. Days with no readings are skipped.
							if (objRI.ReadingDate >= dtCurrent && objRI.ReadingDate < dtCurrent.AddDays(1))
							{
								blnFound = true;
								break;
							}
						}

						if (blnFound)
						{
							DailyStatistics dsCurrent = new DailyStatistics(channelInfo.SiteName, channelInfo.ChannelDesc, dtCurrent, DataUnitsEnum.HundredCubicFeet);
							bool recordedFound = CheckRecordedValues(objReportInfo, dsCurrent, dtCurrent, arReadingInfo, dLastMeterReading);
							CheckMissingValues(dsCurrent, dtCurrent, arReadingInfo, dLastMeterReading, recordedFound);
							//
							// Remember last VALID meter reading
							//
							if (dsCurrent.MeterReading != LoggingFunction.NO_VALUE)
							{
								dLastMeterReading = dsCurrent.MeterReading;
							}
							arList.Add(CreateDayList(dsCurrent));
						}
						dtCurrent = dtCurrent.AddDays(1);
					}
				}
				// Rows are added in one batch after every channel has been processed. When there
				// are no channels, the lists stay empty but still get their columns.
				lsvReport.Items.AddRange((ListViewItem[])arList.ToArray(typeof(ListViewItem)));
				lsvLegend.Items.AddRange((ListViewItem[])arLegend.ToArray(typeof(ListViewItem)));
			}
			// The returned total width is not used here.
			AdjustListViewColumnWidths(lsvReport, true);
		}

		private void CopyReportData()
		{
			string strData = "";

			// The header line is built with a tab before every column except the first.
			bool blnFirstPass = true;		// no tab before the first item

			//
			//  Output the headers
			//
			foreach (ColumnHeader header in lsvReport.Columns)
			{
				if (!blnFirstPass)
				{
					strData += "\t";
				}
				strData += header.Text;
				blnFirstPass = false;
			}
			strData += "\n";

			//
			//  Loop through each item and add a line for each
			//
			int[] colOrder = (int[])Enum.GetValues(typeof(ColumnID));

			foreach (ListViewItem item in lsvReport.Items)
			{
				//
				// Loop through each column to output
				//
				foreach (int column in colOrder) // Convert object to int.
				{
					string strOut = ((DailyStatistics)item.Tag).GetColumnValue(column);
					if (column > (int)ColumnID.SiteName)
					{
						strData += "\t";
					}

					if (column == (int)ColumnID.Date)
					{
						// fix the date time
						DateTime dt = DateTime.Parse(((DailyStatistics)item.Tag).GetColumnValue(column));
						strOut = string.Format("{0} {1}", dt.ToShortDateString(), dt.ToLongTimeString());
					}
					strData += strOut;
				}
				strData += "\n";
			}

			// Puts the tab-separated text on the clipboard for pasting into other programs.
			Clipboard.SetDataObject(strData);
		}

		private void lsvReport_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking the column already sorted reverses its direction. Any other column starts
			// ascending.
			bool blnAsc = true;
			if (lsvReport.ListViewItemSorter != null && (lsvReport.ListViewItemSorter as ListViewItemComparer).Column == e.Column)
			{
				blnAsc = !(lsvReport.ListViewItemSorter as ListViewItemComparer).Ascending;
			}

			// The third argument is true only for the Date column. Assigning a new
			// ListViewItemSorter makes the ListView sort its items again.
			lsvReport.ListViewItemSorter = new ListViewItemComparer(e.Column, blnAsc, (lsvReport.Columns[e.Column].Index == (int)ColumnID.Date));
		}

		private void ToolStripButtonClick(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem == m_btnCopy)
			{
				CopyReportData();
			}
		}

		/// <summary>
		/// Static, so the instance field initializers above can read localized strings before the
		/// constructor runs. Strings come from the DalleRex.Reporting.Language resources in this
		/// assembly.
		/// </summary>
		private static Valmebex.Utilities.ResourceManagerEx resourceManager = new Valmebex.Utilities.ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());


	}
}
