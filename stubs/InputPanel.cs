// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the soft keyboard of a Pocket PC. There is no
// soft keyboard here, so it only keeps whether it is shown.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private bool FEnabled;

		public bool Enabled
		{
			get { return FEnabled; }
			set { FEnabled = value; }
		}
	}
}
