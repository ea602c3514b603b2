using System;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices {
	/// <summary>
	/// Represents the helper class for the CF 1.0 GCHandle bug.
	/// </summary>
	public sealed class GCHandleHelper {
		/// <summary>
		/// True only on Windows CE with runtime major version 1.
		/// </summary>
		private static bool v1 = (Environment.Version.Major == 1 && Environment.OSVersion.Platform == PlatformID.WinCE);
		private GCHandleHelper() {
		}
		/// <summary>
		/// Allocates a GCHandle for the specified object.
		/// </summary>
		/// <param name="obj">The managed object that will use a GCHandle.</param>
		/// <returns></returns>
		public static GCHandle Alloc(object obj) {
			return GCHandle.Alloc(obj, GCHandleType.Pinned);
		}
		/// <summary>
		/// Returns a pointer to the pagged object
		/// </summary>
		/// <param name="handle"></param>
		/// <returns>the pointer has integer</returns>
		public static IntPtr AddrOfPinnedObject(GCHandle handle) {
			// The handle must have a non-null target, since its type is inspected; class objects
			// on that runtime get the address plus 4, e.g. 0x2000 becomes 0x2004.
			if (v1 == true && handle.Target.GetType().IsClass == true) {
				return new IntPtr(handle.AddrOfPinnedObject().ToInt32() + 4);
			} else {
				return handle.AddrOfPinnedObject();
			}
		}
		/// <summary>
		/// Same rule as AddrOfPinnedObject, but the result is a 32-bit integer.
		/// </summary>
		internal static int GetPointer(GCHandle handle) {
			if (v1 == true && handle.Target.GetType().IsClass == true) {
				return handle.AddrOfPinnedObject().ToInt32() + 4;
			} else {
				return handle.AddrOfPinnedObject().ToInt32();
			}
		}
	}
}
