/*
 * Plain holder of display option flags for clock and moon.
 */
using System.Security.Cryptography;

namespace Astro
{
	public class Config
	{
		public bool digitalClock;
		
		public bool MoonBrightnessReal;
		public bool MoonBGBlack;
	}
}
