/*
 * Each property read returns a new SystemSound carrying its own fixed code, which SystemSound.Play
 * passes to MessageBeep. The private constructor leaves only these static properties for callers
 * to use.
 */
namespace InTheHand.Media {
	/// <summary>
	/// Allows the playing of SystemSound instances.
	/// </summary>
	public sealed class SystemSounds {
		private SystemSounds() {
		}
		public static SystemSound Beep {
			get { return new SystemSound(0x00000000); }
		}
		public static SystemSound Asterisk {
			get { return new SystemSound(0x00000040); }
		}
		public static SystemSound Exclamation {
			get { return new SystemSound(0x00000030); }
		}
		public static SystemSound Question {
			get { return new SystemSound(0x00000020); }
		}
		public static SystemSound Hand {
			get { return new SystemSound(0x00000010); }
		}
	}
}
