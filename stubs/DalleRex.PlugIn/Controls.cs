// Stand-in for the host program's plug-in library (DalleRex.PlugIn): the menu, toolbar, status
// bar and property page items that plug-ins hand to the host.
using System;
using System.Windows.Forms;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
	/// <summary>Arguments of ApplyProperties.</summary>
	public class PlugInPropertiesEventArgs : EventArgs
	{
	}

	/// <summary>A panel the host adds to its status bar while the plug-in form is active.</summary>
	public class PWStatusBarPanel : StatusBarPanel
	{
	}

	/// <summary>A toolbar the host shows while the plug-in form is active.</summary>
	public class PWToolBar : ToolStrip
	{
	}

	/// <summary>A property page for the host's properties window.</summary>
	public class PWTabPage : TabPage
	{
	}

	/// <summary>A menu item the host places under the top-level menu named ParentMenuText.</summary>
	public class PWMenuItem : ToolStripMenuItem
	{
		public readonly string ParentMenuText;

		public PWMenuItem(string strParentMenuText, string strText, IPlugBI owner) : base(strText)
		{
			ParentMenuText = strParentMenuText;
		}
	}

	/// <summary>
	/// A context menu item the host offers for objects whose type is one of ObjectTypes. Choosing
	/// it sends "sentpwobject" with the object to Owner.
	/// </summary>
	public class PWContextMenuItem
	{
		public readonly string Text;
		public readonly ObjectType ObjectTypes;
		public readonly IPlugBI Owner;

		public PWContextMenuItem(string strText, ObjectType eObjectTypes, IPlugBI owner)
		{
			Text = strText;
			ObjectTypes = eObjectTypes;
			Owner = owner;
		}
	}

	/// <summary>
	/// Progress shown in a status bar panel: the caption, followed by the percentage done once
	/// there is progress (the forms size the panel for the caption).
	/// </summary>
	public class PWStatusBarProgressBar
	{
		/// <summary>Options of the bar; the constructor creates them when none are given.</summary>
		public class PWStatusBarProgressBarProperties
		{
		}

		private readonly PWStatusBarPanel m_objPanel;
		private string m_strText = "";
		private int m_iMinimum, m_iMaximum = 100, m_iValue;

		public PWStatusBarProgressBar(PWStatusBarPanel panel, ref PWStatusBarProgressBarProperties properties)
		{
			if (properties == null)
			{
				properties = new PWStatusBarProgressBarProperties();
			}
			m_objPanel = panel;
		}

		public string Text { set { m_strText = value ?? ""; Refresh(); } }
		public int Minimum { set { m_iMinimum = value; Refresh(); } }
		public int Maximum { set { m_iMaximum = value; Refresh(); } }
		public int Value { set { m_iValue = value; Refresh(); } }

		public void Clear()
		{
			m_strText = "";
			m_iValue = m_iMinimum;
			m_objPanel.Text = "";
		}

		/// <summary>An empty or inverted range shows no progress. The panel is repainted only when its text changes.</summary>
		private void Refresh()
		{
			int iPercent = m_iMaximum <= m_iMinimum ? 0 :
				(int)(100.0 * Math.Max(0, Math.Min(m_iMaximum - m_iMinimum, m_iValue - m_iMinimum)) / (m_iMaximum - m_iMinimum));
			string strText = iPercent > 0 ? string.Format("{0} {1}%", m_strText, iPercent) : m_strText;
			if (m_objPanel.Text != strText)
			{
				m_objPanel.Text = strText;
			}
		}
	}
}
