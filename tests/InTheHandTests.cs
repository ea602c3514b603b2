/*
 * Checks the InTheHand library on top of the native libwince.so. The sound classes append one line
 * per native call to the file named by WINCE_SOUND_LOG, and the sound checks compare those lines,
 * including the wave header fields the native side read. The COM helpers are checked for writing
 * and reading VARIANTs, BSTRs and HRESULT exceptions, for wrapping a native IStream as a Stream,
 * for calling interface slots by number, and for pinning arrays. Native streams come from
 * CreateStreamOnHGlobal in the same library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using InTheHand.IO;
using InTheHand.Media;
using InTheHand.Runtime.InteropServices;
using Xunit;
using CurrencyWrapper = InTheHand.Runtime.InteropServices.CurrencyWrapper;
using DispatchWrapper = InTheHand.Runtime.InteropServices.DispatchWrapper;
using ErrorWrapper = InTheHand.Runtime.InteropServices.ErrorWrapper;
using UnknownWrapper = InTheHand.Runtime.InteropServices.UnknownWrapper;
using VariantWrapper = InTheHand.Runtime.InteropServices.VariantWrapper;

namespace Tests
{
	// InTheHand over the Windows CE stand-in (stubs/wince.c), whose speaker writes a line per sound.
	public class InTheHandTests
	{
		/// <summary>
		/// Returns 0 on success and gives a native IStream over hGlobal; with deleteOnRelease true,
		/// the stream frees that memory when it is released.
		/// </summary>
		[DllImport("libwince.so")]
		private static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool deleteOnRelease, out IntPtr stream);

		/// <summary>
		/// Exists only to set ComObject's pointer to a chosen address, so the DispatchWrapper and
		/// UnknownWrapper rows can check that the same address reads back.
		/// </summary>
		private class Native : ComObject
		{
			public Native(IntPtr p) { pointer = p; }
		}

		// A PCM wave: mono, 8000 Hz, 8 bits, dataBytes of silence.
		private static byte[] Wave(int dataBytes)
		{
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			// The RIFF size counts everything after its own field: "WAVE" is 4, the fmt header and
			// body are 8 plus 16, and the data header is 8, which makes 36, plus the samples.
			// Wave(800) is therefore 844 bytes long.
			w.Write("RIFF".ToCharArray()); w.Write(36 + dataBytes); w.Write("WAVE".ToCharArray());
			w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
			// A byte rate of 8000 is rate times channels times bytes per sample (8000 × 1 × 1); a
			// block align of 1 means one byte per frame.
			w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
			w.Write("data".ToCharArray()); w.Write(dataBytes); w.Write(new byte[dataBytes]);
			return m.ToArray();
		}

		// Runs action with the stand-in's sound log set and returns the lines written meanwhile.
		private static string[] Played(Action action)
		{
			// GetTempFileName creates the file empty. The lines are read before finally clears the
			// variable and deletes the file, and finally also runs when action throws. The
			// variable is process-wide, so this relies on xUnit not running tests of one class in
			// parallel.
			string log = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("WINCE_SOUND_LOG", log);
			try {
				action();
				return File.ReadAllLines(log);
			} finally {
				Environment.SetEnvironmentVariable("WINCE_SOUND_LOG", null);
				File.Delete(log);
			}
		}

		/// <summary>
		/// A fresh GUID name in the temp folder with a .wav extension; the caller deletes it.
		/// </summary>
		private static string TempFile(byte[] content)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
			File.WriteAllBytes(path, content);
			return path;
		}

		[Fact]
		public void SoundPlayerPlaysWaveFile()
		{
			string path = TempFile(Wave(800));
			SoundPlayer player = new SoundPlayer();
			List<string> events = new List<string>();
			player.StreamChanged += delegate { events.Add("stream"); };
			player.SoundLocationChanged += delegate { events.Add("location"); };
			player.SoundLocation = path;
			string[] lines = Played(player.PlaySync);
			File.Delete(path);
			// Setting SoundLocation raises StreamChanged before SoundLocationChanged. The log line
			// repeats the header fields Wave wrote, so the file was read as PCM, mono, 8000 Hz, 8
			// bit, with 800 data bytes.
			Assert.Equal(new[] { "stream", "location" }, events);
			Assert.Equal(new[] { "PlaySoundW file=" + path + " format=1 channels=1 rate=8000 bits=8 data=800 flags=0x20000" }, lines);
		}

		[Fact]
		public void SoundPlayerPlaysStreamLoopsAndStops()
		{
			SoundPlayer player = new SoundPlayer(new MemoryStream(Wave(100)));
			string[] lines = Played(() => { player.Play(); player.PlayLooping(); player.Stop(); });
			string wave = "PlaySoundW memory format=1 channels=1 rate=8000 bits=8 data=100 flags=";
			// A player built on a stream logs memory rather than a file name. Play and PlayLooping
			// each log one line that differs only in its flags, and Stop logs a line of its own.
			Assert.Equal(new[] { wave + "0x5", wave + "0xd", "PlaySoundW stop flags=0x2" }, lines);
		}

		[Fact]
		public void SoundPlayerDoesNotPlayNonWave()
		{
			string path = TempFile(System.Text.Encoding.ASCII.GetBytes("RIFF....AVI LIST"));
			string[] lines = Played(new SoundPlayer(path).PlaySync);
			File.Delete(path);
			// The file starts with RIFF but its form is AVI, not WAVE, so the header is rejected;
			// the call is still logged with the same flags as a playable file.
			Assert.Equal(new[] { "PlaySoundW file=" + path + " not a RIFF WAVE flags=0x20000" }, lines);
		}

		[Fact]
		public void SystemSoundsBeepTheirType()
		{
			string[] lines = Played(() => {
				SystemSounds.Beep.Play(); SystemSounds.Asterisk.Play(); SystemSounds.Exclamation.Play();
				SystemSounds.Question.Play(); SystemSounds.Hand.Play();
			});
			// Each SystemSounds member gives a MessageBeep of its own type, in the order played.
			Assert.Equal(new[] { "MessageBeep type=0x0", "MessageBeep type=0x40", "MessageBeep type=0x30",
				"MessageBeep type=0x20", "MessageBeep type=0x10" }, lines);
		}

		// Each type GetNativeVariantForObject writes: the value, what reads back, and the VARTYPE.
		public static TheoryData<object, object, int> Variants = new TheoryData<object, object, int> {
			{ DBNull.Value, DBNull.Value, 1 }, { (short)-2, (short)-2, 2 }, { 7, 7, 3 }, { 1.5f, 1.5f, 4 },
			{ 2.25, 2.25, 5 }, { new CurrencyWrapper(1.2345m), 1.2345m, 6 },
			{ new DateTime(2020, 1, 2, 3, 4, 5), new DateTime(2020, 1, 2, 3, 4, 5), 7 }, { "Grüße", "Grüße", 8 },
			{ new DispatchWrapper(new Native((IntPtr)0x1234)), (IntPtr)0x1234, 9 },
			{ new ErrorWrapper(unchecked((int)0x80004005)), unchecked((int)0x80004005), 10 }, { true, true, 11 },
			{ new VariantWrapper("inner"), "inner", 12 }, { new UnknownWrapper(new Native((IntPtr)0x5678)), (IntPtr)0x5678, 13 },
			{ 12.34m, 12.34m, 14 }, { (sbyte)-3, (sbyte)-3, 16 }, { (byte)200, (byte)200, 17 },
			{ (ushort)60000, (ushort)60000, 18 }, { 4000000000u, 4000000000u, 19 }, { long.MinValue, long.MinValue, 20 },
			{ ulong.MaxValue, ulong.MaxValue, 21 }, { (IntPtr)42, 42, 3 }, { new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 3 }, 0x2011 },
		};

		/// <summary>
		/// Each Variants row gives the value, what reads back, and the VARTYPE found in the first
		/// 16 bits. Wrappers read back as what they wrap: CurrencyWrapper as a decimal,
		/// DispatchWrapper and UnknownWrapper as the pointer, and ErrorWrapper as a ComException.
		/// An IntPtr is written like an int, as type 3, and reads back as the int 42.
		/// </summary>
		[Theory, MemberData(nameof(Variants))]
		public void VariantRoundTrip(object value, object expected, int vt)
		{
			// 16 bytes hold one VARIANT, and FreeHGlobal runs in finally even when an assertion
			// fails.
			IntPtr v = ComMarshal.AllocHGlobal(16);
			try {
				ComMarshal.GetNativeVariantForObject(value, v);
				Assert.Equal(vt, Marshal.ReadInt16(v));
				object back = ComMarshal.GetObjectForNativeVariant(v);
				// A ComException that reads back is compared by its ErrorCode, so the ErrorWrapper
				// row expects the raw code.
				Assert.Equal(expected, back is ComException ? ((ComException)back).ErrorCode : back);
			} finally {
				ComMarshal.FreeHGlobal(v);
			}
		}

		[Fact]
		public void BoolVariantIsItsSixteenBits()
		{
			IntPtr v = ComMarshal.AllocHGlobal(16);
			// Little-endian, the int at offset 8 puts zeros in the first two value bytes and
			// nonzero bytes after them, so reading false shows that only those 16 bits are taken.
			Marshal.WriteInt16(v, 0, 11);	// VT_BOOL, false, with other bytes in the rest of the value
			Marshal.WriteInt32(v, 8, 0x12340000);
			Assert.Equal(false, ComMarshal.GetObjectForNativeVariant(v));
			ComMarshal.FreeHGlobal(v);
		}

		[Fact]
		public void StringHelpersRoundTrip()
		{
			// The text holds non-ASCII letters and a character outside the Basic Multilingual
			// Plane, stored as a UTF-16 surrogate pair, and both must survive the BSTR round trip.
			IntPtr bstr = ComMarshal.StringToBSTR("Grüße 𝄞");
			Assert.Equal("Grüße 𝄞", ComMarshal.PtrToStringBSTR(bstr));
			ComMarshal.FreeBSTR(bstr);
			IntPtr hglobal = ComMarshal.StringToHGlobalUni("abc");
			Assert.Equal("abc", Marshal.PtrToStringUni(hglobal));
			ComMarshal.FreeHGlobal(hglobal);
			Assert.Equal(IntPtr.Zero, ComMarshal.StringToHGlobalUni(""));
		}

		[Theory]
		[InlineData(0x80004005u, typeof(ExternalException))]
		[InlineData(0x80070057u, typeof(ArgumentException))]
		[InlineData(0x80004001u, typeof(NotSupportedException))]
		[InlineData(0x8007000Eu, typeof(OutOfMemoryException))]
		[InlineData(0x80004002u, typeof(InvalidCastException))]
		[InlineData(0x80040154u, typeof(TypeLoadException))]
		[InlineData(0x80001234u, typeof(ComException))]
		public void FailureCodeThrowsItsException(uint hr, Type expected)
		{
			// Assert.IsType wants the exact type. Where that type isn't ComException, the HRESULT
			// must sit on a ComException in InnerException, so every mapped exception still
			// carries its code.
			Exception e = Record.Exception(() => ComMarshal.ThrowExceptionForHR(unchecked((int)hr)));
			Assert.IsType(expected, e);
			Assert.Equal(unchecked((int)hr), ((ComException)(e as ComException ?? e.InnerException)).ErrorCode);
		}

		[Theory]
		[InlineData(0u)]
		[InlineData(1u)]
		[InlineData(0x80004004u)]
		[InlineData(0x80070006u)]
		[InlineData(0x80070578u)]
		public void PassThroughCodeDoesNotThrow(uint hr)
		{
			// These codes, successes and some failures alike, return without throwing.
			Assert.Null(Record.Exception(() => ComMarshal.ThrowExceptionForHR(unchecked((int)hr))));
		}

		[Fact]
		public void ComStreamOverNativeStream()
		{
			IntPtr hglobal = ComMarshal.AllocHGlobal(3), native;
			// The native stream holds 7, 8, 9. Seeking to the end gives 3, and writing 2 bytes
			// from index 2 appends 10 and 11, leaving the position at 5. Seeking back 4 gives 1,
			// and reading up to 5 bytes into buffer from index 3 finds 8, 9, 10, 11 and returns 4.
			// SetLength(2) then cuts the stream.
			Marshal.Copy(new byte[] { 7, 8, 9 }, 0, hglobal, 3);
			Assert.Equal(0, CreateStreamOnHGlobal(hglobal, true, out native));
			ComStream stream = new ComStream(native);
			Assert.Equal(3, stream.Length);
			Assert.Equal(3, stream.Seek(0, SeekOrigin.End));
			// Write and Read move the bytes from offset on.
			stream.Write(new byte[] { 1, 2, 10, 11, 3 }, 2, 2);
			Assert.Equal(1, stream.Seek(-4, SeekOrigin.Current));
			byte[] buffer = new byte[8];
			Assert.Equal(4, stream.Read(buffer, 3, 5));
			Assert.Equal(new byte[] { 0, 0, 0, 8, 9, 10, 11, 0 }, buffer);
			stream.SetLength(2);
			Assert.Equal(2, stream.Seek(0, SeekOrigin.End));
			stream.Close();
			// Close releases the native stream and zeroes Handle.
			Assert.Equal(IntPtr.Zero, stream.Handle);
		}

		[Fact]
		public void InvokeTakesByRefAndCurrencyWrappers()
		{
			IntPtr native;
			// With a zero hGlobal the native side allocates its own memory. Invoke calls the
			// interface method at the given slot; a ByRefWrapper passes its value by reference,
			// holds what the callee wrote afterwards, and is disposed by using.
			Assert.Equal(0, CreateStreamOnHGlobal(IntPtr.Zero, true, out native));
			byte[] result = new byte[16];
			// IStream Write (slot 16), Seek (20) and Read (12); a currency of 0.0003 is the 64-bit 3.
			using (ByRefWrapper data = new ByRefWrapper(new byte[] { 10, 20, 30, 40, 50 }), written = new ByRefWrapper(0)) {
				Assert.Equal(0, ComObject.Invoke(native, 16, result, new object[] { data, 5, written }));
				Assert.Equal(5, written.WrappedObject);
			}
			using (ByRefWrapper position = new ByRefWrapper(0L)) {
				// Seeking from the start, origin 0, reports the new position 3 back through the
				// wrapper.
				Assert.Equal(0, ComObject.Invoke(native, 20, result, new object[] { new CurrencyWrapper(0.0003m), 0, position }));
				Assert.Equal(3L, position.WrappedObject);
			}
			using (ByRefWrapper buffer = new ByRefWrapper(new byte[4]), read = new ByRefWrapper(0)) {
				Assert.Equal(0, ComObject.Invoke(native, 12, result, new object[] { buffer, 4, read }));
				// The stream is 5 bytes long, so reading 4 from position 3 gets only 40 and 50,
				// and the rest of the buffer keeps its zeros.
				Assert.Equal(2, read.WrappedObject);
				Assert.Equal(new byte[] { 40, 50, 0, 0 }, buffer.WrappedObject);
			}
			// Release returns the remaining reference count, so 0 means this was the last
			// reference.
			Assert.Equal(0, ComObject.Release(native));
		}

		[Fact]
		public void PinnedAddressReachesTheObject()
		{
			byte[] data = new byte[4];
			// Alloc pins data, and AddrOfPinnedObject gives the address of its first element, so
			// the byte written at offset 2 lands in data[2] and stays there after Free.
			GCHandle handle = GCHandleHelper.Alloc(data);
			try {
				Marshal.WriteByte(GCHandleHelper.AddrOfPinnedObject(handle), 2, 9);
			} finally {
				handle.Free();
			}
			Assert.Equal(9, data[2]);
		}
	}
}
