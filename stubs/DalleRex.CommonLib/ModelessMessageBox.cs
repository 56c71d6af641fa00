// Stand-in for the host program's common library (DalleRex.CommonLib): a message box that does
// not block its caller.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// Shows a message in a window of its own and returns at once; the user closes it with OK.
	/// </summary>
	public class ModelessMessageBox : Form
	{
		private ModelessMessageBox(string strText, string strCaption, MessageBoxIcon eIcon)
		{
			Text = strCaption ?? "";
			Message = strText ?? "";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Padding = new Padding(12);

			Label lblText = new Label { AutoSize = true, MaximumSize = new Size(500, 0), Text = Message, Location = new Point(12, 12) };
			Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
			btnOK.Click += (sender, e) => Close();
			Controls.Add(lblText);
			Controls.Add(btnOK);
			btnOK.Location = new Point(12, lblText.Bottom + 16);
			AcceptButton = btnOK;
		}

		/// <summary>The text shown.</summary>
		public string Message { get; }

		private static void Open(IWin32Window owner, string strText, string strCaption, MessageBoxIcon eIcon)
		{
			ModelessMessageBox objBox = new ModelessMessageBox(strText, strCaption, eIcon);
			if (owner is Form)
			{
				objBox.Show(owner);
			}
			else
			{
				objBox.Show();
			}
		}

		public static void Show(string strText)
		{
			Open(null, strText, "", MessageBoxIcon.None);
		}

		public static void Show(string strText, string strCaption)
		{
			Open(null, strText, strCaption, MessageBoxIcon.None);
		}

		public static void Show(string strText, string strCaption, MessageBoxButtons eButtons, MessageBoxIcon eIcon)
		{
			Open(null, strText, strCaption, eIcon);
		}

		public static void Show(string strText, string strCaption, MessageBoxButtons eButtons, MessageBoxIcon eIcon, MessageBoxDefaultButton eDefault)
		{
			Open(null, strText, strCaption, eIcon);
		}

		public static void Show(IWin32Window owner, string strText, string strCaption)
		{
			Open(owner, strText, strCaption, MessageBoxIcon.None);
		}

		public static void Show(IWin32Window owner, string strText, string strCaption, MessageBoxButtons eButtons, MessageBoxIcon eIcon)
		{
			Open(owner, strText, strCaption, eIcon);
		}
	}
}
