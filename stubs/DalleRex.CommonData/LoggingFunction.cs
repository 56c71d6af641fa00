// Stand-in for the host program's common data library (DalleRex.CommonData): a logging function
// and the reader over its readings.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>What a logging function measures. Unknown is anything that is not a flow.</summary>
	public enum LoggingFunctionEnum
	{
		Unknown,
		Flow
	}

	/// <summary>How the readings of a function were taken. The values run 0..n-1.</summary>
	public enum ReadingsTypeEnum
	{
		Channel,
		Logged,
		Sample,
		Average,
		Minimum,
		Maximum,
		Meter,
		Volume
	}

	/// <summary>The measured quantity of a function.</summary>
	public class LoggingFunctionType
	{
		public LoggingFunctionType(LoggingFunctionEnum eType)
		{
			LoggingFunctionEnum = eType;
		}

		public LoggingFunctionEnum LoggingFunctionEnum { get; }

		public static implicit operator LoggingFunctionEnum(LoggingFunctionType objType)
		{
			return objType.LoggingFunctionEnum;
		}

		public override string ToString()
		{
			return LoggingFunctionEnum.ToString();
		}
	}

	/// <summary>The readings type of a function.</summary>
	public class ReadingsType
	{
		public ReadingsType(ReadingsTypeEnum eType)
		{
			ReadingsTypeEnum = eType;
		}

		public ReadingsTypeEnum ReadingsTypeEnum { get; }

		public static implicit operator ReadingsTypeEnum(ReadingsType objType)
		{
			return objType.ReadingsTypeEnum;
		}

		public override string ToString()
		{
			return ReadingsTypeEnum.ToString();
		}
	}

	/// <summary>
	/// One logged function of a channel with its readings, kept in its logged units. It has one
	/// reading cursor, shared by every reader of the instance: GetFirstReading places it and
	/// GetNextReading moves it on.
	/// </summary>
	public class LoggingFunction
	{
		/// <summary>Marks a missing value; it lies below every real reading.</summary>
		public const double NO_VALUE = -999999999.0;
		private const double ZERO_TOLERANCE = 1e-9;

		private struct Reading
		{
			public DateTime Time;
			public double Value;
			public bool Valid;
			public bool Filled;
		}

		private readonly List<Reading> m_lstReadings = new List<Reading>();
		private int m_iCursor = -1;
		private DataUnitsEnum m_eCursorUnits;
		private DateTime m_dtDataStart = DateTime.MinValue, m_dtDataFinish = DateTime.MinValue;

		public LoggingFunction(string strSiteName, string strName, LoggingFunctionEnum eType, ReadingsTypeEnum eReadingsType, DataUnitsEnum eUnits, TimeSpan tsInterval)
		{
			SiteName = strSiteName;
			Name = strName;
			FullDescription = strName;
			Type = new LoggingFunctionType(eType);
			ReadingsType = new ReadingsType(eReadingsType);
			DataUnits = new DataUnitsType(eUnits);
			DataInterval = tsInterval;
			m_eCursorUnits = eUnits;
		}

		public string SiteName { get; set; }
		public string Name { get; set; }
		public string FullDescription { get; set; }
		public LoggingFunctionType Type { get; }
		public ReadingsType ReadingsType { get; }
		public DataUnitsType DataUnits { get; }
		public TimeSpan DataInterval { get; }
		public Hashtable CustomValues { get; } = new Hashtable();

		/// <summary>Time of the first reading, unless set.</summary>
		public DateTime DataStart
		{
			get { return m_dtDataStart != DateTime.MinValue || m_lstReadings.Count == 0 ? m_dtDataStart : m_lstReadings[0].Time; }
			set { m_dtDataStart = value; }
		}

		/// <summary>Time of the last reading, unless set.</summary>
		public DateTime DataFinish
		{
			get { return m_dtDataFinish != DateTime.MinValue || m_lstReadings.Count == 0 ? m_dtDataFinish : m_lstReadings[m_lstReadings.Count - 1].Time; }
			set { m_dtDataFinish = value; }
		}

		/// <summary>Adds a reading in the logged units; readings must be added in time order.</summary>
		public void AddReading(DateTime dtTime, double dValue, bool bValid = true, bool bFilled = false)
		{
			m_lstReadings.Add(new Reading { Time = dtTime, Value = dValue, Valid = bValid, Filled = bFilled });
		}

		public static bool IsNoValueReading(double dValue)
		{
			return Math.Abs(dValue - NO_VALUE) < ZERO_TOLERANCE;
		}

		public static bool IsZeroValue(double dValue)
		{
			return Math.Abs(dValue) < ZERO_TOLERANCE;
		}

		public bool GetFirstReading(out double dValue, out DateTime dtTime, DateTime dtStart)
		{
			return GetFirstReading(out dValue, out dtTime, dtStart, DataUnits, true, true, out _);
		}

		public bool GetFirstReading(out double dValue, out DateTime dtTime, DateTime dtStart, bool bUnused)
		{
			return GetFirstReading(out dValue, out dtTime, dtStart, DataUnits, bUnused, true, out _);
		}

		public bool GetFirstReading(out double dValue, out DateTime dtTime, DateTime dtStart, DataUnitsType units, bool bUnused)
		{
			return GetFirstReading(out dValue, out dtTime, dtStart, units, bUnused, true, out _);
		}

		public bool GetFirstReading(out double dValue, out DateTime dtTime, DateTime dtStart, DataUnitsType units, bool bUnused1, bool bUnused2)
		{
			return GetFirstReading(out dValue, out dtTime, dtStart, units, bUnused1, bUnused2, out _);
		}

		/// <summary>
		/// Places the cursor on the first reading at or after dtStart and returns it in the given
		/// units. Without one: false, NO_VALUE and DateTime.MaxValue.
		/// </summary>
		public bool GetFirstReading(out double dValue, out DateTime dtTime, DateTime dtStart, DataUnitsType units, bool bUnused1, bool bUnused2, out bool bFilled)
		{
			m_eCursorUnits = units.DataUnitsEnum;
			m_iCursor = 0;
			while (m_iCursor < m_lstReadings.Count && m_lstReadings[m_iCursor].Time < dtStart)
			{
				m_iCursor++;
			}
			bool bValid;
			return ReadCursor(out dValue, out dtTime, out bValid, out bFilled);
		}

		public bool GetNextReading(out double dValue, out DateTime dtTime, DateTime dtEnd)
		{
			bool bValid = true;
			return GetNextReading(out dValue, out dtTime, dtEnd, ref bValid, out _);
		}

		public bool GetNextReading(out double dValue, out DateTime dtTime, DateTime dtEnd, ref bool bValid)
		{
			return GetNextReading(out dValue, out dtTime, dtEnd, ref bValid, out _);
		}

		/// <summary>
		/// Moves to the next reading and returns it in the units of the last GetFirstReading,
		/// with its validity. Returns true only when its time is not after dtEnd; a later reading
		/// is still returned and the cursor stays on it.
		/// </summary>
		public bool GetNextReading(out double dValue, out DateTime dtTime, DateTime dtEnd, ref bool bValid, out bool bFilled)
		{
			if (m_iCursor < m_lstReadings.Count)
			{
				m_iCursor++;
			}
			return ReadCursor(out dValue, out dtTime, out bValid, out bFilled) && dtTime <= dtEnd;
		}

		private bool ReadCursor(out double dValue, out DateTime dtTime, out bool bValid, out bool bFilled)
		{
			if (m_iCursor < 0 || m_iCursor >= m_lstReadings.Count)
			{
				dValue = NO_VALUE;
				dtTime = DateTime.MaxValue;
				bValid = false;
				bFilled = false;
				return false;
			}
			Reading objReading = m_lstReadings[m_iCursor];
			dValue = DataUnitsType.ConvertUnits(objReading.Value, DataUnits.DataUnitsEnum, m_eCursorUnits);
			dtTime = objReading.Time;
			bValid = objReading.Valid;
			bFilled = objReading.Filled;
			return true;
		}

		/// <summary>The interval as a count of its largest whole unit: 15 for 15 minutes, 2 for 2 hours.</summary>
		public static int GetMostAppropriateTimeUnits(TimeSpan tsInterval)
		{
			return (int)(tsInterval.TotalSeconds / AppropriateUnit(tsInterval).TotalSeconds);
		}

		/// <summary>The name of the unit GetMostAppropriateTimeUnits counts in.</summary>
		public static string GetMostAppropriateTimeUnitsDesc(TimeSpan tsInterval)
		{
			TimeSpan tsUnit = AppropriateUnit(tsInterval);
			bool bOne = GetMostAppropriateTimeUnits(tsInterval) == 1;
			if (tsUnit == TimeSpan.FromDays(1)) return bOne ? "Day" : "Days";
			if (tsUnit == TimeSpan.FromHours(1)) return bOne ? "Hour" : "Hours";
			if (tsUnit == TimeSpan.FromMinutes(1)) return bOne ? "Minute" : "Minutes";
			return bOne ? "Second" : "Seconds";
		}

		private static TimeSpan AppropriateUnit(TimeSpan tsInterval)
		{
			foreach (TimeSpan tsUnit in new[] { TimeSpan.FromDays(1), TimeSpan.FromHours(1), TimeSpan.FromMinutes(1) })
			{
				if (tsInterval >= tsUnit && tsInterval.Ticks % tsUnit.Ticks == 0)
				{
					return tsUnit;
				}
			}
			return TimeSpan.FromSeconds(1);
		}
	}
}
