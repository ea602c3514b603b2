using System;

namespace InTheHand.Runtime.InteropServices {
	/// <summary>
	/// The exception that is thrown when an OLE variant of an unrecognized type is returned from unmanaged code.
	/// </summary>
	public class InvalidOleVariantTypeException : SystemException {
		/// <summary>
		/// For compatibility with CF >= 2.0
		/// </summary>
		public InvalidOleVariantTypeException() {
		}
		/// <summary>
		/// For compatibility with CF >= 2.0
		/// </summary>
		public InvalidOleVariantTypeException(string message) : base(message) {
		}
		/// <summary>
		/// For compatibility with CF >= 2.0
		/// </summary>
		public InvalidOleVariantTypeException(string message, Exception inner) : base(message, inner) {
		}
	}
}
