// Stand-in for the host program's common library (DalleRex.CommonLib): a category tree beside a
// page area.
using System.Collections;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// A tree of categories, each holding pages (controls), beside the area that shows the
	/// selected page. A category node's Tag is the list of its pages; a page node's Tag is the
	/// page.
	/// </summary>
	public class PropertiesControl : UserControl
	{
		private readonly TreeView m_tvCategories = new TreeView();
		private readonly Panel m_pnlPage = new Panel();
		private readonly ArrayList m_arPages = new ArrayList();
		private Control m_objSelectedPage;
		private bool m_bDockFillPages;

		public PropertiesControl()
		{
			m_tvCategories.Dock = DockStyle.Left;
			m_tvCategories.HideSelection = false;
			m_tvCategories.AfterSelect += (sender, e) => SelectNode(e.Node);
			m_pnlPage.Dock = DockStyle.Fill;
			m_pnlPage.AutoScroll = true;
			Controls.Add(m_pnlPage);
			Controls.Add(m_tvCategories);
		}

		/// <summary>Pages, the one shown included, are docked to fill the page area when true.</summary>
		public bool DockFillPages
		{
			get { return m_bDockFillPages; }
			set
			{
				m_bDockFillPages = value;
				SelectedPage = m_objSelectedPage;
			}
		}

		public int TreeWidth
		{
			get { return m_tvCategories.Width; }
			set { m_tvCategories.Width = value; }
		}

		/// <summary>Every page, in the order it was added.</summary>
		public ArrayList Pages
		{
			get { return m_arPages; }
		}

		/// <summary>The page shown; null shows none.</summary>
		public Control SelectedPage
		{
			get { return m_objSelectedPage; }
			set
			{
				m_pnlPage.Controls.Clear();
				m_objSelectedPage = value;
				if (value != null)
				{
					value.Dock = DockFillPages ? DockStyle.Fill : DockStyle.None;
					m_pnlPage.Controls.Add(value);
				}
			}
		}

		public TreeNode AddCategory(string strName)
		{
			return AddCategory(strName, null);
		}

		/// <summary>Adds a category under the parent (top level when null), or returns the one of that name already there.</summary>
		public TreeNode AddCategory(string strName, TreeNode objParent)
		{
			TreeNode objNode = objParent == null ? GetCategoryNode(strName) : GetCategoryNode(strName, objParent);
			if (objNode == null)
			{
				objNode = new TreeNode(strName) { Tag = new ArrayList() };
				(objParent == null ? m_tvCategories.Nodes : objParent.Nodes).Add(objNode);
			}
			return objNode;
		}

		/// <summary>Adds a page to a category and grows the control to fit it.</summary>
		public void AddPage(TreeNode objCategory, Control objPage)
		{
			((ArrayList)objCategory.Tag).Add(objPage);
			m_arPages.Add(objPage);
			objCategory.Nodes.Add(new TreeNode(objPage.Text) { Tag = objPage });
			objCategory.Expand();
			if (objPage.Width + TreeWidth > Width)
			{
				Width = objPage.Width + TreeWidth;
			}
			if (objPage.Height > Height)
			{
				Height = objPage.Height;
			}
			if (m_objSelectedPage == null)
			{
				SelectedPage = objPage;
			}
		}

		/// <summary>The names of the top-level categories, in the order they were added.</summary>
		public ArrayList GetCategories()
		{
			ArrayList arNames = new ArrayList();
			foreach (TreeNode objNode in m_tvCategories.Nodes)
			{
				arNames.Add(objNode.Text);
			}
			return arNames;
		}

		public TreeNode GetCategoryNode(string strName)
		{
			return FindCategory(m_tvCategories.Nodes, strName);
		}

		/// <summary>The category of that name directly under the parent, or null; pages are not matched.</summary>
		public TreeNode GetCategoryNode(string strName, TreeNode objParent)
		{
			return FindCategory(objParent.Nodes, strName);
		}

		/// <summary>A new list of the pages of the top-level category of that name.</summary>
		public ArrayList GetCategoryPages(string strName)
		{
			TreeNode objNode = GetCategoryNode(strName);
			return objNode == null ? new ArrayList() : new ArrayList((ArrayList)objNode.Tag);
		}

		/// <summary>
		/// A new list of the pages of the category of that name under the node; when there is none,
		/// the pages of the node itself.
		/// </summary>
		public ArrayList GetCategoryPages(string strName, TreeNode objNode)
		{
			TreeNode objChild = GetCategoryNode(strName, objNode);
			return new ArrayList((ArrayList)(objChild ?? objNode).Tag);
		}

		private static TreeNode FindCategory(TreeNodeCollection objNodes, string strName)
		{
			foreach (TreeNode objNode in objNodes)
			{
				if (objNode.Tag is ArrayList && objNode.Text == strName)
				{
					return objNode;
				}
			}
			return null;
		}

		private void SelectNode(TreeNode objNode)
		{
			if (objNode.Tag is Control)
			{
				SelectedPage = (Control)objNode.Tag;
			}
			else if (((ArrayList)objNode.Tag).Count > 0)
			{
				SelectedPage = (Control)((ArrayList)objNode.Tag)[0];
			}
		}
	}
}
