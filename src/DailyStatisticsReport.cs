/*
 * Report plug-in that the host drives through IPlugBI. Init takes the database from the host. The
 * "reportdata" command runs ReportData, which takes the overall date range from the selected
 * objects and rejects any selection below site level. It then gathers logging functions through
 * database recursion for local objects and directly for remote ones. Functions are grouped into
 * one ChannelInfo per site and channel name, with one slot per readings type. If any channel
 * remains, the host is asked to create a form, and CreateForm builds a DailyStatisticsReportForm
 * from that ReportInfo.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

using DalleRex;
using DalleRex.DataBaseLibrary;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.PlugIn;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	public class DailyStatisticsReport : IPlugBI, IPlugInReport
	{
		#region Data Members

		/// <summary>
		/// Used as the ID of each report form and increased after every form is created, so IDs
		/// start at 0.
		/// </summary>
		private int m_iReportCount = 0;
		private DataBase m_objDatabase = null;
		private IHostBI m_objHost = null;

		#endregion

		#region IPlugBI Members

		string IPlugBI.PlugID
		{
			get { return "DailyStatisticsReport"; }
		}

		string IPlugBI.Name
		{
			get { return "Daily Statistics Report Format"; }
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
		/// Only the "reportdata" command is handled, and any other command returns false.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd objPlugCommand)
		{
			bool blnRetVal = false;
			switch(objPlugCommand.Cmd)
			{
				case "reportdata":
					ReportData(ref objPlugCommand);
					blnRetVal = true;
					break;
			}

			return blnRetVal;
		}

		bool IPlugBI.Support(string strAction)
		{
			return false;
		}

		void IPlugBI.Init()
		{
			// The host must be set before Init, and the database is null if the host's database is
			// not a DataBase.
			m_objDatabase = m_objHost.GetAppInfo().Database as DataBase;
		}

		void IPlugBI.Term()
		{
		}

		private static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());

		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm objPlugInForm = null;

			// Any ID of 0 or more creates a report form with objData cast to ReportInfo, and a
			// negative ID gives null.
			if (iPlugInFormID >= 0)
			{
				objPlugInForm = new DailyStatisticsReportForm(this, (ReportInfo) objData);
			}

			return objPlugInForm;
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

		string IPlugInReport.FormatID
		{
			get { return "DailyStatistics"; }
		}

		string IPlugInReport.DisplayName
		{
			get { return resourceManager.GetString("srDailyStatisticsReport"); }
		}

		ObjectType IPlugInReport.DefaultTypes
		{
			get { return ObjectType.Channel; }
		}

		/// <summary>
		/// A local object counts as having data when the recursion returns an object rather than
		/// null, and a remote object is asked directly.
		/// </summary>
		bool IPlugInReport.ContainsData(BasePWObject a_objPWObject)
		{
			if (a_objPWObject is PWObject)
			{
				return m_objDatabase.RecurseObjects(new RecurseObjectsHandler(HasData),
					(PWObject) a_objPWObject, null) != null;
			}
			else if (a_objPWObject is RemotePWObject)
			{
				return ((RemotePWObject) a_objPWObject).ContainsData(DataTypes.DataCol);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the node only when it is a site with at least one direct Channel child, and null
		/// for every other node.
		/// </summary>
		private PWObject HasData(PWObject a_objPWObject, object a_objNotUsed, bool bPWObjectStart)
		{
			bool blnHasDataCollection = false;

			if (a_objPWObject.DataObjectType == ObjectType.Site)
			{
				foreach (PWObject objChild in a_objPWObject.Children)
				{
					if (objChild.DataObjectType == ObjectType.Channel)
					{
						blnHasDataCollection = true;
					}
				}
			}

			if (blnHasDataCollection)
			{
				return a_objPWObject;
			}

			return null;
		}

		#endregion

		private void AddLoggingFunction(RemotePWObject rpw, ReportInfo repInfo)
		{
			foreach (LoggingFunction lf in rpw.DataCollection(DataTypes.LoggingFunctions))
			{
				AddLoggingFunction(lf, repInfo);
			}
		}
        

		/// <summary>
		/// Recursion callback that adds the logged data of each channel node and returns null for
		/// every node.
		/// </summary>
		private PWObject AddLoggingFunction(PWObject pw, object objRepInfo, bool bPWObjectStart)
		{
			if (pw.DataObjectType == ObjectType.Channel)
			{
				LoggingFunction lf = m_objDatabase.GetLoggedData(pw);

				if (lf != null)
				{
					AddLoggingFunction(lf, objRepInfo as ReportInfo);
				}
			}

			return null;
		}
        
		private void AddLoggingFunction(LoggingFunction lf, ReportInfo repInfo)
		{
			if (repInfo == null)
			{
				return;
			}
			
			// The function is kept only if its data range overlaps the report range, so a report
			// for 1 to 7 March takes data from 5 to 20 March.
			if (repInfo.StartDate <= lf.DataFinish && 
				repInfo.EndDate >= lf.DataStart)
			{
				ChannelInfo chInfoMatch = null;
				
				foreach (ChannelInfo chInfo in repInfo.Channels)
				{
					if (chInfo.DoesChannelMatch(lf))
					{
						chInfoMatch = chInfo;
						break;
					}
				}

				if (chInfoMatch == null)
				{
					chInfoMatch = new ChannelInfo(lf.SiteName, lf.Name);
					repInfo.Channels.Add(chInfoMatch);
				}

				// The slot index is the readings type's integer value, so a second function of the
				// same type for this channel replaces the first.
				chInfoMatch.LoggingFunctions[(int) (ReadingsTypeEnum) lf.ReadingsType] = lf;
			}
		}

		/// <summary>
		/// The start date begins at the latest possible date and the end date at the earliest, so
		/// the loop ends with the earliest selected start and the latest selected end.
		/// </summary>
		private void ReportData(ref PlugCmd objPlugCommand)
		{
			Cursor csPrevious = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			ReportNativeArg arg = (ReportNativeArg) objPlugCommand.ArgIn;
			ReportInfo repInfo = new ReportInfo();

			repInfo.Ranges = arg.Ranges;
			repInfo.StartDate = DateTime.MaxValue;
			repInfo.EndDate = DateTime.MinValue;

			bool blnAllValidTypes = true;

			foreach (BasePWObject objPW in arg.Ranges)
			{
				if (objPW.SelectedDataStart < repInfo.StartDate)
				{
					repInfo.StartDate = objPW.SelectedDataStart;
				}

				if (objPW.SelectedDataEnd > repInfo.EndDate)
				{
					repInfo.EndDate = objPW.SelectedDataEnd;
				}

				// Object types are compared by their integer values, and any type numbered above
				// Site rejects the whole selection.
				if ((int) objPW.DataObjectType > (int) ObjectType.Site)
				{
					blnAllValidTypes = false;
				}
			}

			if (blnAllValidTypes == true)
			{
				// When the format is not "DailyStatistics" or nothing is selected, no report and
				// no message are shown.
				if (arg.FileSelectInfoFormat == "DailyStatistics" &&
					arg.Ranges.Count > 0)
				{
					foreach (BasePWObject objPW in arg.Ranges)
					{
						if (objPW is PWObject)
						{
							m_objDatabase.RecurseObjects(new RecurseObjectsHandler(AddLoggingFunction),
								(PWObject) objPW, repInfo);
						}
						else
						{
							AddLoggingFunction((RemotePWObject) objPW, repInfo);
						}
					}

					// Removes items from the end backwards, so RemoveAt does not shift items that
					// have not been checked yet.
					for (int i = repInfo.Channels.Count-1; i >= 0; i--)
					{
						if ((repInfo.Channels[i] as ChannelInfo).LoggingFunctions == null)
						{
							repInfo.Channels.RemoveAt(i);
						}
					}

					if (repInfo.Channels.Count > 0)
					{
						m_objHost.CreatePlugInForm(this, m_iReportCount++, repInfo, PlugInFormFlags.None);
					}
					else
					{
						ModelessMessageBox.Show(resourceManager.GetString("srNoDataFound"),
							"DalleRex");
					}
				}
			}
			else
			{
				ModelessMessageBox.Show(resourceManager.GetString("srUnableToPerformDailyStatsReportOnLoggingFunctions"), resourceManager.GetString("srError"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			Cursor.Current = csPrevious;
		}

		/// <summary>
		/// Groups the logging functions of one site and channel name, with one slot for each
		/// ReadingsTypeEnum value.
		/// </summary>
		public class ChannelInfo
		{
			public LoggingFunction[] LoggingFunctions;
			public readonly string SiteName		= "";
			public readonly string ChannelDesc	= "";

			public ChannelInfo(string strSiteName, string strChannelDesc)
			{
				SiteName		= strSiteName;
				ChannelDesc		= strChannelDesc;

				Array loggingTypes = Enum.GetValues(typeof(ReadingsTypeEnum));
				// There is one slot per enum value, so indexing by the integer value of the enum
				// needs values that run from 0 with no gaps.
				LoggingFunctions = new LoggingFunction[loggingTypes.Length];
			}

			public bool DoesChannelMatch(LoggingFunction objLoggingFunction)
			{
				// Site and channel names are compared case-insensitively through ToUpper.
				return (objLoggingFunction.SiteName.ToUpper() == SiteName.ToUpper() && 
						objLoggingFunction.Name.ToUpper() == ChannelDesc.ToUpper());
			}
		}

		/// <summary>
		/// Carries the combined date range, the selected objects and the matched channels to the
		/// report form.
		/// </summary>
		public class ReportInfo : BaseReportInfo
		{
			public DateTime StartDate;
			public DateTime EndDate;
			public ArrayList Ranges = new ArrayList();
			public ArrayList Channels = new ArrayList();
		}

		private enum FormID
		{
			DailyStatisticsReport,
		}
	}
}
