/*
 * Holds a ComObject that GetNativeVariantForObject stores as a VT_UNKNOWN interface pointer.
 */
namespace InTheHand.Runtime.InteropServices
{
	public class UnknownWrapper
	{
		private ComObject mObj;

		public UnknownWrapper(ComObject obj)
		{
			mObj = obj;
		}

		public object WrappedObject
		{
			get { return mObj; }
		}
	}
}
