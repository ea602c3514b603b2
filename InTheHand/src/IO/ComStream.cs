using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.IO {
    /// <summary>
    /// This class allows the use of classes that respect
    /// the System.IO.Stream interface to acess to native Streams
    /// </summary>
    public class ComStream : Stream, IDisposable {
        private static readonly Guid IID_IStream = new Guid("{0000000C-0000-0000-C000-000000000046}");
        private IntPtr pointer;
        /// <summary>
        /// The handle to the native stream
        /// </summary>
        public IntPtr Handle {
            get { return pointer; }
        }
        /// <summary>
        /// Shared 16-byte result area passed to every native call on this instance; SetLength reads
        /// the method's return code from byte 8. Concurrent calls on one instance would overwrite
        /// each other's results.
        /// </summary>
        private byte[] vBuffer = new byte[16];
        /// <summary>
        /// Read once in the constructor and never refreshed by this class, so Length reports the
        /// size at construction time.
        /// </summary>
        private long size = 0;
        /// <summary>
        /// Constructs a System.IO.Stream instance
        /// with the specified native IStream
        /// </summary>
        /// <param name="pIStream">A pointer to a native IStream</param>
        public ComStream(IntPtr pIStream) {
            if(pIStream != IntPtr.Zero) {
                pointer = pIStream;
                byte[] buffer = new byte[72];
                // Pinned so the native side can write into it; released in finally even when the
                // call fails.
                GCHandle pVarResult = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try {
                    // Slot 48 fills the pinned 72-byte status block; the 64-bit value at byte 8 of
                    // that block is taken as the stream size. Flag 1 (STATFLAG_NONAME) asks for no
                    // name, which would be allocated for the caller to free.
                    int res = ComObject.Invoke(pointer, 48, vBuffer, new object[] { pVarResult, 1 });
                    ComMarshal.ThrowExceptionForHR(res);
                    this.size = BitConverter.ToInt64(buffer,8);
                }
                finally {
                    pVarResult.Free();
                }
            }
            else
                throw new System.ArgumentNullException("pIStream must be a valid pointer");
        }
        /// <summary>
        /// Always return true
        /// </summary>
        public override bool CanRead {
            get {
                return true;
            }
        }
        /// <summary>
        /// Always return true
        /// </summary>
        public override bool CanSeek {
            get {
                return true;
            }
        }
        /// <summary>
        /// Always return true
        /// </summary>
        public override bool CanWrite {
            get {
                return true;
            }
        }
        /// <summary>
        /// Clears all buffers for the current stream and
        /// causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush() {
            // Slot 32 takes a single flags argument, passed here as 0; a failing result code
            // throws.
            int res = ComObject.Invoke(pointer, 32, vBuffer, new object[] { 0 });
            ComMarshal.ThrowExceptionForHR(res);
        }
        /// <summary>
        /// The length of the current stream in bytes.
        /// </summary>
        public override long Length {
            get {
                return size;
            }
        }
        /// <summary>
        /// The position within the current stream. Not Implemented
        /// </summary>
        public override long Position {
            get {
                return 0;
            }
            set {
            }
        }
        /// <summary>
        /// Reads a block of bytes from the current stream.
        /// </summary>
        /// <param name="buffer">A byte[] containing the data read from current stream</param>
        /// <param name="offset">The starting byte of data to read</param>
        /// <param name="count">The number of bytes to read</param>
        /// <returns>The number of bytes successfully read</returns>
        public override int Read(byte[] buffer,int offset,int count) {
            int read = 0;
            GCHandle pArray = GCHandle.Alloc(buffer,GCHandleType.Pinned);
            GCHandle pRead = GCHandle.Alloc(read,GCHandleType.Pinned);
            try {
                // Slot 12 writes up to count bytes into the pinned array from offset on and stores
                // the number actually read in pRead, which becomes the return value.
                IntPtr pOffset = new IntPtr(GCHandleHelper.AddrOfPinnedObject(pArray).ToInt64() + offset);
                int res = ComObject.Invoke(pointer, 12, vBuffer, new object[] { pOffset, count, pRead });
                ComMarshal.ThrowExceptionForHR(res);
                return (int)pRead.Target;
            }
            finally {
                pArray.Free();
                pRead.Free();
            }
        }
        /// <summary>
        /// Sets the position in the current stream to the specified value
        /// </summary>
        /// <param name="offset"> A byte offset relative to the origin parameter. A negative value indicates a backward move.</param>
        /// <param name="origin">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
        /// <returns>The new value of seek of the current stream</returns>
        public override long Seek(long offset,SeekOrigin origin) {
            Int64 position = 0;
            GCHandle pos = GCHandle.Alloc(position, GCHandleType.Pinned);
            try {
                // SeekOrigin's Begin, Current and End are 0, 1 and 2, the same codes the native
                // seek takes, so the cast passes them straight through.
                int res = ComObject.Invoke(pointer, 20, vBuffer, new object[] { offset, (int)origin, pos });
                ComMarshal.ThrowExceptionForHR(res);
                return (long)pos.Target;
            }
            finally {
                pos.Free();
            }
        }
        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes</param>
        public override void SetLength(long value) {
            GCHandle pVarResult = GCHandle.Alloc(value, GCHandleType.Pinned);
            IntPtr[] ptr = new IntPtr[1];
            ptr[0] = pVarResult.AddrOfPinnedObject();
            try {
                // Slot 24 is called through DispCallFunc with one variant-typed argument pointing
                // at the pinned 64-bit length.
                int res = NativeMethods.DispCallFunc(pointer, 24, 1,
                    InTheHand.Runtime.InteropServices.VarEnum.VT_I4, 1,
                    new InTheHand.Runtime.InteropServices.VarEnum[] { InTheHand.Runtime.InteropServices.VarEnum.VT_VARIANT }, ptr, vBuffer);
                ComMarshal.ThrowExceptionForHR(res);
                // The dispatch call and the native method report separately; the method's own
                // result sits at byte 8 of vBuffer and is checked as well.
                res = BitConverter.ToInt32(vBuffer,8);
                ComMarshal.ThrowExceptionForHR(res);
                
            }
            finally {
                pVarResult.Free();
            }
        }
        /// <summary>
        /// Writes a block of bytes to the current stream using data read from buffer. 
        /// </summary>
        /// <param name="buffer">A byte[] containing the lines of data to write into current stream</param>
        /// <param name="offset">The starting byte of data to write</param>
        /// <param name="count">The number of bytes to write</param>
        public override void Write(byte[] buffer,int offset,int count) {
            GCHandle pArray = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            GCHandle numWritten = GCHandle.Alloc(0, GCHandleType.Pinned);
            try {
                IntPtr pOffset = new IntPtr(GCHandleHelper.AddrOfPinnedObject(pArray).ToInt64() + offset);
                int res = ComObject.Invoke(pointer, 16, vBuffer, new object[] { pOffset, count, numWritten });
                ComMarshal.ThrowExceptionForHR(res);
            }
            finally {
                pArray.Free();
                numWritten.Free();
            }
        }
        public override void Close() {
            // Zeroing the pointer after release makes repeat Close calls, Dispose and the
            // finalizer no-ops, so the native stream is released once.
            if(pointer != IntPtr.Zero) {
                // Flush runs first, while the pointer is still valid; the stream is released even
                // where Flush throws.
                try {
                    Flush();
                }
                finally {
                    ComMarshal.Release(pointer);
                    pointer = IntPtr.Zero;
                }
            }
            base.Close();
        }
        public override int GetHashCode() {
            // The native pointer doubles as the hash code; it becomes 0 after Close.
            return pointer.GetHashCode();
        }
        ~ComStream() {
            Dispose(false);
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Both the finalizer and Dispose route here; the flag is not consulted and Close does all
        /// the work.
        /// </summary>
        protected void Dispose(bool disposing) {
            Close();
        }
    }
}
