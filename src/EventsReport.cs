/*
 * Report plug-in for event data. The host assigns Host and calls Init, which takes the database
 * from the host's app info, and later routes a "reportdata" command through Exec to ReportData.
 * ReportData goes through each selected range and collects event data into a ReportInfo, either by
 * walking local objects with AddEvent or by reading remote objects directly. If anything was
 * collected, the host is asked to open a form, which CreateForm builds from that ReportInfo;
 * otherwise a no-data message appears.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Reflection;

using DBL = DalleRex.DataBaseLibrary;

using Valmebex.Utilities;

using DalleRex.CommonData;
using DalleRex.CommonLib;

namespace DalleRex.Reporting
{
	public class EventsReport : DalleRex.PlugIn.IPlugBI,DalleRex.PlugIn.IPlugInReport
	{
		/// <summary>
		/// Incremented for each report form requested; its value goes to the host as the form ID,
		/// starting at 0.
		/// </summary>
		private int m_iReportCount;
		private DBL.DataBase m_objDatabase;
		private DalleRex.PlugIn.IHostBI m_objHost;

		#region IPlugBI Members
		string DalleRex.PlugIn.IPlugBI.PlugID
		{
			get	{ return "EventReport"; }
		}

		string DalleRex.PlugIn.IPlugBI.Name
		{
			get	{ return "Event Report Format"; }
		}

		string DalleRex.PlugIn.IPlugBI.Version
		{
			get	{ return "1.0.0.0"; }
		}

		DalleRex.PlugIn.IHostBI DalleRex.PlugIn.IPlugBI.Host
		{
			get	{ return this.m_objHost; }
			set	{ this.m_objHost = value; }
		}

		/// <summary>
		/// Returns true only for the "reportdata" command; every other command is reported as
		/// unhandled.
		/// </summary>
		bool DalleRex.PlugIn.IPlugBI.Exec(DalleRex.PlugIn.PlugCmd objPlugCommand)
		{
			bool bProc = false;
			switch(objPlugCommand.Cmd)
			{
				case "reportdata":
					this.ReportData(ref objPlugCommand);
					bProc = true;
					break;
			}
			return bProc;
		}

		bool DalleRex.PlugIn.IPlugBI.Support(string strAction)
		{
			return false;
		}	
	
		void DalleRex.PlugIn.IPlugBI.Init()
		{
			// Host must be set first; the as-cast leaves the database null if the host returns an
			// object of another type.
			this.m_objDatabase = this.m_objHost.GetAppInfo().Database as DBL.DataBase;
		}
	
		void DalleRex.PlugIn.IPlugBI.Term()
		{
		}	
		#endregion

		#region PlugIn Message Processing
		enum FormID {EventsReport};
		DalleRex.PlugIn.IPlugInForm DalleRex.PlugIn.IPlugBI.CreateForm(int iPlugInFormID,object objData)
		{
			DalleRex.PlugIn.IPlugInForm objNewForm = null;
			// Any non-negative ID is accepted, which covers every m_iReportCount value; if the
			// data is null or not a ReportInfo, no form is made.
			if(iPlugInFormID >= 0)
			{
				ReportInfo objReportInfo = objData as ReportInfo;
				if(objReportInfo != null)
					objNewForm = new EventsReportForm(objReportInfo.SiteName, this,objReportInfo);
			}

			return objNewForm;
		}
	
		void DalleRex.PlugIn.IPlugBI.ApplyProperties(object sender,DalleRex.PlugIn.PlugInPropertiesEventArgs e)
		{
		}

		DalleRex.PlugIn.PWStatusBarPanel[] DalleRex.PlugIn.IPlugBI.StatusBarPanels
		{
			get	{ return null; }
		}

		DalleRex.PlugIn.PWToolBar[] DalleRex.PlugIn.IPlugBI.ToolBars
		{
			get	{ return null; }
		}

		DalleRex.PlugIn.PWMenuItem[] DalleRex.PlugIn.IPlugBI.MenuItems
		{
			get	{ return null; }
		}

		DalleRex.PlugIn.PWContextMenuItem[] DalleRex.PlugIn.IPlugBI.ContextMenuItems(string a_strLoggerName,DalleRex.CommonData.PWObject objPWObject)
		{
			return null;
		}

		DalleRex.PlugIn.PWTabPage[] DalleRex.PlugIn.IPlugBI.PropertyPages
		{
			get	{ return null; }
		}
		#endregion

		#region IPlugInReport Members
		string DalleRex.PlugIn.IPlugInReport.FormatID
		{
			get { return "Events"; }
		}
		
		string DalleRex.PlugIn.IPlugInReport.DisplayName
		{
			get { return resMan.GetString("srEventReport"); }
		}
		
		ObjectType DalleRex.PlugIn.IPlugInReport.DefaultTypes
		{
			get { return ObjectType.Channel; }
		}

		bool DalleRex.PlugIn.IPlugInReport.ContainsData(BasePWObject a_objPWObject)
		{
			// For local objects, a non-null result from the walk means HasData found a channel
			// with event data. Remote objects answer for themselves, but only when they are sites
			// or channels; every other case reports no data.
			if(a_objPWObject is PWObject)
				return this.m_objDatabase.RecurseObjects(new DBL.RecurseObjectsHandler(this.HasData),(PWObject)a_objPWObject,null) != null;
			else if(a_objPWObject is RemotePWObject)
				if(a_objPWObject.DataObjectType == ObjectType.Site || a_objPWObject.DataObjectType == ObjectType.Channel)
					return ((RemotePWObject)a_objPWObject).ContainsData(DataTypes.Event);
				
			return false;
		}
		#endregion

        private static Valmebex.Utilities.ResourceManagerEx resMan = new Valmebex.Utilities.ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());

		private PWObject HasData(PWObject a_objPWObject,object a_objNotUsed,bool bPWObjectStart)
		{
			// Returns the channel itself as a found marker, or null for non-channels and for
			// channels without event data.
			if(a_objPWObject.DataObjectType == ObjectType.Channel)
				return this.m_objDatabase.GetEventData(a_objPWObject,EventDataBlockTypes.none) != null ? a_objPWObject : null;
			else
				return null;
		}

		private PWObject AddEvent(PWObject a_objPWObject,object a_objReportInfo,bool bPWObjectStart)
		{
			if(a_objPWObject.DataObjectType == ObjectType.Channel)
			{
				ReportInfo objReportInfo = (ReportInfo)a_objReportInfo;
				// The block type to load comes from the channel's EventDataType custom value.
				EventData objEventData = m_objDatabase.GetEventData(a_objPWObject,(EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"]);
				if(objEventData != null && !objEventData.IsEmpty)
				{
					// Overlap test: the selected span and the data span must share at least one
					// instant, e.g. a selection of days 1–5 passes against data for days 4–9 but
					// fails against days 6–9.
					if(a_objPWObject.SelectedDataStart <= objEventData.EndDate && 
						a_objPWObject.SelectedDataEnd >= objEventData.StartDate)
					{
						for(int iLoop=0;iLoop<objEventData.EventDataBlocks.Count;iLoop++)
						{
							EventDataBlock objEventDataBlock = (EventDataBlock)objEventData.EventDataBlocks[iLoop];
							if(objEventDataBlock != null)
							{
								string strEventChannel = objEventDataBlock.ExtraParameters.ContainsKey("Channel") ? objEventDataBlock.ExtraParameters["Channel"] : "";
								// Non-Event blocks tagged with a channel are dropped unless the
								// object's name ends with that channel, ignoring case, so a name
								// ending in "Flow" keeps a block tagged "flow". The decrement
								// makes the loop recheck the index the next block has shifted
								// into.
								if(objEventDataBlock.Type != EventDataBlockTypes.Event && strEventChannel != "" && !a_objPWObject.Name.ToLower().EndsWith(strEventChannel.ToLower()))
									objEventData.EventDataBlocks.RemoveAt(iLoop--);
							}
						}

						// Records the selected range, not the data's own range, as the span to
						// report.
						objReportInfo.Events.Add(new EventInfo(objEventData,a_objPWObject.SelectedDataStart,a_objPWObject.SelectedDataEnd));
					}
				}
			}
		
			// Always returns null; results go into the ReportInfo passed as the second argument.
			return null;
		}


		private void ReportData(ref DalleRex.PlugIn.PlugCmd objPlugCommand)
		{
			Cursor objOldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			// Work happens only for the Events format with at least one range; otherwise only the
			// cursor changes and is restored.
			ReportNativeArg objReportArg = (ReportNativeArg)objPlugCommand.ArgIn;
		
			if(objReportArg.FileSelectInfoFormat == "Events" && objReportArg.Ranges.Count > 0)
			{
				ReportInfo objReportInfo = new ReportInfo();
				objReportInfo.Ranges = objReportArg.Ranges;

				foreach(BasePWObject objBasePWObject in objReportArg.Ranges)
					if(objBasePWObject is PWObject)
					{
						// Local objects pass the database for the site-name lookup, while remote
						// ones pass null.
						objReportInfo.SetSiteName(objBasePWObject,this.m_objDatabase);
						m_objDatabase.RecurseObjects(new DBL.RecurseObjectsHandler(this.AddEvent),(PWObject)objBasePWObject,objReportInfo);
					}
					else if(objBasePWObject is RemotePWObject)
					{
						objReportInfo.SetSiteName(objBasePWObject,null);
						// Remote data is added whole using its own start and end dates, and
						// AddEvents ignores null data.
						objReportInfo.AddEvents((((RemotePWObject)objBasePWObject).Data(DataTypes.Event) as EventData));
					}
		
				if(objReportInfo.Events.Count > 0)
					((DalleRex.PlugIn.IPlugBI)this).Host.CreatePlugInForm(this,m_iReportCount++,objReportInfo,DalleRex.PlugIn.PlugInFormFlags.None);
				else
					CommonLib.ModelessMessageBox.Show(resMan.GetString("srNoDataFound"),"DalleRex");
			}

			Cursor.Current = objOldCursor;
		}

		/// <summary>
		/// Carries the selected ranges and the EventInfo entries gathered for one report to the
		/// form.
		/// </summary>
		public class ReportInfo : BaseReportInfo
		{
			public ArrayList Ranges = new ArrayList();
			public ArrayList Events = new ArrayList();

			internal void AddEvents(EventData a_objEventData)
			{
				if(a_objEventData == null)
					return;

				this.Events.Add(new EventInfo(a_objEventData,a_objEventData.StartDate,a_objEventData.EndDate));
			}
		}

		/// <summary>
		/// Immutable pairing of event data with the time span to report on.
		/// </summary>
		public class EventInfo
		{
			public readonly EventData EventData;
			public readonly System.DateTime StartDate;
			public readonly System.DateTime EndDate;

			public EventInfo(EventData objEventData,System.DateTime dtStart,System.DateTime dtEnd)
			{
				this.EventData = objEventData;
				this.StartDate = dtStart;
				this.EndDate = dtEnd;
			}
		}
	}
}
