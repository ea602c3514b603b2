using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices {
    /// <summary>
    /// Represents a by reference parameter for use with the <see cref="ComObject.Invoke(IntPtr, int, byte[], Object[])"/>
    /// </summary>
    public class ByRefWrapper : IDisposable {
        /// <summary>
        /// Constructs a ByRefWrapper
        /// </summary>
        /// <param name="obj">the object wrapped</param>
        public ByRefWrapper(object obj) {
            // The object stays pinned until Dispose or finalization; for a value type
            // WrappedObject returns the pinned box, so values native code writes through Handle
            // can be read back from it.
            this.hObj = GCHandle.Alloc(obj, GCHandleType.Pinned);
            this.mObj = hObj.Target;
        }
        /// <summary>
        /// True only on Windows CE with runtime major version 1; evaluated once, when the type
        /// initializes.
        /// </summary>
        private static bool HasBug = (Environment.OSVersion.Platform == PlatformID.WinCE && Environment.Version.Major == 1);
        private object mObj;
        /// <summary>
        /// Accesses the wrapped object
        /// </summary>
        public object WrappedObject {
            get {
                return mObj;
            }
        }
        /// <summary>
        /// Returns the pointer to the wrapped object
        /// </summary>
        internal IntPtr Handle {
            get {
                // For class objects under that condition the address is advanced 4 bytes, e.g.
                // 0x1000 becomes 0x1004; value types and other runtimes get the plain address.
                if (HasBug && mObj.GetType().IsClass == true) {
                    return new IntPtr(hObj.AddrOfPinnedObject().ToInt64() + 4);
                } else {
                    return hObj.AddrOfPinnedObject();
                }
            }
        }
        private GCHandle hObj;
        protected void Dispose(bool disposing) {
            // IsAllocated prevents a second Free when Dispose is called more than once.
            if (this.hObj.IsAllocated) {
                hObj.Free();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~ByRefWrapper() {
            Dispose(false);
        }
    }
}
