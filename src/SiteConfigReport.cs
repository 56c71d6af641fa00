/*
 * Adds a site configuration report to the host. The host sets Host and then calls Init, which
 * takes the database that ContainsData and ReportData rely on. A reportdata command reaches
 * ReportData. It gathers one LoggerConfig per site from the selected ranges, walking local trees
 * with AddSite and reading remote objects directly. It then asks the host to open one form per
 * configuration, and the host calls back CreateForm for each of those forms.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using DalleRex.CommonLib;
using DalleRex.PlugIn;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{	
	public class SiteConfigReport : IPlugBI, IPlugInReport
	{
		/// <summary>
		/// Holds the configurations collected during one report request; it is passed as the state
		/// object through the database walk to AddSite.
		/// </summary>
		public class ReportInfo:BaseReportInfo
		{
			/// <summary>
			/// Every entry must be a LoggerConfig, because ReportData casts each one when it
			/// creates forms.
			/// </summary>
			public ArrayList Sites = new ArrayList();
		}

		private enum FormID : int { SiteConfigReport = 0 }

		private static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", System.Reflection.Assembly.GetExecutingAssembly());

		private DataBase m_objDatabase;
		/// <summary>
		/// Next form ID given to the host, raised by one per form and never reset here, so IDs keep
		/// rising across requests: two sites and then three sites give IDs 0, 1 and then 2, 3, 4.
		/// </summary>
		private int m_iReportCount;
		private IHostBI m_objHost;
		//------------------------------------------------------------------------
		string IPlugBI.PlugID { get { return "SiteConfigReport"; } }
		string IPlugBI.Name { get { return "Site Configuration Report Format"; } }
		string IPlugBI.Version { get { return "1.0.0.0"; } }

		IHostBI IPlugBI.Host
		{
			get { return m_objHost; }
			set { m_objHost = value; }
		}
		
		/// <summary>
		/// Only the reportdata command is handled and reported as successful; every other command
		/// returns false and does nothing.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd objPlugCommand)
		{
			bool bStatus = false;
			switch(objPlugCommand.Cmd)
			{
				case "reportdata":
					ReportData(ref objPlugCommand);
					bStatus = true;
					break;
			}
			return bStatus;
		}

		bool IPlugBI.Support(string strAction)
		{
			return false;
		}
		
		/// <summary>
		/// Must run after Host is set, because it reads the database from the host's app info.
		/// </summary>
		void IPlugBI.Init()
		{
			m_objDatabase = m_objHost.GetAppInfo().Database as DataBase;
		}
		
		void IPlugBI.Term()
		{
		}
		
		/// <summary>
		/// The host calls this for each form that ReportData requests. Any non-negative ID yields a
		/// SiteConfigForm, objData must be a LoggerConfig for the cast to succeed, and a negative
		/// ID gives null.
		/// </summary>
		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm objForm = null;
			if(iPlugInFormID >=0)
			{
				objForm = new SiteConfigForm(this, (LoggerConfig)objData);
			}
			return objForm;
		}
		
		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{}
		
		PWStatusBarPanel[] IPlugBI.StatusBarPanels { get { return null; } }
		PWToolBar[] IPlugBI.ToolBars { get { return null; } }
		PWMenuItem[] IPlugBI.MenuItems { get { return null; } }
		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject) { return null; }
		PWTabPage[] IPlugBI.PropertyPages { get { return null; } }
		//------------------------------------------------------------------------
		string IPlugInReport.FormatID { get { return "SiteConfig"; } }
		string IPlugInReport.DisplayName { get { return resourceManager.GetString("srSiteConfigReport"); } }
		ObjectType IPlugInReport.DefaultTypes { get { return ObjectType.Site; } }

		/// <summary>
		/// A local object counts as having data when the walk with HasData returns non-null. A
		/// remote object counts only if it is a site holding config data, and any other type never
		/// counts.
		/// </summary>
		bool IPlugInReport.ContainsData(BasePWObject a_objPWObject)
		{
			if(a_objPWObject is PWObject)
			{
				return this.m_objDatabase.RecurseObjects(new RecurseObjectsHandler(HasData), (PWObject)a_objPWObject, null) != null;
			}
			else if(a_objPWObject is RemotePWObject)
			{
				return ((a_objPWObject.DataObjectType == ObjectType.Site) && ((RemotePWObject)a_objPWObject).ContainsData(DataTypes.Config));
			}	
			return false;
		}

		/// <summary>
		/// Returns the site that has a Config child, or null. For a virtual site, the main site
		/// named by its MainSite value is looked up under the same parent and checked instead; if
		/// no main site is found, the virtual site's own children are checked.
		/// </summary>
		private PWObject HasData(PWObject a_objPWObject, object a_objNotUsed, bool bPWObjectStart)
		{
			if(a_objPWObject.DataObjectType == ObjectType.Site)
			{
				if(a_objPWObject.CustomValues.ContainsKey("VirtualSite") && ((bool)a_objPWObject.CustomValues["VirtualSite"]))
				{
					PWObject objMainSite = this.m_objDatabase.Manager.FindObject((string)a_objPWObject.CustomValues["MainSite"], ObjectType.Site, a_objPWObject.Parent as PWObject, false);
					if(objMainSite != null)
						a_objPWObject = objMainSite;
				}

				foreach(PWObject objPWObjectChild in a_objPWObject.Children)
				{
					if(objPWObjectChild.DataObjectType == ObjectType.Config)
					{
						return a_objPWObject;
					}
				}
			}
			return null;
		}
		private PWObject AddSite(PWObject a_objPWObject, object a_objReportInfo, bool bPWObjectStart)
		{
			if(a_objPWObject.DataObjectType == ObjectType.Site)
			{
				SiteConfigReport.ReportInfo objReportInfo = (SiteConfigReport.ReportInfo)a_objReportInfo;
				// A site without config data (null) adds nothing.
				LoggerConfig objLoggerConfig = m_objDatabase.GetConfigData(a_objPWObject, true);
				if(objLoggerConfig != null)
				{
					objReportInfo.Sites.Add(objLoggerConfig);
				}
			}
			// Always returns null; the results go only into the ReportInfo state.
			return null;
		}
		private void ReportData(ref PlugCmd objPlugCommand)
		{
			Cursor objCursorCur = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			ReportNativeArg objReportNativeArg = (ReportNativeArg)objPlugCommand.ArgIn;
			// A request in another format, or one with no ranges, only shows the wait cursor and
			// restores it.
			if(objReportNativeArg.FileSelectInfoFormat == "SiteConfig" && objReportNativeArg.Ranges.Count > 0)
			{
				SiteConfigReport.ReportInfo objReportInfo = new SiteConfigReport.ReportInfo();
				foreach(BasePWObject objPWObject in objReportNativeArg.Ranges)
				{
					// Local objects are walked with AddSite; any other entry is treated as a
					// remote object and its config data is added directly.
					if(objPWObject is PWObject)
						this.m_objDatabase.RecurseObjects(new RecurseObjectsHandler(AddSite), (PWObject)objPWObject, objReportInfo);
					else if(((RemotePWObject)objPWObject).ContainsData(DataTypes.Config))
						objReportInfo.Sites.Add(((RemotePWObject)objPWObject).Data(DataTypes.Config));
				}

				// If no configurations are found, a single message box appears instead of any
				// forms.
				if(objReportInfo.Sites.Count > 0)
				{
					foreach(LoggerConfig objLoggerConfig in objReportInfo.Sites)
					{
						// Create a report form for each site configuration.
						((IPlugBI)this).Host.CreatePlugInForm(this, this.m_iReportCount++, objLoggerConfig,PlugInFormFlags.None);
					}
				}
				else
					ModelessMessageBox.Show(resourceManager.GetString("srNoDataFound"), "DalleRex");
			}

			Cursor.Current = objCursorCur;
		}
	}
}
