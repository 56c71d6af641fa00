/*
 * Builds a logged-data report plug-in that, on the "reportdata" command, collects the logged data
 * of the selected objects into a ReportInfo and asks the host to open a report form for it. Local
 * PWObject ranges are walked by the database's RecurseObjects with InitLoggingFunction as
 * callback, while remote ranges hand over their LoggingFunction objects directly. Both paths feed
 * LoadLogData, which gathers the functions and widens the date span and reading interval. Init
 * must run after Host is set, because it takes the database from the host and ContainsData and
 * report building both use it.
 */
using System;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using Valmebex.Utilities;
using DalleRex.PlugIn;
using DalleRex.CommonLib;
using System.Resources;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;

namespace DalleRex.Reporting
{
	/// <summary>
	/// Report plug-in for logged data.
	/// </summary>
	public class LoggedDataReport : IPlugBI, IPlugInReport
	{

        /// <summary>
        /// Supplies the localized display name and the no-data message.
        /// </summary>
        private static ResourceManagerEx resourceManager = new ResourceManagerEx("DalleRex.Reporting.Language", Assembly.GetExecutingAssembly());
        public class ReportInfo : BaseReportInfo
        {
            /// <summary>
            /// Starts uninitialized; ReportData replaces it before any function is loaded.
            /// </summary>
            public ReadingInterval ReadingInterval = new ReadingInterval(ReadingIntervalEnum.UnInitialized);
            /// <summary>
            /// MinDate starts at the largest date and MaxDate at the smallest, so the first loaded
            /// function's start and end always replace them; with nothing loaded they stay
            /// inverted.
            /// </summary>
            public DateTime MinDate = DateTime.MaxValue;
            public DateTime MaxDate = DateTime.MinValue;
            /// <summary>
            /// Holds every LoggingFunction loaded for the report, in load order.
            /// </summary>
            public ArrayList LoggingFunctions = new ArrayList();
            public ArrayList Ranges = new ArrayList();
        }
        /// <summary>
        /// Passed to the host as the form ID and incremented after each report window is requested,
        /// so each report gets a new number.
        /// </summary>
        private int m_iReportCount = 0;
        private DataBase m_objDatabase;
        private IHostBI m_objHost = null;

        #region IPlugBI メンバ
        private enum FormID
        {
            LoggedDataReport = 0
        }

        string IPlugBI.PlugID
        {
            get { return "LoggedDataReport"; }
        }

        string IPlugBI.Name
        {
            get { return "Logged Data Report Format"; }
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
        /// Only "reportdata" is handled and returns true; any other command returns false without
        /// doing anything.
        /// </summary>
        bool IPlugBI.Exec(PlugCmd objPlugCommand)
        {
            bool bRetVal = false;

            switch (objPlugCommand.Cmd)
            {
                case "reportdata":
                    ReportData(ref objPlugCommand);
                    bRetVal = true;
                    break;
            }

            return bRetVal;
        }

        bool IPlugBI.Support(string strAction)
        {
            return false;
        }


        void IPlugBI.Init()
        {
            // The "as" cast leaves the field null if the host's database is not a DataBase, and
            // every later data lookup depends on it.
            m_objDatabase = m_objHost.GetAppInfo().Database as DataBase;
        }

        void IPlugBI.Term()
        {
        }

        IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
        {
            // A form is made only for a non-negative ID whose data is a ReportInfo; otherwise null
            // is returned to the host.
            IPlugInForm frm = null;

            // Make an instance for each form.
            if (iPlugInFormID >= 0 && objData is ReportInfo)
                frm = new LoggedDataReportForm(((ReportInfo)objData).SiteName, this, (ReportInfo)objData);

            return frm;
        }

        void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }

        PWStatusBarPanel[] IPlugBI.StatusBarPanels
        {
            get { return null; }
        }

        PWToolBar[] IPlugBI.ToolBars
        {
            get { return null; }
        }

        PWMenuItem[] IPlugBI.MenuItems
        {
            get { return null; }
        }

        PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject)
        {
            return null;
        }

        PWTabPage[] IPlugBI.PropertyPages
        {
            get { return null; }
        }

        #endregion

        #region IPlugInReport メンバ

        string IPlugInReport.FormatID
        {
            get { return "LoggedData"; }
        }

        string IPlugInReport.DisplayName
        {
            get { return resourceManager.GetString("srLoggedDataReport"); }
        }

        ObjectType IPlugInReport.DefaultTypes
        {
            get { return ObjectType.Function; }
        }

        bool IPlugInReport.ContainsData(BasePWObject a_objPWObject)
        {

            //Check if data exists in PWObject and RemotePWObject.

            if (a_objPWObject is PWObject)
            {
                // HasData returns the object only for functions, so a non-null result from
                // RecurseObjects is taken to mean a function was found under this object.
                return (m_objDatabase.RecurseObjects(new RecurseObjectsHandler(HasData), (PWObject)a_objPWObject, null) != null);
            }
            else if (a_objPWObject is RemotePWObject)
            {
                // Remote objects are asked only when they are a function or a folder; any other
                // type reports no data.
                if (a_objPWObject.DataObjectType == ObjectType.Function || a_objPWObject.DataObjectType == ObjectType.Folder)
                {
                    return ((RemotePWObject)a_objPWObject).ContainsData(DataTypes.Data);
                }
            }
            return false;
        }

        /// <summary>
        /// Callback for RecurseObjects that ignores its state and start flags and passes back just
        /// function objects.
        /// </summary>
        private PWObject HasData(PWObject a_objPWObject, object a_objNotUsed, bool bPWObjectStart)
        {
            if (a_objPWObject.DataObjectType != ObjectType.Function)
                return null;

            return a_objPWObject;
        }


        /// <summary>
        /// Always returns null, so its result never marks a match; its work is the side effect of
        /// loading each function's data into the ReportInfo carried in objState.
        /// </summary>
        private PWObject InitLoggingFunction(
            PWObject pw,
            object objState,
            bool bPWObjectStart)
        {
            ReportInfo objReportInfo = objState as ReportInfo;
            // Without a ReportInfo state there is nowhere to store data, so the object is skipped.
            if (objReportInfo == null)
                return null;

            if (pw.DataObjectType == ObjectType.Function)
            {
                LoggingFunction lf = null;

                // The function's own selected start and end are used as the date range for
                // widening the report span.
                lf = m_objDatabase.GetLoggedData(pw);
                LoadLogData(lf, objReportInfo,pw.SelectedDataStart, pw.SelectedDataEnd);
            }

            return null;
        }

        private void LoadLogData(LoggingFunction lf, ReportInfo repInfo, DateTime start, DateTime end)
        {
            // added for virutal function not have data.
            if (lf != null)
            {
                repInfo.LoggingFunctions.Add(lf);

                // Raises the interval to the coarsest data interval seen; the seconds value is
                // cast straight to the enum, so a 600-second interval over a shorter current span
                // yields the enum value 600.
                if (lf.DataInterval.TotalMilliseconds > repInfo.ReadingInterval.GetTimeSpan().TotalMilliseconds)
                    repInfo.ReadingInterval = (ReadingInterval)(ReadingIntervalEnum)(int)lf.DataInterval.TotalSeconds;

                // MinDate and MaxDate widen to the span of the selections of all functions loaded.
                repInfo.MinDate = start < repInfo.MinDate ? start : repInfo.MinDate;
                repInfo.MaxDate = end > repInfo.MaxDate ? end : repInfo.MaxDate;
            }
        }

        /// <summary>
        /// Returns the first loaded function whose SiteName equals the object's parent name,
        /// compared upper-cased so case is ignored, or null if none matches; the object must have a
        /// parent.
        /// </summary>
        private LoggingFunction FindLoggingFunction(BasePWObject a_objLoggingFunctionPWObject, ReportInfo objReportInfo)
        {
            LoggingFunction objRetVal = null;

            foreach (LoggingFunction objLoggingFunction in objReportInfo.LoggingFunctions)
            {
                if (objLoggingFunction.SiteName.ToUpper() == a_objLoggingFunctionPWObject.Parent.Name.ToUpper())
                {
                    objRetVal = objLoggingFunction;
                    break;
                }
            }

            return objRetVal;
        }

        #endregion

        //------------------------------------------------------------------------

        private void ReportData(ref PlugCmd objPlugCommand)
        {
            // The wait cursor is shown while data loads and put back in the finally block even if
            // loading throws.
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {

                // The cast throws if ArgIn is not a ReportNativeArg; any other format string
                // leaves the report unbuilt.
                ReportNativeArg arg = (ReportNativeArg)objPlugCommand.ArgIn;
                if (arg.FileSelectInfoFormat == "LoggedData")
                {
                    // An empty range list does nothing, not even the no-data message.
                    if (arg.Ranges.Count > 0)
                    {
                        ReportInfo objReportInfo = new ReportInfo();
                        objReportInfo.Ranges = arg.Ranges;

                        // The starting interval is the first entry of the list available for
                        // SumAll; LoadLogData may raise it and the loop after loading may lower
                        // it.
                        Array readingIntervalss = ReadingInterval.GetAvailableReadingIntervals(ReadingIntervalEnum.SumAll);
                        objReportInfo.ReadingInterval = new ReadingInterval((ReadingIntervalEnum)readingIntervalss.GetValue(0));
                        foreach (BasePWObject range in arg.Ranges)
                        {
                            if (range is PWObject)
                            {

                                // Each local range sets the site name in turn, so with several
                                // ranges the last one processed wins.
                                objReportInfo.SetSiteName((PWObject)range, m_objDatabase);
                                m_objDatabase.RecurseObjects(
                                                        new RecurseObjectsHandler(InitLoggingFunction),
                                                        (PWObject)range,
                                                        objReportInfo);

                            }
                            else if (range is RemotePWObject)
                            {
                                RemotePWObject rpw = (RemotePWObject)range;
                                ArrayList logFunctions = null;
                                if (rpw.DataObjectType == ObjectType.Function)
                                {
                                    if (rpw.Parent != null)
                                    {
                                        // A remote function takes its site name from its parent; a
                                        // parentless one keeps the earlier name.
                                        objReportInfo.SiteName = rpw.Parent.Name;
                                    }

                                    LoggingFunction lf = rpw.Data(DataTypes.Data) as LoggingFunction;
                                    if (lf != null)
                                    {
                                        logFunctions = new ArrayList();
                                        logFunctions.Add(lf);
                                    }
                                }
                                else if (rpw.DataObjectType == ObjectType.Folder)
                                {
                                    // A folder hands over its whole collection; a null collection
                                    // is skipped by the check below.
                                    logFunctions = rpw.DataCollection(DataTypes.Data);
                                }

                                if (logFunctions != null)
                                {
                                    foreach (LoggingFunction lf in logFunctions)
                                    {
                                        // Every function from a remote range shares that range's
                                        // selected start and end dates.
                                        LoadLogData(lf, objReportInfo, rpw.SelectedDataStart, rpw.SelectedDataEnd);
                                    }
                                }
                            }
                        }

                        // After loading, the interval drops to the finest data interval present:
                        // with functions at one and ten minutes, LoadLogData may raise it to ten
                        // minutes, then this loop lowers it to one minute.
                        foreach (LoggingFunction lf in objReportInfo.LoggingFunctions)
                        {
                            if (lf.DataInterval < objReportInfo.ReadingInterval.GetTimeSpan())
                            {
                                objReportInfo.ReadingInterval = new ReadingInterval(lf.DataInterval);
                            }
                        }

                        // The report opens only if at least one function was loaded; otherwise the
                        // user sees a modeless no-data message.
                        if (objReportInfo.LoggingFunctions.Count > 0)
                        {
                            ((IPlugBI)this).Host.CreatePlugInForm(this, m_iReportCount++, objReportInfo, PlugInFormFlags.ShowWindow);
                        }
                        else
                        {
                            ModelessMessageBox.Show(resourceManager.GetString("srNoDataFound"), "DalleRex");
                        }


                    }
                }

            }
            finally
            {
                // Restores whatever cursor was showing before the report began.
                Cursor.Current = oldCursor;
            }

        }


    }
}
