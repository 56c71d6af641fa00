// Stand-in for the host program (the program a user starts): its entry point.
using System;
using System.IO;
using System.Windows.Forms;

namespace DalleRex.Host
{
	public static class Program
	{
		/// <summary>Host.exe [database.xml]; the default database is sample.xml beside the program.</summary>
		[STAThread]
		public static void Main(string[] args)
		{
			string strDataBase = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xml");
			Application.EnableVisualStyles();
			Application.Run(new MainForm(new PlugInHost(strDataBase)));
		}
	}
}
