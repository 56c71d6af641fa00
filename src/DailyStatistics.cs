/*
 * Holds one day's statistics for one channel: minimum and maximum with their times, average,
 * volume and meter reading. Every value starts at the NO_VALUE marker, which means no data.
 * GetLoggingFunctionStatistics recomputes minimum, maximum, average and volume from a logging
 * function's readings for that day. The setters and Set methods let callers supply values
 * directly. The string properties format values for display and give an empty string for NO_VALUE,
 * and GetColumnValue maps column numbers 0 to 9 to them.
 */
using System;

using DalleRex.CommonData;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	public class DailyStatistics
	{
		#region Data Members

		/// <summary>
		/// Starting value for the minimum search, and after the scan it is the test for whether any
		/// reading lowered the minimum.
		/// </summary>
		private const double DEFAULT_MAX = 999999999.99;

		private DateTime m_dtDate;
		/// <summary>
		/// Unit that the day's volume is converted into at the end of GetLoggingFunctionStatistics.
		/// </summary>
		private DataUnitsEnum m_duVolume;
		private double m_dMin = LoggingFunction.NO_VALUE;
		private double m_dMax = LoggingFunction.NO_VALUE;
		private double m_dAverage = LoggingFunction.NO_VALUE;
		private double m_dVolume = LoggingFunction.NO_VALUE;
		private double m_dblMeterReading = LoggingFunction.NO_VALUE;
		/// <summary>
		/// The minimum time starts at the latest possible date and the maximum time at the
		/// earliest, so neither looks like a real time until a reading sets it.
		/// </summary>
		private DateTime m_dtMin = DateTime.MaxValue;
		private DateTime m_dtMax = DateTime.MinValue;
		private string m_strSiteName = "";
		private string m_strChannel = "";

		#endregion

		/// <summary>
		/// Builds a record with an empty site name and channel name.
		/// </summary>
		public DailyStatistics(DateTime a_dtDate, DataUnitsEnum a_duVolume)
			: this("", "", a_dtDate, a_duVolume)
		{
		}

		public DailyStatistics(string a_strSiteName, string a_strChannel, DateTime a_dtDate, DataUnitsEnum a_duVolume)
		{
			m_strChannel	= a_strChannel;
			m_strSiteName	= a_strSiteName;
			m_dtDate		= a_dtDate;
			m_duVolume		= a_duVolume;
		}

		#region Properties

		public double Min
		{
			get { return m_dMin; }
		}

		public double Max
		{
			get { return m_dMax; }
		}

		public double Average
		{
			get { return m_dAverage; }
			set { m_dAverage = value; }
		}

		public double Volume
		{
			get { return m_dVolume; }
			set { m_dVolume = value; }
		}

		public double MeterReading
		{
			get { return m_dblMeterReading; }
			set { m_dblMeterReading = value; }
		}

		public DateTime MinDate
		{
			get { return m_dtMin; }
		}

		public DateTime MaxDate
		{
			get { return m_dtMax; }
		}

		public string Date
		{
			// Short date only, in the current culture, so the time of m_dtDate is not shown.
			get { return m_dtDate.ToShortDateString(); }
		}

		public string SiteName
		{
			get { return m_strSiteName; }
		}

		public string Channel
		{
			get { return m_strChannel; }
		}

		public string AverageValue
		{
			get { return FormatValue(m_dAverage, false); }
		}

		public string VolumeValue
		{
			get { return FormatValue(m_dVolume, false); }
		}

		public string MeterValue
		{
			get { return FormatValue(m_dblMeterReading, true); }
		}

		public string MinValue
		{
			get { return FormatValue(m_dMin, false); }
		}

		public string MaxValue
		{
			get { return FormatValue(m_dMax, false); }
		}

		/// <summary>
		/// Empty while the minimum is NO_VALUE, even if a time was set, and otherwise gives only
		/// the time of day.
		/// </summary>
		public string MinDateValue
		{
			get
			{
				if (m_dMin == LoggingFunction.NO_VALUE)
				{
					return "";
				}

				return m_dtMin.ToShortTimeString();
			}
		}

		public string MaxDateValue
		{
			get
			{
				if (m_dMax == LoggingFunction.NO_VALUE)
				{
					return "";
				}

				return m_dtMax.ToShortTimeString();
			}
		}

		#endregion

		/// <summary>
		/// The column order is site, date, channel, average, minimum, minimum time, maximum,
		/// maximum time, meter and volume, and any other number gives an empty string.
		/// </summary>
		public string GetColumnValue(int a_intColumn)
		{
			string strValue = "";

			switch (a_intColumn)
			{
				case 0:
					strValue = SiteName;
					break;
				case 1:
					strValue = Date;
					break;
				case 2:
					strValue = Channel;
					break;
				case 3:
					strValue = AverageValue;
					break;
				case 4:
					strValue = MinValue;
					break;
				case 5:
					strValue = MinDateValue;
					break;
				case 6:
					strValue = MaxValue;
					break;
				case 7:
					strValue = MaxDateValue;
					break;
				case 8:
					strValue = MeterValue;
					break;
				case 9:
					strValue = VolumeValue;
					break;
			}

			return strValue;
		}

		/// <summary>
		/// With 1234.567, this gives "1234.57", or "1235" when decimals are removed, which the
		/// meter reading uses. NO_VALUE gives an empty string.
		/// </summary>
		private string FormatValue(double a_dblValue, bool blnRemoveDecimalPlaces)
		{
			if (a_dblValue != LoggingFunction.NO_VALUE)
			{
				if (blnRemoveDecimalPlaces)
				{
					return a_dblValue.ToString("0");
				}

				return a_dblValue.ToString("0.00");
			}

			return "";
		}

		/// <summary>
		/// True as soon as any one of the five values differs from NO_VALUE, and the minimum and
		/// maximum times are not checked.
		/// </summary>
		public bool HasValidData()
		{
			bool blnValid = false;

			if (m_dMin != LoggingFunction.NO_VALUE)
			{
				blnValid = true;
			}

			if (m_dMax != LoggingFunction.NO_VALUE)
			{
				blnValid = true;
			}

			if (m_dAverage != LoggingFunction.NO_VALUE)
			{
				blnValid = true;
			}

			if (m_dVolume != LoggingFunction.NO_VALUE)
			{
				blnValid = true;
			}

			if (m_dblMeterReading != LoggingFunction.NO_VALUE)
			{
				blnValid = true;
			}

			return blnValid;
		}

		/// <summary>
		/// Overwrites the minimum and its time without comparing them to the current minimum.
		/// </summary>
		public void SetMin(double a_dblMinValue, DateTime a_dtMinTime)
		{
			m_dMin	= a_dblMinValue;
			m_dtMin	= a_dtMinTime;
		}

		public void SetMax(double a_dblMaxValue, DateTime a_dtMaxTime)
		{
			m_dMax	= a_dblMaxValue;
			m_dtMax	= a_dtMaxTime;
		}

		/// <summary>
		/// Resets the statistics and rescans the day. Volume and average start at 0 only for Flow
		/// functions, so for other types they end as NO_VALUE.
		/// </summary>
		public void GetLoggingFunctionStatistics(LoggingFunction a_LoggingFunction, ConfigFile a_objConfigFile)
		{
			m_dMin		= DEFAULT_MAX;
			m_dtMin		= DateTime.MaxValue;
			m_dMax		= LoggingFunction.NO_VALUE;
			m_dtMax		= DateTime.MinValue;
			m_dVolume	= ((LoggingFunctionEnum) a_LoggingFunction.Type == LoggingFunctionEnum.Flow) ? 0.0 : LoggingFunction.NO_VALUE;
			m_dAverage	= ((LoggingFunctionEnum) a_LoggingFunction.Type == LoggingFunctionEnum.Flow) ? 0.0 : LoggingFunction.NO_VALUE;

			DateTime dtDayStart = new DateTime(m_dtDate.Year, m_dtDate.Month, m_dtDate.Day, 0, 0, 0);
			// The day ends at 23:59:59, so a reading later within that final second falls outside
			// the day.
			DateTime dtDayEnd = new DateTime(m_dtDate.Year, m_dtDate.Month, m_dtDate.Day, 23, 59, 59);
			DataUnitsEnum duDefault = DataUnitsType.GetDefaultUnits(a_LoggingFunction);
			double dblReading;
			DateTime dtReading;
			bool blnValidReading = true;
			int iReadingCount = 0;

			// Readings are fetched in the function's default units from the start of the day, and
			// GetNextReading stops at the end of the day and updates blnValidReading for each
			// reading.
			if (a_LoggingFunction.GetFirstReading(out dblReading, out dtReading, dtDayStart, (DataUnitsType) duDefault, true))
			{
				do
				{
					// Invalid readings, no-value readings and readings outside the day are
					// skipped, and only the readings used are counted in iReadingCount.
					if (blnValidReading &&
						!LoggingFunction.IsNoValueReading(dblReading) &&
						dtReading >= dtDayStart && dtReading <= dtDayEnd)
					{
						// Strict comparisons keep the earliest time when several readings share
						// the minimum or the maximum.
						if (dblReading < m_dMin)
						{
							m_dMin	= dblReading;
							m_dtMin	= dtReading;
						}

						if (dblReading > m_dMax)
						{
							m_dMax	= dblReading;
							m_dtMax	= dtReading;
						}

						if ((LoggingFunctionEnum) a_LoggingFunction.Type == LoggingFunctionEnum.Flow)
						{
							// Sample-type flow functions add nothing to the volume, and other flow
							// readings add rate times interval, so 2 litres per second over a
							// 900-second interval adds 1800.
							if (a_LoggingFunction.ReadingsType.ReadingsTypeEnum != ReadingsTypeEnum.Sample)
							{
								m_dVolume += DataUnitsType.ConvertUnits(dblReading, duDefault, DataUnitsEnum.litres_per_second) *
									a_LoggingFunction.DataInterval.TotalSeconds;
							}

							// The raw readings, in default units, are summed and later divided by
							// iReadingCount.
							m_dAverage += dblReading;
						}

						iReadingCount++;
					}
				}
				while (a_LoggingFunction.GetNextReading(out dblReading, out dtReading, dtDayEnd, ref blnValidReading));
			}

			// If no reading fell below the starting value, the minimum is still DEFAULT_MAX and is
			// reported as NO_VALUE, and the maximum likewise stays NO_VALUE when no reading was
			// used.
			if (LoggingFunction.IsZeroValue(DEFAULT_MAX - m_dMin))
			{
				m_dMin = LoggingFunction.NO_VALUE;
			}

			if (!LoggingFunction.IsNoValueReading(m_dVolume))
			{
				// The summed volume is converted, with Pulse as the source unit, into the unit
				// given to the constructor.
				m_dVolume = DataUnitsType.ConvertUnits(m_dVolume, DataUnitsEnum.Pulse, m_duVolume);
			}

			// The sum is divided by the readings used: a sum of 30 over 3 readings gives 10. A zero
			// sum is reported as NO_VALUE rather than 0, and an average never summed stays NO_VALUE.
			if (!LoggingFunction.IsNoValueReading(m_dAverage) && !LoggingFunction.IsZeroValue(m_dAverage))
			{
				m_dAverage /= iReadingCount;
			}
			else
			{
				m_dAverage = LoggingFunction.NO_VALUE;
			}
		}
	}
}
