using System;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices {
	/// <summary>
	/// The exception that is thrown when an unrecognized HRESULT is returned from an unmanaged COM method
	/// </summary>
	public sealed class ComException : ExternalException {
		/// <summary>
		/// Stays 0 unless a constructor taking an error code sets it, so message-only exceptions
		/// report ErrorCode 0.
		/// </summary>
		private int m_errorCode;
		/// <summary>
		/// For CF compatibility
		/// </summary>
		public ComException() {
		}
		/// <summary>
		/// For CF compatibility
		/// </summary>
		public ComException(string message) : base(message) {
		}
		/// <summary>
		/// For CF compatibility
		/// </summary>
		public ComException(string message, int errorCode) : base(message) {
			m_errorCode = errorCode;
		}
		/// <summary>
		/// For CF compatibility
		/// </summary>
		public ComException(string message, Exception inner) : base(message, inner) {
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="errorCode">the hresult</param>
		public ComException(int errorCode) : this("COM Error encountered, HRESULT:" + errorCode.ToString(), errorCode) {
		}
		/// <summary>
		/// The HRESULT that caused the exception to be thrown
		/// </summary>
		public int ErrorCode {
			get {
				return this.m_errorCode;
			}
		}
		/// <summary>
		/// Returns a string representation of the error code in the format "[ErrorCode] [MessageString]"
		/// </summary>
		/// <returns>the string representation</returns>
		public override string ToString() {
			// The code prints in hex, while the int constructor's message uses decimal; -1 gives
			// "FFFFFFFF" here but "-1" in the message.
			return this.m_errorCode.ToString("X") + " " + base.ToString();
		}
	}
}
