using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.Media
{
	/// <summary>
	/// The SoundPlayer allows your Windows Forms application
	/// to play .wav sound files.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The <see cref="SoundPlayer"/> class represents the object
	/// that will play .wav sound files so your application can play
	/// a sound file. Sounds can be loaded from a file or a <see cref="Stream"/>
	/// and played synchronously or asynchronously. To stop playing
	/// the sound during asynchronous playback, call the <see cref="Stop"/>
	/// method. A <see cref="SoundPlayer"/> must be loaded with a sound 
	/// before it can be played.
	/// </para>
	/// <para>
	/// <b>Example</b>
	/// <br/>This example loads a sound named "notify.wav" and then plays it.
	/// <code>
	/// //Creates an instance and load the filename
    /// SoundPlayer soundPlayer = new SoundPlayer("notify.wav");
    /// //Plays it
    /// soundPlayer.Play();
    /// </code>
	/// </para>
	/// </remarks>
	public class SoundPlayer : System.ComponentModel.Component
	{
		// For loading from a stream.
		private System.IO.Stream mStream = null;
		/// <summary>
		/// Whole wave image copied from Stream. Non-null means PlaySound plays from memory; null
		/// means it plays from mSoundLocation.
		/// </summary>
		private byte[] mBuffer = null;
		/// <summary>
		/// The pin of the buffer an asynchronous sound plays from, held until the next sound or Stop.
		/// </summary>
		private GCHandle mPlaying;

		/// <summary>
		/// Initializes a new instance of the <see cref="SoundPlayer" />
		/// class.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Use the <see cref="SoundLocation"/> property
		/// to set the path to the .wav sound file, or use the <see cref="Stream"/> 
		/// property to set the stream to load the .wav sound from.
		/// </para>
		/// <para>
		/// <b>Example</b>
		/// <br/>This example creates a <see cref="SoundPlayer"/> instance
		/// and loads the sound from the file "Notify.wav". The sound can then
		/// be played using the Play method.
		/// <code>
		/// // Create the SoundPlayer instance and set the location of the sound.
		/// SoundPlayer myPlayer = new SoundPlayer();
		/// myPlayer.SoundLocation = "Notify.wav";
		/// </code>
		/// </para>
		/// </remarks>
		public SoundPlayer()
		{
		}
		

		/// <summary>
		/// Initializes a new instance of the <see cref="SoundPlayer" />
		/// class and sets the <see cref="Stream"/> value to the specified stream.
		/// </summary>
		/// <param name="stream">The stream from which the .wav sound file
		/// can be loaded.</param>
		/// <remarks>
		/// <para>
		/// When the <see cref="SoundPlayer"/> is initialized from a stream
		/// the <see cref="SoundLocation"/> property the will be empty.
		/// </para>
		/// <para>
		/// <b>Example</b>
		/// <br/>This example creates a <see cref="SoundPlayer"/> instance
		/// and loads the sound "beep.wav" from the stream. The sound can then
		/// be played using the Play method.
		/// <code>
		/// // Create the SoundPlayer instance and set the location of the sound.
		/// SoundPlayer myPlayer = new SoundPlayer(new FileStream("beep.wav", FileMode.Open));
		/// </code>
		/// </para>
		/// </remarks>
		public SoundPlayer(System.IO.Stream stream)
		{
			// Goes through the Stream setter, so the stream is read fully and closed before the
			// constructor returns.
			Stream = stream;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SoundPlayer" />
		/// class and sets the <see cref="SoundLocation"/> property to the specified path.
		/// </summary>
		/// <param name="soundLocation">The path and file name from which the .wav
		/// sound file can be loaded.</param>
		/// <remarks>
		/// <para>
		/// When the <see cref="SoundPlayer"/> is initialized from a file
		/// the <see cref="Stream"/> property will be nothing.
		/// </para>
		/// <para>
		/// <b>Example</b>
		/// <br/>This example creates a <see cref="SoundPlayer"/> instance
		/// and loads the sound from the file "notify.wav".
		/// The sound can then
		/// be played using the Play method.
		/// <code>
		/// // Create the SoundPlayer instance and set the location of the sound.
		/// SoundPlayer myPlayer = new SoundPlayer("notify.wav");
		/// </code>
		/// </para>
		/// </remarks>
		public SoundPlayer(string soundLocation)
		{
			// Goes through the setter: a path that does not exist is not stored, leaving
			// SoundLocation empty.
			SoundLocation = soundLocation;
		}

		/// <summary>
		/// Empty until an existing file path is assigned, and reset to empty when a stream is
		/// loaded.
		/// </summary>
		private string mSoundLocation = "";
		/// <summary>
		/// Specifies the location of the .wav sound to load.
		/// </summary>
		/// <value>
		/// The the location of the .wav sound to load.
		/// </value>
		/// <remarks><para>
		/// The SoundLocation property specifies the file name and
		/// path of the .wav sound file to load. The value is only taken
		/// if the file exists. To load
		/// from a stream, use the <see cref="Stream"/> property.
		/// </para>
		/// <para>
		/// <b>Example</b>
		/// <br/>This example creates a <see cref="SoundPlayer"/> instance.
		/// The SoundLocation property is then used to set the
		/// file path from which to load the sound. The sound can
		/// then be played using the Play method.
		/// <code>
		/// // Create the SoundPlayer instance and set the location of the sound.
		/// SoundPlayer myPlayer = new SoundPlayer();
		/// myPlayer.SoundLocation = "c:\\Windows\\Media\\notify.wav";
		/// myPlayer.Play();
		/// </code>
		/// </para></remarks>
		public string SoundLocation {
			get { return mSoundLocation; }
			set {
				// Only a path to an existing file is kept; any other value, null included, leaves
				// the previous location in place.
				if(System.IO.File.Exists(value)) {
					mSoundLocation = value;
					// Clearing Stream drops the memory buffer so playback switches to the file;
					// this raises StreamChanged before SoundLocationChanged.
					Stream = null;
				}
				// Raised on every assignment, even when the value was rejected.
				OnSoundLocationChanged(EventArgs.Empty);
			}
		}

	    private EventHandler soundLocationChanged;
        /// <summary>
        /// Occurs when the <see cref="SoundLocation"/> property has
        /// been changed.
        /// </summary>
		public event EventHandler SoundLocationChanged {	
		    // Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe
		    // calls do not lose handlers.
		    [MethodImpl(MethodImplOptions.Synchronized)]
		    add { soundLocationChanged += value; }
		    [MethodImpl(MethodImplOptions.Synchronized)]
		    remove { soundLocationChanged -= value; }
	    }
        /// <summary>
        /// Raises the <see cref="SoundLocationChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs" /> containing event data.</param>
        /// <remarks>
        /// <para>
        /// The <see cref="SoundLocationChanged" /> event occurs when
        /// the property <see cref="SoundLocation"/> was changed.
        /// </para>
        /// <para>
		/// <b>Notes to Inheritors</b>
		/// <br/>When overriding <see cref="OnSoundLocationChanged"/> in a derived
		/// class, be sure to call the base class's <see cref="OnSoundLocationChanged"/>
		/// method so that registered delegates receive the event.
		/// </para>
        /// </remarks>
        protected virtual void OnSoundLocationChanged(System.EventArgs e) {
		    if ((soundLocationChanged != null)) {
			    soundLocationChanged(this, e);
		    }
	    }
	    
		/// <summary>
		/// Gets or sets the <see cref="Stream"/> to load the sound from.
		/// </summary>
		/// <value>
		/// The <see cref="Stream"/> from which to load the .wav sound.
		/// </value>
		/// <remarks>
		/// <para>
		/// The <see cref="Stream"/> property contains the actual stream
		/// the sound will be loaded from. To load from a file,
		/// use the <see cref="SoundLocation"/> property.
		/// </para>
		/// <para>
		/// <b>Example</b>
		/// <br/>This demonstrates how to load the sound from a
		/// resource using a stream.
		/// <code>
		/// //Load the sound from a resource
		/// soundPlayer.Stream = PlayerTest.GetResourceStream("stapler.wav");
		/// </code>
		/// </para>
		/// </remarks>
		public System.IO.Stream Stream {
			get { return mStream; }
			set {
				mStream = value;
				if(value == null) {
					mBuffer = null;
				} else {
					// The buffer is sized from Length, so the stream must report its length; a
					// 44000-byte stream yields a 44000-byte buffer, filled from the stream's
					// current position by as many reads as it takes.
					mBuffer = new byte[value.Length];
					for (int n = 0, read = 1; n < mBuffer.Length && read > 0; n += read)
						read = value.Read(mBuffer, n, mBuffer.Length - n);
					// The stream is closed once copied; the Stream property then returns a closed
					// stream, and the caller cannot reuse it.
					value.Close();
					// A stream load clears the file path, and a valid file path clears the stream,
					// so the two sources are never both set.
					mSoundLocation = string.Empty;
				}
				OnStreamChanged(EventArgs.Empty);
			}
		}

        private EventHandler streamChanged;
        /// <summary>
        /// Occurs when the <see cref="Stream"/> property has
        /// been changed.
        /// </summary>
		public event EventHandler StreamChanged {
		    [MethodImpl(MethodImplOptions.Synchronized)]
		    add {streamChanged += value;
		    }
		    [MethodImpl(MethodImplOptions.Synchronized)]
		    remove {
			    streamChanged -= value;
		    }
	    }
	    /// <summary>
	    /// Raises the <see cref="StreamChanged" /> event.
	    /// </summary>
	    /// <param name="e">An <see cref="EventArgs" /> containing event data.</param>
	    /// <remarks>
	    /// <para>
	    /// The <see cref="StreamChanged" /> event occurs when
	    /// the property <see cref="Stream"/> was changed.
	    /// </para>
	    /// <para>
	    /// <b>Notes to Inheritors</b>
	    /// <br/>When overriding <see cref="OnStreamChanged"/> in a derived
	    /// class, be sure to call the base class's <see cref="OnStreamChanged"/>
	    /// method so that registered delegates receive the event.
	    /// </para>
	    /// </remarks>
	    protected virtual void OnStreamChanged(EventArgs e) {
		    if ((streamChanged != null)) {
			    streamChanged(this, e);
		    }
	    }

		/// <summary>
		/// Plays the .wav file using a new thread.
		/// </summary>
		/// <remarks>
		/// The <see cref="Play"/> method loads the sound
		/// from the location specified in the <see cref="SoundLocation"/>
		/// property or from a stream specified by the <see cref="Stream"/> property.
		/// It plays the sound once from the beginning of the .wav file.
		/// The sound is played asynchronously, and the thread returns
		/// to the caller immediately.
		/// <para>
		/// <b>Example</b>
		/// <br/>This example loads a sound named "notify.wav" and then plays it.
		/// <code>
		/// //Creates an instance and load the filename
		/// SoundPlayer soundPlayer = new SoundPlayer("notify.wav");
		/// //Plays it
		/// soundPlayer.Play();
		/// 
		/// </code>
		/// </para>
		/// To play the audio synchronously, call
		/// the <see cref="PlaySync"/> method.<br/>
		/// </remarks>
		public void Play() {
			// Returns at once; the sound keeps playing after this call.
			PlaySound(SoundFlags.Async);
		}

		/// <summary>
		/// Plays the .wav file synchronously
		/// </summary>
		/// <remarks>
		/// The <b>PlaySync</b> method loads the sound from the location specified in the 
		/// <see cref="SoundLocation" /> property, or from a stream specified by the 
		/// <see cref="Stream"/>  property. It plays the sound once from the beginning 
		/// of the .wav file. The sound is played synchronously on the same thread as the caller.
		/// To play the sound on a separate thread, call the <see cref="Play"/> method.<br/>
		/// </remarks>
		public void PlaySync() {
			// Blocks the calling thread until the sound finishes.
			PlaySound(SoundFlags.Sync);
		}

		/// <summary>
		/// Plays the .wav file asynchronously and repeats playing continuously.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <see cref="PlayLooping"/> method loads the sound from the location specified in the 
		/// <see cref="SoundLocation" /> property or from a stream specified by the <see cref="Stream"/>
		/// property. If the sound has already loaded, the sound will play immediately.
		/// The sound is played on a separate thread, and playing the sound repeats indefinitely.
		/// To stop playing the sound after it's played asynchronously, call the <see cref="Stop"/>
		/// method.
        /// </para>
        /// <para>
        /// <b>Examples</b>
        /// <br/> The following code example plays a wave file on a separate thread when
        /// the form loads:
        /// <code>
        /// protected override void OnLoaded(EventArgs e) {
		///    base.OnLoaded(e);
        ///    PlaySound("c:\\Windows\\Media\\chimes.wav");
        /// }
        /// private void PlaySound(string soundLocation) {
        ///    SoundPlayer player = new SoundPlayer(soundLocation);
        ///    // Start playing the sound asynchronously.
        ///    player.PlayLooping();
        /// }
        /// </code>
        /// </para>
        /// </remarks>
		public void PlayLooping() {
			// Loop is paired with Async; playback repeats until Stop is called or another sound is
			// played.
			PlaySound(SoundFlags.Async | SoundFlags.Loop);
		}

		/// <summary>
		/// Plays a sound using the specified flags.
		/// </summary>
		/// <param name="flags">The flags to pass to PlaySound.</param>
		private void PlaySound(SoundFlags flags) {
			
		    // If loading from a stream, use the buffer
			if(mBuffer != null) {
				IntPtr pBuffer;
				// Pinned so the native player sees a fixed address for the buffer.
				GCHandle hBuffer = GCHandle.Alloc(mBuffer, GCHandleType.Pinned);
				
				// On runtime major version 1 the pinned address is moved 4 bytes forward, the same
				// adjustment GCHandleHelper applies to class objects there.
				if (Environment.Version.Major == 1)
                    pBuffer = hBuffer.AddrOfPinnedObject() + 4;
				else
					pBuffer = hBuffer.AddrOfPinnedObject();
				
				// Memory tells the native call that the pointer is a complete wave image rather
				// than a name.
				PlaySound(pBuffer, IntPtr.Zero, SoundFlags.Memory | flags);
				// This call stopped the sound before it, whose buffer may now move; an asynchronous
				// sound reads its buffer while it plays, so that pin is kept until the next sound.
				if (mPlaying.IsAllocated) mPlaying.Free();
				if ((flags & SoundFlags.Async) != 0) mPlaying = hBuffer;
				else hBuffer.Free();
			} else {
			    // If we got here, play from the file
				PlaySound(mSoundLocation, IntPtr.Zero, SoundFlags.FileName | flags);
			}
		}
		
		/// <summary>
		/// Stops the currently playing sound if any.
		/// </summary>
        public void Stop()
        {
            // A null name stops the sound currently playing; NoDefault keeps the system default
            // sound from playing in its place.
            PlaySound(null, IntPtr.Zero, SoundFlags.NoDefault);
            if (mPlaying.IsAllocated) mPlaying.Free();
        }

		/// <summary>
		/// Values are the native PlaySound flag bits and are passed to the call unchanged; do not
		/// renumber them.
		/// </summary>
		[Flags()]
		private enum SoundFlags {
			Alias = 0x00010000, // Play the sound associated with the requested alias in the registry and or win.ini file
			FileName = 0x00020000, // Name refers to a file
			Resource = 0x00040004, // Name is a resource name or atom as per PlaySound resource syntax
			/// <summary>
			/// Sync is zero, so it only means Async is absent and cannot be detected with a bitwise
			/// test.
			/// </summary>
			Sync = 0x0000, // Synchronous
			Async = 0x0001, // Asynchronous
			NoDefault = 0x0002, // No default sound
			Memory = 0x0004, // Name is a memory file
			Loop = 0x0008, // Loop the sound until the nect sndPlaySound or NO SOUND
			NoStop = 0x0010, // Don't stop any currently playing sound
			NoWait = 0x00002000 // Do nothing if the driver is busy
		}
		
		/// <summary>
		/// Plays the specified sound file.
		/// </summary>
		/// <param name="lpszName">The name of the file to play.</param>
		/// <param name="hModule">Must be NULL except when playing a User.exe resource.</param>
		/// <param name="dwFlags">The flags.</param>
		/// <returns>False if the sound was not found.</returns>
		[DllImport("coredll.dll", EntryPoint="PlaySoundW", SetLastError=true)]
		private static extern bool PlaySound(string lpszName, IntPtr hModule, SoundFlags dwFlags);

		/// <summary>
		/// Plays a sound from the specified buffer.
		/// </summary>
		/// <param name="lpszName">A pointer to the buffer.</param>
		/// <param name="hModule">Must be NULL except when playing a User.exe resource.</param>
		/// <param name="dwFlags">The flags.</param>
		/// <returns>False if the sound was not found.</returns>
		[DllImport("coredll.dll", EntryPoint="PlaySoundW", SetLastError=true)]
		private static extern bool PlaySound(IntPtr lpszName, IntPtr hModule, SoundFlags dwFlags);

    }
}
