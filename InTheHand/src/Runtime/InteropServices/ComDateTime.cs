using System;

namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Converts between DateTime and the OLE Automation date a VT_DATE holds.
	/// </summary>
	public sealed class ComDateTime
	{
		private ComDateTime()
		{
		}
		/// <summary>
		/// Days since midnight 30 December 1899, the time of day as the fraction.
		/// </summary>
		public static double ToOADate(DateTime value)
		{
			return value.ToOADate();
		}
		public static DateTime FromOADate(double d)
		{
			return DateTime.FromOADate(d);
		}
	}
}
