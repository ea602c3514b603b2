using System;
using System.Drawing;

namespace Astro
{
	/// <summary>
	/// Sonne und Mond: Höhe, Auf- und Untergang, Mondphase, Tierkreis, Himmelsfarbe.
	/// Alle Zeiten sind UTC. Positionen aus Reihen niedriger Genauigkeit
	/// (Sonne etwa 0.01 Grad, Mond etwa 0.1 Grad).
	/// </summary>
	public class Calc
	{
		/// <summary>
		/// Ort: Breite und Länge in Grad, Nord und Ost positiv.
		/// </summary>
		public class GeoLocation
		{
			public string name;
			public double latitude;
			public double longitude;

			public GeoLocation(string name, double latitude, double longitude)
			{
				this.name = name;
				this.latitude = latitude;
				this.longitude = longitude;
			}
		}

		public const int TwyLightAngle = -6;	// bürgerliche Dämmerung, Grad

		public enum T_RiseSet {_rise, _set};

		private const double Rad = Math.PI / 180;
		// Sonne: Oberrand am Horizont, 16' Halbmesser und 34' Refraktion.
		private const double SunRiseAlt = -0.833;
		// Mond: geozentrische Höhe des Mittelpunkts; mittlere Parallaxe 0.95 Grad weniger
		// Halbmesser und Refraktion, so dass der Oberrand am Horizont erscheint.
		internal const double MoonRiseAlt = 0.125;
		// Dynamische Zeit läuft der Weltzeit um rund 69 s voraus (2024).
		private const double DeltaT = 69.0 / 86400;

		private Time time = new Time();

		// Julianische Jahrhunderte seit J2000.0 (dynamische Zeit)
		private double JC(DateTime utc)
		{
			return (time.JulianDate(utc) + DeltaT - 2451545) / 36525;
		}

		// Länge des aufsteigenden Mondknotens (Bogenmaß), für die Nutation
		private static double Omega(double T)
		{
			return (125.04452 - 1934.136261 * T) * Rad;
		}

		// Scheinbare ekliptikale Länge der Sonne (Grad), mit Aberration und Nutation
		private double SunLongitude(double T)
		{
			double M = (357.52911 + 35999.05029 * T) * Rad;	// mittlere Anomalie
			double C = (1.914602 - 0.004817 * T) * Math.Sin(M)	// Mittelpunktsgleichung
				+ 0.019993 * Math.Sin(2 * M) + 0.000289 * Math.Sin(3 * M);
			return time.put_in_360(280.46646 + 36000.76983 * T + C - 0.00569 - 0.00478 * Math.Sin(Omega(T)));
		}

		// Scheinbare ekliptikale Länge und Breite des Mondes (Grad), die größten periodischen Terme
		private void MoonEcliptic(double T, out double lambda, out double beta)
		{
			double D = (297.8501921 + 445267.1114034 * T) * Rad;	// mittlere Elongation
			double M = (357.5291092 + 35999.0502909 * T) * Rad;	// Anomalie der Sonne
			double A = (134.9633964 + 477198.8675055 * T) * Rad;	// Anomalie des Mondes
			double F = (93.2720950 + 483202.0175233 * T) * Rad;	// Argument der Breite
			lambda = time.put_in_360(218.3164477 + 481267.88123421 * T
				+ 6.288774 * Math.Sin(A) + 1.274027 * Math.Sin(2 * D - A) + 0.658314 * Math.Sin(2 * D)
				+ 0.213618 * Math.Sin(2 * A) - 0.185116 * Math.Sin(M) - 0.114332 * Math.Sin(2 * F)
				+ 0.058793 * Math.Sin(2 * D - 2 * A) + 0.057066 * Math.Sin(2 * D - M - A)
				+ 0.053322 * Math.Sin(2 * D + A) + 0.045758 * Math.Sin(2 * D - M)
				- 0.040923 * Math.Sin(M - A) - 0.034720 * Math.Sin(D) - 0.030383 * Math.Sin(M + A)
				+ 0.015327 * Math.Sin(2 * D - 2 * F) - 0.012528 * Math.Sin(A + 2 * F)
				+ 0.010980 * Math.Sin(A - 2 * F) + 0.010675 * Math.Sin(4 * D - A)
				+ 0.010034 * Math.Sin(3 * A) + 0.008548 * Math.Sin(4 * D - 2 * A)
				- 0.007888 * Math.Sin(2 * D + M - A) - 0.006766 * Math.Sin(2 * D + M)
				- 0.005163 * Math.Sin(D - A) + 0.004987 * Math.Sin(D + M) + 0.004036 * Math.Sin(2 * D - M + A)
				- 0.00478 * Math.Sin(Omega(T)));
			beta = 5.128122 * Math.Sin(F) + 0.280602 * Math.Sin(A + F) + 0.277693 * Math.Sin(A - F)
				+ 0.173237 * Math.Sin(2 * D - F) + 0.055413 * Math.Sin(2 * D - A + F)
				+ 0.046271 * Math.Sin(2 * D - A - F) + 0.032573 * Math.Sin(2 * D + F)
				+ 0.017198 * Math.Sin(2 * A + F);
		}

		// Geozentrische Höhe (Grad) über dem Horizont des Ortes, Sonne oder Mond
		internal double Hoehe(GeoLocation loc, DateTime utc, bool sun)
		{
			double T = JC(utc), lambda, beta = 0;
			if (sun) lambda = SunLongitude(T);
			else MoonEcliptic(T, out lambda, out beta);
			double eps = (23.439291 - 0.0130042 * T + 0.00256 * Math.Cos(Omega(T))) * Rad;
			double l = lambda * Rad, b = beta * Rad;
			// ekliptikal -> äquatorial: Rektaszension und Deklination
			double ra = Math.Atan2(Math.Sin(l) * Math.Cos(eps) - Math.Tan(b) * Math.Sin(eps), Math.Cos(l));
			double dec = Math.Asin(Math.Sin(b) * Math.Cos(eps) + Math.Cos(b) * Math.Sin(eps) * Math.Sin(l));
			double H = (time.StarTime(utc) + loc.longitude) * Rad - ra;	// Stundenwinkel
			double phi = loc.latitude * Rad;
			return Math.Asin(Math.Sin(phi) * Math.Sin(dec) + Math.Cos(phi) * Math.Cos(dec) * Math.Cos(H)) / Rad;
		}

		/// <summary>
		/// Höhe der Sonne (Grad) am Ort zur Zeit utc.
		/// </summary>
		public double HSonne(GeoLocation loc, DateTime utc)
		{
			return Hoehe(loc, utc, true);
		}

		/// <summary>
		/// Elongation des Mondes von der Sonne, 0 bis 360 Grad:
		/// 0 Neumond, 90 erstes Viertel, 180 Vollmond, 270 letztes Viertel.
		/// </summary>
		public double moon_phase_angle(DateTime d)
		{
			double T = JC(d), lambda, beta;
			MoonEcliptic(T, out lambda, out beta);
			return time.put_in_360(lambda - SunLongitude(T));
		}

		public double age_of_moon_degrees(DateTime d)
		{
			return moon_phase_angle(d);
		}

		/// <summary>
		/// Beleuchteter Anteil der Mondscheibe, 0 bis 1.
		/// </summary>
		public double current_phase(DateTime d)
		{
			double T = JC(d), lambda, beta;
			MoonEcliptic(T, out lambda, out beta);
			// Phasenwinkel = 180 - wahre Elongation (die Entfernung der Sonne ist groß)
			return (1 - Math.Cos(beta * Rad) * Math.Cos((lambda - SunLongitude(T)) * Rad)) / 2;
		}

		/// <summary>
		/// Tierkreiszeichen des Mondes (tropisch): 1 Widder ... 12 Fische.
		/// </summary>
		public int MoonZodiacNr(DateTime utc)
		{
			double lambda, beta;
			MoonEcliptic(JC(utc), out lambda, out beta);
			return (int)(lambda / 30) % 12 + 1;
		}

		/// <summary>
		/// Erster Auf- oder Untergang (UTC) von Sonne (sun) oder Mond ab Beginn des Tages day am
		/// Ort, d.h. ab day 00:00 um -Länge/15 Stunden verschoben (mittlere Ortszeit). Kommt
		/// keiner innerhalb von 48 Stunden, wird das Ende der Suche zurückgegeben.
		/// </summary>
		public DateTime Calc_Set_Rise(DateTime day, GeoLocation loc, bool sun, T_RiseSet kind)
		{
			double h0 = sun ? SunRiseAlt : MoonRiseAlt;
			int sign = (kind == T_RiseSet._rise) ? 1 : -1;	// Aufgang: die Höhe steigt über h0
			DateTime t = day.Date.AddHours(-loc.longitude / 15);
			DateTime end = t.AddHours(48);
			bool over = sign * (Hoehe(loc, t, sun) - h0) > 0;
			// in 10-Minuten-Schritten suchen, dann auf eine Sekunde halbieren
			while (t < end)
			{
				DateTime t1 = t.AddMinutes(10);
				bool over1 = sign * (Hoehe(loc, t1, sun) - h0) > 0;
				if (!over && over1)
				{
					while ((t1 - t).TotalSeconds > 1)
					{
						DateTime m = t.AddTicks((t1 - t).Ticks / 2);
						if (sign * (Hoehe(loc, m, sun) - h0) > 0) t1 = m;
						else t = m;
					}
					return t1;
				}
				t = t1;
				over = over1;
			}
			return end;
		}

		/// <summary>
		/// Himmelsfarbe: Aqua bei Tag, in der Dämmerung (bis TwyLightAngle) von DayColor nach
		/// Navy, danach Grau nach dem Mondlicht (höchstens ein Viertel Weiß) oder Schwarz.
		/// </summary>
		public Color SkyColor(GeoLocation loc, DateTime utc)
		{
			double h = HSonne(loc, utc);
			Moon moon = new Moon();
			Colors.LightState state = Colors.LightState.lsDay;
			if (h <= SunRiseAlt)
			{
				state = Colors.LightState.lsTwylight;
				if (h < TwyLightAngle)
				{
					moon.Calc(loc, utc);
					state = (moon.Helligkeit > 0) ? Colors.LightState.lsMoonLight : Colors.LightState.lsNight;
				}
			}
			switch (state)
			{
				case Colors.LightState.lsDay: return Color.Aqua;
				case Colors.LightState.lsTwylight:
					// Stufe 1 knapp unter dem Horizont bis 10 bei TwyLightAngle
					return Colors.InterColor(Colors.DayColor, Color.Navy, (int)Math.Round(h * 10 / TwyLightAngle), 11);
				case Colors.LightState.lsMoonLight: return Colors.Hell(moon.Helligkeit, 4);
				default: return Color.Black;
			}
		}
	}
}
