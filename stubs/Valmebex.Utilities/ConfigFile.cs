// Stand-in for the host program's utility library (Valmebex.Utilities): per-user settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace Valmebex.Utilities
{
	/// <summary>
	/// Settings by section and key, kept in the file "DalleRex/Reporting.ini" under the user's
	/// application data folder (the REPORTING_CONFIG environment variable names another file).
	/// Every call reads the file anew, so all instances see the same values.
	/// </summary>
	public class ConfigFile
	{
		private static string FilePath
		{
			get
			{
				string strPath = Environment.GetEnvironmentVariable("REPORTING_CONFIG");
				if (string.IsNullOrEmpty(strPath))
				{
					strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalleRex", "Reporting.ini");
				}
				return strPath;
			}
		}

		public string GetString(string strSection, string strKey, string strDefault)
		{
			string strValue;
			return Read().TryGetValue(strSection + "\n" + strKey, out strValue) ? strValue : strDefault;
		}

		public void SetString(string strSection, string strKey, string strValue)
		{
			SortedDictionary<string, string> dictValues = Read();
			dictValues[strSection + "\n" + strKey] = strValue;
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			using (StreamWriter objWriter = new StreamWriter(FilePath))
			{
				string strSectionWritten = null;
				foreach (KeyValuePair<string, string> objPair in dictValues)
				{
					string[] arParts = objPair.Key.Split('\n');
					if (arParts[0] != strSectionWritten)
					{
						objWriter.WriteLine("[{0}]", arParts[0]);
						strSectionWritten = arParts[0];
					}
					objWriter.WriteLine("{0}={1}", arParts[1], objPair.Value);
				}
			}
		}

		public bool GetBoolean(string strSection, string strKey, bool bDefault)
		{
			bool bValue;
			return bool.TryParse(GetString(strSection, strKey, null), out bValue) ? bValue : bDefault;
		}

		public void SetBoolean(string strSection, string strKey, bool bValue)
		{
			SetString(strSection, strKey, bValue.ToString());
		}

		private static SortedDictionary<string, string> Read()
		{
			SortedDictionary<string, string> dictValues = new SortedDictionary<string, string>(StringComparer.Ordinal);
			if (File.Exists(FilePath))
			{
				string strSection = "";
				foreach (string strLine in File.ReadAllLines(FilePath))
				{
					if (strLine.StartsWith("[") && strLine.EndsWith("]"))
					{
						strSection = strLine.Substring(1, strLine.Length - 2);
					}
					else if (strLine.Contains("="))
					{
						int iEquals = strLine.IndexOf('=');
						dictValues[strSection + "\n" + strLine.Substring(0, iEquals)] = strLine.Substring(iEquals + 1);
					}
				}
			}
			return dictValues;
		}
	}
}
