/*
 * Provides the overflow report plug-in. The host sets Host, then calls Init, which reads the
 * database from it, and sends "reportdata" through Exec. ReportData walks the selected objects,
 * and the AddEvents overloads build one ReportInfo per programmed channel with overflow event
 * data, asking the host for a maximized form for each. The host calls back CreateForm, which wraps
 * that ReportInfo in an OverflowReportForm. m_iReportCount gives each form its ID and shows
 * whether any form was made. The public static helpers split an event block into per-period logs:
 * create them, fill in start and end times, then place entries by those times.
 */
using System;
using System.Windows.Forms;
using DalleRex.PlugIn;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.CommonLib;

namespace DalleRex.Reporting
{
	public class OverflowReport : IPlugBI, IPlugInReport
	{
		private enum FormID
		{
			OverflowReport = 0,
		}

		/// <summary>
		/// Carries what one report form needs: the source object, its event data, and the channel
		/// key that picks the programmed-channel block.
		/// </summary>
		public class ReportInfo : BaseReportInfo
		{
			public readonly EventData			EventData;
			public readonly string				Channel = "";

			public ReportInfo(BasePWObject objPWObject,EventData objEventData,string a_strChannel)
			{
				PWObj			= objPWObject;
				EventData		= objEventData;
				Channel			= a_strChannel;
			}
		}

		/// <summary>
		/// This value only grows, so each form made by this instance gets a distinct ID, and
		/// ReportData compares it before and after a run.
		/// </summary>
		private int m_iReportCount;
		private DataBase m_objDatabase;
		private IHostBI m_objHost;

		private static Valmebex.Utilities.ResourceManagerEx resourceManager = new Valmebex.Utilities.ResourceManagerEx("DalleRex.Reporting.Language", System.Reflection.Assembly.GetExecutingAssembly());

		#region IPlugBI Implementation

		string IPlugBI.PlugID
		{
			get { return "OverflowReport"; }
		}

		string IPlugBI.Name
		{
			get { return "Overflow Report Format"; }
		}
        string IPlugBI.Version
        {   
			get { return "1.0.0.0"; }
		}


		IHostBI IPlugBI.Host
		{
			get { return m_objHost; }
			set { m_objHost = value; }
		}

		/// <summary>
		/// Only "reportdata" is handled and returns true; any other command does nothing and
		/// returns false.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd objPlugCommand)
		{
			bool bResult = false;

			switch(objPlugCommand.Cmd)
			{
				case "reportdata":
				{ReportData(ref objPlugCommand);bResult = true;}break;
			}

			return bResult;
		}

		bool IPlugBI.Support(string strAction)
		{
			return false;
		}

		void IPlugBI.Init()
		{
			// Host must be set first. If the host's database is of another type, the "as" cast
			// leaves this null.
			m_objDatabase = m_objHost.GetAppInfo().Database as DataBase;
		}

		void IPlugBI.Term()
		{
		}

		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID,object objData)
		{
			IPlugInForm objPlugInForm = null;

			// Any non-negative ID is accepted, but only a ReportInfo payload produces a form;
			// anything else returns null.
			if(iPlugInFormID >= 0)
			{
				ReportInfo objReportInfo = objData as ReportInfo;
				
				if (objReportInfo != null)
					objPlugInForm = new OverflowReportForm(objReportInfo.SiteName,this,objReportInfo);
			}

			return objPlugInForm;
		}

		void IPlugBI.ApplyProperties(object sender,PlugInPropertiesEventArgs e)
		{
		}

		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get {return null;}
		}

		PWToolBar[] IPlugBI.ToolBars
		{
			get {return null;}
		}

		PWMenuItem[] IPlugBI.MenuItems
		{
			get {return null;}
		}

		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject)
		{
			return null;
		}

		PWTabPage[] IPlugBI.PropertyPages
		{
			get { return null;  }
		}
		#endregion

		#region IPlugInReport Implementation

	
		string IPlugInReport.FormatID
		{
			get { return "Overflow"; }
		}

		string IPlugInReport.DisplayName
		{
			get { return resourceManager.GetString("srOverflowReport"); }
		}

		ObjectType IPlugInReport.DefaultTypes
		{
			get { return ObjectType.Channel; }
		}

		bool IPlugInReport.ContainsData(BasePWObject a_objPWObject)
		{
            // Local objects are checked against the database, remote objects report on their own
            // event data, and any other type counts as having no data.
            if (a_objPWObject is PWObject)
                return HasData((PWObject)a_objPWObject);
            else if (a_objPWObject is RemotePWObject)
                return ((RemotePWObject)a_objPWObject).ContainsData(DataTypes.Event);
            else
                return false;			
		}

		#endregion

		#region Implementation

		private bool HasData(PWObject a_objPWObject)
		{
			bool bResult = false;

			// Only event-log and channel objects are looked up. The object's "Channel" custom
			// value, or an empty key when it has none, must name a programmed-channel block with
			// at least one entry.
			if(a_objPWObject.DataObjectType == ObjectType.EventLog || a_objPWObject.DataObjectType == ObjectType.Channel)
			{
				EventData objEventData = m_objDatabase.GetEventData(a_objPWObject,EventDataBlockTypes.ChannelOverflow);
				
				if(objEventData != null && objEventData.EventDataBlocks.Count > 0)
				{
					string strChannelIndex = a_objPWObject.CustomValues.ContainsKey("Channel") ? a_objPWObject.CustomValues["Channel"].ToString() : "";
					EventDataBlock objEventDataBlock = objEventData.GetEventDataBlock(EventDataBlockTypes.LoggerProgrammedChannel,strChannelIndex);

					if(objEventData != null)
						if(objEventDataBlock != null && objEventDataBlock.EventDataEntries.Count > 0)
							bResult = true;
				}
			}
			
			return bResult;
		}

		/// <summary>
		/// Adds the events for the RemotePWObject that contains event data.  Called by
		///  ReportData()
		/// </summary>
		/// <param name="rpw"></param>
		private void AddEvents(RemotePWObject rpw)
		{
		// Remote objects supply their own event data instead of going through the database;
		// without it, nothing is added.
		EventData data = rpw.Data(DataTypes.Event) as EventData;

		if (data != null)
			{ 
			foreach (string strChannel in data.Channels)
				{
				// Channels without a programmed-channel block are skipped, and each remaining
				// channel gets its own form that shares the same event data.
				if (data.GetEventDataBlock(EventDataBlockTypes.LoggerProgrammedChannel, strChannel) == null) continue;
				ReportInfo info	= new ReportInfo(rpw, data, strChannel);
				info.SetSiteName(rpw, null);
				m_objHost.CreatePlugInForm(this, m_iReportCount++, info, PlugInFormFlags.Maximized);
				}
			}
		}

		/// <summary>
		/// Adds events for an a object that is not a RemotePWObject
		/// </summary>
		/// <param name="a_objPWObject"></param>
		private void AddEvents(PWObject a_objPWObject)
		{
			ReportInfo objReportInfo = null;
			// The overflow event data is fetched once and used by both branches below.
			EventData objEventData = m_objDatabase.GetEventData(a_objPWObject,EventDataBlockTypes.ChannelOverflow);

			if(a_objPWObject.DataObjectType == ObjectType.Channel)
			{
				// The EventDataType custom value is read and cast before the null and key checks,
				// so a channel object must carry it.
				if((EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"] == EventDataBlockTypes.LoggerProgrammedChannel && objEventData != null && a_objPWObject.CustomValues.ContainsKey("Channel"))
				{
                    objReportInfo = new ReportInfo(a_objPWObject, objEventData, a_objPWObject.CustomValues["Channel"].ToString());
					objReportInfo.SetSiteName(a_objPWObject, null);
					m_objHost.CreatePlugInForm(this,m_iReportCount++,objReportInfo,PlugInFormFlags.Maximized);
				}
			}
			else if(objEventData != null)
			{
				// A non-channel object without an event log gives no report. With one, each
				// programmed-channel block gives its own report.
				foreach(EventDataBlock objEventDataBlock in objEventData.EventDataBlocks)
				{
					if(objEventDataBlock.Type == EventDataBlockTypes.LoggerProgrammedChannel)
					{
						// Here the channel key comes from the block's own parameters, so each
						// programmed-channel block in the log gets a form.
						objReportInfo = new ReportInfo(a_objPWObject, objEventData, objEventDataBlock.ExtraParameters["Channel"]);
						objReportInfo.SetSiteName(a_objPWObject,null);
						m_objHost.CreatePlugInForm(this,m_iReportCount++,objReportInfo,PlugInFormFlags.Maximized);
					}
				}
			}
		}

		/// <summary>
		/// Routine for asking the host to create reports for each selected event log display it
		/// </summary>
		/// <param name="a_objPlugCommand"></param>
		private void ReportData(ref PlugCmd a_objPlugCommand)
		{
			Cursor saveCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// ArgIn must be a ReportNativeArg; other report formats and empty selections make no
			// report.
			ReportNativeArg objReportArg = (ReportNativeArg) a_objPlugCommand.ArgIn;

			if (objReportArg.FileSelectInfoFormat == "Overflow")
				{
				if(objReportArg.Ranges.Count > 0)
				{
					int iBegin = m_iReportCount;

					// Loop through each opbject selected and add them
					foreach (BasePWObject pwo in objReportArg.Ranges)
					{
					if(pwo is PWObject)
						AddEvents((PWObject)pwo);
					else if(pwo is RemotePWObject)
						AddEvents((RemotePWObject)pwo);
					}
					// If the count did not change during the loop, no selected object produced a
					// form, and the user is told that no data was found.
					if(m_iReportCount == iBegin)
						ModelessMessageBox.Show(resourceManager.GetString("srNoDataFound"),"DalleRex");
				}
				}

			// The cursor saved at the start is put back once all forms are requested.
			Cursor.Current = saveCursor;
		}
		#endregion

		#region Implementation

		/// <summary>
		/// Checks to see that the Event Log is within the selected time range.
		/// </summary>
		/// <param name="a_objEventData"></param>
		/// <param name="a_objPWObject"></param>
		/// <returns></returns>
		static public bool CheckStartEndTimes(EventData a_objEventData,PWObject a_objPWObject)
		{
			// Both range ends count as inside. A log that starts before the range and ends after
			// it matches neither test and returns false.
			return  (a_objEventData.StartDate >= a_objPWObject.SelectedDataStart && a_objEventData.StartDate <= a_objPWObject.SelectedDataEnd) ||
					(a_objEventData.EndDate >= a_objPWObject.SelectedDataStart && a_objEventData.EndDate <= a_objPWObject.SelectedDataEnd);
		}

		/// <summary>
		/// Creates the individual event log that is programmed between system state changes.
		/// </summary>
		/// <param name="a_objEventData"></param>
		/// <param name="a_objEventDataBlock"></param>
		/// <returns></returns>
		static public EventData []CreateEventDataObjects (EventData a_objEventData,EventDataBlock a_objEventDataBlock)
		{
			// The array has one log for each LoggerFullChannelNotLogging entry, one more when a
			// LoggerFullChannelLogging entry comes first, and never fewer than one.
			EventData [] objEventData  = new EventData[GetNumberOfLoggerProgrammedEvents(a_objEventDataBlock)];
			EventDataBlock objEventDataBlock = null;

			// Each copy takes the source's description, site and start date, plus a new block
			// carrying the source block's parameters. EndDate is left for
			// PopulateEventDataStartAndEndTimes to set.
			for(int i = 0;i < objEventData.Length;i ++)
			{
				objEventData[i] = new EventData();
				objEventData[i].FullDescription = a_objEventData.FullDescription;
				objEventData[i].SiteName = a_objEventData.SiteName;
				objEventData[i].StartDate = a_objEventData.StartDate;

				// The block is built as a programmed-channel block, and then its type is
				// overwritten with the source block's type.
				objEventDataBlock = new EventDataBlock(EventDataBlockTypes.LoggerProgrammedChannel);
				objEventDataBlock.AddParameters(a_objEventDataBlock.ExtraParameters);
				objEventDataBlock.Type = a_objEventDataBlock.Type;
				objEventData[i].SetEventDataBlock(objEventDataBlock);
				

			}
			return objEventData;
		}

		/// <summary>
		/// Determines the number of event logs that need to be created based onLoggerProgrammed labeled event.
		/// </summary>
		/// <param name="a_objEventDataBlock"></param>
		/// <returns></returns>
		static private int GetNumberOfLoggerProgrammedEvents(EventDataBlock a_objEventDataBlock)
		{
			int iCount = 0;

			// A NotLogging, Logging, NotLogging, Logging sequence counts 2. A Logging entry counts
			// only while the count is still zero, so Logging, NotLogging also counts 2. Each
			// SystemEvent entry must be a SystemEventEntry for the casts to work.
			foreach(EventEntry objEventEntry in a_objEventDataBlock.EventDataEntries)
				if(objEventEntry.EventType == EventType.SystemEvent && (((SystemEventEntry)objEventEntry).EventState == SystemEventState.LoggerFullChannelNotLogging || (iCount == 0 && ((SystemEventEntry)objEventEntry).EventState == SystemEventState.LoggerFullChannelLogging)))
					iCount++;
			if(iCount == 0) iCount++;
			return iCount;
		}

		/// <summary>
		/// Populates the start/end times for all the individual event logs for LoggerProgrammed events.
		/// </summary>
		/// <param name="a_objEventData"></param>
		/// <param name="a_objEventDataBlock"></param>
		static public void PopulateEventDataStartAndEndTimes(EventData [] a_objEventData, EventDataBlock a_objEventDataBlock)
		{
			int iEventDataIndex = 0;
			bool bChannelStopped = false;

			// A NotLogging entry sets the current log's start, a Logging entry sets its end, and
			// the next NotLogging after an end moves on to the next log. So NotLogging t1, Logging
			// t2, NotLogging t3, Logging t4 gives logs t1 to t2 and t3 to t4. With Logging first,
			// log 0 keeps the start copied from the source.
			foreach(EventEntry objEventEntry in a_objEventDataBlock.EventDataEntries)
				if(objEventEntry.EventType == EventType.SystemEvent)
				{
					if(((SystemEventEntry)objEventEntry).EventState == SystemEventState.LoggerFullChannelNotLogging)
					{
						if(bChannelStopped){bChannelStopped = false;iEventDataIndex++;}
						a_objEventData[iEventDataIndex].StartDate = objEventEntry.EventTime;
					}
					else if(((SystemEventEntry)objEventEntry).EventState == SystemEventState.LoggerFullChannelLogging)
					{
						a_objEventData[iEventDataIndex].EndDate = objEventEntry.EventTime;
						bChannelStopped = true;
					}
				}
		}

		/// <summary>
		/// Goes through all the event log entries and populates each individual event log
		/// </summary>
		/// <param name="a_objEventData"></param>
		/// <param name="a_objEventDataBlock"></param>
		static public void PopulateEventDataEntries(EventData [] a_objEventData,EventDataBlock a_objEventDataBlock)
		{
			int iEventDataIndex = 0;

			foreach(EventEntry objEventEntry in a_objEventDataBlock.EventDataEntries)
			{
				// Each entry is tested against every log, inclusive at both ends, and added to
				// that log's first block. An entry whose time equals one log's end and the next
				// log's start therefore goes into both.
				iEventDataIndex = 0;
				while(iEventDataIndex < a_objEventData.Length)
				{
					if(objEventEntry.EventTime >= a_objEventData[iEventDataIndex].StartDate &&
						objEventEntry.EventTime <= a_objEventData[iEventDataIndex].EndDate)
					{
						((EventDataBlock)a_objEventData[iEventDataIndex].EventDataBlocks[0]).EventDataEntries.Add(objEventEntry);
					}
					iEventDataIndex++;
				}
			}
		}

		#endregion
	}
}
