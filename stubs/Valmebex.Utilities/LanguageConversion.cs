// Stand-in for the host program's utility library (Valmebex.Utilities): number formats.
using System;
using System.Globalization;

namespace Valmebex.Utilities
{
	public class LanguageConversion
	{
		/// <summary>The database's own number format (en-GB: point as decimal separator).</summary>
		public IFormatProvider NumberFormat
		{
			get { return CultureInfo.GetCultureInfo("en-GB").NumberFormat; }
		}

		/// <summary>
		/// Parses a number typed with either a point or a comma as decimal separator; throws
		/// FormatException otherwise, and for "NaN" and "Infinity", which are no typed number.
		/// </summary>
		public static double NumberSeparatorDouble(string strValue)
		{
			double dValue = double.Parse(strValue.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
			if (double.IsNaN(dValue) || double.IsInfinity(dValue))
			{
				throw new FormatException(string.Format("\"{0}\" is not a number.", strValue));
			}
			return dValue;
		}
	}
}
