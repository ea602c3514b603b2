using System;
using System.Drawing;
using System.Windows.Forms;

namespace Astro
{
	/// <summary>
	/// Summary description for Clock.
	/// </summary>
	public class Clock : System.Windows.Forms.Control
	{
		private Point Center;	// Circle Center
		private int Radius; 	// Circle Radius

		private DateTime FTime;	// Property Time
		public DateTime Time
		{
			get {return FTime;}
			set
			{	FTime=value;
				Invalidate();		// causes repainting of surface
			}
		}

		// convert Coordinates
		private Point PointOfCircle(double Azimuth,int PercentWidth)
		{
			Point R = Center;	// Ergebnis
			// PercentWidth 100 lands on the rim; 95 gives the inner end of a tick mark.
			double r = (double)PercentWidth / 100 * Radius; // double der Länge
			// Azimuth 0 points to 12 o'clock and grows clockwise, because screen Y grows downward;
			// subtracting 90 moves cosine's zero from 3 o'clock to the top. Example: Azimuth 90
			// gives w = 0, a point right of the centre.
			double w = (Azimuth-90) * Math.PI / 180; 		// radian
			double x = Math.Cos(w) * r;						// double der X-Länge
			double y = Math.Sin(w) * r; 						// double der Y-Länge
			// Casting truncates toward zero, so points can sit one pixel inward.
			R.X = Center.X + (int)x;
			R.Y = Center.Y + (int)y;
			return R;			// Point Mittelpunkt + Länge
		}

		// Mittelpunkt und Radius folgen der Größe des Controls
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Center = new Point(ClientSize.Width / 2, ClientSize.Height / 2);
			Radius = Math.Min(ClientSize.Width, ClientSize.Height) / 2 - 1;
		}

		// Zeichnen des Control processed
		protected override void OnPaint(PaintEventArgs e)
		{
			Pen schwarz = new Pen(Color.Black);
			Pen navy = new Pen(Color.Navy);
			Brush hintergund = new SolidBrush(this.BackColor);
			Brush schwarzbr = new SolidBrush(Color.Black);
			Font schrift = new Font(
					"Arial",
					7.0f,	// Schriftgröße 7
					FontStyle.Regular); // not bold or italic

			// Uhr zeichnen
			e.Graphics.FillEllipse(				// Hintergrundfarbe füllen
				hintergund,
				Center.X-Radius,
				Center.Y-Radius,
				2 * Radius,
				2 * Radius);
			e.Graphics.DrawEllipse(				// Umrandung
				schwarz,
				Center.X-Radius,
				Center.Y-Radius,
				2*Radius,
				2*Radius);

			// Ziffern für die Stunden zeichnen

			// Ziffer: 12
			int Stunde = 12;
			// For hours 13 to 23 the numerals read 24, 18, 15 and 21; at 12 exactly they stay 12,
			// 6, 3 and 9.
			if (Time.Hour > 12) {Stunde +=12;}
			SizeF size;
			size=e.Graphics.MeasureString(Stunde.ToString(),schrift);
			e.Graphics.DrawString(
				Stunde.ToString(),
				schrift,
				schwarzbr,
				Center.X - (int)size.Width/2,
					Center.Y-Radius +1);
            // Ziffer: 6
			Stunde = 6;
			if (Time.Hour > 12) {Stunde +=12;}
			size=e.Graphics.MeasureString(Stunde.ToString(),schrift);
			e.Graphics.DrawString(
				Stunde.ToString(),
				schrift,
				schwarzbr,
				Center.X - (int)size.Width/2,
					Center.Y+Radius-(int)size.Height);
            // Ziffer: 3
			Stunde = 3;
			if (Time.Hour > 12) {Stunde +=12;}
			size=e.Graphics.MeasureString(Stunde.ToString(),schrift);
			e.Graphics.DrawString(
				Stunde.ToString(),
				schrift,
				schwarzbr,
				Center.X+Radius-(int)size.Width-1,
					Center.Y - (int)size.Height/2) ;
            // Ziffer: 9
			Stunde = 9;
			if (Time.Hour > 12) {Stunde +=12;}
			size=e.Graphics.MeasureString(Stunde.ToString(),schrift);
			e.Graphics.DrawString(
				Stunde.ToString(),
				schrift,
				schwarzbr,
				Center.X-Radius+1,
					Center.Y - (int)size.Height/2);

			// Grad-Zeigerstriche etc.
			for(int Grad=0; Grad < 12; Grad++)
			{
				// Positions 0, 3, 6 and 9 already carry numerals, so only the other eight hours
				// get tick marks.
				if(Grad % 3 != 0)// alles außer der 4 Stunden
				{
					Point p1 = PointOfCircle(Grad*30,100);
					Point p2 = PointOfCircle(Grad*30,95);
					e.Graphics.DrawLine(schwarz,p1.X,p1.Y,p2.X,p2.Y);
				}
			}

			// Zeigerfarbe
			Brush blackbrush = new SolidBrush(Color.Navy);

			// kleiner Kreis in der Mitte
			e.Graphics.FillEllipse(
				blackbrush,
				Center.X-2,
				Center.Y-2,
				4,
				4);

			// Stundenzeiger zeichnen
			double Stundenpos = (Time.Hour+Time.Minute/60.0)/12*360;
			// The hour hand is a kite: centre, two side points at 40% and 10 degrees off, and the
			// tip at 60%. Hour 15:30 gives 465 degrees, which sin and cos treat like 105.
			Point[] A = new Point[4];
			A[0].X = Center.X;
			A[0].Y = Center.Y;
			A[1] = PointOfCircle(Stundenpos-10,40);
			A[2] = PointOfCircle(Stundenpos,60);
			A[3] = PointOfCircle(Stundenpos+10,40);
			e.Graphics.FillPolygon(blackbrush,A);

			// Minutenzeiger zeichnen
			Point PM = PointOfCircle((double)Time.Minute/60*360,85);
			e.Graphics.DrawLine(navy,Center.X,Center.Y,PM.X,PM.Y);
			schwarz.Dispose(); navy.Dispose(); hintergund.Dispose(); schwarzbr.Dispose(); schrift.Dispose(); blackbrush.Dispose();
		}

		// Hintergrundfärbung
		protected override void OnPaintBackground( PaintEventArgs pe )
		{
			// Only the area outside the circle keeps the parent's colour; OnPaint then fills the
			// circle itself with BackColor.
			pe.Graphics.Clear(Parent.BackColor); // Hintergrund zeichnen
		}
	}
}
