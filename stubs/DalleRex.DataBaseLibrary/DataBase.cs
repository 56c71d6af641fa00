// Stand-in for the host program's database library (DalleRex.DataBaseLibrary): the object tree
// and its data, read from an XML database file (the README describes the format).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Globalization;
using System.IO;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.DataBaseLibrary
{
	public delegate PWObject RecurseObjectsHandler(PWObject objPWObject, object objState, bool bPWObjectStart);

	/// <summary>Finds objects of the tree by name and type.</summary>
	public class PWObjectManager
	{
		private readonly DataBase m_objDataBase;

		internal PWObjectManager(DataBase objDataBase)
		{
			m_objDataBase = objDataBase;
		}

		public PWObject FindObject(string strName, ObjectType eType, PWObject objParent, bool bUnused)
		{
			return m_objDataBase.FindObject(strName, eType, objParent, bUnused);
		}
	}

	/// <summary>
	/// The database: a tree of objects under a Database root, with the logging functions, event
	/// logs and logger configurations stored with them. Every read of data builds new objects
	/// from the file, so readers never share or change the stored data.
	/// </summary>
	public class DataBase : IDataBase
	{
		private readonly XmlDocument m_objDocument = new XmlDocument();
		private readonly Dictionary<BasePWObject, XmlElement> m_dictElements = new Dictionary<BasePWObject, XmlElement>();
		private readonly ConditionalWeakTable<EventData, XmlElement> m_cwtEventLogs = new ConditionalWeakTable<EventData, XmlElement>();

		public DataBase(string strFileName)
		{
			FileName = Path.GetFullPath(strFileName);
			m_objDocument.PreserveWhitespace = true;
			m_objDocument.Load(FileName);
			Root = (PWObject)LoadObject(m_objDocument.DocumentElement, null);
			Manager = new PWObjectManager(this);
		}

		public string FileName { get; }
		public PWObject Root { get; }
		public PWObjectManager Manager { get; }

		private BasePWObject LoadObject(XmlElement xmlObject, BasePWObject objParent)
		{
			ObjectType eType = xmlObject == m_objDocument.DocumentElement ? ObjectType.Database : (ObjectType)Enum.Parse(typeof(ObjectType), xmlObject.GetAttribute("type"));
			string strName = xmlObject.GetAttribute("name");
			BasePWObject objObject;
			if (xmlObject.GetAttribute("remote") == "true")
			{
				RemotePWObject objRemote = new RemotePWObject(strName, eType);
				objObject = objRemote;
				objParent?.AddChild(objObject);
				foreach (XmlElement xmlFunction in xmlObject.SelectNodes("function"))
				{
					objRemote.LoggingFunctions.Add(ReadFunction(xmlFunction, objObject));
				}
				XmlElement xmlEvents = (XmlElement)xmlObject.SelectSingleNode("events");
				if (xmlEvents != null)
				{
					objRemote.EventData = ReadEventData(xmlEvents, objObject);
				}
				XmlElement xmlConfig = (XmlElement)xmlObject.SelectSingleNode("config");
				if (xmlConfig != null)
				{
					objRemote.Config = ReadConfig(xmlConfig, strName);
				}
			}
			else
			{
				PWObject objLocal = new PWObject(strName, eType);
				objObject = objLocal;
				objParent?.AddChild(objObject);
				foreach (XmlElement xmlValue in xmlObject.SelectNodes("value"))
				{
					objLocal.CustomValues[xmlValue.GetAttribute("name")] = ReadValue(xmlValue);
				}
			}
			m_dictElements[objObject] = xmlObject;
			foreach (XmlElement xmlChild in xmlObject.SelectNodes("object"))
			{
				LoadObject(xmlChild, objObject);
			}
			SetDataSpan(objObject, xmlObject);
			return objObject;
		}

		private static object ReadValue(XmlElement xmlValue)
		{
			switch (xmlValue.GetAttribute("type"))
			{
				case "bool":
					return bool.Parse(xmlValue.InnerText);
				case "EventDataBlockTypes":
					return Enum.Parse(typeof(EventDataBlockTypes), xmlValue.InnerText);
			}
			return xmlValue.InnerText;
		}

		/// <summary>
		/// The span of the readings and event logs at or under the object, or else of the event log
		/// it belongs to (see GetEventData); its selected range starts as that span.
		/// </summary>
		private static void SetDataSpan(BasePWObject objObject, XmlElement xmlObject)
		{
			DateTime dtStart = DateTime.MaxValue, dtEnd = DateTime.MinValue;
			XmlNodeList xmlTimes = xmlObject.SelectNodes(".//function/r/@t | .//events/@start | .//events/@end");
			if (xmlTimes.Count == 0)
			{
				xmlTimes = xmlObject.SelectNodes("ancestor::object[events][1]/events/@start | ancestor::object[events][1]/events/@end");
			}
			foreach (XmlNode xmlTime in xmlTimes)
			{
				DateTime dtTime = ReadDate(xmlTime.Value);
				dtStart = dtTime < dtStart ? dtTime : dtStart;
				dtEnd = dtTime > dtEnd ? dtTime : dtEnd;
			}
			if (dtStart <= dtEnd)
			{
				objObject.DataStart = dtStart;
				objObject.DataEnd = dtEnd;
				objObject.SelectedDataStart = dtStart;
				objObject.SelectedDataEnd = dtEnd;
			}
		}

		private static DateTime ReadDate(string strDate)
		{
			return DateTime.ParseExact(strDate, new[] { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
		}

		private static double ReadDouble(XmlElement xmlElement, string strAttribute)
		{
			string strValue = xmlElement.GetAttribute(strAttribute);
			return strValue.Length == 0 ? 0 : double.Parse(strValue, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Calls the handler for the start object and then its descendants, depth first, and stops
		/// at the first non-null result, which it returns; null when every call gave null.
		/// </summary>
		public PWObject RecurseObjects(RecurseObjectsHandler handler, PWObject objStart, object objState)
		{
			return Recurse(handler, objStart, objState, true);
		}

		private static PWObject Recurse(RecurseObjectsHandler handler, PWObject objObject, object objState, bool bStart)
		{
			PWObject objResult = handler(objObject, objState, bStart);
			foreach (BasePWObject objChild in objObject.Children)
			{
				if (objResult != null)
				{
					break;
				}
				if (objChild is PWObject)
				{
					objResult = Recurse(handler, (PWObject)objChild, objState, false);
				}
			}
			return objResult;
		}

		/// <summary>The object itself when it is a site, else its nearest site ancestor; null when there is none.</summary>
		public static BasePWObject GetAssociatedSite(PWObject objObject)
		{
			return SiteOf(objObject);
		}

		private static BasePWObject SiteOf(BasePWObject objObject)
		{
			BasePWObject objSite = objObject;
			while (objSite != null && objSite.DataObjectType != ObjectType.Site)
			{
				objSite = objSite.Parent;
			}
			return objSite;
		}

		/// <summary>The first object of that name (ignoring case) and type under the parent, or anywhere when the parent is null.</summary>
		public PWObject FindObject(string strName, ObjectType eType, PWObject objParent, bool bUnused)
		{
			return RecurseObjects((objObject, objState, bStart) =>
				!bStart && objObject.DataObjectType == eType && string.Equals(objObject.Name, strName, StringComparison.OrdinalIgnoreCase) ? objObject : null,
				objParent ?? Root, null);
		}

		/// <summary>
		/// A new logging function holding the readings stored with the object, or else with its
		/// first Function child (a channel's readings are kept with its function); null when
		/// there are none.
		/// </summary>
		public LoggingFunction GetLoggedData(PWObject objObject)
		{
			XmlElement xmlObject = m_dictElements[objObject];
			XmlElement xmlFunction = (XmlElement)(xmlObject.SelectSingleNode("function") ?? xmlObject.SelectSingleNode("object[@type='Function']/function"));
			return xmlFunction == null ? null : ReadFunction(xmlFunction, objObject);
		}

		private static LoggingFunction ReadFunction(XmlElement xmlFunction, BasePWObject objOwner)
		{
			string strSite = xmlFunction.GetAttribute("site");
			if (strSite.Length == 0)
			{
				BasePWObject objSite = SiteOf(objOwner);
				strSite = objSite == null ? objOwner.Name : objSite.Name;
			}
			LoggingFunction objFunction = new LoggingFunction(strSite, xmlFunction.GetAttribute("name"),
				xmlFunction.HasAttribute("type") ? (LoggingFunctionEnum)Enum.Parse(typeof(LoggingFunctionEnum), xmlFunction.GetAttribute("type")) : LoggingFunctionEnum.Unknown,
				(ReadingsTypeEnum)Enum.Parse(typeof(ReadingsTypeEnum), xmlFunction.GetAttribute("readings")),
				xmlFunction.HasAttribute("units") ? (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), xmlFunction.GetAttribute("units")) : DataUnitsEnum.Unknown,
				TimeSpan.FromSeconds(ReadDouble(xmlFunction, "interval")));
			if (xmlFunction.HasAttribute("description"))
			{
				objFunction.FullDescription = xmlFunction.GetAttribute("description");
			}
			foreach (XmlElement xmlReading in xmlFunction.SelectNodes("r"))
			{
				objFunction.AddReading(ReadDate(xmlReading.GetAttribute("t")), ReadDouble(xmlReading, "v"),
					xmlReading.GetAttribute("valid") != "false", xmlReading.GetAttribute("filled") == "true");
			}
			return objFunction;
		}

		/// <summary>
		/// A new copy of the whole event log the object belongs to: its own, or its nearest
		/// ancestor's; null when there is none. The type is not a filter: the log holds blocks of
		/// every type.
		/// </summary>
		public EventData GetEventData(PWObject objObject, EventDataBlockTypes eType)
		{
			for (BasePWObject objOwner = objObject; objOwner != null; objOwner = objOwner.Parent)
			{
				XmlElement xmlEvents = m_dictElements.ContainsKey(objOwner) ? (XmlElement)m_dictElements[objOwner].SelectSingleNode("events") : null;
				if (xmlEvents != null)
				{
					return ReadEventData(xmlEvents, objOwner);
				}
			}
			return null;
		}

		private EventData ReadEventData(XmlElement xmlEvents, BasePWObject objOwner)
		{
			BasePWObject objSite = SiteOf(objOwner);
			EventData objEventData = new EventData
			{
				SiteName = objSite == null ? objOwner.Name : objSite.Name,
				FullDescription = xmlEvents.HasAttribute("description") ? xmlEvents.GetAttribute("description") : objOwner.Name,
				StartDate = ReadDate(xmlEvents.GetAttribute("start")),
				EndDate = ReadDate(xmlEvents.GetAttribute("end"))
			};
			foreach (XmlElement xmlBlock in xmlEvents.SelectNodes("block"))
			{
				EventDataBlock objBlock = new EventDataBlock((EventDataBlockTypes)Enum.Parse(typeof(EventDataBlockTypes), xmlBlock.GetAttribute("type")));
				foreach (XmlElement xmlParam in xmlBlock.SelectNodes("param"))
				{
					objBlock.ExtraParameters[xmlParam.GetAttribute("name")] = xmlParam.GetAttribute("value");
				}
				foreach (XmlElement xmlEntry in xmlBlock.ChildNodes.OfType<XmlElement>())
				{
					EventEntry objEntry = ReadEntry(xmlEntry);
					if (objEntry != null)
					{
						objBlock.EventDataEntries.Add(objEntry);
					}
				}
				objEventData.EventDataBlocks.Add(objBlock);
			}
			m_cwtEventLogs.Add(objEventData, xmlEvents);
			return objEventData;
		}

		private static EventEntry ReadEntry(XmlElement xmlEntry)
		{
			DateTime dtTime = xmlEntry.HasAttribute("t") ? ReadDate(xmlEntry.GetAttribute("t")) : DateTime.MinValue;
			string strDescription = xmlEntry.GetAttribute("description");
			switch (xmlEntry.Name)
			{
				case "logging":
					return new EventEntry(dtTime, strDescription);
				case "threshold":
					return new ThresholdEventEntry(dtTime, strDescription,
						(ThresholdEventState)Enum.Parse(typeof(ThresholdEventState), xmlEntry.GetAttribute("state")),
						ReadDouble(xmlEntry, "threshold"), ReadDouble(xmlEntry, "value"), xmlEntry.GetAttribute("channel"));
				case "state":
					ChangeOfStateEventEntry objState = new ChangeOfStateEventEntry(dtTime,
						(ChangeOfStateEventState)Enum.Parse(typeof(ChangeOfStateEventState), xmlEntry.GetAttribute("state")),
						xmlEntry.GetAttribute("channel"), false);
					objState.Description = strDescription;
					if (xmlEntry.HasAttribute("channeldescription"))
					{
						objState.ChannelDescription = xmlEntry.GetAttribute("channeldescription");
					}
					return objState;
				case "system":
					return new SystemEventEntry(dtTime, strDescription,
						(SystemEventState)Enum.Parse(typeof(SystemEventState), xmlEntry.GetAttribute("state")),
						(int)ReadDouble(xmlEntry, "output"));
			}
			return null;
		}

		/// <summary>
		/// Stores the parameters of every block of an event log read from this database back into
		/// the file, so later reads see them.
		/// </summary>
		public void SaveEventParameters(EventData objEventData)
		{
			XmlElement xmlEvents;
			if (!m_cwtEventLogs.TryGetValue(objEventData, out xmlEvents))
			{
				return;
			}
			foreach (EventDataBlock objBlock in objEventData.EventDataBlocks)
			{
				foreach (XmlElement xmlBlock in xmlEvents.SelectNodes("block"))
				{
					XmlElement xmlChannel = (XmlElement)xmlBlock.SelectSingleNode("param[@name='Channel']");
					string strChannel = xmlChannel == null ? "" : xmlChannel.GetAttribute("value");
					if (xmlBlock.GetAttribute("type") == objBlock.Type.ToString() && string.Equals(strChannel, objBlock.Channel, StringComparison.OrdinalIgnoreCase))
					{
						WriteParameters(xmlBlock, objBlock);
						break;
					}
				}
			}
			using (XmlWriter objWriter = XmlWriter.Create(FileName, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{
				m_objDocument.Save(objWriter);
			}
		}

		private static void WriteParameters(XmlElement xmlBlock, EventDataBlock objBlock)
		{
			foreach (System.Collections.DictionaryEntry objParameter in objBlock.ExtraParameters)
			{
				XmlElement xmlParam = null;
				foreach (XmlElement xmlOld in xmlBlock.SelectNodes("param"))
				{
					if (string.Equals(xmlOld.GetAttribute("name"), (string)objParameter.Key, StringComparison.OrdinalIgnoreCase))
					{
						xmlParam = xmlOld;
					}
				}
				if (xmlParam == null)
				{
					xmlParam = xmlBlock.OwnerDocument.CreateElement("param");
					xmlParam.SetAttribute("name", (string)objParameter.Key);
					xmlBlock.PrependChild(xmlParam);
				}
				xmlParam.SetAttribute("value", (string)objParameter.Value);
			}
		}

		/// <summary>
		/// The logger configuration stored with the site (in its Config child), or null. A
		/// relative setup file name is taken from the database file's folder.
		/// </summary>
		public LoggerConfig GetConfigData(PWObject objSite, bool bUnused)
		{
			foreach (BasePWObject objChild in objSite.Children)
			{
				XmlElement xmlConfig = (XmlElement)m_dictElements[objChild].SelectSingleNode("config");
				if (objChild.DataObjectType == ObjectType.Config && xmlConfig != null)
				{
					return ReadConfig(xmlConfig, objSite.Name);
				}
			}
			return null;
		}

		private LoggerConfig ReadConfig(XmlElement xmlConfig, string strSiteName)
		{
			LoggerConfig objConfig = new LoggerConfig
			{
				SiteName = strSiteName,
				SerialNumber = xmlConfig.GetAttribute("serial"),
				PhoneNumber = xmlConfig.GetAttribute("phone"),
				LoggerDescription = xmlConfig.GetAttribute("logger"),
				Notes = xmlConfig.GetAttribute("notes"),
				FileName = Path.Combine(Path.GetDirectoryName(FileName), xmlConfig.GetAttribute("file"))
			};
			ReadInfo(xmlConfig, objConfig.LoggerInfo);
			foreach (XmlElement xmlChannel in xmlConfig.SelectNodes("channel"))
			{
				ChannelConfig objChannel = new ChannelConfig
				{
					FullDescription = xmlChannel.GetAttribute("name"),
					LoggingFunctionDescription = xmlChannel.GetAttribute("description"),
					SensorName = xmlChannel.GetAttribute("sensor")
				};
				ReadInfo(xmlChannel, objChannel.ChannelInfo);
				foreach (XmlElement xmlFunction in xmlChannel.SelectNodes("function"))
				{
					LoggingFunctionConfig objFunction = new LoggingFunctionConfig
					{
						DataInterval = TimeSpan.FromSeconds(ReadDouble(xmlFunction, "interval")),
						ReadingsType = new ReadingsType((ReadingsTypeEnum)Enum.Parse(typeof(ReadingsTypeEnum), xmlFunction.GetAttribute("readings")))
					};
					ReadInfo(xmlFunction, objFunction.FunctionInfo);
					foreach (XmlElement xmlEvent in xmlFunction.SelectNodes("event"))
					{
						EventConfig objEvent = new EventConfig
						{
							EventType = xmlEvent.GetAttribute("type"),
							HighThreshold = ReadDouble(xmlEvent, "high"),
							LowThreshold = ReadDouble(xmlEvent, "low"),
							Deadband = ReadDouble(xmlEvent, "deadband"),
							Alarm = xmlEvent.GetAttribute("alarm") == "true"
						};
						ReadInfo(xmlEvent, objEvent.EventInfo);
						objFunction.Events.Add(objEvent);
					}
					objChannel.LoggingFunctions.Add(objFunction);
				}
				objConfig.Channels.Add(objChannel);
			}
			return objConfig;
		}

		private static void ReadInfo(XmlElement xmlOwner, CustomInfo objInfo)
		{
			foreach (XmlElement xmlInfo in xmlOwner.SelectNodes("info"))
			{
				objInfo.Add(xmlInfo.GetAttribute("label"), xmlInfo.GetAttribute("value"));
			}
		}
	}
}
