using System;

namespace Astro
{
	/// <summary>
	/// Klasse, welche die julianische Zeit bestimmt.
	/// </summary>
	public class Time
	{
		/// <summary>
		/// Die julianische Zeit berechnen.
		/// </summary>
		/// <param name="date">Datum, für das die julianische Zeit berechnet werden soll.</param>
		/// <returns>Die julianische Zeit für das angegebene Datum.
		/// </returns>
		public double JulianDate(DateTime date)
		{
			double offset = 2451544.5; // julianische Zeit am 01.01.2000, 0 Uhr
			TimeSpan ts = new TimeSpan(date.Ticks);
			double julday = ts.TotalDays; // Tage seit 01.01.0001
			// Referenzdatum mit bekannter julianischer Zeit
			DateTime start = new System.DateTime(2000,1,1);
			TimeSpan startspan = new TimeSpan(start.Ticks);
			double startday = startspan.TotalDays; // Tage seit 01.01.0001 bis startday
			// Adds the days since 2000-01-01 00:00 to that day's Julian date. Example: 2000-01-02
			// 12:00 gives 2451546.0. The DateTime Kind is not considered.
			return offset - startday + julday; // Julianische Zeit
		}

		public double JulianDate(double days)
		{
			// days counts from 0001-01-01; one day is 864,000,000,000 ticks.
			return JulianDate(new System.DateTime((long)(days * 86400000.0 * 10000.0)));
		} 

        public double put_in_360(double x) 
        {
            // Winkel in den Bereich 0 bis 360 bringen
            double result = x - Math.Round(x/360) * 360;
            // Math.Round can leave a result between -180 and 0. Example: -100 stays -100 and
            // becomes 260.
            while (result < 0)
                result += 360;
            return result;
        }


        public double StarTime(DateTime date) 
        {
            double t = JulianDate(date);
            // T is in Julian centuries from 2451545, which is 2000-01-01 12:00.
            double T = (t - 2451545) / 36525;
            // Mean sidereal time at Greenwich, in degrees.
            return put_in_360(280.46061837 + 360.98564736629 * (t - 2451545) +
                           T * T * (0.000387933 - T / 38710000));

        }


        public double StarTime(double days) 
        {
            return StarTime(new System.DateTime((long)(days * 86400000.0 * 10000.0)));
        }



	}
}
