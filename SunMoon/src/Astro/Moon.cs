using System;
using System.Drawing;

namespace Astro
{
	/// <summary>
	/// Der Mond: Phasen, Symbol, Helligkeit am Ort. Zeiten sind UTC.
	/// </summary>
	public class Moon
	{
		public enum TMoonPhase {Newmoon, FirstQuarter, Fullmoon, LastQuarter};

		public double Angle;		// Elongation von der Sonne in Grad, wie Calc.moon_phase_angle
		public double Helligkeit;	// beleuchteter Anteil, solange der Mond über dem Horizont steht, sonst 0

		private Astro.Calc calc = new Astro.Calc();
		private Time time = new Time();

		/// <summary>
		/// Zeitpunkt der letzten Phase phase zu oder vor d.
		/// </summary>
		public DateTime last_phase(DateTime d, TMoonPhase phase)
		{
			const double Rate = 360 / 29.530589;	// mittlere Zunahme der Elongation, Grad je Tag
			double target = 90 * (int)phase;
			// um den Winkel seit der Phase zurück, dann nachbessern bis auf rund 0.1 s
			DateTime t = d.AddDays(-time.put_in_360(calc.moon_phase_angle(d) - target) / Rate);
			for (int i = 0; i < 30; i++)
			{
				double diff = time.put_in_360(calc.moon_phase_angle(t) - target + 180) - 180;
				t = t.AddDays(-diff / Rate);
				if (Math.Abs(diff) < 1e-5) break;
			}
			// knapp nach d gefunden: die Phase davor
			return (t > d) ? last_phase(d.AddDays(-1), phase) : t;
		}

		/// <summary>
		/// Zeichnet den unbeleuchteten Teil der Scheibe (Radius r, Mitte cx, cy) in der Farbe dark.
		/// Zunehmend ist die rechte Seite hell.
		/// </summary>
		public void Draw(Graphics g, int cx, int cy, int r, Color dark)
		{
			double k = Math.Cos(Angle * Math.PI / 180);	// 1 Neumond, 0 Viertel, -1 Vollmond
			if (k < -0.98) return;	// Vollmond: nichts dunkel
			// Dunkle Seite: links bei zunehmendem, rechts bei abnehmendem Mond.
			double s = (time.put_in_360(Angle) < 180) ? -1 : 1;
			// Rand der dunklen Seite von oben nach unten, dann über den Terminator (Halbellipse
			// mit der Halbachse k*r) zurück nach oben.
			const int N = 16;
			PointF[] P = new PointF[2 * N + 2];
			for (int i = 0; i <= N; i++)
			{
				double w = Math.PI * i / N;
				float y = (float)(cy - r * Math.Cos(w));
				P[i] = new PointF((float)(cx + s * r * Math.Sin(w)), y);
				P[2 * N + 1 - i] = new PointF((float)(cx - s * k * r * Math.Sin(w)), y);
			}
			using (Brush b = new SolidBrush(dark))
				g.FillPolygon(b, P);
		}

		/// <summary>
		/// Höhe des Mondes am Ort; setzt Helligkeit.
		/// </summary>
		public void Calc(Calc.GeoLocation loc, DateTime utc)
		{
			Helligkeit = (calc.Hoehe(loc, utc, false) > Astro.Calc.MoonRiseAlt) ? calc.current_phase(utc) : 0;
		}
	}
}
