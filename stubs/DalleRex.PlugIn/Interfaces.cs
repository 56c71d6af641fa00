// Stand-in for the host program's plug-in library (DalleRex.PlugIn): the contracts between the
// host and its plug-ins.
using System.Collections;
using System.Drawing.Printing;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
	/// <summary>A plug-in as the host sees it.</summary>
	public interface IPlugBI
	{
		string PlugID { get; }
		string Name { get; }
		string Version { get; }
		IHostBI Host { get; set; }
		bool Support(string a_strAction);
		void Init();
		void Term();
		IPlugInForm CreateForm(int iPlugInFormID, object objData);
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
		bool Exec(PlugCmd a_objPlugCommand);
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWMenuItem[] MenuItems { get; }
		PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject a_PWObject);
		PWTabPage[] PropertyPages { get; }
	}

	/// <summary>A report format offered in the Report window.</summary>
	public interface IPlugInReport
	{
		string FormatID { get; }
		string DisplayName { get; }
		ObjectType DefaultTypes { get; }
		bool ContainsData(BasePWObject a_objPWObject);
	}

	/// <summary>A form created by a plug-in and shown by the host.</summary>
	public interface IPlugInForm
	{
		IPlugBI SourcePlugIn { get; }
		bool CloseAfterCreate { get; }
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWTabPage[] PropertyPages { get; }
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
	}

	/// <summary>A plug-in form that the host's File > Print and Print Preview act on.</summary>
	public interface IPlugInFormPrinting
	{
		bool EnableFilePrint { get; }
		bool EnableFilePrintPreview { get; }
		void Print();
		void PrintPreview();
		PageSettings PrinterSettings { get; set; }
	}

	/// <summary>The host seen from a plug-in.</summary>
	public interface IHostBI
	{
		IPlugInForm GetPlugInForm(IPlugBI plugIn, int iFormID);
		IPlugInForm CreatePlugInForm(IPlugBI plugIn, int iFormID, object objData, PlugInFormFlags eFlags = PlugInFormFlags.None);
		IAppInfo GetAppInfo();
		bool Execute(PlugCmd cmd);
		bool ExecuteReturn(PlugCmd cmd, out ArrayList arResults);
	}

	/// <summary>What the host tells about itself.</summary>
	public interface IAppInfo
	{
		IDataBase Database { get; }
	}

	/// <summary>The host's database, as handed to plug-ins.</summary>
	public interface IDataBase
	{
	}

	[System.Flags]
	public enum PlugInFormFlags
	{
		None = 0,
		ShowWindow = 1,
		Maximized = 2
	}
}
