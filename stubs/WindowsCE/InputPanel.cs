// Stand-in for the device's Compact Framework class Microsoft.WindowsCE.Forms.InputPanel.
// The soft keyboard does not exist on the desktop, so this only keeps its Enabled flag.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private bool enabled;

		public InputPanel()
		{
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
	}
}
