/*
 * Host-facing entry point of the report plug-in, identified as "Report". It contributes one menu
 * item and one context-menu item, and builds a ReportForm when the host asks for form ID 0.
 * ReportFrm first asks the host for an existing form and creates one only when none is returned.
 * Because of this, the menu click and the "sentpwobject" command work on a form the host already
 * holds whenever there is one.
 */
namespace DalleRex.Reporting
{
	using System;
	using Valmebex.Utilities;
	using DalleRex.CommonData;
	using DalleRex.CommonLib;
	using DalleRex.PlugIn;

	public class ReportInterface:IPlugBI
	{
		#region 窗体
		private enum FormID
		{
			Report=0
		}
		private ReportForm ReportFrm
		{
			get
			{
				ReportForm objFormInstance;
				
				// Creation goes through the host rather than "new", so the host can track the
				// form. The host then calls CreateForm below with the same form ID.
				objFormInstance = ((IPlugBI)this).Host.GetPlugInForm(this,(int)FormID.Report) as ReportForm;
				if(objFormInstance==null)
				{
					objFormInstance = m_objHost.CreatePlugInForm(this,(int)FormID.Report, null, PlugInFormFlags.None) as ReportForm;
				}

				return objFormInstance;
			}
		}
		#endregion
		private static Valmebex.Utilities.ResourceManagerEx resourceManager = new Valmebex.Utilities.ResourceManagerEx("DalleRex.Reporting.Language", System.Reflection.Assembly.GetExecutingAssembly());

		#region IPlugBI Members
		string IPlugBI.PlugID
		{
			get{return "Report";}
		}
		string IPlugBI.Name
		{
			get{return "Report (Generic)";}
		}
		string IPlugBI.Version
		{
			get{return "1.0.0.0";}
		}
		private IHostBI m_objHost;
		IHostBI IPlugBI.Host
		{
			get{return m_objHost;}
			set{m_objHost = value;}
		}
		/// <summary>
		/// Reports no supported action for any input.
		/// </summary>
		bool IPlugBI.Support(string a_strAction)
		{
			return false;
		}
		void IPlugBI.Init()
		{
		}

		void IPlugBI.Term()
		{
		}

		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID,object objData)
		{
			IPlugInForm objPlugInForm = null;
			switch(iPlugInFormID)
			{
				case (int)ReportInterface.FormID.Report:
					objPlugInForm = new ReportForm(this);
					break;
			}
       
			return objPlugInForm;
		}

		void IPlugBI.ApplyProperties(object sender,PlugInPropertiesEventArgs e)
		{
		}

		/// <summary>
		/// Returns true only for "sentpwobject" carrying a BasePWObject. Other commands, a null
		/// argument or another argument type return false.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd a_objPlugCommand)
		{
			bool bResult = false;

			switch(a_objPlugCommand.Cmd)
			{
				case "sentpwobject":
					BasePWObject objPWObject;

					objPWObject = a_objPlugCommand.ArgIn as BasePWObject;
					if(objPWObject!=null)
					{
						this.ReportFrm.AddItem(objPWObject);
						bResult = true;
					}
					break;
			}
			return bResult;
		}

		/// <summary>
		/// Appends a 24-hour time to the culture's short date pattern, so "M/d/yyyy" becomes
		/// "M/d/yyyy HH:mm:ss". An empty pattern falls back to "dd/MM/yy HH:mm:ss".
		/// </summary>
		public static string GetDateTimeFormat()
		{
			string strDate = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
			if(strDate.Length>0)
			{
				strDate = strDate + " HH:mm:ss";
			}
			else 
			{
				strDate = "dd/MM/yy HH:mm:ss";
			}
			return strDate;
		}

		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get
			{
				return null;
			}
		}
		PWToolBar[] IPlugBI.ToolBars
		{
			get
			{
				return null;
			}
		}
		PWMenuItem[] IPlugBI.MenuItems
		{
			get
			{
				PWMenuItem objItem;
				
				objItem = new PWMenuItem(resourceManager.GetString("srReporting"),resourceManager.GetString("srReport"),this);
				objItem.Click+=new EventHandler(mnuReport_Click);
				return (new PWMenuItem[1]{objItem});
			}
		}

		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerFamily,PWObject a_PWObject)
		{
			// The same single item is offered whatever the logger family or object, limited by the
			// type mask to date ranges, groups and objects.
			return (new PWContextMenuItem[1]{new PWContextMenuItem(resourceManager.GetString("srReport"),ObjectType.PWDateRange | ObjectType.PWGroup | ObjectType.PWObject,this)});
		}

		PWTabPage[] IPlugBI.PropertyPages
		{
			get{return null;}
		}
	
		private void mnuReport_Click(object sender, System.EventArgs e)
		{
			ReportForm objForm;
			
			// Reading the property is what finds or creates the form; the local is not used
			// afterwards.
			objForm	= this.ReportFrm;
		}
		#endregion
	}
}
