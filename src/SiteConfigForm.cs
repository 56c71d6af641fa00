/*
 * Builds a tree of property pages describing one site's logger setup: site details, optional
 * logger information, and each channel with its logging functions and events. The same tree is
 * then printed as a paged report. The constructor fills propertiesControl1 from the LoggerConfig,
 * and the print code later reads its text back out of those page controls. PrintHelpers drives
 * printing through two events: page setup creates the heading font and counts pages, then the
 * print event draws one page per call. Pages resume from PrintHelpers.StartItemIndex, the count of
 * channel categories already drawn.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Reflection;
using DalleRex.PlugIn;
using DalleRex.CommonLib;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	/// <summary>
	/// Both print commands are enabled, while the plug-in form members add no status panels,
	/// toolbars or property pages.
	/// </summary>
	public class SiteConfigForm : System.Windows.Forms.Form, IPlugInForm, IPlugInFormPrinting
	{
		#region Data Members

		/// <summary>
		/// Static and shared by every instance: all captions, headings and the abbreviation lookups
		/// in StringToBeAbbreviated read their strings from it.
		/// </summary>
		public static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language",Assembly.GetExecutingAssembly()); //Language

		/// <summary>
		/// Created in the constructor and used by every print method; its StartItemIndex is the
		/// paging cursor shared by GetNumberOfPages and PrintReport.
		/// </summary>
		private PrintHelpers		m_objPrintHelpers = null;
		private IPlugBI				m_objSourcePlugIn = null;

		private PropertiesControl propertiesControl1;
		private DalleRexHeader dalleRexHeader1;

		/// <summary>
		/// Overwritten from saved configuration on each read of PrinterSettings, so it is not a
		/// lasting cache.
		/// </summary>
		private PageSettings		m_objPageSettings = null;
		/// <summary>
		/// Stays null until the page setup event fires, and PrintReport and DrawSiteDetails read
		/// it, so that event must come before any drawing.
		/// </summary>
		private Font				m_objHeadingFont = null;
		
		#endregion

		#region IPlugInForm

		IPlugBI IPlugInForm.SourcePlugIn
		{
			get {return m_objSourcePlugIn;}
		}

		bool IPlugInForm.CloseAfterCreate
		{
			get {return false;}
		}

		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get {return null;}
		}

		PWToolBar[] IPlugInForm.ToolBars
		{
			get {return null;}
		}

		PWTabPage[] IPlugInForm.PropertyPages
		{
			get {return null;}
		}

		void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
			//
			//Do nothing because it's not applicable to this plugin
			//
		}

		#endregion

		#region IPlugInFormPrinting

		bool IPlugInFormPrinting.EnableFilePrint
		{
			get{return true;}
		}
        
		bool IPlugInFormPrinting.EnableFilePrintPreview
		{
			get{return true;}
		}

		/// <summary>
		/// The settings returned by PrintReport go back through the PrinterSettings setter, so they
		/// are saved for the next print; PrintPreview discards what it gets back.
		/// </summary>
		void IPlugInFormPrinting.Print()
		{
			((IPlugInFormPrinting)this).PrinterSettings = m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings,false,this.Icon);
		}

		void IPlugInFormPrinting.PrintPreview()
		{
			m_objPrintHelpers.PrintReport(((IPlugInFormPrinting)this).PrinterSettings,true,this.Icon);
		}

		PageSettings IPlugInFormPrinting.PrinterSettings
		{
			get
			{
				// Each read reloads the settings stored under this key.
				PrintHelpers.LoadPrinterConfig("SiteConfigReport",ref m_objPageSettings);
				return m_objPageSettings;
			}
			set
			{
				m_objPageSettings = value;
				// Each assignment is saved straight away under the same key the getter loads from.
				PrintHelpers.SavePrinterConfig("SiteConfigReport",ref m_objPageSettings);
			}    
		}
		#endregion

		#region Public Creator

		public SiteConfigForm(IPlugBI objSourcePlugIn, LoggerConfig objLoggerConfig)
		{
			//
			// Required for Windows Form Designer support
			//
			m_objSourcePlugIn = objSourcePlugIn;

			InitializeComponent();

			// Recorded before any pages are added, so the form can later grow by however much the
			// control widened.
			int iOldWidth = propertiesControl1.Width;
			int iOldHeight = propertiesControl1.Height;

			//Set up print helper
			m_objPrintHelpers = new PrintHelpers(objLoggerConfig.SiteName + " " + resourceManager.GetString("srSiteConfig"));
			m_objPrintHelpers.AllowSomePagesPrint = false;
			m_objPrintHelpers.ReportFont = new Font("Arial",10.0f);
			// This reads SourcePlugIn, which returns m_objSourcePlugIn, so that field has to be
			// assigned before this line. The site object found by name is handed to the site
			// details page.
			PWObject objSite = (((IPlugInForm)this).SourcePlugIn.Host.GetAppInfo().Database as DataBase).FindObject(objLoggerConfig.SiteName,ObjectType.Site,null,false);

			//Form text
			this.Text = objLoggerConfig.SiteName + " " + this.Text;
			
			//Site details
			TreeNode objCatergory = propertiesControl1.AddCategory(resourceManager.GetString("srGeneral"));
			// This is the first page added, which is why DrawSiteDetails can take it as Pages[0].
			propertiesControl1.AddPage(objCatergory,new SiteDetailsControl(objSite,objLoggerConfig));
			
			//Logger Details
			ArrayList arCustomInfo = new ArrayList();
			// The logger information page is added only when the custom query succeeds; without it
			// the printed site box keeps just its fixed rows.
			if (objLoggerConfig.GetCustomLoggerInfo("getreportsitedetails", ref arCustomInfo)) {
				propertiesControl1.AddPage(objCatergory,new LoggerInformation(arCustomInfo));
			}

			//Add the channels
			foreach (Object objItem in objLoggerConfig.Channels)
			{
				ChannelConfig objChannel = objItem as ChannelConfig;
				// Channels with no logging functions get no category. Printing walks the
				// categories, so these channels are left out of both the screen and the report.
				if (objChannel.LoggingFunctions.Count > 0)
				{
					// DrawChannelDetails later finds this category by the same description text.
					TreeNode objChannelCatergory = propertiesControl1.AddCategory(objChannel.GetFullDescription());
					// Added first in the channel category, so DrawChannelDetails reads it as page
					// 0.
					propertiesControl1.AddPage(objChannelCatergory,new ChannelDetailsControl(((IPlugInForm)this).SourcePlugIn,objChannel));
					
					foreach (Object objFunctionItem in objChannel.LoggingFunctions)
					{
						LoggingFunctionConfig objConfig = objFunctionItem as LoggingFunctionConfig;
						// A function whose data interval is zero or less is skipped, together with
						// all of its events.
						if (objConfig.DataInterval.TotalSeconds > 0)
						{
							propertiesControl1.AddPage(objChannelCatergory, new LoggingFunctionDetailsControl(objSourcePlugIn, objConfig));
							
							// With two or more events, each gets a numbered page under an event
							// sub-category; for 3 events the pages are captioned with srEvent plus
							// 1, 2 and 3. A single event goes straight under the channel, and none
							// adds nothing.
							if (objConfig.Events.Count > 1)
							{
								TreeNode objEventCatergory = propertiesControl1.AddCategory(resourceManager.GetString("srEventDetails"), objChannelCatergory);
								for (int i = 0;i < objConfig.Events.Count;i++)
								{
									EventDetailsControl objEventControl = new EventDetailsControl(objSourcePlugIn, objConfig.Events[i] as EventConfig);
									objEventControl.Text = string.Format("{0} {1}", resourceManager.GetString("srEvent"), (i + 1));
									propertiesControl1.AddPage(objEventCatergory, objEventControl);
								}
							}
							else if (objConfig.Events.Count > 0)
							{
								propertiesControl1.AddPage(objChannelCatergory, new EventDetailsControl(objSourcePlugIn, objConfig.Events[0] as EventConfig));
							}
						}
					}
				}

			}

			//Grow the form by the width the properties control gained
			this.Width += propertiesControl1.Width - iOldWidth;
			// The 15 adds a small margin so the form can't be shrunk below the properties control.
			this.MinimumSize = new Size(0,propertiesControl1.Height + 15);

			//Add eventhandler for printing
            m_objPrintHelpers.PageSetupEvent += new PrintHelpers.PageSetupEventHandler(m_objPrintHelpers_PageSetupEvent);
			// Page setup must fire before the print event, because only the page setup handler
			// creates the heading font.
			m_objPrintHelpers.PrintReportEvent += new PrintHelpers.PrintReportEventHandler(m_objPrintHelpers_PrintReport);

			propertiesControl1.DockFillPages = true;
			dalleRexHeader1.LabelText = resourceManager.GetString("srSiteConfig");
		}

		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SiteConfigForm));
            this.propertiesControl1 = new DalleRex.CommonLib.PropertiesControl();
            this.dalleRexHeader1 = new DalleRex.CommonLib.DalleRexHeader();
            this.SuspendLayout();
            //
            // propertiesControl1
            //
            this.propertiesControl1.AccessibleDescription = ((string)(resources.GetObject("propertiesControl1.AccessibleDescription")));
            this.propertiesControl1.AccessibleName = ((string)(resources.GetObject("propertiesControl1.AccessibleName")));
            this.propertiesControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("propertiesControl1.Anchor")));
            this.propertiesControl1.AutoScroll = ((bool)(resources.GetObject("propertiesControl1.AutoScroll")));
            this.propertiesControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("propertiesControl1.AutoScrollMargin")));
            this.propertiesControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("propertiesControl1.AutoScrollMinSize")));
            this.propertiesControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("propertiesControl1.BackgroundImage")));
            this.propertiesControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("propertiesControl1.Dock")));
            this.propertiesControl1.DockFillPages = false;
            this.propertiesControl1.Enabled = ((bool)(resources.GetObject("propertiesControl1.Enabled")));
            this.propertiesControl1.Font = ((System.Drawing.Font)(resources.GetObject("propertiesControl1.Font")));
            this.propertiesControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("propertiesControl1.ImeMode")));
            this.propertiesControl1.Location = ((System.Drawing.Point)(resources.GetObject("propertiesControl1.Location")));
            this.propertiesControl1.Name = "propertiesControl1";
            this.propertiesControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("propertiesControl1.RightToLeft")));
            this.propertiesControl1.SelectedPage = null;
            this.propertiesControl1.Size = ((System.Drawing.Size)(resources.GetObject("propertiesControl1.Size")));
            this.propertiesControl1.TabIndex = ((int)(resources.GetObject("propertiesControl1.TabIndex")));
            this.propertiesControl1.TreeWidth = 120;
            this.propertiesControl1.Visible = ((bool)(resources.GetObject("propertiesControl1.Visible")));
            //
            // dalleRexHeader1
            //
            this.dalleRexHeader1.AccessibleDescription = ((string)(resources.GetObject("dalleRexHeader1.AccessibleDescription")));
            this.dalleRexHeader1.AccessibleName = ((string)(resources.GetObject("dalleRexHeader1.AccessibleName")));
            this.dalleRexHeader1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("dalleRexHeader1.Anchor")));
            this.dalleRexHeader1.AutoScroll = ((bool)(resources.GetObject("dalleRexHeader1.AutoScroll")));
            this.dalleRexHeader1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("dalleRexHeader1.AutoScrollMargin")));
            this.dalleRexHeader1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("dalleRexHeader1.AutoScrollMinSize")));
            this.dalleRexHeader1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("dalleRexHeader1.BackgroundImage")));
            this.dalleRexHeader1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("dalleRexHeader1.Dock")));
            this.dalleRexHeader1.Enabled = ((bool)(resources.GetObject("dalleRexHeader1.Enabled")));
            this.dalleRexHeader1.Font = ((System.Drawing.Font)(resources.GetObject("dalleRexHeader1.Font")));
            this.dalleRexHeader1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("dalleRexHeader1.ImeMode")));
            this.dalleRexHeader1.LabelText = "Site Configuration Report";
            this.dalleRexHeader1.Location = ((System.Drawing.Point)(resources.GetObject("dalleRexHeader1.Location")));
            this.dalleRexHeader1.Name = "dalleRexHeader1";
            this.dalleRexHeader1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("dalleRexHeader1.RightToLeft")));
            this.dalleRexHeader1.Size = ((System.Drawing.Size)(resources.GetObject("dalleRexHeader1.Size")));
            this.dalleRexHeader1.TabIndex = ((int)(resources.GetObject("dalleRexHeader1.TabIndex")));
            this.dalleRexHeader1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.dalleRexHeader1.Visible = ((bool)(resources.GetObject("dalleRexHeader1.Visible")));
            //
            // $this
            //
            this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
            this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.dalleRexHeader1);
            this.Controls.Add(this.propertiesControl1);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "SiteConfigForm";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.ResumeLayout(false);

		}
		#endregion
		#region Print Methods

		/// <summary>
		/// Makes the heading font 1.2 times the report font size, then counts pages against the
		/// bounds the page setup supplies.
		/// </summary>
		private void m_objPrintHelpers_PageSetupEvent(object sender, ref PrintHelpers.PageSetupEventArgs e)
		{
			//Set up heading font from the report font

			m_objHeadingFont = new Font(m_objPrintHelpers.ReportFont.Name,m_objPrintHelpers.ReportFont.Size * 1.2f);
			e.NumPages = GetNumberOfPages(e.Bounds);
		}

		private void m_objPrintHelpers_PrintReport(object sender, PrintHelpers.PrintReportEventArgs e)
		{
			// MeasureOnly goes through as bSizeOnly, which makes PrintReport return the full
			// height without drawing or moving StartItemIndex.
			PrintReport(e.Graphics,e.Bounds,e.MeasureOnly);
		}

		/// <summary>
		/// Returns at least 1, because the do-while counts a page even when General is the only
		/// category.
		/// </summary>
		private int GetNumberOfPages(Rectangle rcReport)
		{
			// The pages are laid out as they print, on a page that is thrown away, so the count
			// includes the space lost where a channel box is pushed to the next page. Every page
			// takes at least one channel. StartItemIndex is set back for the print.
			int iNumPages = 0;
			// A 1x1 bitmap gives a Graphics for measuring text; whatever is drawn on it is
			// discarded.
			using (Bitmap objPage = new Bitmap(1, 1))
			using (Graphics objGraphics = Graphics.FromImage(objPage))
			{
				do
				{
					// bSizeOnly is false so StartItemIndex advances exactly as a real page would.
					// Example with General plus 3 channels: a first page that fits channels 1 and
					// 2 leaves the index at 2, and 2+1 < 4 continues; the next page draws channel
					// 3, and 3+1 < 4 stops with 2 pages.
					PrintReport(objGraphics,rcReport,false);
					iNumPages++;
				} while (m_objPrintHelpers.StartItemIndex + 1 < propertiesControl1.GetCategories().Count);
			}
			// The counting pass leaves the cursor at the end, so it is reset here or the real
			// print would resume past every channel.
			m_objPrintHelpers.StartItemIndex = 0;
			return iNumPages;
		}

		/// <summary>
		/// Returns the Y coordinate below the last drawn item. In size-only mode it sums the site
		/// box and every remaining channel without breaking pages and leaves StartItemIndex
		/// untouched.
		/// </summary>
		private int PrintReport(Graphics objGraphics, Rectangle rcReport,bool bSizeOnly)
		{	
			//For printing on a A4 page 90mm wide and 15mm high
				//Site details (4 entries) #######################
				//  Label | Value | Label | Site........ | Label | SN........
				//  Label | Value | Label | Sub.......... | Label | Type.........
				//  Label | Value | Label | Group........| Label | Phone........


				//Channel details (up to 4 entries plus comments) each floating below the height
				//the last one of each so if the 2ndlast one won't fit move last one to next page
				//Channel #######################
				//  Label | Value | Label | Label | Value | Label | Label |
				//  Label | Value | Label | Label | Value | Label | Label | 
				//  Label | Value | Label | Label | Value | Label | Label | 
				//  Label | Value | Label | Label | Value | Label | Label | 
				//  Comments | 
				//	 ############
				//
			int iYOffset = rcReport.Top;

			//Site details
			if (m_objPrintHelpers.StartItemIndex == 0 || bSizeOnly)
			{
				// Site details appear only on the first page, when no channel has been drawn yet,
				// but they are always counted when measuring.
				iYOffset += (m_objHeadingFont.Height + DrawSiteDetails(objGraphics,rcReport,bSizeOnly));
			}

			//Heading if we are on site print
			if (!bSizeOnly)
			{
				// "Channel details" heads the first page and the "continued" heading heads later
				// pages; nothing is drawn when only measuring.
				if (m_objPrintHelpers.StartItemIndex == 0)
				{
					objGraphics.DrawString(resourceManager.GetString("srChannelDetails"),m_objHeadingFont,m_objPrintHelpers.PrintBrush,rcReport.Left,iYOffset);
				}
				else if (m_objPrintHelpers.StartItemIndex > 0)
				{
					objGraphics.DrawString(resourceManager.GetString("srChannelDetailsContinued"),m_objHeadingFont,m_objPrintHelpers.PrintBrush,rcReport.Left,iYOffset);
				}
			}
			// Room for the heading is reserved even when nothing is drawn, so measured and drawn
			// layouts match.
			iYOffset += m_objHeadingFont.Height;

			//Print the channels
			ArrayList arCatergories = propertiesControl1.GetCategories();
			// Category 0 is General, so channels start at 1, and each page resumes one past the
			// channels already drawn.
			for (int i = m_objPrintHelpers.StartItemIndex + 1;i < arCatergories.Count;i++)
			{
				iYOffset += DrawChannelDetails(objGraphics,rcReport,iYOffset,(string)arCatergories[i],bSizeOnly);
				
				if (!bSizeOnly)
				{
					// Incremented after each drawn channel, so StartItemIndex always equals the
					// number of channels printed so far.
					m_objPrintHelpers.StartItemIndex++;

					//Check to see if we will fit the next one
					if (i < (arCatergories.Count - 1))
					{
						// The next channel is only measured here. The loop breaks only when it
						// would run past the bottom, so a channel taller than the page is still
						// drawn alone on its page.
						if ((iYOffset + DrawChannelDetails(objGraphics,rcReport,iYOffset,(string)arCatergories[i+ 1],true)) > rcReport.Bottom)
						{
							//Go off to next page
							break;
						}
					}
				}
			}

			return iYOffset;
		}

		/// <summary>
		/// Returns the box height plus one heading line for the title drawn above the box.
		/// </summary>
		private int DrawSiteDetails(Graphics objGraphics, Rectangle rcReport,bool bSizeOnly)
		{
			SiteDetailsControl objSiteControl = propertiesControl1.Pages[0] as SiteDetailsControl;
			Rectangle objSiteDetailsRect = rcReport;
			// Five rows of report font. Example: font height 16 with 3 custom logger labels gives
			// 80 + 48 = 128 pixels.
			objSiteDetailsRect.Height = m_objPrintHelpers.ReportFont.Height * 5;
			
			TreeNode objSiteNode = propertiesControl1.GetCategoryNode(resourceManager.GetString("srGeneral"));
			ArrayList arGeneralPages = propertiesControl1.GetCategoryPages(resourceManager.GetString("srLoggerInfo"), objSiteNode);
			LoggerInformation objInfo = null;
			// Only a second page that is a LoggerInformation adds rows; otherwise objInfo stays
			// null.
			if (arGeneralPages.Count > 1) {
				objInfo = arGeneralPages[1] as LoggerInformation;
			}
			if (objInfo != null) {
				objSiteDetailsRect.Height += m_objPrintHelpers.ReportFont.Height * objInfo.m_arCustomLabels.Count;
			}

			if (!bSizeOnly)
			{
				// Each of the four columns gets a quarter of the box width when text is shortened.
				float fltColWidth = objSiteDetailsRect.Width / 4;
				// The title sits one heading line above the box, in the space PrintReport has
				// added to the offset.
				objGraphics.DrawString(objSiteControl.Text,m_objHeadingFont,m_objPrintHelpers.PrintBrush,objSiteDetailsRect.Left,objSiteDetailsRect.Top - m_objHeadingFont.Height);
				
				objGraphics.DrawRectangle(m_objPrintHelpers.PrintLine,objSiteDetailsRect);
				// Text is inset by half a line from the box edge. The next columns step by (Width
				// - font height) / 4; for width 800 and font 16 that is 196.
				int iX = objSiteDetailsRect.Left + m_objPrintHelpers.ReportFont.Height / 2;
				int iY = objSiteDetailsRect.Top + m_objPrintHelpers.ReportFont.Height / 2;

					//Column 1
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.lblSiteName.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY);
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.lblSubGroup.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + m_objPrintHelpers.ReportFont.Height);
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.lblGroup.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + (m_objPrintHelpers.ReportFont.Height * 2));
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.lblNotes.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + (m_objPrintHelpers.ReportFont.Height * 3));

					//Column 2
				iX += (objSiteDetailsRect.Width - m_objPrintHelpers.ReportFont.Height) / 4;
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.txtSiteName.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY);
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.txtSubGroup.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + m_objPrintHelpers.ReportFont.Height);
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.txtGroup.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + (m_objPrintHelpers.ReportFont.Height * 2));
				// The notes value may use three column widths, because columns 3 and 4 have
				// nothing on the fourth row.
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.txtNotes.Text,fltColWidth * 3),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + (m_objPrintHelpers.ReportFont.Height * 3));

					//Column 3
				iX += (objSiteDetailsRect.Width - m_objPrintHelpers.ReportFont.Height) / 4;
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.lblLoggerType.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY);
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.lblPhoneNumber.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + m_objPrintHelpers.ReportFont.Height);
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.lblSerialNumber.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + (m_objPrintHelpers.ReportFont.Height * 2));

					//Column 4
				iX += (objSiteDetailsRect.Width - m_objPrintHelpers.ReportFont.Height) / 4;
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.txtLoggerType.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY);
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.txtPhoneNumber.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + m_objPrintHelpers.ReportFont.Height);
				objGraphics.DrawString(FormatPrintString(objGraphics,objSiteControl.txtSerialNumber.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + (m_objPrintHelpers.ReportFont.Height * 2));

				// objInfo is set again from the same page; it is non-null only when the height
				// above was already increased for these rows.
				if (arGeneralPages.Count > 1) {
					objInfo = arGeneralPages[1] as LoggerInformation;
				}
				if (objInfo != null) 
				{
					// Custom rows begin below the four fixed rows.
					iY += m_objPrintHelpers.ReportFont.Height * 4;

					for (int i=0;i<objInfo.m_arCustomLabels.Count;i++)
					{
						iX = objSiteDetailsRect.Left + m_objPrintHelpers.ReportFont.Height / 2;
						objGraphics.DrawString(FormatPrintString(objGraphics,(objInfo.m_arCustomLabels[i] as Label).Text,fltColWidth * 2),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY);
					
						//Value column
						iX += (objSiteDetailsRect.Width - m_objPrintHelpers.ReportFont.Height) / 2;
						// Custom rows use two columns, label and value, with the value starting
						// halfway across the box.
						objGraphics.DrawString(FormatPrintString(objGraphics,(objInfo.m_arCustomTextBoxes[i] as TextBox).Text,fltColWidth * 2),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY);
						iY += m_objPrintHelpers.ReportFont.Height;
					}
				}
			}

			return objSiteDetailsRect.Height + m_objHeadingFont.Height;
		}

		/// <summary>
		/// Returns the box height, which PrintReport uses both to advance and to decide whether the
		/// next channel fits, so the height formula must match what is drawn.
		/// </summary>
		private int DrawChannelDetails(Graphics objGraphics, Rectangle rcReport,int iYOffset,string strChannelDesc,bool bSizeOnly)
		{
			ArrayList arChannelPages = propertiesControl1.GetCategoryPages(strChannelDesc);
			float fltColWidth = rcReport.Width / 4;
			//
			//Get pages below the channel category such as event details  and add to retreived pages
			//
			TreeNode objChannel = propertiesControl1.GetCategoryNode(strChannelDesc);
			// This sub-category exists only for a function with two or more events; its pages are
			// appended after the channel's own pages.
			TreeNode objEvents = propertiesControl1.GetCategoryNode(resourceManager.GetString("srEventDetails"), objChannel);
			if ( objEvents != null ) {
				ArrayList eventPages = propertiesControl1.GetCategoryPages(resourceManager.GetString("srEventDetails"), objEvents);
				foreach (Control objEventPage in eventPages) {
					arChannelPages.Add(objEventPage);
				}
			}

			// Page 0 is the channel details page the constructor adds first in each channel
			// category.
			ChannelDetailsControl objInfo = arChannelPages[0] as ChannelDetailsControl;

			Rectangle objChannelDetailsRect = rcReport;
			objChannelDetailsRect.Y = iYOffset;
			// Three fixed rows plus one per custom channel label.
			int iYComponents = (3 + objInfo.m_arCustomLabels.Count);
			bool bEvent = false ;
			bool bFunc = false;

			// Functions and events are drawn in two side-by-side columns, so only the taller
			// column adds to the height.
			if (arChannelPages.Count > 1)
			{
				iYComponents += 1; //For title heading for the events and functions

				int iFunctionCount = 0;
				int iEventCount = 0;
				//Custom functions per height
				foreach (Control objControl in arChannelPages) 
				{
					if (objControl.GetType() == typeof(LoggingFunctionDetailsControl)) 
					{
						LoggingFunctionDetailsControl objLogFunctionInfo = objControl as LoggingFunctionDetailsControl;
						// Each function takes 4 rows plus its custom labels.
						iFunctionCount += (4 + objLogFunctionInfo.m_arCustomLabels.Count);
						bFunc = true;
					} 
					else if (objControl.GetType() == typeof(EventDetailsControl)) 
					{
						EventDetailsControl objEventDetailControl = objControl as EventDetailsControl;
						// Each event takes 6 rows plus its custom labels.
						iEventCount += (6 + objEventDetailControl.m_arCustomLabels.Count);
						bEvent = true;
					}

				}
				
				//Add the heigher of the two 
				iYComponents += Math.Max(iFunctionCount,iEventCount);
			}

			// Example: 2 channel labels give 5, the heading makes 6; one function with 1 custom
			// label needs 5, two plain events need 12; 6 + 12 = 18 rows, or 288 pixels at font
			// height 16.
			objChannelDetailsRect.Height = m_objPrintHelpers.ReportFont.Height * iYComponents;

			if (!bSizeOnly)
			{
				objGraphics.DrawRectangle(m_objPrintHelpers.PrintLine,objChannelDetailsRect);
				int iXOffset = 0;
				int iX = objChannelDetailsRect.Left + m_objPrintHelpers.ReportFont.Height / 2;
				int iY = objChannelDetailsRect.Top + m_objPrintHelpers.ReportFont.Height / 2;
					
				// A channel title font, 1.1 times the report size, disposed as soon as the title
				// is drawn.
				Font objHeadingFont = new Font(m_objPrintHelpers.ReportFont.Name,m_objPrintHelpers.ReportFont.Size * 1.1f);

				objGraphics.DrawString(strChannelDesc,objHeadingFont,m_objPrintHelpers.PrintBrush,iX,iY);
				objHeadingFont.Dispose();
				iY += m_objPrintHelpers.ReportFont.Height;
				// Channel values start a third of the box width to the right of the labels.
				iXOffset = iX + objChannelDetailsRect.Width / 3;

				objGraphics.DrawString(objInfo.lblDescription.Text,m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY);
				objGraphics.DrawString(objInfo.txtDescription.Text,m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXOffset,iY);

				//Custom channel info
				for (int i = 0;i < objInfo.m_arCustomLabels.Count;i++)
				{
					objGraphics.DrawString((objInfo.m_arCustomLabels[i] as Label).Text,m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iY + ((i + 1) * m_objPrintHelpers.ReportFont.Height));
					objGraphics.DrawString((objInfo.m_arCustomTextBoxes[i] as TextBox).Text,m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXOffset,iY + ((i + 1) * m_objPrintHelpers.ReportFont.Height));
				}
			
				// Skips the description and custom rows plus one spare line before the function
				// and event columns.
				iY += (m_objPrintHelpers.ReportFont.Height * (objInfo.m_arCustomLabels.Count + 2)); //Extra so no overlap

				int iYFunction = iY;
				int iYEvent = iY;
				int iXFunction = iX;
				int iXFunctionVal = iXOffset;
				// Events start halfway across the box, and their values keep the same gap from
				// their labels as the function values do.
				int iXEvent = iX + (objChannelDetailsRect.Width / 2);
				int iXEventVal = iXOffset + (iXEvent - iX);
				
				if (bFunc) {
					objGraphics.DrawString(resourceManager.GetString("srLoggingfunctions"),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXFunction,iYFunction);
				}
				if (bEvent) {
					objGraphics.DrawString(resourceManager.GetString("srEventConfiguration"),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEvent,iYEvent);
				}

				// From here text is shortened to half the report width.
				fltColWidth = rcReport.Width / 2;
				foreach (Control objControl in arChannelPages) 
				{
					if (objControl.GetType() == typeof(LoggingFunctionDetailsControl)) 
					{
						LoggingFunctionDetailsControl objLogFunctionInfo = objControl as LoggingFunctionDetailsControl;

						iYFunction += m_objPrintHelpers.ReportFont.Height;
						//Column 1
						objGraphics.DrawString(FormatPrintString(objGraphics,objLogFunctionInfo.lblDescription.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iYFunction);
						objGraphics.DrawString(FormatPrintString(objGraphics,objLogFunctionInfo.lblDataType.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iYFunction + m_objPrintHelpers.ReportFont.Height);
						objGraphics.DrawString(FormatPrintString(objGraphics,objLogFunctionInfo.lblLoggingInterval.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iX,iYFunction + (m_objPrintHelpers.ReportFont.Height * 2));
						
						//Column 2
						objGraphics.DrawString(FormatPrintString(objGraphics,objLogFunctionInfo.txtDescription.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXFunctionVal,iYFunction);
						objGraphics.DrawString(FormatPrintString(objGraphics,objLogFunctionInfo.txtDataType.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXFunctionVal,iYFunction + m_objPrintHelpers.ReportFont.Height);
						objGraphics.DrawString(FormatPrintString(objGraphics,objLogFunctionInfo.txtLoggingInterval.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXFunctionVal,iYFunction + (m_objPrintHelpers.ReportFont.Height * 2));
						
						//Custom log func settings
						iYFunction += (m_objPrintHelpers.ReportFont.Height * 3);
						for (int i = 0;i < objLogFunctionInfo.m_arCustomLabels.Count;i++)
						{
							objGraphics.DrawString(FormatPrintString(objGraphics,(objLogFunctionInfo.m_arCustomLabels[i] as Label).Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXFunction,iYFunction);
							objGraphics.DrawString(FormatPrintString(objGraphics,(objLogFunctionInfo.m_arCustomTextBoxes[i] as TextBox).Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXFunctionVal,iYFunction);
							iYFunction += m_objPrintHelpers.ReportFont.Height;
						}
					}
					else if (objControl.GetType() == typeof(EventDetailsControl)) 
					{
						EventDetailsControl objEventDetail = objControl as EventDetailsControl;

						iYEvent += m_objPrintHelpers.ReportFont.Height;
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.lblType.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEvent,iYEvent);
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.lblHighThreshold.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEvent,iYEvent + m_objPrintHelpers.ReportFont.Height);
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.lblLowThreshold.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEvent,iYEvent + (m_objPrintHelpers.ReportFont.Height * 2));
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.lblDeadband.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEvent,iYEvent + (m_objPrintHelpers.ReportFont.Height * 3));
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.chkAlarm.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEvent,iYEvent + (m_objPrintHelpers.ReportFont.Height * 4));
					
						//Column 2
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.txtType.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEventVal,iYEvent);
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.txtHighThreshold.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEventVal,iYEvent + m_objPrintHelpers.ReportFont.Height);
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.txtLowThreshold.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEventVal,iYEvent + (m_objPrintHelpers.ReportFont.Height * 2));
						objGraphics.DrawString(FormatPrintString(objGraphics,objEventDetail.txtDeadband.Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEventVal,iYEvent + (m_objPrintHelpers.ReportFont.Height * 3));
						// The alarm value prints as the checkbox's Boolean text, not the checkbox
						// caption.
						objGraphics.DrawString(objEventDetail.chkAlarm.Checked.ToString(),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEventVal,iYEvent + (m_objPrintHelpers.ReportFont.Height * 4));

						//Custom log Event settings
						iYEvent += (m_objPrintHelpers.ReportFont.Height * 5);
						for (int i = 0;i < objEventDetail.m_arCustomLabels.Count;i++)
						{
							objGraphics.DrawString(FormatPrintString(objGraphics,(objEventDetail.m_arCustomLabels[i] as Label).Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEvent,iYEvent);
							objGraphics.DrawString(FormatPrintString(objGraphics,(objEventDetail.m_arCustomTextBoxes[i] as TextBox).Text,fltColWidth),m_objPrintHelpers.ReportFont,m_objPrintHelpers.PrintBrush,iXEventVal,iYEvent);
							iYEvent += m_objPrintHelpers.ReportFont.Height ;
						}
					}
				}
			}

			return objChannelDetailsRect.Height;
		}

		/// <summary>
		/// Shortens text until it measures narrower than the width. A known long caption is first
		/// swapped for its abbreviation; otherwise one character is dropped per pass.
		/// </summary>
		private string FormatPrintString(Graphics a_objGraphics,string a_strInput,float a_fltWidth)
		{
			//Check if needs to be formatted
			bool bFormatted = false;

			string strReturn = a_strInput;
			SizeF objSize;
			bool bTruncated = false;
			while (!bFormatted)
			{
				objSize = a_objGraphics.MeasureString(strReturn,m_objPrintHelpers.ReportFont);
				// The width must be strictly smaller; text exactly as wide as the column is still
				// shortened.
				if (objSize.Width >= a_fltWidth)
				{
					if (!StringToBeAbbreviated(ref strReturn))
					{
						// Once abbreviated, the text no longer matches any full caption, so any
						// later passes trim characters instead.
						strReturn = strReturn.Substring(0,strReturn.Length - 1);
						bTruncated = true;
					}
				}
				else
				{
					bFormatted = true;
				}
			}


			if (bTruncated)
			{
				// The last three remaining characters become "...". For example, if trimming
				// leaves "Temperatur", the result is "Tempera...".
				strReturn = strReturn.Substring(0,strReturn.Length -3) + "...";
			}
			return strReturn;
		}

		/// <summary>
		/// Returns true only when the text exactly matched one of five captions and was replaced;
		/// any other text, including an abbreviation, returns false unchanged.
		/// </summary>
		private bool StringToBeAbbreviated(ref string a_strValue)
		{
			bool bHasBeenChanged = true;
			
			if ( a_strValue == resourceManager.GetString("srLoggerType") )
			{
				a_strValue = resourceManager.GetString("srLoggerTypeAbbr");
			}
			else if ( a_strValue == resourceManager.GetString("srPhoneNumber") )
			{
				a_strValue = resourceManager.GetString("srPhoneNumberAbbr");
			}
			else if ( a_strValue == resourceManager.GetString("srLoggingMethod") )
			{
				a_strValue = resourceManager.GetString("srLoggingMethodAbbr");
			}
			else if ( a_strValue == resourceManager.GetString("srFCAL") )
			{
				a_strValue = resourceManager.GetString("srFCALAbbr");
			}
			else if ( a_strValue == resourceManager.GetString("srPressureOffset") )
			{
				a_strValue = resourceManager.GetString("srPressureOffsetAbbr");
			}
			else 
			{
				bHasBeenChanged = false;
			}
			
			return bHasBeenChanged;
		}
		#endregion
	}
}
