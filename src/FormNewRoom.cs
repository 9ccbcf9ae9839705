/*
 * Modal dialog that asks for a room name and an optional password through two public text boxes.
 * The password box masks its input with '*'.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace gps
{
	public class FormNewRoom : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lRoomName;
		private System.Windows.Forms.Button btnCreate;
		private System.Windows.Forms.Button btnCancel;
		public System.Windows.Forms.TextBox tbRoomName;
		private System.Windows.Forms.Label lRoomPass;
		public System.Windows.Forms.TextBox tbRoomPass;
		private System.Windows.Forms.Label lPassOpt;
		private System.Windows.Forms.MainMenu mainMenu;

		public FormNewRoom()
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
			this.lRoomName = new System.Windows.Forms.Label();
			this.btnCreate = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tbRoomName = new System.Windows.Forms.TextBox();
			this.lRoomPass = new System.Windows.Forms.Label();
			this.tbRoomPass = new System.Windows.Forms.TextBox();
			this.lPassOpt = new System.Windows.Forms.Label();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			// 
			// lRoomName
			// 
			this.lRoomName.Location = new System.Drawing.Point(0, 9);
			this.lRoomName.Size = new System.Drawing.Size(72, 20);
			this.lRoomName.Text = "Room Name:";
			// 
			// btnCreate
			// 
			this.btnCreate.Location = new System.Drawing.Point(32, 72);
			this.btnCreate.Text = "Create";
			this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(128, 72);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// tbRoomName
			// 
			this.tbRoomName.Location = new System.Drawing.Point(80, 8);
			this.tbRoomName.Size = new System.Drawing.Size(128, 20);
			this.tbRoomName.Text = "";
			// 
			// lRoomPass
			// 
			this.lRoomPass.Location = new System.Drawing.Point(0, 34);
			this.lRoomPass.Text = "Room Password:";
			// 
			// tbRoomPass
			// 
			this.tbRoomPass.Location = new System.Drawing.Point(96, 32);
			this.tbRoomPass.PasswordChar = '*';
			this.tbRoomPass.Size = new System.Drawing.Size(80, 20);
			this.tbRoomPass.Text = "";
			// 
			// lPassOpt
			// 
			this.lPassOpt.Location = new System.Drawing.Point(183, 34);
			this.lPassOpt.Size = new System.Drawing.Size(64, 20);
			this.lPassOpt.Text = "optional";
			// 
			// FormNewRoom
			// 
			this.Controls.Add(this.lPassOpt);
			this.Controls.Add(this.tbRoomPass);
			this.Controls.Add(this.lRoomPass);
			this.Controls.Add(this.tbRoomName);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnCreate);
			this.Controls.Add(this.lRoomName);
			this.Menu = this.mainMenu;
			this.Text = "Zalrevo New Room";

		}

		#endregion

		/// <summary>
		/// Closes with OK only when the name is not empty. Otherwise a message box appears and the
		/// form stays open. A name made only of spaces still passes this check.
		/// </summary>
		private void btnCreate_Click(object sender, System.EventArgs e)
		{
			if (tbRoomName.Text!="")
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show("Please enter room name.");
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
	}
}
