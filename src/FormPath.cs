/*
 * A modal prompt for a single path name; OK closes it without checking, so an empty or repeated
 * name reaches the caller as typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace gps
{
	/// <summary>
	/// Asks for the name of a new path; the caller reads tbName after OK.
	/// </summary>
	public class FormPath : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lName;
		public System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.MainMenu mainMenu;

		public FormPath()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			// Only the base class releases the controls; this form owns nothing else.
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lName = new System.Windows.Forms.Label();
			this.tbName = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			// 
			// lName
			// 
			this.lName.Location = new System.Drawing.Point(0, 9);
			this.lName.Size = new System.Drawing.Size(72, 20);
			this.lName.Text = "Path Name:";
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point(80, 8);
			this.tbName.Size = new System.Drawing.Size(128, 20);
			this.tbName.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(32, 48);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(128, 48);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FormPath
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.lName);
			this.Menu = this.mainMenu;
			this.Text = "Zalrevo New Path";

		}

		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Accepts whatever tbName holds, including empty text.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
	}
}
