using System;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Base of managed wrappers of native COM objects, and calls into any object's vtable.
	/// </summary>
	public class ComObject
	{
		/// <summary>
		/// The native interface pointer of the wrapped object.
		/// </summary>
		protected internal IntPtr pointer;

		private const int CC_STDCALL = 4;

		/// <summary>
		/// Calls the method at vtableOffset (4 bytes a slot) of the object at pUnk. An int goes as
		/// VT_I4, a long as VT_I8, a CurrencyWrapper as VT_CY, an IntPtr as the address it holds, a
		/// pinned GCHandle or a ByRefWrapper as the address of its object; result receives the
		/// method's return as a 16-byte VARIANT.
		/// </summary>
		/// <returns>The called method's HRESULT, or DispCallFunc's own when the call fails.</returns>
		public static int Invoke(IntPtr pUnk, int vtableOffset, byte[] result, object[] args)
		{
			// Each argument is a VARIANT in one pinned block: two longs, the type then the value.
			long[] variants = new long[args.Length * 2];
			VarEnum[] types = new VarEnum[args.Length];
			IntPtr[] pointers = new IntPtr[args.Length];
			GCHandle hVariants = GCHandle.Alloc(variants, GCHandleType.Pinned);
			try {
				for (int i = 0; i < args.Length; i++) {
					// A pinned GCHandle or a ByRefWrapper goes as the address of its object.
					object arg = args[i];
					if (arg is GCHandle) {
						arg = GCHandleHelper.AddrOfPinnedObject((GCHandle)arg);
					} else if (arg is ByRefWrapper) {
						arg = ((ByRefWrapper)arg).Handle;
					}
					if (arg is int) {
						types[i] = VarEnum.VT_I4;
						variants[2 * i + 1] = (int)arg;
					} else if (arg is long) {
						types[i] = VarEnum.VT_I8;
						variants[2 * i + 1] = (long)arg;
					} else if (arg is IntPtr) {
						// The whole address, so that a 64-bit one survives.
						types[i] = IntPtr.Size == 8 ? VarEnum.VT_I8 : VarEnum.VT_I4;
						variants[2 * i + 1] = ((IntPtr)arg).ToInt64();
					} else if (arg is CurrencyWrapper) {
						types[i] = VarEnum.VT_CY;
						variants[2 * i + 1] = ComDecimal.ToOACurrency(((CurrencyWrapper)arg).WrappedObject);
					} else {
						throw new InvalidOleVariantTypeException("Type of argument not supported");
					}
					variants[2 * i] = (long)types[i];
					pointers[i] = new IntPtr(hVariants.AddrOfPinnedObject().ToInt64() + 16 * i);
				}
				int res = NativeMethods.DispCallFunc(pUnk, vtableOffset, CC_STDCALL, VarEnum.VT_I4, args.Length, types, pointers, result);
				return res < 0 ? res : BitConverter.ToInt32(result, 8);
			}
			finally {
				hVariants.Free();
			}
		}
		/// <summary>
		/// Calls IUnknown.Release (slot 8) on pUnk.
		/// </summary>
		/// <returns>The reference count left.</returns>
		public static int Release(IntPtr pUnk)
		{
			return Invoke(pUnk, 8, new byte[16], new object[0]);
		}
	}
}
