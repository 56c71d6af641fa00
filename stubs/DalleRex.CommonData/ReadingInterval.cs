// Stand-in for the host program's common data library (DalleRex.CommonData): reading intervals.
using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>Reading intervals; each value is its length in seconds.</summary>
	public enum ReadingIntervalEnum
	{
		UnInitialized = 0,
		Seconds30 = 30,
		Minutes1 = 60,
		Minutes5 = 300,
		Minutes15 = 900,
		Minutes30 = 1800,
		Minutes60 = 3600,
		Minutes120 = 7200,
		Minutes180 = 10800,
		Minutes240 = 14400,
		Minutes360 = 21600,
		Minutes720 = 43200,
		Minutes1440 = 86400,
		SumAll = int.MaxValue
	}

	/// <summary>A reading interval: a length of time with a readable name.</summary>
	public class ReadingInterval
	{
		private readonly TimeSpan m_tsInterval;

		public ReadingInterval(ReadingIntervalEnum eInterval)
		{
			m_tsInterval = eInterval == ReadingIntervalEnum.SumAll ? TimeSpan.Zero : TimeSpan.FromSeconds((int)eInterval);
		}

		public ReadingInterval(TimeSpan tsInterval)
		{
			m_tsInterval = tsInterval;
		}

		public static explicit operator ReadingInterval(ReadingIntervalEnum eInterval)
		{
			return new ReadingInterval(eInterval);
		}

		public TimeSpan GetTimeSpan()
		{
			return m_tsInterval;
		}

		/// <summary>The named intervals up to and including eMax, shortest first.</summary>
		public static ReadingIntervalEnum[] GetAvailableReadingIntervals(ReadingIntervalEnum eMax)
		{
			List<ReadingIntervalEnum> lstIntervals = new List<ReadingIntervalEnum>();
			foreach (ReadingIntervalEnum eInterval in Enum.GetValues(typeof(ReadingIntervalEnum)))
			{
				if (eInterval != ReadingIntervalEnum.UnInitialized && eInterval != ReadingIntervalEnum.SumAll && eInterval <= eMax)
				{
					lstIntervals.Add(eInterval);
				}
			}
			return lstIntervals.ToArray();
		}

		/// <summary>"30 Seconds", "1 Minute", "15 Minutes", "1 Hour", "24 Hours".</summary>
		public override string ToString()
		{
			if (m_tsInterval.TotalSeconds < 60)
			{
				return string.Format("{0} Seconds", m_tsInterval.TotalSeconds);
			}
			if (m_tsInterval.TotalMinutes < 60 || m_tsInterval.TotalMinutes % 60 != 0)
			{
				return string.Format(m_tsInterval.TotalMinutes == 1 ? "{0} Minute" : "{0} Minutes", m_tsInterval.TotalMinutes);
			}
			return string.Format(m_tsInterval.TotalHours == 1 ? "{0} Hour" : "{0} Hours", m_tsInterval.TotalHours);
		}
	}
}
