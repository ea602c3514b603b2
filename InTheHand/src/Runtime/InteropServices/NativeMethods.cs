using System;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Native calls shared by ComObject and ComStream.
	/// </summary>
	internal sealed class NativeMethods
	{
		private NativeMethods()
		{
		}
		/// <summary>
		/// Calls the method at byte offset oVft of the object's vtable with the VARIANTs prgpvarg
		/// points to, and writes its result as a VARIANT into pvargResult.
		/// </summary>
		[DllImport("oleaut32.dll")]
		internal static extern int DispCallFunc(IntPtr pvInstance, int oVft, int cc, VarEnum vtReturn, int cActuals,
			VarEnum[] prgvt, IntPtr[] prgpvarg, byte[] pvargResult);
	}
}
