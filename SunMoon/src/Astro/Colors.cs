/*
 * Static color helpers: a percentage-to-level mapping, linear blending between two colors, a
 * clamped gray shade and a channel sum.
 */
using System;
using System.Drawing;

namespace Astro
{
	/// <summary>
	/// Summary description for Colors.
	/// </summary>
	public class Colors
	{
		public static int MHStufe(int Percent)
		{
			// Rounds to tens, then caps the level: 64 gives 6, which returns 5, and 75 gives 8,
			// which returns 6.
			int result = (int) Math.Round(Percent/10.0);
            if (result < 6)
            {
                return result;
            }
            else 
            {
                if (result == 6)
                {
                    return 5;
                }
                else 
                {
                    if (result > 6)
                    {
                        return 6;
                    }
                    else 
                    {
                        return 0;
                    }
                }
            }
		}

		public static Color DayColor = Color.FromArgb(192,255,255);

		public enum LightState
		{
			lsDay,
			lsTwylight,
			lsMoonLight,
			lsNight
		}

		public static Color InterColor(Color StartColor, Color EndColor, int Position, int Steps)
		{
		    byte[] S = new byte[3];
		    int[] E = new int[3];

			try
			{
				S[0] = StartColor.R;
				S[1] = StartColor.G;
				S[2]= StartColor.B;
                E[0] = EndColor.R - S[0];
                E[1] = EndColor.G - S[1];
                E[2] = EndColor.B - S[2];
                // Position 0 yields StartColor and Position Steps-1 yields EndColor, with integer
                // division truncating the steps between.
                return Color.FromArgb(
                    S[0] + Position * (E[0]) / (Steps - 1),
                    S[1] + Position * (E[1]) / (Steps - 1),
                    S[2] + Position * (E[2]) / (Steps - 1));
            }
			catch
			{
				// Steps of 1 divides by zero and out-of-range channels throw; both fall back to
				// StartColor.
				return StartColor;
			}
		}

		public static Color Hell(double value, double max)
		{
			int Dot;
			// Scales value against max to 0..255 and clamps it, so value 2 with max 1 gives white.
			int p = (int) Math.Round(value / max * 255);

			if (p > 255)
			{Dot = 255;}
			else
			{
				if (p < 0)
				{Dot = 0;}
				else
				{Dot = p;}
			}
			return Color.FromArgb(Dot,Dot,Dot);
		}

		/// <summary>
		/// Sum of the three channels, from 0 for black to 765 for white.
		/// </summary>
		public static int Brightness(Color C)
		{return C.R + C.G + C.B;}
	}
}
