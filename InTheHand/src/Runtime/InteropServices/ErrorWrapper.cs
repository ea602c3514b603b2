using InTheHand.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices {
	/// <summary>
	/// Allow to pass a value type error code as argument
	/// </summary>
	public class ErrorWrapper {
		private int mCode;
		/// <summary>
		/// Constructs an ErrorWrapper
		/// </summary>
		/// <param name="errorCode">Error code wrapped</param>
		public ErrorWrapper(int errorCode) {
			mCode = errorCode;
		}
		/// <summary>
		/// Constructs an ErrorWrapper
		/// </summary>
		/// <param name="e">a ComException object containing the value to wrap</param>
		public ErrorWrapper(ComException e) {
			// e must not be null, since its ErrorCode is read here; a ComException built without a
			// code wraps 0.
			mCode = e.ErrorCode;
		}
		/// <summary>
		/// Accessor to the Errorcode value
		/// </summary>
		public int ErrorCode {
			get {
				return mCode;
			}
		}
	}
}
