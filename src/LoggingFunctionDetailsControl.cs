/*
 * Shows a logging function's settings as read-only rows: a description, the data type and the
 * logging interval, all read from a LoggingFunctionConfig. The interval text is built once and
 * reused for the title, the description box and the interval box. The config may then supply extra
 * label and value pairs. AddCustomTextBox lays these out as further rows below the interval row,
 * using the counts of m_arCustomLabels and m_arCustomTextBoxes to place each one.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Reporting
{
	/// <summary>
	/// Summary for LoggingFunctionDetailsControl
	/// </summary>
	public class LoggingFunctionDetailsControl : System.Windows.Forms.UserControl
	{
		public static Valmebex.Utilities.ResourceManagerEx resourceManager = new Valmebex.Utilities.ResourceManagerEx("DalleRex.Reporting.Language", System.Reflection.Assembly.GetExecutingAssembly());

		#region Variables
		public System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.TextBox txtDescription;
		public System.Windows.Forms.TextBox txtDataType;
		public System.Windows.Forms.TextBox txtLoggingInterval;
		public System.Windows.Forms.Label lblLoggingInterval;
		public System.Windows.Forms.Label lblDataType;
		public System.Windows.Forms.Label lblDescription;
		#endregion

		#region Variables
		private System.Windows.Forms.Panel pnlInfo;
		#endregion 
		
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// These lists start empty and hold only the added rows, so the first added row gets a
		/// count of 1.
		/// </summary>
		public ArrayList m_arCustomLabels = new ArrayList();
		public ArrayList m_arCustomTextBoxes = new ArrayList();

		public LoggingFunctionDetailsControl(IPlugBI objSourcePlugIn,LoggingFunctionConfig objLoggingFunctionConfig)
		{
			InitializeComponent();

			// The number and its unit text both come from the same DataInterval and are joined by
			// one space.
			string strInterval = string.Format("{0} {1}",LoggingFunction.GetMostAppropriateTimeUnits(objLoggingFunctionConfig.DataInterval),LoggingFunction.GetMostAppropriateTimeUnitsDesc(objLoggingFunctionConfig.DataInterval));

			// The title adds the readings type after the interval, and the description box repeats
			// the title exactly.
			Text = string.Format("{0} {1}",strInterval,objLoggingFunctionConfig.ReadingsType);
			txtDescription.Text = Text;
			txtDataType.Text = objLoggingFunctionConfig.ReadingsType.ToString();
			txtLoggingInterval.Text = strInterval;

            System.Collections.ArrayList arCustomFields = new System.Collections.ArrayList();

            // Custom rows are added only when the config call returns true, and the list is read
            // as label, value pairs, so it must hold an even count.
            if (objLoggingFunctionConfig.GetCustomLoggingFunctionInfo("getreportcontrols", ref arCustomFields))
            {            
                for (int i = 0; i < arCustomFields.Count; i += 2)
                {
                    string name = "";

                    // Only the letters of the label form the control names, so a label like "Max
                    // Level 2" gives "lblMaxLevel" and "txtMaxLevel".
                    for (int j = 0; j < ((string)arCustomFields[i]).Length; j++)
                        if (char.IsLetter((string)arCustomFields[i], j))
                            name += ((string)arCustomFields[i])[j];

                    AddCustomTextBox("lbl" + name, (string)arCustomFields[i], "txt" + name, (string)arCustomFields[i + 1]);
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

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoggingFunctionDetailsControl));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.pnlInfo = new System.Windows.Forms.Panel();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.lblLoggingInterval = new System.Windows.Forms.Label();
			this.txtDataType = new System.Windows.Forms.TextBox();
			this.txtLoggingInterval = new System.Windows.Forms.TextBox();
			this.lblDataType = new System.Windows.Forms.Label();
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
			this.groupBox1.Enter += new EventHandler(groupBox1_Enter);
			//
			// pnlInfo
			//
			this.pnlInfo.AccessibleDescription = null;
			this.pnlInfo.AccessibleName = null;
			resources.ApplyResources(this.pnlInfo, "pnlInfo");
			this.pnlInfo.BackgroundImage = null;
			this.pnlInfo.Controls.Add(this.txtDescription);
			this.pnlInfo.Controls.Add(this.lblDescription);
			this.pnlInfo.Controls.Add(this.lblLoggingInterval);
			this.pnlInfo.Controls.Add(this.txtDataType);
			this.pnlInfo.Controls.Add(this.txtLoggingInterval);
			this.pnlInfo.Controls.Add(this.lblDataType);
			this.pnlInfo.Font = null;
			this.pnlInfo.Name = "pnlInfo";
			//
			// txtDescription
			//
			this.txtDescription.AccessibleDescription = null;
			this.txtDescription.AccessibleName = null;
			resources.ApplyResources(this.txtDescription, "txtDescription");
			this.txtDescription.BackgroundImage = null;
			this.txtDescription.Font = null;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.ReadOnly = true;
			//
			// lblDescription
			//
			this.lblDescription.AccessibleDescription = null;
			this.lblDescription.AccessibleName = null;
			resources.ApplyResources(this.lblDescription, "lblDescription");
			this.lblDescription.Font = null;
			this.lblDescription.Name = "lblDescription";
			//
			// lblLoggingInterval
			//
			this.lblLoggingInterval.AccessibleDescription = null;
			this.lblLoggingInterval.AccessibleName = null;
			resources.ApplyResources(this.lblLoggingInterval, "lblLoggingInterval");
			this.lblLoggingInterval.Font = null;
			this.lblLoggingInterval.Name = "lblLoggingInterval";
			//
			// txtDataType
			//
			this.txtDataType.AccessibleDescription = null;
			this.txtDataType.AccessibleName = null;
			resources.ApplyResources(this.txtDataType, "txtDataType");
			this.txtDataType.BackgroundImage = null;
			this.txtDataType.Font = null;
			this.txtDataType.Name = "txtDataType";
			this.txtDataType.ReadOnly = true;
			//
			// txtLoggingInterval
			//
			this.txtLoggingInterval.AccessibleDescription = null;
			this.txtLoggingInterval.AccessibleName = null;
			resources.ApplyResources(this.txtLoggingInterval, "txtLoggingInterval");
			this.txtLoggingInterval.BackgroundImage = null;
			this.txtLoggingInterval.Font = null;
			this.txtLoggingInterval.Name = "txtLoggingInterval";
			this.txtLoggingInterval.ReadOnly = true;
			//
			// lblDataType
			//
			this.lblDataType.AccessibleDescription = null;
			this.lblDataType.AccessibleName = null;
			resources.ApplyResources(this.lblDataType, "lblDataType");
			this.lblDataType.Font = null;
			this.lblDataType.Name = "lblDataType";
			//
			// LoggingFunctionDetailsControl
			//
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.groupBox1);
			this.Font = null;
			this.Name = "LoggingFunctionDetailsControl";
			this.groupBox1.ResumeLayout(false);
			this.pnlInfo.ResumeLayout(false);
			this.pnlInfo.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		public void AddCustomTextBox(string strLabelID,string strLabel,string strTextBoxID,string strValue)
		{
			TextBox txtNew = new TextBox();
			m_arCustomTextBoxes.Add(txtNew);
			pnlInfo.Controls.Add(txtNew);

			txtNew.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			// Rows are measured from the interval box: with a 20-pixel-high data type box, the
			// first added box sits 24 pixels below the interval box and the second sits 48 pixels
			// below it.
			txtNew.Location = new Point(txtLoggingInterval.Left,txtLoggingInterval.Top + (txtDataType.Height + 4) * m_arCustomTextBoxes.Count);
			txtNew.Name = strTextBoxID;
			txtNew.ReadOnly = true;
			txtNew.Size = txtLoggingInterval.Size;
			txtNew.TabIndex = txtLoggingInterval.TabIndex + m_arCustomTextBoxes.Count;
			txtNew.Text = strValue;

			Label lblNew = new Label();
			pnlInfo.Controls.Add(lblNew);
			m_arCustomLabels.Add(lblNew);
			// Labels step by their own height plus 8, while boxes step by the data type box's
			// height plus 4, so each column keeps its own spacing.
			lblNew.Location = new Point(lblLoggingInterval.Left,lblLoggingInterval.Top + (lblLoggingInterval.Height + 8) * m_arCustomLabels.Count);
			lblNew.Name = strLabelID;
			lblNew.Size = lblLoggingInterval.Size;
			lblNew.Width += 50;
			lblNew.TabIndex = 3;
			lblNew.Text = strLabel;
		}

		private void groupBox1_Enter(object sender, System.EventArgs e)
		{

		}
	}
}
