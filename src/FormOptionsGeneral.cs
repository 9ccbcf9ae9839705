/*
 * A modal settings dialog that keeps no values of its own: the caller loads both controls before
 * ShowDialog and copies them back only on OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace gps
{
	/// <summary>
	/// General settings. The caller sets and reads cbMeteringSystem (index 0 Metric, 1 English)
	/// and cbButtons (the arrow keys move the map).
	/// </summary>
	public class FormOptionsGeneral : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lMeteringSystem;
		/// <summary>
		/// DropDownList blocks typed text, so SelectedIndex is one of the two items, or -1 when the
		/// caller set none.
		/// </summary>
		public System.Windows.Forms.ComboBox cbMeteringSystem;
		public System.Windows.Forms.CheckBox cbButtons;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.MainMenu mainMenu;

		public FormOptionsGeneral()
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
			this.lMeteringSystem = new System.Windows.Forms.Label();
			this.cbMeteringSystem = new System.Windows.Forms.ComboBox();
			this.cbButtons = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			// 
			// lMeteringSystem
			// 
			this.lMeteringSystem.Location = new System.Drawing.Point(8, 16);
			this.lMeteringSystem.Size = new System.Drawing.Size(64, 20);
			this.lMeteringSystem.Text = "Units:";
			// 
			// cbMeteringSystem
			// 
			this.cbMeteringSystem.Items.Add("Metric");
			this.cbMeteringSystem.Items.Add("English");
			this.cbMeteringSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMeteringSystem.Location = new System.Drawing.Point(80, 16);
			this.cbMeteringSystem.Size = new System.Drawing.Size(128, 22);
			// 
			// cbButtons
			// 
			this.cbButtons.Location = new System.Drawing.Point(8, 48);
			this.cbButtons.Size = new System.Drawing.Size(208, 20);
			this.cbButtons.Text = "Move map with arrow keys";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(32, 88);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(128, 88);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FormOptionsGeneral
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cbButtons);
			this.Controls.Add(this.cbMeteringSystem);
			this.Controls.Add(this.lMeteringSystem);
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Text = "Zalrevo Options";

		}

		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Ends ShowDialog with OK; the controls still hold the user's choices for the caller
			// to read.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
	}
}
