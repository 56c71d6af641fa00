/*
 * Shows a logger's information as read-only label and value rows inside a group box. The
 * constructor takes a flat list: entry 0 is the description label text, entry 1 its value, and
 * each later pair is a label and a value. AddCustomTextBox turns each pair into a new row below
 * the description and grows the control by one row each time. m_arCustomLabels and
 * m_arCustomTextBoxes hold every row's controls, the description row included, and their counts
 * decide where each new row goes.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Data;

using DalleRex.CommonData;

namespace DalleRex.Reporting
{
	/// <summary>
	/// Description of LoggerInformation.
	/// </summary>
	public class LoggerInformation : System.Windows.Forms.UserControl
{
	private System.Windows.Forms.GroupBox grpLoggerInfo;
	private System.Windows.Forms.Label lblDescripiton;
	private System.Windows.Forms.TextBox txtDescripiton;
	private System.Windows.Forms.Panel pnlInfo;

	public static Valmebex.Utilities.ResourceManagerEx resourceManager = new Valmebex.Utilities.ResourceManagerEx("DalleRex.Reporting.Language", System.Reflection.Assembly.GetExecutingAssembly());

	private System.ComponentModel.Container components = null;

	public LoggerInformation(System.Collections.ArrayList a_arReturnValues)
	{
		InitializeComponent();

		Text = resourceManager.GetString("srLoggerInfo");

		lblDescripiton.Text = (string)a_arReturnValues[0];
		txtDescripiton.Text = (string)a_arReturnValues[1];

		// Putting the description row in the lists first means the first added row already sees a
		// count of 2 in AddCustomTextBox.
		m_arCustomLabels.Add(lblDescripiton);
		m_arCustomTextBoxes.Add(txtDescripiton);

		// After the first two entries the list must hold an even count, since each pass reads
		// entries i and i + 1.
		for(int i = 2;i < a_arReturnValues.Count;i += 2)
		{
			string strName = "";

			// Only the letters of the label go into the control names, so "Flow Total Index:"
			// gives "txtFlowTotalIndex", the name AddCustomTextBox checks for unit conversion.
			for(int j = 0;j < ((string)a_arReturnValues[i]).Length;j++)
				if(char.IsLetter((string)a_arReturnValues[i],j))
					strName += ((string)a_arReturnValues[i])[j];

			AddCustomTextBox("lbl" + strName,(string)a_arReturnValues[i],"txt" + strName,(string)a_arReturnValues[i + 1]);
		}
	}

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing && components != null )
			components.Dispose();

		base.Dispose( disposing );
	}


	#region Designer generated code

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoggerInformation));
		this.grpLoggerInfo = new System.Windows.Forms.GroupBox();
		this.pnlInfo = new System.Windows.Forms.Panel();
		this.txtDescripiton = new System.Windows.Forms.TextBox();
		this.lblDescripiton = new System.Windows.Forms.Label();
		this.grpLoggerInfo.SuspendLayout();
		this.pnlInfo.SuspendLayout();
		this.SuspendLayout();
		//
		// grpLoggerInfo
		//
		this.grpLoggerInfo.AccessibleDescription = null;
		this.grpLoggerInfo.AccessibleName = null;
		resources.ApplyResources(this.grpLoggerInfo, "grpLoggerInfo");
		this.grpLoggerInfo.BackgroundImage = null;
		this.grpLoggerInfo.Controls.Add(this.pnlInfo);
		this.grpLoggerInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this.grpLoggerInfo.Font = null;
		this.grpLoggerInfo.Name = "grpLoggerInfo";
		this.grpLoggerInfo.TabStop = false;
		//
		// pnlInfo
		//
		this.pnlInfo.AccessibleDescription = null;
		this.pnlInfo.AccessibleName = null;
		resources.ApplyResources(this.pnlInfo, "pnlInfo");
		this.pnlInfo.BackgroundImage = null;
		this.pnlInfo.Controls.Add(this.txtDescripiton);
		this.pnlInfo.Controls.Add(this.lblDescripiton);
		this.pnlInfo.Font = null;
		this.pnlInfo.Name = "pnlInfo";
		//
		// txtDescripiton
		//
		this.txtDescripiton.AccessibleDescription = null;
		this.txtDescripiton.AccessibleName = null;
		resources.ApplyResources(this.txtDescripiton, "txtDescripiton");
		this.txtDescripiton.BackgroundImage = null;
		this.txtDescripiton.Font = null;
		this.txtDescripiton.Name = "txtDescripiton";
		this.txtDescripiton.ReadOnly = true;
		//
		// lblDescripiton
		//
		this.lblDescripiton.AccessibleDescription = null;
		this.lblDescripiton.AccessibleName = null;
		resources.ApplyResources(this.lblDescripiton, "lblDescripiton");
		this.lblDescripiton.Font = null;
		this.lblDescripiton.Name = "lblDescripiton";
		//
		// LoggerInformation
		//
		this.AccessibleDescription = null;
		this.AccessibleName = null;
		resources.ApplyResources(this, "$this");
		this.BackgroundImage = null;
		this.Controls.Add(this.grpLoggerInfo);
		this.Font = null;
		this.Name = "LoggerInformation";
		this.grpLoggerInfo.ResumeLayout(false);
		this.pnlInfo.ResumeLayout(false);
		this.pnlInfo.PerformLayout();
		this.ResumeLayout(false);
	}
	#endregion

	public ArrayList m_arCustomLabels = new ArrayList();
	public ArrayList m_arCustomTextBoxes = new ArrayList();

	public void AddCustomTextBox(string strLabelID,string strLabel,string strTextBoxID,string strValue)
	{
		TextBox objReference = txtDescripiton;
		Label objReferenceLabel = lblDescripiton;

		TextBox txtNew = new TextBox();
		m_arCustomTextBoxes.Add(txtNew);
		pnlInfo.Controls.Add(txtNew);

		txtNew.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		// The description box is already in the list, so the first added box has count 2; with a
		// 20-pixel-high reference it sits at Top + 56, and the next one at Top + 84.
		txtNew.Location = new Point(objReference.Left,objReference.Top + (objReference.Height + 8) * m_arCustomTextBoxes.Count);
		txtNew.Name = strTextBoxID;
		txtNew.ReadOnly = true;
		txtNew.Size = objReference.Size;
		txtNew.TabIndex = objReference.TabIndex + m_arCustomTextBoxes.Count;
		// Only this field is converted from Pulse to Gallon units, so its value must parse as a
		// double.
		if(txtNew.Name.ToLower()=="txtflowtotalindex")
		{
			strValue = Convert.ToString(DataUnitsType.ConvertUnits(Convert.ToDouble(strValue),DataUnitsEnum.Pulse,DataUnitsEnum.Gallon));
		}
		txtNew.Text = strValue;

		Label lblNew = new Label();
		pnlInfo.Controls.Add(lblNew);
		m_arCustomLabels.Add(lblNew);
		// Labels follow the same count rule as the boxes, stepping by the description label's
		// height plus 8.
		lblNew.Location = new Point(objReferenceLabel.Left,objReferenceLabel.Top + (objReferenceLabel.Height + 8) * m_arCustomLabels.Count);
		lblNew.Name = strLabelID;
		lblNew.Size = objReferenceLabel.Size;
		lblNew.Width += 50;
		lblNew.TabIndex = 3;
		lblNew.Text = strLabel;

		// The control grows by the same step used to space the rows.
		Height += objReference.Height + 8;

		// A row with an empty value hides only its text box, and its label stays shown.
		if(txtNew.Text == "")
			txtNew.Visible = false;
	}
}
}
