namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Converts between decimal and the OLE Automation currency a VT_CY holds.
	/// </summary>
	public sealed class ComDecimal
	{
		private ComDecimal()
		{
		}
		/// <summary>
		/// The value times 10000 as a 64-bit integer, so four decimal places are kept.
		/// </summary>
		public static long ToOACurrency(decimal value)
		{
			return decimal.ToOACurrency(value);
		}
		public static decimal FromOACurrency(long cy)
		{
			return decimal.FromOACurrency(cy);
		}
	}
}
