/*
 * Holds any value that GetNativeVariantForObject marshals as a nested VT_VARIANT block.
 */
namespace InTheHand.Runtime.InteropServices
{
	public sealed class VariantWrapper
	{
		private object mObject;

		public VariantWrapper(object obj)
		{
			mObject = obj;
		}

		public object WrappedObject
		{
			get {
				return mObject;
			}
		}
	}
}
