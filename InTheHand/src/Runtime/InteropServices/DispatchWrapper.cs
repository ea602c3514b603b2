using InTheHand.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices {
    /// <summary>
    /// Represent a object wrapper that force the native
    /// IDispatch as argument during a call to a Methode
    /// </summary>
    public class DispatchWrapper {

        /// <summary>
        /// Constructs a DispatchWrapper
        /// </summary>
        /// <param name="obj">managed COM object (ComObject instance)</param>
        public DispatchWrapper(ComObject obj) {
            // Stored as given, null included; WrappedObject returns it typed as object, so
            // consumers must cast back to ComObject.
            this.mObj = obj;
        }
        private ComObject mObj;
        /// <summary>
        /// Accesses the wrapped object
        /// </summary>
        public object WrappedObject {
            get {
                return mObj;
            }
        }
    }
}
