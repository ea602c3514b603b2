/*
 * Bridges managed values and native COM/OLE memory. It offers thin wrappers over the OLE and
 * Windows CE allocators that throw on failure or on null input, and converts between managed
 * objects and 16-byte VARIANT blocks, with a 16-bit type tag at offset 0 and the value at offset
 * 8. It also provides BSTR helpers and turns failing HRESULTs into framework exceptions.
 * GetNativeVariantForObject and GetObjectForNativeVariant form a pair, so each indirect payload
 * written (decimal, nested variant, byte array) is read back in the same pointer form. Pointers
 * are stored and read as 32-bit values, and nested blocks come from the zero-filling AllocHGlobal.
 */
using System;
using System.Reflection;
namespace InTheHand.Runtime.InteropServices
{
	public sealed class ComMarshal
	{
		/// <summary>
		/// The class has only static members, and the private constructor prevents instances.
		/// </summary>
		private ComMarshal()
		{
		}

		[System.Runtime.InteropServices.DllImport("ole32.dll", SetLastError = true)]
		private static extern IntPtr CoTaskMemAlloc([System.Runtime.InteropServices.In] int cb);
		/// <summary>
		/// Returns the block from CoTaskMemAlloc, turning a zero result into OutOfMemoryException
		/// so callers never receive a null pointer.
		/// </summary>
		public static IntPtr AllocCoTaskMem(int cb)
		{
			IntPtr ptr = CoTaskMemAlloc(cb);
			if (ptr == IntPtr.Zero) {
				throw new OutOfMemoryException("There is insufficient memory to allocate CoTaskMem block.");
			}
			return ptr;
		}
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private static extern IntPtr LocalAlloc(uint uFlags, int uBytes);
		/// <summary>
		/// Requires cb of at least 1; zero or negative sizes throw ArgumentException instead of
		/// reaching LocalAlloc. The zero-fill is relied on by StringToHGlobalUni for its terminator
		/// and by the VARIANT converters for an empty type tag.
		/// </summary>
		public static IntPtr AllocHGlobal(int cb)
		{
			if (cb > 0) {
				return LocalAlloc(0x40, cb);
				// LMEM_ZEROINIT = 0x0040
			}
			throw new ArgumentException("Size passed to AllocHGlobal must be greater than zero");			
		}
		[System.Runtime.InteropServices.DllImport("oleaut32.dll", SetLastError = true)]
		private static extern int SysFreeString(IntPtr bstr);
		/// <summary>
		/// A zero pointer throws ArgumentNullException instead of being ignored; the SysFreeString
		/// result is discarded.
		/// </summary>
		public static void FreeBSTR(IntPtr ptr)
		{
			if (ptr != IntPtr.Zero) {
				SysFreeString(ptr);
			} else {
				throw new ArgumentNullException("Null pointer passed to FreeBSTR");
			}
		}
		[System.Runtime.InteropServices.DllImport("ole32.dll", SetLastError = true)]
		private static extern void CoTaskMemFree(IntPtr ptr);
		/// <summary>
		/// A zero pointer throws ArgumentNullException instead of being ignored.
		/// </summary>
		public static void FreeCoTaskMem(IntPtr ptr)
		{
			if (ptr != IntPtr.Zero) {
				CoTaskMemFree(ptr);
			} else {
				throw new ArgumentNullException("Pointer to be freed is a null reference.");
			}
		}
		[System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
		private static extern IntPtr LocalFree(IntPtr hMem);
		/// <summary>
		/// A zero handle throws ArgumentNullException; the LocalFree return value is discarded.
		/// </summary>
		public static void FreeHGlobal(IntPtr hlocal)
		{
			if (hlocal != IntPtr.Zero) {
				LocalFree(hlocal);
			} else {
				throw new ArgumentNullException("Null pointer passed to FreeHGlobal");
			}
		}
		/// <summary>
		/// IsSubclassOf excludes the type itself, so an object whose runtime type is exactly
		/// ComObject gives false and only derived types give true. A null argument fails on GetType
		/// with NullReferenceException.
		/// </summary>
		public static bool IsComObject(object o)
		{
			return o.GetType().IsSubclassOf(typeof(ComObject));
		}
		/// <summary>
		/// This method will marshal a managed object into the unmanaged memory
		/// block specified by pDstNativeVariant. You can use this method to implement 
		/// .NET objects that expose IDispatch to unmanaged code.
		/// You may need to adjust this method as more types are supported.
		/// </summary>
		/// <param name="obj">The managed object to convert.</param>
		/// <param name="pDstNativeVariant">The pointer to the unmanaged memory. Must be allocated by AllocCoTaskMem or AllocHGlobal.</param>
		public static void GetNativeVariantForObject(object obj, IntPtr pDstNativeVariant)
		{
			// A null object or zero pointer makes the call return without writing anything. The
			// destination must hold at least 16 bytes, since payloads of up to 8 bytes start at
			// offset 8.
			if (obj != null && pDstNativeVariant != IntPtr.Zero) {
				// Dispatch is by TypeCode, so primitives match directly while the wrappers, IntPtr
				// and byte[] all fall under TypeCode.Object. Types such as Char reach the default
				// branch and throw.
				switch (Type.GetTypeCode(obj.GetType())) {
					case TypeCode.DBNull:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_NULL);
						break;						
					case TypeCode.Int16:
						// Each branch writes the tag first, then a payload at offset 8 sized to
						// the type: 2 bytes here, 4 for Int32, 8 for Int64.
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I2);
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 8, (short)obj);
						break;
					case TypeCode.Int32:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I4);
						System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, (int)obj);						
						break;						
					case TypeCode.Single:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_R4);
						// StructureToPtr on the boxed float writes its 4 raw bytes at offset 8,
						// with the target address formed from the pointer's 32-bit value plus 8.
						System.Runtime.InteropServices.Marshal.StructureToPtr(obj, (IntPtr)(pDstNativeVariant.ToInt32() + 8), false);
						break;						
					case TypeCode.Double:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_R8);
						System.Runtime.InteropServices.Marshal.StructureToPtr(obj, (IntPtr)(pDstNativeVariant.ToInt32() + 8), false);
						break;						
					case TypeCode.Decimal:
						// decimal.GetBits yields 4 ints (low, middle, high, flags). They go into a
						// separate zeroed 16-byte block whose address, not the value, is stored at
						// offset 8, which is the form the VT_DECIMAL case of
						// GetObjectForNativeVariant reads back. That block is not freed here.
						IntPtr pDecimal = AllocHGlobal(8 * 2);
						System.Runtime.InteropServices.Marshal.Copy(decimal.GetBits((decimal)obj), 0, pDecimal, 4);
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_DECIMAL);
						System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, pDecimal.ToInt32());
						break;
					case TypeCode.DateTime:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_DATE);
						// ComDateTime.ToOADate turns the DateTime into an OLE Automation date
						// double stored as 8 bytes at offset 8; ComDateTime.FromOADate reverses
						// this on read.
						double _OAdate = ComDateTime.ToOADate((DateTime)obj);
						System.Runtime.InteropServices.Marshal.StructureToPtr(_OAdate, (IntPtr)(pDstNativeVariant.ToInt32() + 8), false);
						break;						
					case TypeCode.String:
						// The BSTR from StringToBSTR is not freed by this method; FreeBSTR
						// releases such a pointer.
						IntPtr pString = StringToBSTR(obj.ToString());
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_BSTR);
						System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, (int)pString);
						break;						
					case TypeCode.Boolean:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_BOOL);
						// 0xFFFF fills the low 16 bits, which is VARIANT_TRUE (-1 as a short). The
						// reader tests the short at offset 8 for nonzero, so true round-trips as
						// -1 and false as 0.
						System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, ((bool)obj) ? 0xFFFF : 0);
						break;						
					case TypeCode.SByte:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I1);
						System.Runtime.InteropServices.Marshal.StructureToPtr(obj, (IntPtr)(pDstNativeVariant.ToInt32() + 8), false);
						break;						
					case TypeCode.Byte:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UI1);
						System.Runtime.InteropServices.Marshal.WriteByte(pDstNativeVariant, 8, (byte)obj);
						break;
					case TypeCode.UInt16:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UI2);
						System.Runtime.InteropServices.Marshal.StructureToPtr(obj, (IntPtr)(pDstNativeVariant.ToInt32() + 8), false);
						break;						
					case TypeCode.UInt32:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UI4);
						System.Runtime.InteropServices.Marshal.StructureToPtr(obj, (IntPtr)(pDstNativeVariant.ToInt32() + 8), false);
						break;						
					case TypeCode.Int64:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I8);
						System.Runtime.InteropServices.Marshal.WriteInt64(pDstNativeVariant, 8, (long)obj);
						break;
					case TypeCode.UInt64:
						System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UI8);
						System.Runtime.InteropServices.Marshal.StructureToPtr(obj, (IntPtr)(pDstNativeVariant.ToInt32() + 8), false);
						break;
					case TypeCode.Object:
						if (obj is CurrencyWrapper) {
							System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_CY);
							// The wrapped value is converted by ComDecimal.ToOACurrency to a
							// 64-bit long stored at offset 8; the VT_CY reader applies
							// FromOACurrency.
							long _OAcur = ComDecimal.ToOACurrency(((CurrencyWrapper)obj).WrappedObject);
							System.Runtime.InteropServices.Marshal.StructureToPtr(_OAcur, (IntPtr)(pDstNativeVariant.ToInt32() + 8), false);
						} else if (obj is ErrorWrapper) {
							System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_ERROR);
							System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, ((ErrorWrapper)obj).ErrorCode);
						} else if (obj is DispatchWrapper) {
							System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_DISPATCH);
							// The wrapped object is cast to ComObject and its pointer field stored
							// directly, so a wrapped value that is not a ComObject throws
							// InvalidCastException here.
							System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, ((ComObject)((DispatchWrapper)obj).WrappedObject).pointer.ToInt32());
						} else if (obj is UnknownWrapper) {
							System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_UNKNOWN);
							System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, ((ComObject)((UnknownWrapper)obj).WrappedObject).pointer.ToInt32());
						} else if (obj is VariantWrapper) {
							// The wrapped value is written recursively into its own zeroed 16-byte
							// block, whose address is stored at offset 8. If the wrapped value is
							// null, the recursive call writes nothing, so the block keeps tag 0
							// (VT_EMPTY) and reads back as null.
							IntPtr _tmpVarPtr = AllocHGlobal(8 * 2);
							GetNativeVariantForObject(((VariantWrapper)obj).WrappedObject, _tmpVarPtr);
							System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_VARIANT);
							System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, _tmpVarPtr.ToInt32());
						} else if (obj is IntPtr) {
							// An IntPtr is tagged VT_I4 with its 32-bit value, so
							// GetObjectForNativeVariant returns it as an int, not an IntPtr.
							System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)VarEnum.VT_I4);
							System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, ((IntPtr)obj).ToInt32());
						} else if (obj is byte[]) {
							// VT_ARRAY | VT_UI1 is 0x2000 | 0x11 = 0x2011, the tag matched by the
							// second array case of GetObjectForNativeVariant.
							System.Runtime.InteropServices.Marshal.WriteInt16(pDstNativeVariant, 0, (short)(VarEnum.VT_ARRAY | VarEnum.VT_UI1));

							// Setting Data copies the bytes into an HGlobal block owned by the
							// SafeArray, and ToHLocal writes a separate 24-byte descriptor
							// pointing at that block. The SafeArray is not disposed, so the data
							// stays valid for the descriptor. An empty array throws from
							// AllocHGlobal.
							SafeArray _SArr = new SafeArray();
							_SArr.Data = (byte[])obj;

							System.Runtime.InteropServices.Marshal.WriteInt32(pDstNativeVariant, 8, (int)_SArr.ToHLocal());
						} else {
							throw new InvalidOleVariantTypeException("Type of obj not supported");
						}
						break;
					default:
						throw new InvalidOleVariantTypeException("Type of obj not supported");
				}
			}
		}
		/// <summary>
		/// This method will create a managed array of objects from the unmanaged memory block specified by pSrcNativeVariant.
		/// You will need to adjust this signature to support accurate sizing for your environment.
		/// You may also need to adjust this method as more types are supported.
		/// </summary>
		/// <remarks>
		/// Ideally this method would use offsetof, however this is directly affected by how the operating system is built.
		/// </remarks>
		/// <param name="pSrcNativeVariant">A pointer to the unmanaged memory to copy.</param>
		/// <returns>The processed version of the original native pointer.</returns>
		public static object GetObjectForNativeVariant(IntPtr pSrcNativeVariant)
		{
			// Unlike the writer, this throws ArgumentNullException for a zero pointer. The tag is
			// read as a 16-bit value at offset 0, and each case reads its payload starting at
			// offset 8.
			if (pSrcNativeVariant != IntPtr.Zero) {
				object obj;
				VarEnum vt = (VarEnum)System.Runtime.InteropServices.Marshal.ReadInt16(pSrcNativeVariant, 0);
				switch (vt) {
					case VarEnum.VT_EMPTY:
						obj = null;
						break;
					case VarEnum.VT_NULL:
						obj = DBNull.Value;
						break;
					case VarEnum.VT_I2:
						obj = System.Runtime.InteropServices.Marshal.ReadInt16(pSrcNativeVariant, 8);
						break;
					case VarEnum.VT_I4:
						obj = System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8);
						break;
					case VarEnum.VT_R4:
						obj = System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(float));
						break;
					case VarEnum.VT_R8:
						obj = System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(double));
						break;
					case VarEnum.VT_CY:
						// ComDecimal.FromOACurrency converts the 64-bit currency value, inverting
						// the writer's ToOACurrency.
						long _tmpCur = (long)System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(long));
						obj = ComDecimal.FromOACurrency(_tmpCur);
						break;
					case VarEnum.VT_DATE:
						double _tmpDate = (double)System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(double));
						obj = ComDateTime.FromOADate(_tmpDate);
						break;
					case VarEnum.VT_BSTR:
						IntPtr _tmpStrPtr = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8);
						// A zero BSTR pointer yields an empty string, because PtrToStringBSTR
						// would throw on zero.
						if (_tmpStrPtr == IntPtr.Zero) {
							obj = "";
						} else {
							obj = PtrToStringBSTR(_tmpStrPtr);
						}						
						break;
					case VarEnum.VT_DISPATCH:
						// Interface pointers come back as raw IntPtr values, not wrapped in
						// ComObject or any wrapper class.
						obj = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8);
						break;
					case VarEnum.VT_ERROR:
						int hrRes = System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8);
						// The HRESULT is returned inside a new ComException object; it is not
						// thrown.
						obj = new ComException("Error", hrRes);
						break;
					case VarEnum.VT_BOOL:
						int _tmpBool = System.Runtime.InteropServices.Marshal.ReadInt16(pSrcNativeVariant, 8);
						// The 16-bit VARIANT_BOOL at offset 8 is tested; any nonzero value gives true.
						obj = _tmpBool != 0;
						break;
					case VarEnum.VT_VARIANT:
						IntPtr _tmpVarPtr = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8);
						// VT_VARIANT holds a pointer to another VARIANT, decoded by recursion; a
						// zero pointer there throws ArgumentNullException.
						obj = GetObjectForNativeVariant(_tmpVarPtr);
						break;
					case VarEnum.VT_UNKNOWN:
						obj = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8);
						break;
					case VarEnum.VT_DECIMAL:
						IntPtr pDecimal = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8);
						// Reads, through the pointer at offset 8, the four ints written by the
						// writer's VT_DECIMAL branch and rebuilds the decimal. The decimal(int[])
						// constructor rejects invalid flag bits with ArgumentException.
						int[] bits = new int[4];
						System.Runtime.InteropServices.Marshal.Copy(pDecimal, bits, 0, 4);
						obj = new decimal(bits);
						break;
					case VarEnum.VT_I1:
						obj = System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(sbyte));
						break;
					case VarEnum.VT_UI1:
						obj = System.Runtime.InteropServices.Marshal.ReadByte(pSrcNativeVariant, 8);
						break;
					case VarEnum.VT_UI2:
						obj = System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(ushort));
						break;
					case VarEnum.VT_UI4:
						obj = System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(uint));
						break;
					case VarEnum.VT_I8:
						obj = System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(long));
						break;
					case VarEnum.VT_UI8:
						obj = System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)(pSrcNativeVariant.ToInt32() + 8), typeof(ulong));
						break;
					case VarEnum.VT_CLSID:
						Guid clsid = System.Guid.Empty;
						IntPtr _tmpCLSIDPtr = (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8);
						// The pointer at offset 8 addresses a 16-byte CLSID. ToByteArray only
						// supplies a buffer of length 16, whose contents the copy fully
						// overwrites.
						byte[] rg = clsid.ToByteArray();
						System.Runtime.InteropServices.Marshal.Copy(_tmpCLSIDPtr, rg, 0, 0x10);
						obj = new Guid(rg);
						break;
					// These combined tags evaluate to 0x200B (1|2|8|0x2000) and 0x2011
					// (1|0x10|0x2000); the latter equals the VT_ARRAY | VT_UI1 tag the writer uses
					// for byte[]. Both are read as a one-dimensional byte SafeArray.
					case (VarEnum.VT_NULL | VarEnum.VT_I2 | VarEnum.VT_BSTR | VarEnum.VT_ARRAY):
					case (VarEnum.VT_NULL | VarEnum.VT_I1 | VarEnum.VT_ARRAY):
						// The descriptor is read into a SafeArray, Data copies its bytes into a
						// managed array, and Dispose then runs. A SafeArray built from a pointer
						// does not own its data, so Dispose leaves the native block in place.
						SafeArray _tmpArr = new SafeArray((IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(pSrcNativeVariant, 8));
						obj = _tmpArr.Data;
						_tmpArr.Dispose();
						break;
					default:
						// Any other tag throws, including VT_ARRAY combined with element types not
						// listed above.
						throw new InvalidOleVariantTypeException("Variant contains an invalid or unsupported type");
				}
				return obj;
			} else {
				throw new ArgumentNullException("GetObjectForNativeVariant requires a valid pointer");
			}
		}
		public static string PtrToStringBSTR(IntPtr ptr)
		{
			if (ptr != IntPtr.Zero) {
				// SysStringLen gives the length in characters, so embedded null characters are
				// kept and no terminator search takes place.
				int length = SysStringLen(ptr);
				return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr, length);
			} else {
				throw new ArgumentNullException("Pointer passed to PtrToStringBSTR is Null");
			}
		}
		[System.Runtime.InteropServices.DllImport("oleaut32.dll", SetLastError = true)]
		private static extern int SysStringLen(IntPtr bstr);
		[System.Runtime.InteropServices.DllImport("ole32.dll", SetLastError = true)]
		private static extern IntPtr CoTaskMemRealloc(IntPtr pv, [System.Runtime.InteropServices.In] int cb);
		/// <summary>
		/// Reallocates memory from the unmanaged memory of the process using the COM task allocator.
		/// </summary>
		/// <param name="pv">A pointer to the memory to be reallocated</param>
		/// <param name="cb">The new size of the memory block</param>
		/// <returns>A System.IntPtr pointer to the reallocated memory block.</returns>
		/// <exception cref="System.OutOfMemoryException">insufficient memory to satisfy the request</exception>
		public static IntPtr ReAllocCoTaskMem(IntPtr pv, int cb)
		{
			IntPtr ptr = CoTaskMemRealloc(pv, cb);
			if (ptr == IntPtr.Zero) {
				throw new OutOfMemoryException("There is insufficient memory to satisfy the request.");
			}
			return ptr;
		}
		[System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
		private static extern IntPtr LocalReAlloc(IntPtr hMem, int uBytes, int fuFlags);
		public static IntPtr ReAllocHGlobal(IntPtr pv, int cb)
		{
			// A zero result is passed back to the caller instead of becoming an exception, unlike
			// ReAllocCoTaskMem.
			return LocalReAlloc(pv, cb, 0x0040);
			// LMEM_ZEROINIT = 0x0040
		}
		public static int Release(IntPtr pUnk)
		{
			// Forwards to ComObject.Release and returns its result unchanged.
			return ComObject.Release(pUnk);
		}
		public static IntPtr ReadIntPtr(IntPtr ptr)
		{
			// Reads 4 bytes at ptr (the overload below at ptr plus ofs) and widens them to an
			// IntPtr.
			return (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(ptr);
		}
		public static IntPtr ReadIntPtr(IntPtr ptr, int ofs)
		{
			return (IntPtr)System.Runtime.InteropServices.Marshal.ReadInt32(ptr, ofs);
		}
		[System.Runtime.InteropServices.DllImport("oleaut32.dll", SetLastError = true)]
		private static extern IntPtr SysAllocString([System.Runtime.InteropServices.In] string s);
		public static IntPtr StringToBSTR(string s)
		{
			// SysAllocString copies the string into a new BSTR, which FreeBSTR releases.
			return SysAllocString(s);
		}
		public static IntPtr StringToHGlobalUni(string s)
		{
			// Null and empty strings both give IntPtr.Zero with nothing allocated. Otherwise
			// (Length + 1) * 2 bytes are allocated and Length chars copied. For "abc" that is 8
			// bytes with 6 copied, and the last 2 stay zero from AllocHGlobal's zero-fill, forming
			// the terminator.
			if (s != null && s.Length > 0) {
				IntPtr mem = AllocHGlobal((s.Length + 1) * 2);
				System.Runtime.InteropServices.Marshal.Copy(s.ToCharArray(), 0, mem, s.Length);
				return mem;
			} else {
				return IntPtr.Zero;
			}
		}
		public static void ThrowExceptionForHR(int errorCode)
		{
			// Only negative values, which are failure HRESULTs with the high bit set such as
			// 0x80004005, are handled; zero and positive codes return without effect.
			if (errorCode < 0) {
				// Built first so each mapped exception below can carry the original HRESULT as its
				// inner exception, and so the unmapped path can throw it directly.
				ComException innerException = new ComException("COM Error encountered, HRESULT:" + errorCode.ToString(), errorCode);

				switch (errorCode) {
				case unchecked((int)0x800401F3): // CO_E_CLASSSTRING
					throw new TypeLoadException("Invalid class string", innerException);
				case unchecked((int)0x80004005): // E_FAIL
					throw new System.Runtime.InteropServices.ExternalException("Unspecified Error", innerException);
				case unchecked((int)0x8002000E): // DISP_E_BADPARAMCOUNT
					throw new ArgumentException("Invalid number of parameters", innerException);
				case unchecked((int)0x8002000A): // DISP_E_OVERFLOW
					throw new ArgumentOutOfRangeException("Argument out of present range.");
				case unchecked((int)0x80070057): // E_INVALIDARG
					throw new ArgumentException("The parameter is incorrect", innerException);
				case unchecked((int)0x80020007): // DISP_E_NONAMEDARGS
					throw new ArgumentException("No named arguments.", innerException);
				case unchecked((int)0x800700B7): // File already exists
					throw new System.IO.IOException("Cannot create a file when that file already exists.", innerException);
				case unchecked((int)0x80070002): // File not found
					throw new System.IO.FileNotFoundException("The system cannot find the file specified.");
				case unchecked((int)0x80004001): // E_NOTIMPL
					throw new NotSupportedException("The Method or Property is not supported.", innerException);
				case unchecked((int)0x800A0BB9): // Invalid argument
					throw new ArgumentException("The parameter is incorrect.", innerException);
				case unchecked((int)0x80070008): // Not enough memory
					throw new OutOfMemoryException("Not enough storage is available to process this command.", innerException);
				case unchecked((int)0x8007000E): // E_OUTOFMEMORY
					throw new OutOfMemoryException("Not enough storage is available to complete this operation.", innerException);
				case unchecked((int)0x80040154): // REGDB_E_CLASSNOTREG
					throw new TypeLoadException("Class not registered.", innerException);
				case unchecked((int)0x800401F8): // CO_E_DLLNOTFOUND
					throw new TypeLoadException("DLL for class not found.", innerException);
				case unchecked((int)0x8007007E): // Module not found
					throw new TypeLoadException("The specified module could not be found.", innerException);
				case unchecked((int)0x80004002): // E_NOINTERFACE
					throw new InvalidCastException("No such interface supported", innerException);
				case unchecked((int)0x80020010): // DISP_E_BADCALLEE
					throw new InvalidOperationException("Invalid callee.", innerException);
				case unchecked((int)0x800A0CC1): // Item not found
					throw new InvalidOperationException("Item cannot be found in the collection corresponding to the requested name or ordinal.", innerException);
				case unchecked((int)0x800A0C93): // Operation not allowed
					throw new InvalidOperationException("Operation is not allowed in this context", innerException);
				case unchecked((int)0x80004003): // E_POINTER
					throw new InvalidOperationException("Invalid pointer.", innerException);
				case unchecked((int)0x80070005): // E_ACCESSDENIED
					throw new System.Security.SecurityException("Access denied.", innerException);
				// These three codes are swallowed: the break leaves the switch and the method
				// returns normally.
				case unchecked((int)0x80004004): // E_ABORT
				case unchecked((int)0x80070006): // E_HANDLE
				case unchecked((int)0x80070578): // Invalid window handle
					break;
				default:
					// For unmapped codes, a public static ThrowExceptionForHR on the type
					// InTheHand.ComHelper in the calling assembly is invoked if present. If that
					// type or method is absent, or the calling assembly cannot be found, the generic
					// ComException is thrown. Anything thrown by the invoked method arrives
					// wrapped in a TargetInvocationException.
					System.Reflection.Assembly callingAsm;
					//This will go up the call stack and find the most releveant thrower
					try {
						callingAsm = System.Reflection.Assembly.GetCallingAssembly();
					} catch {
						throw innerException;
					}
					// With throwOnError set to false, GetType returns null when the helper type is
					// absent instead of throwing.
					Type comHelper = callingAsm.GetType("InTheHand.ComHelper", false);
					if (comHelper != null) {
						MethodInfo thrower = comHelper.GetMethod("ThrowExceptionForHR");
						if (thrower != null) {
							// The helper decides what to throw. If it returns without throwing,
							// this method also returns normally and the HRESULT counts as handled.
							thrower.Invoke(null, new object[] { errorCode });
							return;
						}
					}
					throw innerException;
				}
			}
		}
	}
}
