/*
 * Builds pump reports as a host plug-in. Init takes the database from the host, then Exec with
 * "reportdata" runs ReportData, which walks the request's objects and asks the host for one report
 * form per channel chosen from each object's event data. For each form the host calls back into
 * CreateForm with the form ID and a ReportInfo, and that builds a PumpReportForm. ContainsData
 * lets the host ask whether an object has pump data. State shared across calls is the database,
 * which Init must set before local objects are checked, and the running form counter.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.Text;
using System.Reflection;


using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.CommonLib;
using DalleRex.PlugIn;
using Valmebex.Utilities;


#endregion

namespace DalleRex.Reporting
{
	/// <summary>
	/// Carries the site name and the object that a report form shows.
	/// </summary>
	public abstract class BaseReportInfo
	{
		string m_SiteName = "";
		/// <summary>
		/// With a database, appends the associated site's name after a CRLF when a name is already
		/// set, so repeated calls build a multi-line list. Without one, it replaces the name with
		/// the parent's name. Calls in this class pass null, so they take the parent-name branch.
		/// </summary>
		public void SetSiteName(BasePWObject pwChild, DataBase db)
		{
			if(db != null)
			{
				BasePWObject pwSite = DataBase.GetAssociatedSite((PWObject) pwChild);
				if(pwSite != null)
				{
					if(m_SiteName.Length > 0)
						m_SiteName += "\r\n";
					m_SiteName += pwSite.Name;
				}
			}
			else
			{
				// With no parent the site name keeps its current value, "" for a new instance.
				if(pwChild.Parent != null)
					SiteName = pwChild.Parent.Name;
			}
		}

		public string SiteName
		{
			get{return m_SiteName;}
			set{m_SiteName = value;}
		}

		BasePWObject m_PWObject;
		public BasePWObject PWObj
		{
			get{return m_PWObject;}
			set{m_PWObject = value;}
		}
	}

	public class PumpReport : IPlugBI, IPlugInReport
	{
		private static ResourceManagerEx resourceManager = new Valmebex.Utilities.ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());
		public class ReportInfo : BaseReportInfo
		{
			/// <summary>
			/// Several ReportInfo instances for one object can hold the same EventData, each with
			/// its own Channel.
			/// </summary>
			public readonly EventData EventData;
			public readonly string Channel = "";
			public ReportInfo(BasePWObject pw, EventData objEventData, string a_strChannel)
			{
				EventData = objEventData;
				Channel = a_strChannel;
				PWObj = pw;
			}
		}

		/// <summary>
		/// Form ID handed to the host; incremented per form and never reset, so IDs keep rising
		/// across requests.
		/// </summary>
		int m_iReportCount = 0;
		DataBase m_objDatabase;

		#region IPlugBI 成員

		private IHostBI m_objHost;

		string IPlugBI.PlugID
		{
			get
			{
				return "PumpReport";
			}
		}

		private enum FormID
		{
			PumpReport = 0,
		}
		string IPlugBI.Name
		{
			get
			{
				return "Pump Report Format";
			}
		}

		string IPlugBI.Version
		{
			get
			{
				return "1.0.0.0";
			}
		}

		IHostBI IPlugBI.Host
		{
			get
			{
				return this.m_objHost;
			}
			set
			{
				this.m_objHost = value;
			}
		}

		/// <summary>
		/// Only "reportdata" is handled, and it returns true even when no form is created; any
		/// other command returns false.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd objPlugCommand)
		{
			bool bRet = false;
			switch(objPlugCommand.Cmd)
			{
				case "reportdata":
					ReportData(ref objPlugCommand);
					bRet = true;
					break;
			}
			return bRet;
		}

		bool IPlugBI.Support(string strAction)
		{
			return false;
		}

		void IPlugBI.Init()
		{
			this.m_objDatabase = this.m_objHost.GetAppInfo().Database as DataBase;
		}

		void IPlugBI.Term()
		{
		}

		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, Object objData)
		{
			IPlugInForm objForm = null;

			// Negative IDs, or data that is not a ReportInfo, give a null form.
			if(iPlugInFormID >= 0)
			{
				ReportInfo ri = objData as ReportInfo;
				if(ri != null)
				{
					objForm = new PumpReportForm(ri.SiteName, this, ri);
				}
			}

			return objForm;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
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
				return null;
			}
		}

		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject)
		{
			return null;
		}

		PWTabPage[] IPlugBI.PropertyPages
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region IPlugInReport 成員

		string IPlugInReport.FormatID
		{
			get
			{
				return "Pump";
			}
		}

		string IPlugInReport.DisplayName
		{
			get
			{
				return PumpReport.resourceManager.GetString("srPumpReport");
			}
		}

		ObjectType IPlugInReport.DefaultTypes
		{
			get
			{
				return ObjectType.Channel;
			}
		}

		/// <summary>
		/// Local objects go through HasData, and remote ones need only event data. Any other object
		/// type returns false.
		/// </summary>
		bool IPlugInReport.ContainsData(BasePWObject a_objPWObject)
		{
			if(a_objPWObject is PWObject)
				return HasData((PWObject)a_objPWObject);
			else if(a_objPWObject is RemotePWObject && ((RemotePWObject)a_objPWObject).ContainsData(DataTypes.Event))
				return true;

			return false;
		}

		bool HasData(PWObject a_objPWObject)
		{
			bool bRet = false;
			// True only for Pump or Channel objects whose event data has blocks and whose pump
			// block has entries. The block is looked up by the "Channel" custom value, or by ""
			// when that value is absent.
			if(a_objPWObject.DataObjectType == ObjectType.Pump || a_objPWObject.DataObjectType == ObjectType.Channel)
			{
				EventData objEventData = this.m_objDatabase.GetEventData(a_objPWObject, EventDataBlockTypes.Event);
				if(objEventData != null && objEventData.EventDataBlocks.Count > 0)
				{
					string strChannel = a_objPWObject.CustomValues.ContainsKey("Channel") ? a_objPWObject.CustomValues["Channel"].ToString() : "";
					EventDataBlock objEventDataBlock = objEventData.GetEventDataBlock(EventDataBlockTypes.Pump, strChannel);

					if(objEventData != null && objEventDataBlock != null && objEventDataBlock.EventDataEntries.Count > 0)
						bRet = true;
				}
			}
			return bRet;
		}

		void AddEvents(RemotePWObject rpw)
		{
			EventData objEventData = rpw.Data(DataTypes.Event) as EventData;
			if(objEventData != null)
			{
				// A remote object gets one report window per channel listed in its event data that
				// has a pump block, all sharing the same EventData.
				foreach(string strChannel in objEventData.Channels)
				{
					// Channels without a pump block are skipped, so they get no form.
					if(objEventData.GetEventDataBlock(EventDataBlockTypes.Pump, strChannel) == null) continue;
					ReportInfo ri = new ReportInfo(rpw, objEventData, strChannel);
					ri.SetSiteName(rpw, null);
					((IPlugBI)this).Host.CreatePlugInForm(this, m_iReportCount++, ri);
				}
			}
		}

		void AddEvents(PWObject a_objPWObject)
		{
			EventData objEventData = m_objDatabase.GetEventData(a_objPWObject, EventDataBlockTypes.Event);
			ReportInfo ri = null;
			if(objEventData != null)
			{
				// A "Channel" custom value gives exactly one form without checking for a pump
				// block. Otherwise there is one form per pump block, named by its own "Channel"
				// parameter.
				if(a_objPWObject.CustomValues.ContainsKey("Channel"))
				{
					ri = new ReportInfo(a_objPWObject, objEventData, a_objPWObject.CustomValues["Channel"].ToString());
					ri.SetSiteName(a_objPWObject, null);
					((IPlugBI)this).Host.CreatePlugInForm(this, m_iReportCount++, ri);
				}
				else
				{
					foreach(EventDataBlock objEventDataBlock in objEventData.EventDataBlocks)
					{
						if(objEventDataBlock.Type == EventDataBlockTypes.Pump)
						{
							ri = new ReportInfo(a_objPWObject, objEventData, objEventDataBlock.ExtraParameters["Channel"]);
							ri.SetSiteName(a_objPWObject, null);
							((IPlugBI)this).Host.CreatePlugInForm(this, m_iReportCount++, ri);
						}
					}
				}
			}
			else
			{
				// No event data at all; no form is created for this object.
				ModelessMessageBox.Show(PumpReport.resourceManager.GetString("srNoDataFound"));
			}
		}

		void ReportData(ref PlugCmd objPlugCommand)
		{
			// Save cursor, and show the wait cursor while the reports are created
			Cursor crsBefore = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			ReportNativeArg ra = (ReportNativeArg)objPlugCommand.ArgIn;
			// Other formats or an empty range list create nothing. Non-local objects are cast as
			// remote.
			if(ra.FileSelectInfoFormat == "Pump" && ra.Ranges.Count > 0)
			{
				int iCount = m_iReportCount;
				foreach(BasePWObject pwObj in ra.Ranges)
				{
					if(pwObj is PWObject)
						AddEvents((PWObject) pwObj);
					else
						AddEvents((RemotePWObject) pwObj);
				}
				// Example: the counter is 3 before the loop and still 3 after it, so no object
				// produced a form and the no-data message is shown.
				if(m_iReportCount == iCount)
				{
					ModelessMessageBox.Show(PumpReport.resourceManager.GetString("srNoDataFound"), "DalleRex");
				}
			}
			// Restore cursor
			Cursor.Current = crsBefore;		
		}

		#endregion
	}
}
