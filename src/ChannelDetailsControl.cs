/*
 * Shows a channel's description and sensor name in read-only boxes, then adds one label and
 * read-only text box for each extra field the channel config supplies. The constructor fills the
 * two fixed boxes and asks the config for the "getreportcontrols" list, which holds label and
 * value pairs. For each pair it builds control names and calls AddCustomTextBox. That method
 * places each new row below the sensor name row, using how many rows exist so far, and makes the
 * control taller by one row.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Reflection;
using System.Resources;

using DalleRex;
using DalleRex.CommonData;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	public class ChannelDetailsControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Subtracted only from the text box row spacing, so text boxes step 2 pixels less per row
		/// than labels do.
		/// </summary>
		private const int GROUPBOX_OFFSET = 2;

		private System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.TextBox txtDescription;
		public System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Panel pnlInfo;
		public System.Windows.Forms.TextBox txtSensorName;
		public System.Windows.Forms.Label lblSensorName;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Grows by one label per custom row, and its Count is that row's index when the label is
		/// placed.
		/// </summary>
		public ArrayList m_arCustomLabels = new ArrayList();
		/// <summary>
		/// Grows by one text box per custom row, and its Count is that row's index when the text
		/// box is placed.
		/// </summary>
		public ArrayList m_arCustomTextBoxes = new ArrayList();

		/// <summary>
		/// Static, so every instance shares one resource manager for localized strings.
		/// </summary>
		public static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());

		public ChannelDetailsControl(DalleRex.PlugIn.IPlugBI objSourcePlugIn, ChannelConfig objChannelConfig)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.Text = resourceManager.GetString("srChannelDetails");
			
			txtDescription.Text = objChannelConfig.LoggingFunctionDescription;
			txtSensorName.Text = objChannelConfig.SensorName;

			ArrayList arCustomFields = new ArrayList();

			if (objChannelConfig.GetCustomChannelInfo("getreportcontrols", ref arCustomFields))
			{
				// If there are additional fields, they come in pairs where there is the label text and then
				// the value text.
				for (int i = 0; i < arCustomFields.Count; i += 2)
				{
					// Let's generate a name that is compatible with our form, where we can still identify it when needed.
					// The ID should be something like txtDailySum, for example.
					string strIdentifier = "";

					// Only letters are kept, so digits, spaces and punctuation are dropped, and
					// two labels that differ only in those characters produce the same control
					// names.
					for (int a = 0; a < ((string)arCustomFields[i]).Length; a++)
					{
						if (Char.IsLetter((string)arCustomFields[i], a))
						{
							strIdentifier += ((string)arCustomFields[i])[a];
						}
					}

					// The list must hold an even number of items, because the value is read at i +
					// 1 and an odd count makes that read run past the end.
					AddCustomTextBox("lbl" + strIdentifier, (string)arCustomFields[i], "txt" + strIdentifier, (string)arCustomFields[i + 1]);
				}
			}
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChannelDetailsControl));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.pnlInfo = new System.Windows.Forms.Panel();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.txtSensorName = new System.Windows.Forms.TextBox();
			this.lblSensorName = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.pnlInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.pnlInfo);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// pnlInfo
			// 
			resources.ApplyResources(this.pnlInfo, "pnlInfo");
			this.pnlInfo.Controls.Add(this.txtSensorName);
			this.pnlInfo.Controls.Add(this.lblSensorName);
			this.pnlInfo.Controls.Add(this.txtDescription);
			this.pnlInfo.Controls.Add(this.lblDescription);
			this.pnlInfo.Name = "pnlInfo";
			// 
			// txtDescription
			// 
			resources.ApplyResources(this.txtDescription, "txtDescription");
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.ReadOnly = true;
			// 
			// lblDescription
			// 
			resources.ApplyResources(this.lblDescription, "lblDescription");
			this.lblDescription.Name = "lblDescription";
			// 
			// txtSensorName
			// 
			resources.ApplyResources(this.txtSensorName, "txtSensorName");
			this.txtSensorName.Name = "txtSensorName";
			this.txtSensorName.ReadOnly = true;
			// 
			// lblSensorName
			// 
			resources.ApplyResources(this.lblSensorName, "lblSensorName");
			this.lblSensorName.Name = "lblSensorName";
			// 
			// ChannelDetailsControl
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "ChannelDetailsControl";
			resources.ApplyResources(this, "$this");
			this.groupBox1.ResumeLayout(false);
			this.pnlInfo.ResumeLayout(false);
			this.pnlInfo.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Adds one custom row, with the sensor name row as the template for position, size and tab
		/// order.
		/// </summary>
		public void AddCustomTextBox(string strLabelID, string strLabel, string strTextBoxID, string strValue)
		{
			TextBox txtReference = txtSensorName;
			Label lblReference = lblSensorName;

			TextBox txtDynamicTextBox = new TextBox();
			// The box is counted before it is positioned, so Count is this row's index starting at
			// 1 and the first custom row already sits one step below the template.
			m_arCustomTextBoxes.Add(txtDynamicTextBox);
			pnlInfo.Controls.Add(txtDynamicTextBox);
			
			txtDynamicTextBox.Anchor = AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Left;
			// With a template top of 40 and a height of 20, the step is 20 + 10 - 2 = 28, so the
			// first box lands at 68 and the second at 96.
			txtDynamicTextBox.Location = new Point(txtReference.Left, txtReference.Top + (txtReference.Height + 10 - GROUPBOX_OFFSET) * m_arCustomTextBoxes.Count);
			txtDynamicTextBox.Name = strTextBoxID;
			txtDynamicTextBox.ReadOnly = true;
			txtDynamicTextBox.Size = txtReference.Size;
			txtDynamicTextBox.TabIndex = txtReference.TabIndex + m_arCustomTextBoxes.Count;

			if (txtDynamicTextBox.Name.ToLower() == "txtflowtotalindex")
			{
				strValue = Convert.ToString(DataUnitsType.ConvertUnits(Convert.ToDouble(strValue), DataUnitsEnum.Pulse, DataUnitsEnum.Gallon));
			}

			txtDynamicTextBox.Text = strValue;

			Label lblDynamicLabel = new Label();
			pnlInfo.Controls.Add(lblDynamicLabel);

			m_arCustomLabels.Add(lblDynamicLabel);
			// Labels step by the template label's height plus 10, with no offset, so a 16-pixel
			// label moves 26 pixels per row.
			lblDynamicLabel.Location = new Point(lblReference.Left, lblReference.Top + (lblReference.Height + 10) * m_arCustomLabels.Count);
			lblDynamicLabel.Name = strLabelID;
			lblDynamicLabel.Size = lblReference.Size;
			lblDynamicLabel.Width += 50;
			lblDynamicLabel.TabIndex = 3;
			lblDynamicLabel.Text = strLabel;

			// The control grows by one text box row for each added field, so the new row stays
			// visible.
			this.Height += txtReference.Height + 10;
		}
	}
}
