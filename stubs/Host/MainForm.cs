// Stand-in for the host program (the program a user starts): its main window, with the database
// tree, the File menu and the plug-ins' menus and context menus.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Host
{
	/// <summary>
	/// The database objects in a tree beside the area where the plug-in forms open as MDI
	/// children; File > Print, Print Preview and Exit; each plug-in menu item under the top-level
	/// menu its ParentMenuText names; the active plug-in form's toolbars below the menu and its
	/// status bar panels in the status bar. Right-click on an object offers the plug-ins' context
	/// items for it; an object can also be dragged onto a plug-in form.
	/// </summary>
	public class MainForm : Form
	{
		private readonly PlugInHost m_objHost;
		private readonly MenuStrip m_mnuMain = new MenuStrip();
		private readonly ToolStripMenuItem m_mnuPrint = new ToolStripMenuItem("&Print");
		private readonly ToolStripMenuItem m_mnuPrintPreview = new ToolStripMenuItem("Print Pre&view");
		private readonly TreeView m_tvwObjects = new TreeView();
		private readonly StatusBar m_sbrMain = new StatusBar { ShowPanels = true, Dock = DockStyle.Bottom };
		private PWToolBar[] m_arShownToolBars = new PWToolBar[0];
		private TreeNode m_objPressedNode;

		public MainForm(PlugInHost objHost)
		{
			m_objHost = objHost;
			Text = "DalleRex host stand-in - " + Path.GetFileName(objHost.Database.FileName);
			ClientSize = new System.Drawing.Size(1200, 800);
			IsMdiContainer = true;
			m_objHost.MdiParent = this;
			// The bars are those of the plug-in form activated last, the one File > Print acts on.
			// A click activates a child without MdiChildActivate, so each child's Activated is
			// followed, and a closed child's removal; the bars change after the host has noted either.
			MdiClient objClient = Controls.OfType<MdiClient>().Single();
			objClient.ControlAdded += (sender, e) => ((Form)e.Control).Activated += (s, a) => BeginInvoke((Action)ShowBars);
			objClient.ControlRemoved += (sender, e) => BeginInvoke((Action)ShowBars);

			ToolStripMenuItem mnuFile = new ToolStripMenuItem("&File");
			mnuFile.DropDownItems.AddRange(new ToolStripItem[] { m_mnuPrint, m_mnuPrintPreview, new ToolStripSeparator(),
				new ToolStripMenuItem("E&xit", null, (sender, e) => Close()) });
			mnuFile.DropDownOpening += (sender, e) => EnablePrinting();
			m_mnuPrint.Click += (sender, e) => Run(() => ((IPlugInFormPrinting)m_objHost.ActiveForm).Print());
			m_mnuPrintPreview.Click += (sender, e) => Run(() => ((IPlugInFormPrinting)m_objHost.ActiveForm).PrintPreview());
			m_mnuMain.Items.Add(mnuFile);
			foreach (IPlugBI objPlugIn in m_objHost.PlugIns)
			{
				foreach (PWMenuItem objItem in objPlugIn.MenuItems ?? new PWMenuItem[0])
				{
					TopMenu(objItem.ParentMenuText).DropDownItems.Add(objItem);
				}
			}

			m_tvwObjects.Dock = DockStyle.Left;
			m_tvwObjects.Width = 300;
			m_tvwObjects.Nodes.Add(CreateNode(m_objHost.Database.Root));
			m_tvwObjects.ExpandAll();
			m_tvwObjects.NodeMouseClick += ShowContextMenu;
			// The node pressed is dragged (Mono names the node under the mouse when the drag starts).
			m_tvwObjects.MouseDown += (sender, e) => m_objPressedNode = m_tvwObjects.GetNodeAt(e.Location);
			m_tvwObjects.ItemDrag += (sender, e) => m_tvwObjects.DoDragDrop((m_objPressedNode ?? (TreeNode)e.Item).Tag, DragDropEffects.Copy);
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(m_tvwObjects);
			Controls.Add(m_sbrMain);
			Controls.Add(m_mnuMain);
			MainMenuStrip = m_mnuMain;
			FormClosed += (sender, e) => m_objHost.Term();
		}

		private ToolStripMenuItem TopMenu(string strText)
		{
			foreach (ToolStripMenuItem mnuTop in m_mnuMain.Items)
			{
				if (mnuTop.Text == strText)
				{
					return mnuTop;
				}
			}
			ToolStripMenuItem mnuNew = new ToolStripMenuItem(strText);
			m_mnuMain.Items.Add(mnuNew);
			return mnuNew;
		}

		private static TreeNode CreateNode(BasePWObject objObject)
		{
			TreeNode objNode = new TreeNode(string.Format("{0} ({1}{2})", objObject.Name, objObject.DataObjectType,
				objObject is RemotePWObject ? ", remote" : "")) { Tag = objObject };
			foreach (BasePWObject objChild in objObject.Children)
			{
				objNode.Nodes.Add(CreateNode(objChild));
			}
			return objNode;
		}

		/// <summary>Shows the toolbars and status bar panels of the plug-in form activated last in place of the last ones.</summary>
		private void ShowBars()
		{
			Form frmActive = m_objHost.ActiveForm;
			SuspendLayout();
			foreach (PWToolBar tlbShown in m_arShownToolBars)
			{
				Controls.Remove(tlbShown);
			}
			m_sbrMain.Panels.Clear();
			m_arShownToolBars = m_objHost.ToolBarsOf(frmActive);
			foreach (PWToolBar tlbNew in m_arShownToolBars)
			{
				tlbNew.Dock = DockStyle.Top;
				Controls.Add(tlbNew);
			}
			m_sbrMain.Panels.AddRange(m_objHost.StatusBarPanelsOf(frmActive));
			// The menu is docked first, so it stays above the toolbars.
			m_mnuMain.SendToBack();
			ResumeLayout();
		}

		/// <summary>Print and Print Preview act on the plug-in form activated last, when it allows them.</summary>
		private void EnablePrinting()
		{
			IPlugInFormPrinting objPrinting = m_objHost.ActiveForm as IPlugInFormPrinting;
			m_mnuPrint.Enabled = objPrinting != null && objPrinting.EnableFilePrint;
			m_mnuPrintPreview.Enabled = objPrinting != null && objPrinting.EnableFilePrintPreview;
		}

		private void ShowContextMenu(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}
			m_tvwObjects.SelectedNode = e.Node;
			BasePWObject objObject = (BasePWObject)e.Node.Tag;
			ContextMenuStrip mnuContext = new ContextMenuStrip();
			foreach (PWContextMenuItem objItem in m_objHost.ContextMenuItems(objObject))
			{
				mnuContext.Items.Add(objItem.Text, null, (s, a) => Run(() => m_objHost.SendObject(objItem, objObject)));
			}
			if (mnuContext.Items.Count > 0)
			{
				mnuContext.Show(m_tvwObjects, e.Location);
			}
		}

		/// <summary>Runs a user's command; an error is shown, not thrown.</summary>
		private static void Run(Action actCommand)
		{
			try
			{
				actCommand();
			}
			catch (Exception objException)
			{
				PlugInHost.ShowError(objException);
			}
		}
	}
}
