using System;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices {
    /// <summary>
    /// Represents the decimal value for use with the <see cref="ComObject.Invoke(System.IntPtr, int, byte[], object[])"/>
    /// </summary>
    public class CurrencyWrapper {
        /// <summary>
        /// The value is fixed at construction, and no conversion happens in this class.
        /// </summary>
        private decimal mObj;
        /// <summary>
        /// Constructs an instance of the CurrencyWrapper class
        /// </summary>
        /// <param name="obj"></param>
        public CurrencyWrapper(decimal obj) {
            mObj = obj;
        }
        /// <summary>
        /// Accesses the wrapped value
        /// </summary>
        public decimal WrappedObject {
            get {
                return mObj;
            }
        }
    }
}
