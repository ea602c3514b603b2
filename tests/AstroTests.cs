/*
 * Checks the Astro calculations against known results. It covers when the latest moon phase of
 * each kind fell, phase angle and lit fraction, sunrise and sunset in UTC, the polar night case,
 * and the sky colour from daylight and moonlight. It also covers how Moon.Draw shades the disc,
 * time zone and summer time rules, and the painted Clock face. Computed times go through Near with
 * a tolerance in minutes, never exact equality.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Astro;
using Xunit;

namespace Tests
{
	public class AstroTests
	{
		static readonly Calc.GeoLocation Berlin = new Calc.GeoLocation("Berlin", 52.52, 13.405);
		static readonly Calc.GeoLocation NewYork = new Calc.GeoLocation("New York", 40.71, -74.01);

		/// <summary>
		/// Passes when actual lies within the given minutes either side of expected; the message
		/// shows both in universal sortable form.
		/// </summary>
		static void Near(DateTime expected, DateTime actual, double minutes)
		{
			Assert.True(Math.Abs((actual - expected).TotalMinutes) <= minutes, "expected " + expected.ToString("u") + ", got " + actual.ToString("u"));
		}

		[Fact]
		public void LastPhase_FindsJanuary2024Phases_AtOrBeforeTheDate()
		{
			Moon moon = new Moon();
			DateTime[] phases = {
				new DateTime(2024, 1, 11, 11, 57, 0), new DateTime(2024, 1, 18, 3, 52, 0),
				new DateTime(2024, 1, 25, 17, 54, 0), new DateTime(2024, 2, 2, 23, 18, 0) };
			// The index is cast to TMoonPhase, so the array must follow the enum order with the
			// new moon first. Each search starts three days after its phase, before the next phase
			// about a week on, so last_phase has to look back.
			for (int i = 0; i < 4; i++)
				Near(phases[i], moon.last_phase(phases[i].AddDays(3), (Moon.TMoonPhase)i), 10);
			// An hour before the new moon the latest one is a synodic month earlier.
			Near(new DateTime(2023, 12, 12, 23, 32, 0), moon.last_phase(phases[0].AddHours(-1), Moon.TMoonPhase.Newmoon), 10);
		}

		[Fact]
		public void FullMoon_IsFullyLitInLeo_NewMoonDark()
		{
			Calc calc = new Calc();
			DateTime full = new DateTime(2024, 1, 25, 17, 54, 0);
			Assert.Equal(5, calc.MoonZodiacNr(full));
			// At full moon the phase angle is 180 within 0.1 degree, and current_phase, the lit
			// fraction from 0 to 1, is near 1; at new moon it is near 0.
			Assert.InRange(calc.moon_phase_angle(full), 179.9, 180.1);
			Assert.InRange(calc.current_phase(full), 0.99, 1.0);
			Assert.InRange(calc.current_phase(new DateTime(2024, 1, 11, 11, 57, 0)), 0.0, 0.01);
		}

		[Fact]
		public void SunRiseSet_BerlinAndNewYork_Midsummer2024()
		{
			Calc calc = new Calc();
			DateTime day = new DateTime(2024, 6, 21);
			// Results are in UTC: Berlin's 02:43 rise is 04:43 in its summer time. Each time may
			// be off by 3 minutes.
			Near(new DateTime(2024, 6, 21, 2, 43, 0), calc.Calc_Set_Rise(day, Berlin, true, Calc.T_RiseSet._rise), 3);
			Near(new DateTime(2024, 6, 21, 19, 33, 0), calc.Calc_Set_Rise(day, Berlin, true, Calc.T_RiseSet._set), 3);
			// West of Greenwich the local evening falls on the next UTC day.
			Near(new DateTime(2024, 6, 21, 9, 25, 0), calc.Calc_Set_Rise(day, NewYork, true, Calc.T_RiseSet._rise), 3);
			Near(new DateTime(2024, 6, 22, 0, 31, 0), calc.Calc_Set_Rise(day, NewYork, true, Calc.T_RiseSet._set), 3);
		}

		[Fact]
		public void SunRise_PolarNight_ReturnsEndOfSearch_SoTheDayNeverMatches()
		{
			Calc.GeoLocation north = new Calc.GeoLocation("Longyearbyen", 78.0, 15.0);
			DateTime day = new DateTime(2024, 12, 15);
			DateTime rise = new Calc().Calc_Set_Rise(day, north, true, Calc.T_RiseSet._rise);
			// With no sunrise the end of the search comes back: midnight of the day plus 47 hours.
			// Adding the hour back gives midnight two days on, so its Day differs, and a caller
			// comparing days sees no rise.
			Assert.Equal(day.AddHours(-1 + 48), rise);
			Assert.NotEqual(day.Day, rise.AddHours(1).Day);
		}

		[Fact]
		public void SkyColor_DayTwilightMoonlightNight_AtBerlin()
		{
			Calc calc = new Calc();
			Moon moon = new Moon();
			// Noon UTC at midsummer in Berlin is full daylight, which gives Aqua.
			Assert.Equal(Color.Aqua, calc.SkyColor(Berlin, new DateTime(2024, 6, 21, 11, 0, 0)));
			// 20:00 UTC: the sun is about 4 degrees down, between DayColor and Navy.
			Color dusk = calc.SkyColor(Berlin, new DateTime(2024, 6, 21, 20, 0, 0));
			// Only inequalities are checked, so any blend that is bluer than red, less red than
			// DayColor and bluer than Navy passes.
			Assert.True(dusk.B > dusk.R && dusk.R < Colors.DayColor.R && dusk.B > Color.Navy.B, dusk.ToString());
			// The night of the January full moon: a grey of at most a quarter of white.
			DateTime fullNight = new DateTime(2024, 1, 25, 23, 0, 0);
			// Calc must run before Helligkeit is read. The expected colour comes from the same
			// Colors.Hell call, so this checks that SkyColor takes the moonlight case.
			moon.Calc(Berlin, fullNight);
			Assert.InRange(moon.Helligkeit, 0.99, 1.0);
			Assert.Equal(Colors.Hell(moon.Helligkeit, 4), calc.SkyColor(Berlin, fullNight));
			// The night of the new moon: no moon above the horizon, black.
			DateTime newNight = new DateTime(2024, 1, 11, 23, 0, 0);
			moon.Calc(Berlin, newNight);
			Assert.Equal(0, moon.Helligkeit);
			Assert.Equal(Color.Black, calc.SkyColor(Berlin, newNight));
		}

		[Fact]
		public void MoonDraw_DarkensLeftWhenWaxing_RightWhenWaning()
		{
			Moon moon = new Moon();
			// Two discs of radius 8 sit at (10,10) and (30,10), each sampled 5 pixels left and
			// right of its centre, inside the disc. The shadow is drawn in the given colour while
			// the lit side leaves the white background, so the black pixel shows the shaded side.
			// Colours are compared by ToArgb because Color equality also compares names.
			using (Bitmap b = new Bitmap(40, 20))
			using (Graphics g = Graphics.FromImage(b))
			{
				g.Clear(Color.White);
				moon.Angle = 90;	// first quarter: lit on the right
				moon.Draw(g, 10, 10, 8, Color.Black);
				moon.Angle = 270;	// last quarter: lit on the left
				moon.Draw(g, 30, 10, 8, Color.Black);
				Assert.Equal(Color.Black.ToArgb(), b.GetPixel(5, 10).ToArgb());
				Assert.Equal(Color.White.ToArgb(), b.GetPixel(15, 10).ToArgb());
				Assert.Equal(Color.White.ToArgb(), b.GetPixel(25, 10).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), b.GetPixel(35, 10).ToArgb());
			}
		}

		[Fact]
		public void TimeZone_EURule_SwitchesAtTheLastSundays()
		{
			TTimeZone tz = new TTimeZone();
			// One hour as a fraction of a day, as LoadTown stores it. No rule is set, so the
			// default rule is what is tested.
			tz.UTCOffset = 1.0 / 24;
			// 2024: summer time from Sunday 31.03. to Sunday 27.10.
			Assert.False(tz.IsSummerTime(new DateTime(2024, 3, 30, 23, 59, 0)));
			// Each switch is tested at midnight of its Sunday, with 23:59 the day before still on
			// the old side.
			Assert.True(tz.IsSummerTime(new DateTime(2024, 3, 31)));
			Assert.True(tz.IsSummerTime(new DateTime(2024, 10, 26, 23, 59, 0)));
			Assert.False(tz.IsSummerTime(new DateTime(2024, 10, 27)));
			// Winter noon UTC is 13:00 local and summer noon is 14:00, and UTC undoes LocalTime.
			Assert.Equal(new DateTime(2024, 3, 30, 13, 0, 0), tz.LocalTime(new DateTime(2024, 3, 30, 12, 0, 0)));
			Assert.Equal(new DateTime(2024, 7, 1, 14, 0, 0), tz.LocalTime(new DateTime(2024, 7, 1, 12, 0, 0)));
			Assert.Equal(new DateTime(2024, 7, 1, 12, 0, 0), tz.UTC(new DateTime(2024, 7, 1, 14, 0, 0)));
			// 2021: 31.10. is itself the last Sunday.
			Assert.True(tz.IsSummerTime(new DateTime(2021, 10, 30, 23, 59, 0)));
			Assert.False(tz.IsSummerTime(new DateTime(2021, 10, 31)));
		}

		[Fact]
		public void DSTRule_SouthernRule_WrapsTheYearEnd()
		{
			TDSTRule rule = new TDSTRule();
			rule.StartRule = "first so after 01.10.";	// 2024: 06.10.
			rule.EndRule = "first so after 01.04.";		// 2024: 07.04.
			Assert.True(rule.Valid);
			// The start rule falls later in the year than the end rule, so summer time runs across
			// the year end: on in January, off between the April and October Sundays.
			Assert.True(rule.IsSummerTime(new DateTime(2024, 1, 15)));
			Assert.True(rule.IsSummerTime(new DateTime(2024, 4, 6, 23, 0, 0)));
			Assert.False(rule.IsSummerTime(new DateTime(2024, 4, 7)));
			Assert.False(rule.IsSummerTime(new DateTime(2024, 10, 5, 23, 0, 0)));
			Assert.True(rule.IsSummerTime(new DateTime(2024, 10, 6)));
			// In summer time the current offset is the rule's common one.
			Assert.Equal(rule.CommonDSTOffs, rule.CurrentDSTOffs(new DateTime(2024, 12, 25)));
		}

		[Fact]
		public void DSTRule_UnparsableRule_LeavesNoSummerTime()
		{
			TDSTRule rule = new TDSTRule();
			rule.StartRule = "last mo before 31.03.";	// only Sunday ("so") is known
			rule.EndRule = "last so before 30.10.";
			// One unreadable rule makes the whole rule invalid, and an invalid rule gives neither
			// summer time nor an offset.
			Assert.False(rule.Valid);
			Assert.False(rule.IsSummerTime(new DateTime(2024, 7, 1)));
			Assert.Equal(0, rule.CurrentDSTOffs(new DateTime(2024, 7, 1)));
		}

		[Fact]
		public void Clock_SizedControl_PaintsAFaceWithinItsBounds()
		{
			// The Clock sits in a white form, and DrawToBitmap paints it into a bitmap of its own
			// size.
			using (Form f = new Form())
			{
				f.BackColor = Color.White;
				Clock clock = new Clock();
				clock.BackColor = Color.White;
				clock.Size = new Size(120, 100);
				f.Controls.Add(clock);
				clock.Time = new DateTime(2024, 1, 1, 10, 10, 0);
				using (Bitmap b = new Bitmap(120, 100))
				{
					clock.DrawToBitmap(b, new Rectangle(0, 0, 120, 100));
					// centre (60, 50), radius 49: the rim is drawn all round
					int rim = 0;
					// Checks 36 points, one every 10 degrees, on the circle of radius 49 around
					// (60,50). A point counts when any pixel of its 3x3 neighbourhood is below 300
					// on Colors.Brightness. Math.Min keeps that neighbourhood inside the bitmap at
					// the right and bottom edges.
					for (int a = 0; a < 360; a += 10)
					{
						int x = 60 + (int)Math.Round(49 * Math.Cos(a * Math.PI / 180));
						int y = 50 + (int)Math.Round(49 * Math.Sin(a * Math.PI / 180));
						bool dark = false;
						for (int dx = -1; dx <= 1; dx++)
							for (int dy = -1; dy <= 1; dy++)
								if (Colors.Brightness(b.GetPixel(Math.Min(119, x + dx), Math.Min(99, y + dy))) < 300) dark = true;
						if (dark) rim++;
					}
					Assert.Equal(36, rim);
					// outside the circle only the background
					Assert.Equal(Color.White.ToArgb(), b.GetPixel(2, 2).ToArgb());
					// On a 120 by 100 control the face follows the smaller side, so the corners
					// stay clear.
					Assert.Equal(Color.White.ToArgb(), b.GetPixel(117, 97).ToArgb());
				}
			}
		}
	}
}
