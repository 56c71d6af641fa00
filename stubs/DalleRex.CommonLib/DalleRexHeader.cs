// Stand-in for the host program's common library (DalleRex.CommonLib): the title strip of a
// report window.
using System.Drawing;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>A banner showing one line of text.</summary>
	public class DalleRexHeader : UserControl
	{
		private readonly Label m_lblText = new Label();

		public DalleRexHeader()
		{
			m_lblText.Dock = DockStyle.Fill;
			m_lblText.Font = new Font(SystemFonts.DefaultFont.FontFamily, 12, FontStyle.Bold);
			m_lblText.ForeColor = SystemColors.ActiveCaptionText;
			BackColor = SystemColors.ActiveCaption;
			Controls.Add(m_lblText);
		}

		public string LabelText
		{
			get { return m_lblText.Text; }
			set { m_lblText.Text = value; }
		}

		public ContentAlignment TextAlign
		{
			get { return m_lblText.TextAlign; }
			set { m_lblText.TextAlign = value; }
		}
	}
}
