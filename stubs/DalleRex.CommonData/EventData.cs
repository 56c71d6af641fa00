// Stand-in for the host program's common data library (DalleRex.CommonData): event logs, their
// blocks and entries, and the functions derived from them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DalleRex.CommonData
{
	public enum EventDataBlockTypes
	{
		none,
		Event,
		ChannelOverflow,
		LoggerProgrammedChannel,
		Overflow,
		Pump,
		PumpedFlow,
		recorded_events_raw,
		OnOff
	}

	/// <summary>Kinds of event; the values index the report's event images.</summary>
	public enum EventType
	{
		DataLoggingEvent,
		ThresholdEvent,
		ChangeOfStateEvent,
		SystemEvent
	}

	public enum ThresholdEventState
	{
		Active,
		Inactive
	}

	public enum SystemEventState
	{
		OutputRelayActive,
		OutputRelayInactive,
		LoggerFullChannelNotLogging,
		LoggerFullChannelLogging
	}

	/// <summary>
	/// Change-of-state events. Activate and OnTrue take the input high, OffTrue takes it low.
	/// </summary>
	public enum ChangeOfStateEventState
	{
		Activate,
		OnTrue,
		OffTrue
	}

	/// <summary>One event; a plain EventEntry is a data-logging event.</summary>
	public class EventEntry
	{
		public EventEntry(DateTime dtTime, string strDescription)
		{
			EventTime = dtTime;
			Description = strDescription;
		}

		public DateTime EventTime { get; }
		public string Description { get; set; }
		public virtual EventType EventType { get { return EventType.DataLoggingEvent; } }
	}

	public class ThresholdEventEntry : EventEntry
	{
		public ThresholdEventEntry(DateTime dtTime, string strDescription, ThresholdEventState eState, double dThreshold, double dValue, string strChannel)
			: base(dtTime, strDescription)
		{
			EventState = eState;
			ThresholdValue = dThreshold;
			Value = dValue;
			Channel = strChannel;
		}

		public override EventType EventType { get { return EventType.ThresholdEvent; } }
		public ThresholdEventState EventState { get; }
		public double ThresholdValue { get; }
		public double Value { get; }
		public string Channel { get; }
	}

	public class ChangeOfStateEventEntry : EventEntry
	{
		public ChangeOfStateEventEntry(DateTime dtTime, ChangeOfStateEventState eState, string strChannel, bool bUnused)
			: base(dtTime, "")
		{
			EventState = eState;
			Channel = strChannel;
			ChannelDescription = strChannel;
		}

		public override EventType EventType { get { return EventType.ChangeOfStateEvent; } }
		public ChangeOfStateEventState EventState { get; }
		public string Channel { get; }
		public string ChannelDescription { get; set; }

		/// <summary>True for the states that take the input high.</summary>
		public bool IsHigh
		{
			get { return EventState != ChangeOfStateEventState.OffTrue; }
		}
	}

	public class SystemEventEntry : EventEntry
	{
		public SystemEventEntry(DateTime dtTime, string strDescription, SystemEventState eState, int iOutputIndex)
			: base(dtTime, strDescription)
		{
			EventState = eState;
			OutputIndex = iOutputIndex;
		}

		public override EventType EventType { get { return EventType.SystemEvent; } }
		public SystemEventState EventState { get; }
		public int OutputIndex { get; }
	}

	/// <summary>
	/// A block of an event log: its type, its parameters (a case-insensitive string map, e.g.
	/// "Channel", "activeHigh", "FlowRate", "HeightPerTip") and its entries in time order.
	/// </summary>
	public class EventDataBlock
	{
		public EventDataBlock(EventDataBlockTypes eType)
		{
			Type = eType;
		}

		public EventDataBlockTypes Type { get; set; }
		public StringDictionary ExtraParameters { get; } = new StringDictionary();
		public ArrayList EventDataEntries { get; } = new ArrayList();

		public string Channel
		{
			get { return ExtraParameters["Channel"] ?? ""; }
		}

		public void AddParameters(StringDictionary sdParameters)
		{
			foreach (DictionaryEntry objEntry in sdParameters)
			{
				ExtraParameters[(string)objEntry.Key] = (string)objEntry.Value;
			}
		}

		/// <summary>Whether a change-of-state level counts as active: high unless "activeHigh" is "False".</summary>
		public bool IsActive(ChangeOfStateEventEntry objEntry)
		{
			bool bActiveHigh = !ExtraParameters.ContainsKey("activeHigh") || bool.Parse(ExtraParameters["activeHigh"]);
			return objEntry.IsHigh == bActiveHigh;
		}
	}

	/// <summary>The event log of a logger or channel: its blocks and the period it covers.</summary>
	public class EventData
	{
		public ArrayList EventDataBlocks { get; } = new ArrayList();
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public string SiteName { get; set; } = "";
		public string FullDescription { get; set; } = "";

		/// <summary>True when no block holds an entry.</summary>
		public bool IsEmpty
		{
			get
			{
				foreach (EventDataBlock objBlock in EventDataBlocks)
				{
					if (objBlock.EventDataEntries.Count > 0)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>The channels named by the blocks, each once (ignoring case), in block order.</summary>
		public string[] Channels
		{
			get
			{
				List<string> lstChannels = new List<string>();
				foreach (EventDataBlock objBlock in EventDataBlocks)
				{
					if (objBlock.Channel.Length > 0 && !lstChannels.Exists(s => string.Equals(s, objBlock.Channel, StringComparison.OrdinalIgnoreCase)))
					{
						lstChannels.Add(objBlock.Channel);
					}
				}
				return lstChannels.ToArray();
			}
		}

		/// <summary>The block of that type for that channel (ignoring case; "" matches a block without one), or null.</summary>
		public EventDataBlock GetEventDataBlock(EventDataBlockTypes eType, string strChannel)
		{
			foreach (EventDataBlock objBlock in EventDataBlocks)
			{
				if (objBlock.Type == eType && string.Equals(objBlock.Channel, strChannel ?? "", StringComparison.OrdinalIgnoreCase))
				{
					return objBlock;
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces the block of the same type and channel, or adds it. A block of the log itself,
		/// changed in place, leaves the block list as it is (a report may be walking it).
		/// </summary>
		public void SetEventDataBlock(EventDataBlock objBlock)
		{
			EventDataBlock objOld = GetEventDataBlock(objBlock.Type, objBlock.Channel);
			if (objOld == null)
			{
				EventDataBlocks.Add(objBlock);
			}
			else if (objOld != objBlock)
			{
				EventDataBlocks[EventDataBlocks.IndexOf(objOld)] = objBlock;
			}
		}

		/// <summary>
		/// The change-of-state entries of block (type, channel) with that state and a time from
		/// dtFrom up to, but not including, dtTo.
		/// </summary>
		public int GetEventCountForInterval(EventDataBlockTypes eType, ChangeOfStateEventState eState, DateTime dtFrom, DateTime dtTo, string strChannel)
		{
			int iCount = 0;
			EventDataBlock objBlock = GetEventDataBlock(eType, strChannel);
			if (objBlock != null)
			{
				foreach (EventEntry objEntry in objBlock.EventDataEntries)
				{
					ChangeOfStateEventEntry objState = objEntry as ChangeOfStateEventEntry;
					if (objState != null && objState.EventState == eState && objEntry.EventTime >= dtFrom && objEntry.EventTime < dtTo)
					{
						iCount++;
					}
				}
			}
			return iCount;
		}

		/// <summary>
		/// A logging function with one reading per interval, from the log's start rounded down to
		/// the interval up to its end, built from the change-of-state entries of block (type,
		/// channel). For PumpedFlow blocks a reading is the average flow in litres per second over
		/// the interval: the block's "FlowRate" times the running share of the interval. For other
		/// blocks the upper 32 bits of a reading are the number of times the input became active
		/// and the lower 32 bits the active seconds. The custom values LoggingStartTime and
		/// LoggingEndTime hold the log's start and end.
		/// </summary>
		public LoggingFunction CreateDerivedLoggingFunction(TimeSpan tsInterval, EventDataBlockTypes eType, string strChannel)
		{
			EventDataBlock objBlock = GetEventDataBlock(eType, strChannel);
			bool bFlow = eType == EventDataBlockTypes.PumpedFlow;
			LoggingFunction objFunction = new LoggingFunction(SiteName, strChannel, bFlow ? LoggingFunctionEnum.Flow : LoggingFunctionEnum.Unknown,
				ReadingsTypeEnum.Logged, bFlow ? DataUnitsEnum.litres_per_second : DataUnitsEnum.Unknown, tsInterval);
			objFunction.FullDescription = FullDescription;
			objFunction.CustomValues["LoggingStartTime"] = StartDate;
			objFunction.CustomValues["LoggingEndTime"] = EndDate;

			List<ChangeOfStateEventEntry> lstEntries = new List<ChangeOfStateEventEntry>();
			if (objBlock != null)
			{
				foreach (EventEntry objEntry in objBlock.EventDataEntries)
				{
					if (objEntry is ChangeOfStateEventEntry)
					{
						lstEntries.Add((ChangeOfStateEventEntry)objEntry);
					}
				}
			}
			double dFlowRate = 0;
			if (bFlow && objBlock != null && objBlock.ExtraParameters.ContainsKey("FlowRate"))
			{
				dFlowRate = double.Parse(objBlock.ExtraParameters["FlowRate"], System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
			}

			// Before its first change the input was in the other state, from the log's start on.
			bool bActive = lstEntries.Count > 0 && !objBlock.IsActive(lstEntries[0]);
			int iNext = 0;
			DateTime dtStart = new DateTime(StartDate.Ticks - StartDate.Ticks % tsInterval.Ticks);
			for (DateTime dtFrom = dtStart; dtFrom <= EndDate; dtFrom += tsInterval)
			{
				DateTime dtTo = dtFrom + tsInterval, dtLast = dtFrom < StartDate ? StartDate : dtFrom;
				double dActiveSeconds = 0;
				long lStarts = 0;
				for (; iNext < lstEntries.Count && lstEntries[iNext].EventTime < dtTo; iNext++)
				{
					DateTime dtEvent = lstEntries[iNext].EventTime < dtFrom ? dtFrom : lstEntries[iNext].EventTime;
					if (bActive)
					{
						dActiveSeconds += (dtEvent - dtLast).TotalSeconds;
					}
					bool bNowActive = objBlock.IsActive(lstEntries[iNext]);
					if (bNowActive && !bActive && lstEntries[iNext].EventTime >= dtFrom)
					{
						lStarts++;
					}
					bActive = bNowActive;
					dtLast = dtEvent;
				}
				if (bActive)
				{
					dActiveSeconds += ((dtTo < EndDate ? dtTo : EndDate) - dtLast).TotalSeconds;
				}
				double dReading = bFlow ? dFlowRate * dActiveSeconds / tsInterval.TotalSeconds
					: (double)((ulong)lStarts << 32 | (uint)Math.Round(dActiveSeconds));
				objFunction.AddReading(dtFrom, dReading);
			}
			return objFunction;
		}
	}
}
