// Stand-in for the host program's utility library (Valmebex.Utilities): date helpers.
using System;

namespace Valmebex.Utilities
{
	public static class DateTimeUtilities
	{
		/// <summary>
		/// The latest multiple of the interval, counted from 0001-01-01, not after the time: 09:40
		/// with one hour gives 09:00, and any time with 24 hours gives its midnight.
		/// </summary>
		public static DateTime RoundDateTimeDown(this DateTime dtTime, TimeSpan tsInterval)
		{
			return new DateTime(dtTime.Ticks - dtTime.Ticks % tsInterval.Ticks, dtTime.Kind);
		}
	}
}
