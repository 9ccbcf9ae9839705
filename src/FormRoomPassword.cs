/*
 * A modal prompt for one room password, masked with '*' while typed. OK and Cancel only set
 * DialogResult, which closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace gps
{
	/// <summary>
	/// Asks for a room's password; the caller reads tbRoomPassword after OK.
	/// </summary>
	public class FormRoomPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lRoomPassword;
		public System.Windows.Forms.TextBox tbRoomPassword;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.MainMenu mainMenu;

		public FormRoomPassword()
		{
			// Builds the controls, so each new instance starts with an empty box.
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lRoomPassword = new System.Windows.Forms.Label();
			this.tbRoomPassword = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			// 
			// lRoomPassword
			// 
			this.lRoomPassword.Location = new System.Drawing.Point(0, 9);
			this.lRoomPassword.Size = new System.Drawing.Size(72, 20);
			this.lRoomPassword.Text = "Password:";
			// 
			// tbRoomPassword
			// 
			this.tbRoomPassword.Location = new System.Drawing.Point(80, 8);
			this.tbRoomPassword.PasswordChar = '*';
			this.tbRoomPassword.Size = new System.Drawing.Size(128, 20);
			this.tbRoomPassword.Text = "";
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
			// FormRoomPassword
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tbRoomPassword);
			this.Controls.Add(this.lRoomPassword);
			this.Menu = this.mainMenu;
			this.Text = "Zalrevo Room Password";

		}

		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// There is no check here: an empty password comes back as OK like any other.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
	}
}
