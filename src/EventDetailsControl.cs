/*
 * Shows one event configuration as a read-only panel. The constructor fills fixed boxes for type,
 * high threshold, low threshold and deadband, and sets the alarm check box. It then asks the event
 * configuration for extra label/value pairs and adds each pair as a new row through
 * AddCustomTextBox. Each added row goes below the earlier ones, and the counts in the two lists of
 * added controls set each row's position and tab order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Resources;

using System.Reflection;

using Valmebex.Utilities;

using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Reporting
{
	public class EventDetailsControl : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.GroupBox grpEventDetails;
		public System.Windows.Forms.TextBox txtLowThreshold;
		public System.Windows.Forms.Label lblLowThreshold;
		public System.Windows.Forms.TextBox txtHighThreshold;
		public System.Windows.Forms.Label lblHighThreshold;
		public System.Windows.Forms.TextBox txtType;
		public System.Windows.Forms.Label lblType;
		public System.Windows.Forms.TextBox txtDeadband;
		public System.Windows.Forms.CheckBox chkAlarm;
		public System.Windows.Forms.Label lblDeadband;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Labels and text boxes created by AddCustomTextBox, kept in the order they were added;
		/// their counts give each new row its vertical position and tab index.
		/// </summary>
		public ArrayList m_arCustomLabels = new ArrayList();
		public ArrayList m_arCustomTextBoxes = new ArrayList();

		public EventDetailsControl(IPlugBI objSourcePlugIn, EventConfig objEventConfig)
		{
			InitializeComponent();			
			// resourceManager is a static field, so it is already built before any instance
			// reaches this line.
			this.Text = resourceManager.GetString("srEventDetails");

			txtType.Text = objEventConfig.EventType.ToString();
			// F2 formats with two decimals in the current culture, e.g. 12.5 shows as 12.50.
			txtHighThreshold.Text = objEventConfig.HighThreshold.ToString("F2");
			txtLowThreshold.Text = objEventConfig.LowThreshold.ToString("F2");
			txtDeadband.Text = objEventConfig.Deadband.ToString("F2");
			chkAlarm.Checked = objEventConfig.Alarm;

			ArrayList arCustomInfo = new ArrayList();
			// The list comes back flat as alternating entries, with label text at even indexes and
			// its value at the next odd index, which is why the loop steps by two.
			if(objEventConfig.GetCustomEventInfo("getreportcontrols", ref arCustomInfo))
			{
				for(int iControl = 0;iControl < arCustomInfo.Count;iControl+=2)
				{
					// Only the letters of the label text go into the control names, e.g. "Max.
					// Level (m)" gives "MaxLevelm", so that row becomes lblMaxLevelm and
					// txtMaxLevelm.
					string strIdentifier = "";
					for(int iString = 0;iString < ((string)arCustomInfo[iControl]).Length;iString++)
						if(Char.IsLetter((string)arCustomInfo[iControl],iString))
							strIdentifier += ((string)arCustomInfo[iControl])[iString].ToString();

					AddCustomTextBox("lbl"+strIdentifier,(string)arCustomInfo[iControl],"txt"+strIdentifier,(string)arCustomInfo[iControl+1]);
				}
			}
		}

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventDetailsControl));
			this.grpEventDetails = new System.Windows.Forms.GroupBox();
			this.chkAlarm = new System.Windows.Forms.CheckBox();
			this.txtDeadband = new System.Windows.Forms.TextBox();
			this.lblDeadband = new System.Windows.Forms.Label();
			this.txtLowThreshold = new System.Windows.Forms.TextBox();
			this.lblLowThreshold = new System.Windows.Forms.Label();
			this.txtHighThreshold = new System.Windows.Forms.TextBox();
			this.lblHighThreshold = new System.Windows.Forms.Label();
			this.txtType = new System.Windows.Forms.TextBox();
			this.lblType = new System.Windows.Forms.Label();
			this.grpEventDetails.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpEventDetails
			// 
			this.grpEventDetails.AccessibleDescription = null;
			this.grpEventDetails.AccessibleName = null;
			resources.ApplyResources(this.grpEventDetails, "grpEventDetails");
			this.grpEventDetails.BackgroundImage = null;
			this.grpEventDetails.Controls.Add(this.chkAlarm);
			this.grpEventDetails.Controls.Add(this.txtDeadband);
			this.grpEventDetails.Controls.Add(this.lblDeadband);
			this.grpEventDetails.Controls.Add(this.txtLowThreshold);
			this.grpEventDetails.Controls.Add(this.lblLowThreshold);
			this.grpEventDetails.Controls.Add(this.txtHighThreshold);
			this.grpEventDetails.Controls.Add(this.lblHighThreshold);
			this.grpEventDetails.Controls.Add(this.txtType);
			this.grpEventDetails.Controls.Add(this.lblType);
			this.grpEventDetails.Font = null;
			this.grpEventDetails.Name = "grpEventDetails";
			this.grpEventDetails.TabStop = false;
			// 
			// chkAlarm
			// 
			this.chkAlarm.AccessibleDescription = null;
			this.chkAlarm.AccessibleName = null;
			resources.ApplyResources(this.chkAlarm, "chkAlarm");
			this.chkAlarm.BackgroundImage = null;
			this.chkAlarm.Font = null;
			this.chkAlarm.Name = "chkAlarm";
			// 
			// txtDeadband
			// 
			this.txtDeadband.AccessibleDescription = null;
			this.txtDeadband.AccessibleName = null;
			resources.ApplyResources(this.txtDeadband, "txtDeadband");
			this.txtDeadband.BackgroundImage = null;
			this.txtDeadband.Font = null;
			this.txtDeadband.Name = "txtDeadband";
			this.txtDeadband.ReadOnly = true;
			// 
			// lblDeadband
			// 
			this.lblDeadband.AccessibleDescription = null;
			this.lblDeadband.AccessibleName = null;
			resources.ApplyResources(this.lblDeadband, "lblDeadband");
			this.lblDeadband.Font = null;
			this.lblDeadband.Name = "lblDeadband";
			// 
			// txtLowThreshold
			// 
			this.txtLowThreshold.AccessibleDescription = null;
			this.txtLowThreshold.AccessibleName = null;
			resources.ApplyResources(this.txtLowThreshold, "txtLowThreshold");
			this.txtLowThreshold.BackgroundImage = null;
			this.txtLowThreshold.Font = null;
			this.txtLowThreshold.Name = "txtLowThreshold";
			this.txtLowThreshold.ReadOnly = true;
			// 
			// lblLowThreshold
			// 
			this.lblLowThreshold.AccessibleDescription = null;
			this.lblLowThreshold.AccessibleName = null;
			resources.ApplyResources(this.lblLowThreshold, "lblLowThreshold");
			this.lblLowThreshold.Font = null;
			this.lblLowThreshold.Name = "lblLowThreshold";
			// 
			// txtHighThreshold
			// 
			this.txtHighThreshold.AccessibleDescription = null;
			this.txtHighThreshold.AccessibleName = null;
			resources.ApplyResources(this.txtHighThreshold, "txtHighThreshold");
			this.txtHighThreshold.BackgroundImage = null;
			this.txtHighThreshold.Font = null;
			this.txtHighThreshold.Name = "txtHighThreshold";
			this.txtHighThreshold.ReadOnly = true;
			// 
			// lblHighThreshold
			// 
			this.lblHighThreshold.AccessibleDescription = null;
			this.lblHighThreshold.AccessibleName = null;
			resources.ApplyResources(this.lblHighThreshold, "lblHighThreshold");
			this.lblHighThreshold.Font = null;
			this.lblHighThreshold.Name = "lblHighThreshold";
			// 
			// txtType
			// 
			this.txtType.AccessibleDescription = null;
			this.txtType.AccessibleName = null;
			resources.ApplyResources(this.txtType, "txtType");
			this.txtType.BackgroundImage = null;
			this.txtType.Font = null;
			this.txtType.Name = "txtType";
			this.txtType.ReadOnly = true;
			// 
			// lblType
			// 
			this.lblType.AccessibleDescription = null;
			this.lblType.AccessibleName = null;
			resources.ApplyResources(this.lblType, "lblType");
			this.lblType.Font = null;
			this.lblType.Name = "lblType";
			// 
			// EventDetailsControl
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.grpEventDetails);
			this.Font = null;
			this.Name = "EventDetailsControl";
			this.grpEventDetails.ResumeLayout(false);
			this.grpEventDetails.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public void AddCustomTextBox(string strLabelID,string strLabel,string strTextBoxID,string strValue)
		{
			// This is the vertical gap from the deadband box down to the alarm check box; added
			// rows are shifted down by it so they start under the check box.
			int iOffset = this.chkAlarm.Bottom - txtDeadband.Bottom;

			TextBox txtBox = new TextBox();
			// The box is added before it is positioned, so Count is already 1 for the first row.
			// With Top 100, Height 20 and offset 30, the first box lands at 100+24+30=154 and the
			// second at 178.
			this.m_arCustomTextBoxes.Add(txtBox);
			this.grpEventDetails.Controls.Add(txtBox);

			// Anchored left and right so the box stretches horizontally when the group box is
			// resized.
			txtBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			txtBox.Location = new System.Drawing.Point(txtDeadband.Left, txtDeadband.Top+((txtDeadband.Height+4) * this.m_arCustomTextBoxes.Count) + iOffset);
			txtBox.Name = strTextBoxID;
			txtBox.ReadOnly = true;
			txtBox.Size = txtDeadband.Size;
			txtBox.TabIndex = txtDeadband.TabIndex + this.m_arCustomTextBoxes.Count;
			txtBox.Text = strValue;

			Label lblControl = new Label();
			this.grpEventDetails.Controls.Add(lblControl);
			this.m_arCustomLabels.Add(lblControl);

			// Labels step by the deadband label's Height+8 per row rather than the box's Height+4,
			// counted from 1 in the same way.
			lblControl.Location = new System.Drawing.Point(lblDeadband.Left, lblDeadband.Top+((lblDeadband.Height+8) * this.m_arCustomLabels.Count) + iOffset);
			lblControl.Name = strLabelID;
			lblControl.Size = lblDeadband.Size;
			// Widened by 50 pixels beyond the deadband label to leave room for longer custom label
			// text.
			lblControl.Width += 50;
			lblControl.TabIndex = 3;
			lblControl.Text = strLabel;
		}

		public static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());
	}
}
