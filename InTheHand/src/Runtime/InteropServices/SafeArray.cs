/*
 * Represents a one-dimensional array of single-byte elements in the 24-byte SAFEARRAY descriptor
 * layout used by ComMarshal: four 16-bit header fields, then a 32-bit handle, data pointer,
 * element count and lower bound. To build one for output, set Data, which copies bytes into an
 * owned HGlobal block, and then call ToHLocal for a separate descriptor. To read one, construct it
 * from a descriptor pointer, read Data and dispose. Dispose frees only data this object allocated.
 */
using System;
namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Managed mirror of a one-dimensional byte SAFEARRAY; the IntPtr constructor reads the
	/// descriptor that ToHLocal writes.
	/// </summary>
	internal class SafeArray : IDisposable
	{
		private short cDims;
		private short fFeatures;
		private short cbElements;
		private short cLocks;
		private int handle;

		private IntPtr pvData;
		private int cElements;
		private int lBound;
		// True where the Data setter allocated pvData; a descriptor read from native memory does
		// not own its data.
		private bool ownsData;
		/// <summary>
		/// The defaults describe an empty one-dimensional array of 1-byte elements with no data
		/// block.
		/// </summary>
		public SafeArray()
		{
			cDims = 1;
			fFeatures = 0;
			cbElements = 1;
			cLocks = 0;
			handle = 0;
			pvData = IntPtr.Zero;
			cElements = 0;
			lBound = 0;
		}
		public SafeArray(IntPtr safePtr)
		{
			// The fields at the offsets ToHLocal writes them.
			cDims = System.Runtime.InteropServices.Marshal.ReadInt16(safePtr, 0);
			fFeatures = System.Runtime.InteropServices.Marshal.ReadInt16(safePtr, 2);
			cbElements = System.Runtime.InteropServices.Marshal.ReadInt16(safePtr, 4);
			cLocks = System.Runtime.InteropServices.Marshal.ReadInt16(safePtr, 6);
			handle = System.Runtime.InteropServices.Marshal.ReadInt32(safePtr, 8);
			pvData = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(safePtr, 12);
			cElements = System.Runtime.InteropServices.Marshal.ReadInt32(safePtr, 16);
			lBound = System.Runtime.InteropServices.Marshal.ReadInt32(safePtr, 20);
		}

		public int Length
		{
			get { return cElements; }
		}

		public byte[] Data
		{
			get {
				// Copies Length bytes one at a time from pvData into a new managed array; with
				// Length 0 nothing is read and an empty array is returned.
				int _tmpLength = Length;
				byte[] _dout = new byte[_tmpLength];
				for (int i = 0; i < _tmpLength; i++) {
					_dout[i] = System.Runtime.InteropServices.Marshal.ReadByte(pvData, i);
				}
				return _dout;
			}
			set {
				// The value must be non-null and non-empty, since AllocHGlobal throws for a size
				// of 0.
				cElements = value.Length;
				pvData = ComMarshal.AllocHGlobal(cElements);
				ownsData = true;
				for (int i = 0; i < cElements; i++) {
					System.Runtime.InteropServices.Marshal.WriteByte(pvData, i, value[i]);
				}
			}
		}

		public override string ToString()
		{
			return "SafeArray{" + cElements.ToString() + "}";
		}

		public IntPtr ToHLocal()
		{
			// The descriptor is a separate zero-filled 24-byte block holding the pvData address,
			// so it shares the data block, and this instance must stay undisposed while the
			// descriptor is in use.
			IntPtr _tmpMem = ComMarshal.AllocHGlobal(24);
			System.Runtime.InteropServices.Marshal.WriteInt16(_tmpMem, 0, cDims);
			System.Runtime.InteropServices.Marshal.WriteInt16(_tmpMem, 2, fFeatures);
			System.Runtime.InteropServices.Marshal.WriteInt16(_tmpMem, 4, cbElements);
			System.Runtime.InteropServices.Marshal.WriteInt16(_tmpMem, 6, cLocks);
			System.Runtime.InteropServices.Marshal.WriteInt32(_tmpMem, 8, handle);
			System.Runtime.InteropServices.Marshal.WriteInt32(_tmpMem, 12, (int)pvData);
			System.Runtime.InteropServices.Marshal.WriteInt32(_tmpMem, 16, cElements);
			System.Runtime.InteropServices.Marshal.WriteInt32(_tmpMem, 20, lBound);
			return _tmpMem;
		}

		public void Dispose()
		{
			// pvData is reset to zero, so a repeated Dispose does nothing.
			if (pvData != IntPtr.Zero) {
				if (ownsData) ComMarshal.FreeHGlobal(pvData);
				pvData = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}
	}
}
