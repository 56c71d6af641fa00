// Stand-in for the host program (the program a user starts): its side of the plug-in contract.
// It loads the plug-ins, owns the database, shows the plug-ins' forms and passes their commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace DalleRex.Host
{
	/// <summary>
	/// The host as the plug-ins see it, without a main window: it opens the database file,
	/// creates every public IPlugBI class of the plug-in assembly, sets Host and calls Init.
	/// Commands with target "Host" or "" are answered here (ShowError, getreportplugins,
	/// saveeventparameters); any other target names the plug-in whose PlugID it is.
	/// </summary>
	public class PlugInHost : IHostBI, IAppInfo
	{
		public const string PLUGIN_FILE = "DalleRex.Reporting.dll";

		private readonly List<IPlugBI> m_lstPlugIns = new List<IPlugBI>();
		private readonly Dictionary<KeyValuePair<IPlugBI, int>, Form> m_dictForms = new Dictionary<KeyValuePair<IPlugBI, int>, Form>();
		private readonly List<Form> m_lstActivated = new List<Form>();
		private readonly Dictionary<Form, KeyValuePair<PWToolBar[], PWStatusBarPanel[]>> m_dictBars = new Dictionary<Form, KeyValuePair<PWToolBar[], PWStatusBarPanel[]>>();

		/// <summary>Opens the database and loads the plug-ins from DalleRex.Reporting.dll beside this program.</summary>
		public PlugInHost(string strDataBaseFile)
		{
			Database = new DataBase(strDataBaseFile);
			foreach (Type objType in Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PLUGIN_FILE)).GetExportedTypes())
			{
				if (typeof(IPlugBI).IsAssignableFrom(objType) && objType.IsClass && !objType.IsAbstract)
				{
					IPlugBI objPlugIn = (IPlugBI)Activator.CreateInstance(objType);
					objPlugIn.Host = this;
					m_lstPlugIns.Add(objPlugIn);
				}
			}
			foreach (IPlugBI objPlugIn in m_lstPlugIns)
			{
				objPlugIn.Init();
			}
		}

		public DataBase Database { get; }
		public IList<IPlugBI> PlugIns { get { return m_lstPlugIns.AsReadOnly(); } }

		/// <summary>The open plug-in form created or activated last, or null.</summary>
		public Form ActiveForm
		{
			get { return m_lstActivated.Count > 0 ? m_lstActivated[m_lstActivated.Count - 1] : null; }
		}

		/// <summary>The window whose MDI children the plug-in forms become; null shows them on their own.</summary>
		public Form MdiParent { get; set; }

		/// <summary>The toolbars an open plug-in form asked for when it was created; none for any other form.</summary>
		public PWToolBar[] ToolBarsOf(Form frmPlugIn)
		{
			KeyValuePair<PWToolBar[], PWStatusBarPanel[]> objBars;
			return frmPlugIn != null && m_dictBars.TryGetValue(frmPlugIn, out objBars) ? objBars.Key : new PWToolBar[0];
		}

		/// <summary>The status bar panels an open plug-in form asked for when it was created; none for any other form.</summary>
		public PWStatusBarPanel[] StatusBarPanelsOf(Form frmPlugIn)
		{
			KeyValuePair<PWToolBar[], PWStatusBarPanel[]> objBars;
			return frmPlugIn != null && m_dictBars.TryGetValue(frmPlugIn, out objBars) ? objBars.Value : new PWStatusBarPanel[0];
		}

		IDataBase IAppInfo.Database { get { return Database; } }

		public IAppInfo GetAppInfo()
		{
			return this;
		}

		/// <summary>Closes the plug-in forms still open, then calls every plug-in's Term.</summary>
		public void Term()
		{
			foreach (Form frmOpen in new List<Form>(m_dictForms.Values))
			{
				frmOpen.Close();
			}
			foreach (IPlugBI objPlugIn in m_lstPlugIns)
			{
				objPlugIn.Term();
			}
		}

		public IPlugInForm GetPlugInForm(IPlugBI plugIn, int iFormID)
		{
			Form frmOpen;
			return m_dictForms.TryGetValue(new KeyValuePair<IPlugBI, int>(plugIn, iFormID), out frmOpen) ? (IPlugInForm)frmOpen : null;
		}

		/// <summary>
		/// Creates the plug-in's form, reads its toolbars and status bar panels before it is shown
		/// (for the main window to show while it is active), and shows it whatever the flags, as
		/// a child of MdiParent when there is one; it stays registered until it closes.
		/// </summary>
		public IPlugInForm CreatePlugInForm(IPlugBI plugIn, int iFormID, object objData, PlugInFormFlags eFlags = PlugInFormFlags.None)
		{
			IPlugInForm objPlugInForm = plugIn.CreateForm(iFormID, objData);
			if (objPlugInForm == null)
			{
				return null;
			}
			Form frmPlugIn = (Form)objPlugInForm;
			m_dictBars[frmPlugIn] = new KeyValuePair<PWToolBar[], PWStatusBarPanel[]>(
				objPlugInForm.ToolBars ?? new PWToolBar[0], objPlugInForm.StatusBarPanels ?? new PWStatusBarPanel[0]);
			frmPlugIn.MdiParent = MdiParent;
			KeyValuePair<IPlugBI, int> objKey = new KeyValuePair<IPlugBI, int>(plugIn, iFormID);
			m_dictForms[objKey] = frmPlugIn;
			m_lstActivated.Add(frmPlugIn);
			frmPlugIn.Activated += (sender, e) =>
			{
				m_lstActivated.Remove(frmPlugIn);
				m_lstActivated.Add(frmPlugIn);
			};
			frmPlugIn.FormClosed += (sender, e) =>
			{
				m_dictForms.Remove(objKey);
				m_dictBars.Remove(frmPlugIn);
				m_lstActivated.Remove(frmPlugIn);
			};
			if ((eFlags & PlugInFormFlags.Maximized) != 0)
			{
				frmPlugIn.WindowState = FormWindowState.Maximized;
			}
			frmPlugIn.Show();
			// Mono paints the column headers of a list measured before its form was shown only
			// after a change of size.
			Size szShown = frmPlugIn.Size;
			frmPlugIn.Size = szShown + new Size(1, 0);
			frmPlugIn.Size = szShown;
			if (objPlugInForm.CloseAfterCreate)
			{
				frmPlugIn.Close();
			}
			return objPlugInForm;
		}

		public bool Execute(PlugCmd cmd)
		{
			ArrayList arResults;
			return ExecuteReturn(cmd, out arResults);
		}

		/// <summary>
		/// Routes the command and returns it in arResults (never null) once it has been handled,
		/// with its ArgOut. Exceptions from a plug-in's Exec reach the caller.
		/// </summary>
		public bool ExecuteReturn(PlugCmd cmd, out ArrayList arResults)
		{
			arResults = new ArrayList();
			bool bResult;
			if (cmd.PlugID == "" || string.Equals(cmd.PlugID, "Host", StringComparison.OrdinalIgnoreCase))
			{
				bResult = ExecHost(cmd);
			}
			else
			{
				IPlugBI objTarget = m_lstPlugIns.Find(p => p.PlugID == cmd.PlugID);
				bResult = objTarget != null && objTarget.Exec(cmd);
			}
			if (bResult)
			{
				arResults.Add(cmd);
			}
			return bResult;
		}

		private bool ExecHost(PlugCmd cmd)
		{
			switch (cmd.Cmd.ToLowerInvariant())
			{
				case "showerror":
					ShowError(cmd.ArgIn);
					return true;
				case "getreportplugins":
					cmd.ArgOut = new ArrayList(m_lstPlugIns.FindAll(p => p is IPlugInReport));
					return true;
				case "saveeventparameters":
					Database.SaveEventParameters((EventData)cmd.ArgIn);
					return true;
			}
			return false;
		}

		/// <summary>Shows an exception's message (or any other argument as text); never throws.</summary>
		public static void ShowError(object objError)
		{
			try
			{
				Exception objException = objError as Exception;
				ModelessMessageBox.Show(objException != null ? objException.Message : Convert.ToString(objError), "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception objException)
			{
				Console.Error.WriteLine(objException);
			}
		}

		/// <summary>Whether a context menu item is offered for the object: the object is of its ObjectTypes.</summary>
		public static bool Offers(PWContextMenuItem objItem, BasePWObject objObject)
		{
			return objObject.IsOfTypes(objItem.ObjectTypes);
		}

		/// <summary>The plug-ins' context menu items offered for the object.</summary>
		public List<PWContextMenuItem> ContextMenuItems(BasePWObject objObject)
		{
			List<PWContextMenuItem> lstItems = new List<PWContextMenuItem>();
			foreach (IPlugBI objPlugIn in m_lstPlugIns)
			{
				PWContextMenuItem[] arItems = objPlugIn.ContextMenuItems("", objObject as PWObject);
				lstItems.AddRange(Array.FindAll(arItems ?? new PWContextMenuItem[0], i => Offers(i, objObject)));
			}
			return lstItems;
		}

		/// <summary>What choosing a context menu item does: sends the object to the item's plug-in.</summary>
		public bool SendObject(PWContextMenuItem objItem, BasePWObject objObject)
		{
			return Execute(new PlugCmd(null, objItem.Owner.PlugID, "sentpwobject", objObject));
		}
	}
}
