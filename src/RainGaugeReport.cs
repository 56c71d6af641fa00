/*
 * Turns a host "reportdata" command for the rain gauge format into report windows. It walks each
 * selected object, keeps loggers whose raw recorded event data has entries and overlaps the
 * selected date span, and opens one form per distinct change-of-state channel. Local objects are
 * walked with AddEvents as the visitor, while remote objects are scanned channel by channel from
 * their own event data. Host must be set before Init, because Init reads the database from it, and
 * ContainsData and the local path both use that database. m_iReportCount gives every new form its
 * id and lets ReportData tell whether any form was opened.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using Valmebex.Utilities;

using DalleRex;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using DalleRex.CommonLib;


namespace DalleRex.Reporting
{
	public class RainGaugeReport : IPlugBI, IPlugInReport
	{
		/// <summary>
		/// Carries one object, its event data and a single channel from AddEvents to the form built
		/// in CreateForm.
		/// </summary>
		public class ReportInfo : BaseReportInfo
		{
			public readonly EventData EventData;
			public readonly string Channel = "";

			public ReportInfo(BasePWObject objPWObject, EventData objEventData, string a_strChannel)
			{
				PWObj = objPWObject;
				EventData = objEventData;
				Channel = a_strChannel;
			}
		}

		private static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", 
			Assembly.GetExecutingAssembly());

		/// <summary>
		/// Used as the form id passed to CreatePlugInForm; this code only increments it, so ids
		/// stay distinct across successive reports.
		/// </summary>
		private int m_iReportCount;
		private DataBase m_objDatabase;
		private IHostBI m_objHost;

		public RainGaugeReport() 
		{
		}
		#region IPlugBI
		string IPlugBI.PlugID { get { return "RainGaugeReport"; } }
		string IPlugBI.Name { get { return "Rain Gauge Report Format"; } }
		string IPlugBI.Version { get { return "1.0.0.0"; } }

		IHostBI IPlugBI.Host 
		{ 
			get { return m_objHost; }
			set { m_objHost = value; }
		}

		/// <summary>
		/// Only "reportdata" is handled; any other command returns false.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd objPlugCommand)
		{
			bool bRC = false;
			switch (objPlugCommand.Cmd)
			{
				case "reportdata":
					ReportData(ref objPlugCommand);
					bRC = true;
					break;
			}
			return bRC;
		}

		bool IPlugBI.Support(string strAction)
		{
			return false;
		}

		void IPlugBI.Init()
		{
			// The cast uses as, so the field is null when the host's database is not a DataBase.
			m_objDatabase = m_objHost.GetAppInfo().Database as DataBase;
		}

		void IPlugBI.Term()
		{
		}

		/// <summary>
		/// A negative id or data that is not a ReportInfo yields null, so no form is opened.
		/// </summary>
		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm objPlugInForm = null;
			if (iPlugInFormID >= 0)
			{
				ReportInfo objReportInfo = objData as ReportInfo;
				if (objReportInfo != null)
				{
					objPlugInForm = new RainGaugeReportForm(objReportInfo.SiteName, this, objReportInfo);
				}
			}
			return objPlugInForm;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		PWStatusBarPanel[] IPlugBI.StatusBarPanels { get { return null; } }
		PWToolBar[] IPlugBI.ToolBars { get { return null; } }
		PWMenuItem[] IPlugBI.MenuItems { get { return null; } }
		PWContextMenuItem[] IPlugBI.ContextMenuItems( string a_strLoggerName, PWObject objPWObject ) { return null; }
		PWTabPage[] IPlugBI.PropertyPages { get { return null; } }
		#endregion IPlugBI

		#region IPlugInReport
		private enum FormID
		{
			RainGaugeReport,
		}

		string IPlugInReport.FormatID { get { return "RainGauge"; } }
		string IPlugInReport.DisplayName { get { return resourceManager.GetString("srRainGaugeReport"); } }
		ObjectType IPlugInReport.DefaultTypes { get { return ObjectType.logger; } }

		/// <summary>
		/// For local objects, data is reported as present when the walk with HasData as visitor
		/// returns a non-null object; remote objects answer for event data themselves.
		/// </summary>
		bool IPlugInReport.ContainsData(BasePWObject a_objPWObject)
		{
			if (a_objPWObject is PWObject)
			{
				PWObject objChildPWObject = m_objDatabase.RecurseObjects(
					new RecurseObjectsHandler( HasData ), a_objPWObject as PWObject, null ) as PWObject;
				return objChildPWObject != null;
			}
			else if (a_objPWObject is RemotePWObject)
			{
				RemotePWObject rpw = a_objPWObject as RemotePWObject;
				return rpw.ContainsData(DataTypes.Event);
			}
			return false;
		}

		/// <summary>
		/// Returns the object only if it is a logger marked recorded_events_raw whose raw block for
		/// its Channel (empty when unset) has at least one entry. Unlike AddEvents, it ignores the
		/// selected date range.
		/// </summary>
		private PWObject HasData(PWObject a_objPWObject, object a_objNotUsed, bool bPWObjectStart)
		{
			PWObject objReturn = null;
			EventDataBlockTypes iEventDataType = a_objPWObject.CustomValues.ContainsKey("EventDataType") ?
				(EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"] : EventDataBlockTypes.none;
			if (iEventDataType == EventDataBlockTypes.recorded_events_raw &&
				a_objPWObject.DataObjectType == ObjectType.logger)
			{
				EventData objEventData = m_objDatabase.GetEventData(a_objPWObject, EventDataBlockTypes.recorded_events_raw);
				if (objEventData != null)
				{
					string strChannel = a_objPWObject.CustomValues.ContainsKey( "Channel" ) ?
						a_objPWObject.CustomValues["Channel"].ToString() : "";
					EventDataBlock block = objEventData.GetEventDataBlock(EventDataBlockTypes.recorded_events_raw, strChannel);
					if (block != null && block.EventDataEntries.Count > 0)
						objReturn = a_objPWObject;
				}
			}
			return objReturn;
		}

		/// <summary>
		/// Visitor for local walks; it always returns null, and its work is the side effect of
		/// opening forms.
		/// </summary>
		private PWObject AddEvents(PWObject a_objPWObject, object a_objNull)
		{
			if (a_objPWObject.DataObjectType == ObjectType.logger)
			{
				EventData objEventData = m_objDatabase.GetEventData(a_objPWObject, EventDataBlockTypes.recorded_events_raw);
				if (objEventData != null)
				{
					string strChannel = a_objPWObject.CustomValues.ContainsKey( "Channel" ) ?
						a_objPWObject.CustomValues["Channel"].ToString() : "";
					EventDataBlock block = objEventData.GetEventDataBlock(EventDataBlockTypes.recorded_events_raw, strChannel);
					if (block != null && block.EventDataEntries.Count > 0)
					{
						// Accepts the data when its span overlaps the selected range, also a
						// recording that starts before the range and ends after it.
						if (objEventData.StartDate <= a_objPWObject.SelectedDataEnd &&
							objEventData.EndDate >= a_objPWObject.SelectedDataStart)
						{
							// Gathers distinct change-of-state channel names compared through
							// ToUpper, keeping the first spelling seen. Example: entries on "R1",
							// "r1" and "R2" give two forms, for "R1" and "R2".
							bool bFound = false;
							ArrayList aryChannels = new ArrayList();
							foreach (EventEntry entry in block.EventDataEntries)
							{
								if (entry.EventType == EventType.ChangeOfStateEvent)
								{
									string strEntryChannel = (entry as ChangeOfStateEventEntry).Channel;
									foreach (object objChannel in aryChannels)
									{
										if (((string)objChannel).ToUpper() == strEntryChannel.ToUpper())
										{
											bFound = true;
											break;
										}
									}
									if (!bFound)
										aryChannels.Add(strEntryChannel);
									// Reset so the next entry starts unmatched; without it, one
									// match would block every later new channel.
									bFound = false;
								}
							}
							if (aryChannels.Count > 0)
							{
								foreach (string strReportChannel in aryChannels)
								{
									// One form per channel, each taking the next counter value as
									// its id.
									ReportInfo objReportInfo = new ReportInfo(a_objPWObject, objEventData, strReportChannel);
									objReportInfo.SetSiteName(a_objPWObject, m_objDatabase);
									m_objHost.CreatePlugInForm(this, m_iReportCount++, objReportInfo, 
										PlugInFormFlags.None);
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Remote path: unlike the local one, it visits every channel of the event data, but
		/// collects names into a single list across all blocks, so a channel seen in several blocks
		/// still gets only one form.
		/// </summary>
		private void AddEvents(RemotePWObject rpw)
		{
			EventData objEventData = rpw.Data(DataTypes.Event) as EventData;
			if (objEventData == null)
				return;
			ArrayList aryChannels = new ArrayList();
			foreach (string strChannel in objEventData.Channels)
			{
				EventDataBlock block = objEventData.GetEventDataBlock(EventDataBlockTypes.recorded_events_raw, strChannel);
				if (block != null && block.EventDataEntries.Count > 0)
				{
					// The date test uses the whole event data's span, not the block's, so it gives
					// the same answer for every block.
					if (objEventData.StartDate <= rpw.SelectedDataEnd &&
						objEventData.EndDate >= rpw.SelectedDataStart)
					{
						bool bFound = false;
						foreach (EventEntry entry in block.EventDataEntries)
						{
							if (entry.EventType == EventType.ChangeOfStateEvent)
							{
								string strEntryChannel = (entry as ChangeOfStateEventEntry).Channel;
								foreach (object objChannel in aryChannels)
								{
									if (((string)objChannel).ToUpper() == strEntryChannel.ToUpper())
									{
										bFound = true;
										break;
									}
								}
								if (!bFound)
									aryChannels.Add(strEntryChannel);
								bFound = false;
							}
						}
					}
				}
			}
			if (aryChannels.Count > 0)
			{
				foreach (string strChannel in aryChannels)
				{
					ReportInfo objReportInfo = new ReportInfo(rpw, objEventData, strChannel);
					// No database is passed for remote objects.
					objReportInfo.SetSiteName(rpw, null);
					m_objHost.CreatePlugInForm(this, m_iReportCount++, objReportInfo, 
						PlugInFormFlags.None);
				}
			}
		}

		private  void ReportData(ref PlugCmd objPlugCommand)
		{
			// The previous cursor is kept so it can be restored after the wait cursor.
			Cursor objCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			ReportNativeArg objReportArgIn = (ReportNativeArg)objPlugCommand.ArgIn;
			// Only the "RainGauge" format with at least one range is handled; otherwise only the
			// cursor is restored.
			if (objReportArgIn.FileSelectInfoFormat == "RainGauge" && objReportArgIn.Ranges.Count > 0)
			{
				// If the counter is unchanged after all ranges, no form was opened and the "no
				// data" message is shown.
				int iSavedReportCount = m_iReportCount;
				foreach (BasePWObject pwb in objReportArgIn.Ranges)
				{
					// Local objects refresh their children's selected dates before the walk, since
					// AddEvents compares against each logger's SelectedDataStart and
					// SelectedDataEnd.
					if (pwb is PWObject)
					{
						(pwb as PWObject).UpdateSelectedChildDates();
						(pwb as PWObject).RecurseObjects(
							new PWObject.RecurseObjectsHandler( AddEvents ), null );
					}
					else if (pwb is RemotePWObject)
					{
						AddEvents(pwb as RemotePWObject);
					}
				}
				if (m_iReportCount == iSavedReportCount)
				{
					ModelessMessageBox.Show(
						resourceManager.GetString("srNoDataFound"), "DalleRex");
				}
			}
			Cursor.Current = objCursor;
		}
		#endregion IPlugInReport
	}
}
