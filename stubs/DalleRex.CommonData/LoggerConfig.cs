// Stand-in for the host program's common data library (DalleRex.CommonData): a logger's stored
// configuration, as read from its setup file.
using System;
using System.Collections;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Extra rows of a configuration item: label/value pairs answered for one request string.
	/// </summary>
	public class CustomInfo
	{
		private readonly string m_strRequest;
		private readonly ArrayList m_arPairs = new ArrayList();

		public CustomInfo(string strRequest)
		{
			m_strRequest = strRequest;
		}

		public void Add(string strLabel, string strValue)
		{
			m_arPairs.Add(strLabel);
			m_arPairs.Add(strValue);
		}

		/// <summary>Fills the list with the pairs and returns true when the request is the one answered and there are pairs.</summary>
		public bool Get(string strRequest, ref ArrayList arValues)
		{
			if (strRequest != m_strRequest || m_arPairs.Count == 0)
			{
				return false;
			}
			arValues = new ArrayList(m_arPairs);
			return true;
		}
	}

	public class LoggerConfig
	{
		public string SiteName { get; set; } = "";
		public string SerialNumber { get; set; } = "";
		public string PhoneNumber { get; set; } = "";
		public string LoggerDescription { get; set; } = "";
		public string Notes { get; set; } = "";
		/// <summary>Path of the site's setup file.</summary>
		public string FileName { get; set; } = "";
		public ArrayList Channels { get; } = new ArrayList();
		/// <summary>Description label and value, then label/value pairs, for "getreportsitedetails".</summary>
		public CustomInfo LoggerInfo { get; } = new CustomInfo("getreportsitedetails");

		public bool GetCustomLoggerInfo(string strRequest, ref ArrayList arValues)
		{
			return LoggerInfo.Get(strRequest, ref arValues);
		}
	}

	public class ChannelConfig
	{
		public string FullDescription { get; set; } = "";
		public string LoggingFunctionDescription { get; set; } = "";
		public string SensorName { get; set; } = "";
		public ArrayList LoggingFunctions { get; } = new ArrayList();
		public CustomInfo ChannelInfo { get; } = new CustomInfo("getreportcontrols");

		public string GetFullDescription()
		{
			return FullDescription;
		}

		public bool GetCustomChannelInfo(string strRequest, ref ArrayList arValues)
		{
			return ChannelInfo.Get(strRequest, ref arValues);
		}
	}

	public class LoggingFunctionConfig
	{
		public TimeSpan DataInterval { get; set; }
		public ReadingsType ReadingsType { get; set; } = new ReadingsType(ReadingsTypeEnum.Logged);
		public ArrayList Events { get; } = new ArrayList();
		public CustomInfo FunctionInfo { get; } = new CustomInfo("getreportcontrols");

		public bool GetCustomLoggingFunctionInfo(string strRequest, ref ArrayList arValues)
		{
			return FunctionInfo.Get(strRequest, ref arValues);
		}
	}

	public class EventConfig
	{
		public string EventType { get; set; } = "";
		public double HighThreshold { get; set; }
		public double LowThreshold { get; set; }
		public double Deadband { get; set; }
		public bool Alarm { get; set; }
		public CustomInfo EventInfo { get; } = new CustomInfo("getreportcontrols");

		public bool GetCustomEventInfo(string strRequest, ref ArrayList arValues)
		{
			return EventInfo.Get(strRequest, ref arValues);
		}
	}
}
