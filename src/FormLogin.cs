/*
 * Collects credentials in a modal dialog and checks nothing itself. Its only results are the
 * DialogResult and the public fields, so acting on the two check boxes falls to the caller after
 * ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace gps
{
	/// <summary>
	/// Login dialog. The caller fills and reads the public boxes; Login closes with OK, and
	/// Register opens FormRegister and copies a new account's login and password back.
	/// </summary>
	public class FormLogin : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lLogin;
		public System.Windows.Forms.TextBox tbLogin;
		private System.Windows.Forms.Label lPassword;
		public System.Windows.Forms.TextBox tbPassword;
		public System.Windows.Forms.CheckBox cbRememberMe;
		public System.Windows.Forms.CheckBox cbAutoLogin;
		private System.Windows.Forms.Button btnLogin;
		private System.Windows.Forms.Button btnRegister;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.MainMenu mainMenu;

		public FormLogin()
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
			this.lLogin = new System.Windows.Forms.Label();
			this.tbLogin = new System.Windows.Forms.TextBox();
			this.lPassword = new System.Windows.Forms.Label();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.cbRememberMe = new System.Windows.Forms.CheckBox();
			this.cbAutoLogin = new System.Windows.Forms.CheckBox();
			this.btnLogin = new System.Windows.Forms.Button();
			this.btnRegister = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			// 
			// lLogin
			// 
			this.lLogin.Location = new System.Drawing.Point(8, 16);
			this.lLogin.Size = new System.Drawing.Size(72, 20);
			this.lLogin.Text = "Login:";
			// 
			// tbLogin
			// 
			this.tbLogin.Location = new System.Drawing.Point(88, 16);
			this.tbLogin.Size = new System.Drawing.Size(128, 20);
			this.tbLogin.Text = "";
			// 
			// lPassword
			// 
			this.lPassword.Location = new System.Drawing.Point(8, 40);
			this.lPassword.Size = new System.Drawing.Size(72, 20);
			this.lPassword.Text = "Password:";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(88, 40);
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(128, 20);
			this.tbPassword.Text = "";
			// 
			// cbRememberMe
			// 
			this.cbRememberMe.Location = new System.Drawing.Point(8, 72);
			this.cbRememberMe.Size = new System.Drawing.Size(208, 20);
			this.cbRememberMe.Text = "Remember me";
			// 
			// cbAutoLogin
			// 
			this.cbAutoLogin.Location = new System.Drawing.Point(8, 96);
			this.cbAutoLogin.Size = new System.Drawing.Size(208, 20);
			this.cbAutoLogin.Text = "Log in automatically";
			// 
			// btnLogin
			// 
			this.btnLogin.Location = new System.Drawing.Point(8, 136);
			this.btnLogin.Text = "Login";
			this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
			// 
			// btnRegister
			// 
			this.btnRegister.Location = new System.Drawing.Point(84, 136);
			this.btnRegister.Text = "Register";
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(160, 136);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FormLogin
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnRegister);
			this.Controls.Add(this.btnLogin);
			this.Controls.Add(this.cbAutoLogin);
			this.Controls.Add(this.cbRememberMe);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.lPassword);
			this.Controls.Add(this.tbLogin);
			this.Controls.Add(this.lLogin);
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Text = "Zalrevo Login";

		}

		#endregion

		private void btnLogin_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on a modal form closes it and ends ShowDialog with that value.
			DialogResult = DialogResult.OK;
		}

		private void btnRegister_Click(object sender, System.EventArgs e)
		{
			FormRegister fm = new FormRegister();
			// Copies only on OK, so cancelling registration leaves what the user already typed.
			if (fm.ShowDialog() == DialogResult.OK)
			{
				tbLogin.Text = fm.tbLogin.Text;
				tbPassword.Text = fm.tbPassword.Text;
			}
			// A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
			// released here once its boxes are read.
			fm.Dispose();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
	}
}
