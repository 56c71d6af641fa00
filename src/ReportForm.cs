/*
 * Lets the user collect data items in a sample grid, offers only the report plug-ins that can use
 * them, and sends the chosen report request through the host. The constructor asks the host for
 * the report plug-in list with a "getreportplugins" command before calling InitControls.
 * InitControls flattens the grid items into leaf objects, keeps each plug-in whose ContainsData
 * accepts at least one leaf, and binds those to the format combo. It runs again whenever the
 * grid's item count changes. Generate passes the selected report and the leaf list to DoOperation,
 * which sends a "reportdata" command; on success the format ID is written to the config file.
 */
namespace DalleRex.Reporting
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	
	using Valmebex.Utilities;

	using DalleRex.CommonData;
	using DalleRex.CommonLib;
	using DalleRex.DataBaseLibrary;
	using DalleRex.PlugIn;

	using SamRange;
	
	public class ReportForm : System.Windows.Forms.Form, IPlugInForm
	{
		/// <summary>
		/// Report plug-ins taken from the host's reply. InitControls reads its Count, so it must be
		/// filled before InitControls runs.
		/// </summary>
		private ArrayList m_arReportPlugIns;
		/// <summary>
		/// Leaf objects flattened from the grid items. The list is cleared and refilled on each
		/// InitControls, not replaced, and the same list is handed to DoOperation as the locations.
		/// </summary>
		private ArrayList m_basePWObjectList;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.ComponentModel.Container components;
		PWStatusBarPanel m_objProgressStatusBarPanel;
		private System.Windows.Forms.Button btnGenerate;
		internal System.Windows.Forms.ComboBox cmbFormat;
		private System.Windows.Forms.Label label1;
		private SampleGridControl sampleGridControl1;
		NativeList m_lstNatives;
		IPlugBI m_objSourcePlugIn;
		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DalleRex.Reporting.Language", System.Reflection.Assembly.GetExecutingAssembly());
	
		#region IPlugInForm Members
		IPlugBI IPlugInForm.SourcePlugIn
		{
			get{return m_objSourcePlugIn;}
		}

		bool IPlugInForm.CloseAfterCreate
		{
			get{return false;}
		}
	
		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get
			{
				// A new panel is created on every read of this property, and the field keeps only
				// the most recent one.
				this.m_objProgressStatusBarPanel = new PWStatusBarPanel();
				StatusBar objSTB = new StatusBar();	
				this.m_objProgressStatusBarPanel.Text = resourceManager.GetString("srDragDropReport");
				Graphics objGraphics = objSTB.CreateGraphics();
				// Width is the measured width of the localized text in a default status bar font,
				// plus 4 pixels. The temporary StatusBar only supplies that font and a Graphics,
				// and both are disposed right after.
				this.m_objProgressStatusBarPanel.Width = (int)objGraphics.MeasureString(this.m_objProgressStatusBarPanel.Text, objSTB.Font).Width + 4;
				objGraphics.Dispose();
				objSTB.Dispose();
				
				return (new PWStatusBarPanel[1]{this.m_objProgressStatusBarPanel});
			}
		}
		
		PWToolBar[] IPlugInForm.ToolBars
		{
			get{return null;}
		}

		PWTabPage[] IPlugInForm.PropertyPages
		{
			get{return null;}
		}

		void IPlugInForm.ApplyProperties(System.Object sender,PlugInPropertiesEventArgs e)
		{
		}
		#endregion
	
		public ReportForm(IPlugBI objSourcePlugIn)
		{
			ArrayList arResults;

			m_objSourcePlugIn = objSourcePlugIn;
			m_lstNatives = new NativeList();
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			sampleGridControl1.m_objHost = this.m_objSourcePlugIn.Host;
			sampleGridControl1.DataTypes = ObjectType.Base | ObjectType.PWDateRange | ObjectType.PWObject;
			#region 生成报表插件列表
			((IPlugInForm)this).SourcePlugIn.Host.ExecuteReturn(new PlugCmd(((IPlugInForm)this).SourcePlugIn,"","getreportplugins",null),out arResults);
			// Only the first result with a non-null ArgOut is used. The "as" cast leaves the field
			// null if that ArgOut is not an ArrayList.
			foreach(PlugCmd objCommand in arResults)
			{
				if(objCommand.ArgOut!=null)
				{
					m_arReportPlugIns = objCommand.ArgOut as ArrayList;
					break;
				}
			}
			#endregion
			// Must come after the plug-in list is fetched, because InitControls sizes its arrays
			// from it.
			InitControls();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.sampleGridControl1 = new SamRange.SampleGridControl();
			this.btnGenerate = new System.Windows.Forms.Button();
			this.cmbFormat = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Controls.Add(this.sampleGridControl1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Font = null;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// sampleGridControl1
			// 
			this.sampleGridControl1.AccessibleDescription = null;
			this.sampleGridControl1.AccessibleName = null;
			this.sampleGridControl1.AllowDrop = true;
			resources.ApplyResources(this.sampleGridControl1, "sampleGridControl1");
			this.sampleGridControl1.BackgroundImage = null;
			this.sampleGridControl1.CaptionText = "";
			this.sampleGridControl1.DateColumns = true;
			this.sampleGridControl1.Font = null;
			this.sampleGridControl1.Name = "sampleGridControl1";
			this.sampleGridControl1.Repaint = true;
			this.sampleGridControl1.ListCountChanged += new SamRange.SampleGridControlListCountChangeEventHandler(this.sampleGridControl1_ListCountChanged);
			// 
			// btnGenerate
			// 
			this.btnGenerate.AccessibleDescription = null;
			this.btnGenerate.AccessibleName = null;
			resources.ApplyResources(this.btnGenerate, "btnGenerate");
			this.btnGenerate.BackgroundImage = null;
			this.btnGenerate.Font = null;
			this.btnGenerate.Name = "btnGenerate";
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			// 
			// cmbFormat
			// 
			this.cmbFormat.AccessibleDescription = null;
			this.cmbFormat.AccessibleName = null;
			resources.ApplyResources(this.cmbFormat, "cmbFormat");
			this.cmbFormat.BackgroundImage = null;
			this.cmbFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFormat.Font = null;
			this.cmbFormat.Name = "cmbFormat";
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// ReportForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cmbFormat);
			this.Controls.Add(this.btnGenerate);
			this.Controls.Add(this.groupBox1);
			this.Font = null;
			this.Name = "ReportForm";
			this.ShowInTaskbar = false;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmReport_Closing);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region 界面
		private void InitControls()
		{
			IPlugInReport[] arReports, arUsefulReport;
			int iCount;
			Cursor objSaveCursor;
			
			objSaveCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			if(m_basePWObjectList==null)
			{
				m_basePWObjectList = new ArrayList();
			}
			else
			{
				m_basePWObjectList.Clear();
			}
			foreach(BasePWObject objItem in sampleGridControl1.Items)
			{
				CreateBpwoList(objItem);
			}
			// Sized for the case where every plug-in matches. iCount counts the real matches, and
			// arUsefulReport is a trimmed copy. For example, 3 plug-ins with 2 matches give
			// arReports of length 3, iCount 2, and a two-entry array in the original order.
			arReports = new IPlugInReport[m_arReportPlugIns.Count];
			iCount = 0;
			for(int i = 0;i<arReports.Length;i++)
			{
				IPlugInReport objTmp;

				objTmp = m_arReportPlugIns[i] as IPlugInReport;
				// A plug-in is kept as soon as any one leaf satisfies ContainsData. The break
				// stops it from being added more than once.
				foreach(BasePWObject objBpw in m_basePWObjectList)
				{
					if(objTmp.ContainsData(objBpw))
					{
						arReports[iCount++] = objTmp;
						break;
					}
				}
			}
			arUsefulReport = new IPlugInReport[iCount];
			Array.Copy(arReports,0,arUsefulReport,0,arUsefulReport.Length);
			this.cmbFormat.DisplayMember = "DisplayName";
			this.cmbFormat.DataSource = arUsefulReport;
			// No matching report, which includes an empty grid, leaves nothing to generate.
			if(arUsefulReport.Length==0)
			{
				this.btnGenerate.Enabled = false;
			}
			else
			{
				this.btnGenerate.Enabled = true;
			}
			Cursor.Current = objSaveCursor;

		}
		
		#endregion
		
		#region 提供支持

		/// <summary>
		/// Depth-first walk: groups and PWObjects are only expanded into their children, and every
		/// other type is added as a leaf. So a group holding a PWObject contributes that object's
		/// non-group, non-object descendants, never the group or the object itself.
		/// </summary>
		private void CreateBpwoList(BasePWObject objItem)
		{
			if(objItem.DataObjectType == ObjectType.PWGroup || objItem.DataObjectType == ObjectType.PWObject)
			{
				foreach(BasePWObject objChild in objItem.Children)
				{
					this.CreateBpwoList(objChild);
				}
			}
			else
			{
				m_basePWObjectList.Add(objItem);
			}
		}

		/// <summary>
		/// Returns null for an empty grid. Otherwise it sorts the grid and copies the items, and
		/// the foreach cast throws if any item is not a PWObject.
		/// </summary>
		private ArrayList UpdateData()
		{
			ArrayList arData = null;
			
			if(this.sampleGridControl1.Items.Count>0)
			{
				sampleGridControl1.StartEndSort();
				arData = new ArrayList();
				foreach(PWObject item in sampleGridControl1.Items)
				{
					arData.Add(item);
				}
			}
			return arData;
		}

		private void ShowError(Exception e)
		{
			ModelessMessageBox.Show(string.Format("Error: {0}",e.Message),"Error",MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
		}

		public void AddItem(BasePWObject objPWObject)
		{
			this.sampleGridControl1.AddItem(objPWObject);
		}

		/// <summary>
		/// Copies the selected start and end from the second argument onto the first. It returns
		/// null whatever the input.
		/// </summary>
		private PWObject SetSelectedDate(PWObject a_objPWObject,object a_objBasePWObject,bool bPWObjectStart)
		{
			a_objPWObject.SelectedDataStart = (a_objBasePWObject as PWObject).SelectedDataStart;
			a_objPWObject.SelectedDataEnd = (a_objBasePWObject as PWObject).SelectedDataEnd;
			return null;
		}

		/// <summary>
		/// An empty location list throws, and that exception, like any failure below, is caught and
		/// sent to the host as a "ShowError" command. The result is true only when the "reportdata"
		/// command is issued without an exception.
		/// </summary>
		public bool DoOperation(IPlugInReport a_ReportPlugIn,System.Collections.ArrayList alstLocs)
		{
			bool bResult = false;
			
			try
			{
				if(alstLocs.Count==0)
				{
					throw new ReportException(resourceManager.GetString("srLocationsEmpty"));
				}
				#region 设置PWObject的选择数据范围，以便于读报表所需数据
				DataBase dbDatabase;
				
				dbDatabase = ((IPlugInForm)this).SourcePlugIn.Host.GetAppInfo().Database as DataBase;
				foreach(BasePWObject objTmp in alstLocs)
				{
					if(objTmp is PWObject)
					{
						dbDatabase.RecurseObjects(new RecurseObjectsHandler(SetSelectedDate),(PWObject)objTmp,(PWObject)objTmp);
					}
				}
				#endregion
				// The report's FormatID travels in the argument's FileSelectInfoFormat field.
				ReportNativeArg objArgIn = new ReportNativeArg(
					a_ReportPlugIn.FormatID,
					alstLocs
					);
				IPlugBI plugBI = a_ReportPlugIn as IPlugBI;
				((IPlugInForm)this).SourcePlugIn.Host.Execute(
					new PlugCmd(
					((IPlugInForm)this).SourcePlugIn,
					plugBI.PlugID,
					"reportdata",
					objArgIn
					));
				bResult = true;
			}
			catch(Exception e)
			{
				((IPlugInForm)this).SourcePlugIn.Host.Execute(new PlugCmd(((IPlugInForm)this).SourcePlugIn,"Host","ShowError",e));
			}
			return bResult;
		}

		#endregion

		private void btnGenerate_Click(object sender, System.EventArgs e)
		{
			try
			{
				// An empty grid only shows a message and never reaches DoOperation.
				if(sampleGridControl1.Items.Count>0)
				{
					this.Cursor = Cursors.WaitCursor;
					this.btnGenerate.Enabled = false;
					sampleGridControl1.StartEndSort();
					// The selected item is cast with "as". The format is saved to the config file
					// only when DoOperation reports success.
					if(DoOperation(this.cmbFormat.SelectedItem as IPlugInReport,this.m_basePWObjectList))
						new Valmebex.Utilities.ConfigFile().SetString(
							"Report",
							"format",
							(this.cmbFormat.SelectedItem as IPlugInReport).FormatID
							);

				}
				else
				{
					ModelessMessageBox.Show(resourceManager.GetString("srNoRangesSelected"));
				}
			}
			catch(Exception ex)
			{
				this.ShowError(ex);
			}
			finally
			{
				// Runs whatever the outcome: the cursor goes back to default and the button is
				// re-enabled, even if InitControls had disabled it.
				this.Cursor = Cursors.Default;
				this.btnGenerate.Enabled = true;
			}
		}

		private void frmReport_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			sampleGridControl1.Clear();
		}

		private void sampleGridControl1_ListCountChanged(object sender, SampleGridControlListCountChangeEventArgs e)
		{
			// Any change in item count rebuilds the leaf list and the report choices.
			this.InitControls();
		}
	}
}
