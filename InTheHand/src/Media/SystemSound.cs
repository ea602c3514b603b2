using System.Runtime.InteropServices;

namespace InTheHand.Media {
	/// <summary>
	/// Represents a sound associated with a system event.
	/// </summary>
	public sealed class SystemSound {
		private int mSoundType;
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern void MessageBeep(int type);
		
		/// <summary>
		/// Only SystemSounds creates instances; the stored code is passed unchanged to MessageBeep
		/// on every Play.
		/// </summary>
		internal SystemSound(int soundType) {
			mSoundType = soundType;
		}
		
		/// <summary>
		/// Plays the sound.
		/// </summary>
		public void Play() {
			MessageBeep(mSoundType);
		}
	}
}
