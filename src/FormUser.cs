/*
 * Bare form that only sets its caption; it has no controls, fields or handlers of its own.
 */
using System.Windows.Forms;

namespace gps
{
	public class FormUser : System.Windows.Forms.Form
	{
		public FormUser()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.Text = "Zalrevo User Info";
		}

		#endregion
	}
}
