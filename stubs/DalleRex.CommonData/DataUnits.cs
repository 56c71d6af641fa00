// Stand-in for the host program's common data library (DalleRex.CommonData): units and their
// conversions.
using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	public enum DataUnitsEnum
	{
		Unknown,
		Pulse,
		Gallon,
		HundredCubicFeet,
		litres_per_second,
		litres_per_minute,
		litres_per_hour,
		m3_per_hour,
		mm_per_day,
		mm_per_hr
	}

	/// <summary>
	/// A unit with its label. Units of one dimension convert through a base unit: volumes through
	/// litres (one pulse is one litre), flow rates through litres per second, rainfall rates
	/// through millimetres per hour.
	/// </summary>
	public class DataUnitsType
	{
		private enum Dimension { None, Volume, Flow, Rainfall }

		private class UnitInfo
		{
			public Dimension Dimension;
			public double ToBase;
			public string Label;
		}

		private static readonly Dictionary<DataUnitsEnum, UnitInfo> s_dictUnits = new Dictionary<DataUnitsEnum, UnitInfo>
		{
			{ DataUnitsEnum.Unknown, new UnitInfo { Dimension = Dimension.None, ToBase = 1, Label = "" } },
			{ DataUnitsEnum.Pulse, new UnitInfo { Dimension = Dimension.Volume, ToBase = 1, Label = "pulses" } },
			{ DataUnitsEnum.Gallon, new UnitInfo { Dimension = Dimension.Volume, ToBase = 3.785411784, Label = "gal" } },
			{ DataUnitsEnum.HundredCubicFeet, new UnitInfo { Dimension = Dimension.Volume, ToBase = 2831.6846592, Label = "HCF" } },
			{ DataUnitsEnum.litres_per_second, new UnitInfo { Dimension = Dimension.Flow, ToBase = 1, Label = "l/s" } },
			{ DataUnitsEnum.litres_per_minute, new UnitInfo { Dimension = Dimension.Flow, ToBase = 1.0 / 60, Label = "l/min" } },
			{ DataUnitsEnum.litres_per_hour, new UnitInfo { Dimension = Dimension.Flow, ToBase = 1.0 / 3600, Label = "l/h" } },
			{ DataUnitsEnum.m3_per_hour, new UnitInfo { Dimension = Dimension.Flow, ToBase = 1000.0 / 3600, Label = "m3/h" } },
			{ DataUnitsEnum.mm_per_day, new UnitInfo { Dimension = Dimension.Rainfall, ToBase = 1.0 / 24, Label = "mm/day" } },
			{ DataUnitsEnum.mm_per_hr, new UnitInfo { Dimension = Dimension.Rainfall, ToBase = 1, Label = "mm/hr" } },
		};

		public DataUnitsType(DataUnitsEnum eUnits)
		{
			DataUnitsEnum = eUnits;
		}

		public DataUnitsEnum DataUnitsEnum { get; }

		public string ShortDescription
		{
			get { return s_dictUnits[DataUnitsEnum].Label; }
		}

		public override string ToString()
		{
			return ShortDescription;
		}

		public static explicit operator DataUnitsType(DataUnitsEnum eUnits)
		{
			return new DataUnitsType(eUnits);
		}

		public static implicit operator DataUnitsEnum(DataUnitsType objUnits)
		{
			return objUnits.DataUnitsEnum;
		}

		/// <summary>Flow functions are shown in litres per second; others in their logged units.</summary>
		public static DataUnitsEnum GetDefaultUnits(LoggingFunction objFunction)
		{
			if (objFunction.Type.LoggingFunctionEnum == LoggingFunctionEnum.Flow &&
				s_dictUnits[objFunction.DataUnits.DataUnitsEnum].Dimension == Dimension.Flow)
			{
				return DataUnitsEnum.litres_per_second;
			}
			return objFunction.DataUnits.DataUnitsEnum;
		}

		/// <summary>
		/// Converts between units of one dimension. NO_VALUE, equal units and units of different
		/// dimensions give the value unchanged.
		/// </summary>
		public static double ConvertUnits(double dValue, DataUnitsEnum eFrom, DataUnitsEnum eTo)
		{
			UnitInfo objFrom = s_dictUnits[eFrom], objTo = s_dictUnits[eTo];
			if (eFrom == eTo || LoggingFunction.IsNoValueReading(dValue) ||
				objFrom.Dimension != objTo.Dimension || objFrom.Dimension == Dimension.None)
			{
				return dValue;
			}
			return dValue * objFrom.ToBase / objTo.ToBase;
		}

		/// <summary>The units that eUnits converts to, itself included.</summary>
		public static DataUnitsType[] GetConvertableUnits(LoggingFunctionEnum eFunction, DataUnitsEnum eUnits)
		{
			List<DataUnitsType> lstUnits = new List<DataUnitsType>();
			Dimension eDimension = s_dictUnits[eUnits].Dimension;
			foreach (KeyValuePair<DataUnitsEnum, UnitInfo> objPair in s_dictUnits)
			{
				if (objPair.Key == eUnits || (eDimension != Dimension.None && objPair.Value.Dimension == eDimension))
				{
					lstUnits.Add(new DataUnitsType(objPair.Key));
				}
			}
			return lstUnits.ToArray();
		}
	}
}
