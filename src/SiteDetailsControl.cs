/*
 * Shows one site's configuration in read-only boxes and lets the user save a copy of the site's
 * setup file. The constructor fills the boxes from a LoggerConfig and from the site's group and
 * subgroup ancestors, then keeps the config. btnExport_Click later uses the kept config to find
 * the file and to suggest a name for the copy.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.CommonLib;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	public class SiteDetailsControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Supplies the localized title, the dialog filter texts and the error caption.
		/// </summary>
		public static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", System.Reflection.Assembly.GetExecutingAssembly());

		private System.Windows.Forms.Panel pnlInfo;
		
		/// <summary>
		/// Kept from the constructor; btnExport_Click reads its FileName and SiteName.
		/// </summary>
		private LoggerConfig m_objLoggerConfig;

		#region Designer Controls

		public System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.TextBox txtNotes;
		public System.Windows.Forms.TextBox txtSubGroup;
		public System.Windows.Forms.TextBox txtGroup;
		public System.Windows.Forms.TextBox txtLoggerType;
		public System.Windows.Forms.TextBox txtPhoneNumber;
		public System.Windows.Forms.TextBox txtSerialNumber;
		public System.Windows.Forms.TextBox txtSiteName;
		public System.Windows.Forms.Label lblNotes;
		public System.Windows.Forms.Label lblSubGroup;
		public System.Windows.Forms.Label lblGroup;
		public System.Windows.Forms.Label lblLoggerType;
		public System.Windows.Forms.Label lblPhoneNumber;
		public System.Windows.Forms.Label lblSerialNumber;
		public System.Windows.Forms.Label lblSiteName;
		private System.Windows.Forms.Button btnExport;
		private System.ComponentModel.Container components;

		#endregion Designer Controls

		/// <summary>
		/// InitializeComponent must run first because it creates the boxes filled below, and
		/// objLoggerConfig must not be null since its fields are read directly.
		/// </summary>
		public SiteDetailsControl(PWObject objPWObject, LoggerConfig objLoggerConfig)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();			
			this.Text = resourceManager.GetString("srSiteDetails");
			// Setup common headers.
			this.txtSiteName.Text = objLoggerConfig.SiteName;
			this.txtSerialNumber.Text = objLoggerConfig.SerialNumber;
			this.txtPhoneNumber.Text = objLoggerConfig.PhoneNumber;
			this.txtLoggerType.Text = objLoggerConfig.LoggerDescription;
			this.txtNotes.Text = objLoggerConfig.Notes;
			// Walks up from the site until the parent is the database, filling group and subgroup
			// from the ancestors found. If several ancestors share a type, the outermost one wins
			// because it is written last; a missing level leaves its box empty, and so does a remote
			// site, which the database does not hold (null).
			while(objPWObject != null && objPWObject.Parent != null && objPWObject.Parent.DataObjectType != ObjectType.Database)
			{
				// Example: a site under SubGroup "B" under Group "A" under the database fills "B"
				// on the first step and "A" on the second, and the loop stops there because the
				// parent of A is the database.
				objPWObject = objPWObject.Parent as PWObject;
				switch(objPWObject.DataObjectType)
				{
					case ObjectType.Group:
						this.txtGroup.Text = objPWObject.Name;
						break;
					case ObjectType.SubGroup:
						this.txtSubGroup.Text = objPWObject.Name;
						break;
				}
			}

			// setup the logger config object
			m_objLoggerConfig = objLoggerConfig;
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DalleRex.Reporting.SiteDetailsControl));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.pnlInfo = new System.Windows.Forms.Panel();
			this.lblGroup = new System.Windows.Forms.Label();
			this.txtLoggerType = new System.Windows.Forms.TextBox();
			this.txtSiteName = new System.Windows.Forms.TextBox();
			this.txtNotes = new System.Windows.Forms.TextBox();
			this.txtPhoneNumber = new System.Windows.Forms.TextBox();
			this.lblSerialNumber = new System.Windows.Forms.Label();
			this.lblNotes = new System.Windows.Forms.Label();
			this.btnExport = new System.Windows.Forms.Button();
			this.lblSiteName = new System.Windows.Forms.Label();
			this.lblSubGroup = new System.Windows.Forms.Label();
			this.txtSerialNumber = new System.Windows.Forms.TextBox();
			this.txtSubGroup = new System.Windows.Forms.TextBox();
			this.lblLoggerType = new System.Windows.Forms.Label();
			this.txtGroup = new System.Windows.Forms.TextBox();
			this.lblPhoneNumber = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.pnlInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Controls.Add(this.pnlInfo);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Font = null;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// pnlInfo
			// 
			this.pnlInfo.AccessibleDescription = null;
			this.pnlInfo.AccessibleName = null;
			resources.ApplyResources(this.pnlInfo, "pnlInfo");
			this.pnlInfo.BackgroundImage = null;
			this.pnlInfo.Controls.Add(this.lblGroup);
			this.pnlInfo.Controls.Add(this.txtLoggerType);
			this.pnlInfo.Controls.Add(this.txtSiteName);
			this.pnlInfo.Controls.Add(this.txtNotes);
			this.pnlInfo.Controls.Add(this.txtPhoneNumber);
			this.pnlInfo.Controls.Add(this.lblSerialNumber);
			this.pnlInfo.Controls.Add(this.lblNotes);
			this.pnlInfo.Controls.Add(this.btnExport);
			this.pnlInfo.Controls.Add(this.lblSiteName);
			this.pnlInfo.Controls.Add(this.lblSubGroup);
			this.pnlInfo.Controls.Add(this.txtSerialNumber);
			this.pnlInfo.Controls.Add(this.txtSubGroup);
			this.pnlInfo.Controls.Add(this.lblLoggerType);
			this.pnlInfo.Controls.Add(this.txtGroup);
			this.pnlInfo.Controls.Add(this.lblPhoneNumber);
			this.pnlInfo.Font = null;
			this.pnlInfo.Name = "pnlInfo";
			// 
			// lblGroup
			// 
			this.lblGroup.AccessibleDescription = null;
			this.lblGroup.AccessibleName = null;
			resources.ApplyResources(this.lblGroup, "lblGroup");
			this.lblGroup.Font = null;
			this.lblGroup.Name = "lblGroup";
			// 
			// txtLoggerType
			// 
			this.txtLoggerType.AccessibleDescription = null;
			this.txtLoggerType.AccessibleName = null;
			resources.ApplyResources(this.txtLoggerType, "txtLoggerType");
			this.txtLoggerType.BackgroundImage = null;
			this.txtLoggerType.Font = null;
			this.txtLoggerType.Name = "txtLoggerType";
			this.txtLoggerType.ReadOnly = true;
			// 
			// txtSiteName
			// 
			this.txtSiteName.AccessibleDescription = null;
			this.txtSiteName.AccessibleName = null;
			resources.ApplyResources(this.txtSiteName, "txtSiteName");
			this.txtSiteName.BackgroundImage = null;
			this.txtSiteName.Font = null;
			this.txtSiteName.Name = "txtSiteName";
			this.txtSiteName.ReadOnly = true;
			// 
			// txtNotes
			// 
			this.txtNotes.AccessibleDescription = null;
			this.txtNotes.AccessibleName = null;
			resources.ApplyResources(this.txtNotes, "txtNotes");
			this.txtNotes.BackgroundImage = null;
			this.txtNotes.Font = null;
			this.txtNotes.Name = "txtNotes";
			this.txtNotes.ReadOnly = true;
			// 
			// txtPhoneNumber
			// 
			this.txtPhoneNumber.AccessibleDescription = null;
			this.txtPhoneNumber.AccessibleName = null;
			resources.ApplyResources(this.txtPhoneNumber, "txtPhoneNumber");
			this.txtPhoneNumber.BackgroundImage = null;
			this.txtPhoneNumber.Font = null;
			this.txtPhoneNumber.Name = "txtPhoneNumber";
			this.txtPhoneNumber.ReadOnly = true;
			// 
			// lblSerialNumber
			// 
			this.lblSerialNumber.AccessibleDescription = null;
			this.lblSerialNumber.AccessibleName = null;
			resources.ApplyResources(this.lblSerialNumber, "lblSerialNumber");
			this.lblSerialNumber.Font = null;
			this.lblSerialNumber.Name = "lblSerialNumber";
			// 
			// lblNotes
			// 
			this.lblNotes.AccessibleDescription = null;
			this.lblNotes.AccessibleName = null;
			resources.ApplyResources(this.lblNotes, "lblNotes");
			this.lblNotes.Font = null;
			this.lblNotes.Name = "lblNotes";
			// 
			// btnExport
			// 
			this.btnExport.AccessibleDescription = null;
			this.btnExport.AccessibleName = null;
			resources.ApplyResources(this.btnExport, "btnExport");
			this.btnExport.BackgroundImage = null;
			this.btnExport.Font = null;
			this.btnExport.Name = "btnExport";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// lblSiteName
			// 
			this.lblSiteName.AccessibleDescription = null;
			this.lblSiteName.AccessibleName = null;
			resources.ApplyResources(this.lblSiteName, "lblSiteName");
			this.lblSiteName.Font = null;
			this.lblSiteName.Name = "lblSiteName";
			// 
			// lblSubGroup
			// 
			this.lblSubGroup.AccessibleDescription = null;
			this.lblSubGroup.AccessibleName = null;
			resources.ApplyResources(this.lblSubGroup, "lblSubGroup");
			this.lblSubGroup.Font = null;
			this.lblSubGroup.Name = "lblSubGroup";
			// 
			// txtSerialNumber
			// 
			this.txtSerialNumber.AccessibleDescription = null;
			this.txtSerialNumber.AccessibleName = null;
			resources.ApplyResources(this.txtSerialNumber, "txtSerialNumber");
			this.txtSerialNumber.BackgroundImage = null;
			this.txtSerialNumber.Font = null;
			this.txtSerialNumber.Name = "txtSerialNumber";
			this.txtSerialNumber.ReadOnly = true;
			// 
			// txtSubGroup
			// 
			this.txtSubGroup.AccessibleDescription = null;
			this.txtSubGroup.AccessibleName = null;
			resources.ApplyResources(this.txtSubGroup, "txtSubGroup");
			this.txtSubGroup.BackgroundImage = null;
			this.txtSubGroup.Font = null;
			this.txtSubGroup.Name = "txtSubGroup";
			this.txtSubGroup.ReadOnly = true;
			// 
			// lblLoggerType
			// 
			this.lblLoggerType.AccessibleDescription = null;
			this.lblLoggerType.AccessibleName = null;
			resources.ApplyResources(this.lblLoggerType, "lblLoggerType");
			this.lblLoggerType.Font = null;
			this.lblLoggerType.Name = "lblLoggerType";
			// 
			// txtGroup
			// 
			this.txtGroup.AccessibleDescription = null;
			this.txtGroup.AccessibleName = null;
			resources.ApplyResources(this.txtGroup, "txtGroup");
			this.txtGroup.BackgroundImage = null;
			this.txtGroup.Font = null;
			this.txtGroup.Name = "txtGroup";
			this.txtGroup.ReadOnly = true;
			// 
			// lblPhoneNumber
			// 
			this.lblPhoneNumber.AccessibleDescription = null;
			this.lblPhoneNumber.AccessibleName = null;
			resources.ApplyResources(this.lblPhoneNumber, "lblPhoneNumber");
			this.lblPhoneNumber.Font = null;
			this.lblPhoneNumber.Name = "lblPhoneNumber";
			// 
			// SiteDetailsControl
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.groupBox1);
			this.Font = null;
			this.Name = "SiteDetailsControl";
			this.groupBox1.ResumeLayout(false);
			this.pnlInfo.ResumeLayout(false);
			this.pnlInfo.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code

		#region Event Handlers
		/// <summary>
		/// Copies the setup file named in the config to a path the user chooses. If that file does
		/// not exist, the error box shows its path and nothing is copied.
		/// </summary>
		private void btnExport_Click(object sender, System.EventArgs e)
		{						
			// The default extension; a file name containing .virtual.setup.xml switches to that
			// longer extension, so the filter and the default extension match virtual site files.
			string strExt = ".setup.xml";
			string strSetupFile = m_objLoggerConfig.FileName;

			// Check for a virtual site file extension
			if(m_objLoggerConfig.FileName.IndexOf(".virtual.setup.xml") >= 0)
			{
				strExt = ".virtual.setup.xml";	
			}

			// Do not save, if we can not find the physical file.
			if(File.Exists(strSetupFile))
			{
				// Create a file save dialog to allow the user to save the site
				// file in the location of their choice.
				SaveFileDialog objSaveDialog = new SaveFileDialog();
				// With .setup.xml the filter becomes the srSiteConfigFiles text, with any {0} in
				// it replaced by *.setup.xml, then |*.setup.xml|, the all-files text and |*.*.
				// FilterIndex 1 selects the first pair.
				objSaveDialog.Filter = string.Format("{0}|*{1}|{2}|*.*", string.Format(resourceManager.GetString("srSiteConfigFiles"), "*" + strExt), strExt, resourceManager.GetString("srAllFiles"));
				objSaveDialog.FilterIndex = 1;
				objSaveDialog.DefaultExt = strExt;
				// Lets the dialog handle the multi-dot extension as one unit when it matches the
				// filter and adds DefaultExt.
				objSaveDialog.SupportMultiDottedExtensions = true;
				// The suggested file name is the site name, to which the dialog adds the
				// extension.
				objSaveDialog.FileName = m_objLoggerConfig.SiteName;
				objSaveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				objSaveDialog.RestoreDirectory = true;

				// Save the file, if possible.
				if(objSaveDialog.ShowDialog() == DialogResult.OK)
				{
					// Overwriting is allowed because the dialog has already let the user confirm
					// the chosen path.
					File.Copy(strSetupFile, 
								objSaveDialog.FileName, 
								true);
				}
				// The dialog is disposed after ShowDialog returns, whether the user saved or
				// cancelled.
				objSaveDialog.Dispose();

			}
			else
			{
				// Inform the user, if we can not find the site file.
				MessageBox.Show(strSetupFile, 
								resourceManager.GetString("srCanNotFindConfiguration"), 
								MessageBoxButtons.OK, 
								MessageBoxIcon.Error);
			}
		}
		#endregion Event Handlers
	}
}
