/*
 * Wraps one logging function as a cursor over its readings and keeps the latest reading, its time
 * and its validity in one chosen unit. The constructor chooses that unit. GetFirstReading starts
 * the walk from a date, and GetNextReading then advances up to an end date, with each call
 * overwriting the stored values.
 */
using System;

using DalleRex.CommonData;
using Valmebex.Utilities;

namespace DalleRex.Reporting
{
	internal class ReadingInfo
	{
		#region Data Members

		private double m_dblReading;
		private LoggingFunction m_lfCurrent;
		private bool m_blnValidReading;
		private DataUnitsType duCurrent;
		private ConfigFile m_objConfigFile = new ConfigFile();
		private DateTime m_dtReadingDate = DateTime.MinValue;

		#endregion

		public ReadingInfo(LoggingFunction a_lfCurrent)
		{
			m_lfCurrent = a_lfCurrent;

			DataUnitsEnum duUnits = DataUnitsEnum.Unknown;

			// Channel, average, minimum and maximum functions are read in the function's default
			// units, the units of the statistics shown. Other types keep their logged units.
			if (m_lfCurrent.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Channel ||
				m_lfCurrent.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Average ||
				m_lfCurrent.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Minimum ||
				m_lfCurrent.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Maximum)
			{
				duUnits = DataUnitsType.GetDefaultUnits(m_lfCurrent);
			}
			else
			{
				duUnits = m_lfCurrent.DataUnits.DataUnitsEnum;
			}

			duCurrent = new DataUnitsType(duUnits);
		}

		#region Properties

		public double Reading
		{
			get { return m_dblReading; }
		}

		public DateTime ReadingDate
		{
			get { return m_dtReadingDate; }
		}

		public bool ValidReading
		{
			get { return m_blnValidReading; }
		}

		public LoggingFunction CurrentLoggingFunction
		{
			get { return m_lfCurrent; }
		}

		public DataUnitsType DataUnits
		{
			get { return duCurrent; }
		}

		#endregion

		public bool GetFirstReading(DateTime a_dtStartDate)
		{
			// The stored validity is the result of this call, and GetNextReading then updates the
			// same flag by reference.
			m_blnValidReading = m_lfCurrent.GetFirstReading(out m_dblReading, out m_dtReadingDate, a_dtStartDate, duCurrent, true, true);
			return m_blnValidReading;
		}

		public bool GetNextReading(DateTime a_dtEndDate)
		{
			bool blnMoreReadings = m_lfCurrent.GetNextReading(out m_dblReading, out m_dtReadingDate, a_dtEndDate, ref m_blnValidReading);

			// Only Average functions have each next reading converted here, from their logged
			// units into the chosen unit.
			if (m_lfCurrent.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Average)
			{
				m_dblReading = DataUnitsType.ConvertUnits(m_dblReading, m_lfCurrent.DataUnits.DataUnitsEnum, duCurrent.DataUnitsEnum);
			}

			return blnMoreReadings;
		}
	}
}
