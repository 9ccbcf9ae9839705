/*
 * Modal dialog for entering one calibration point: a longitude and latitude pair with the matching
 * map X and Y position, typed into four public text boxes that outside code fills and reads. The
 * three buttons only set DialogResult, which ends the modal dialog: Add gives OK, Cancel gives
 * Cancel and Delete gives Abort, so the three outcomes differ by that value alone. No text is
 * parsed or checked here. On resize every control is placed again from its base layout multiplied
 * by FormMain.ResK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace gps
{
	public class FormCalibration : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Public so code outside the form can fill and read them; the form keeps their text as
		/// typed, which may be empty or non-numeric.
		/// </summary>
		public System.Windows.Forms.TextBox tbLatitude;
		public System.Windows.Forms.TextBox tbLongitude;
		private System.Windows.Forms.Label lLatitude;
		private System.Windows.Forms.Label lLongitude;
		private InputPanel inputPanel;
		private System.Windows.Forms.Label lMapX;
		private System.Windows.Forms.Label lMapY;
		public System.Windows.Forms.TextBox tbMapX;
		public System.Windows.Forms.TextBox tbMapY;
		public System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.Button btnCancel;

		public FormCalibration()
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
			this.tbLatitude = new System.Windows.Forms.TextBox();
			this.tbLongitude = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lLatitude = new System.Windows.Forms.Label();
			this.lLongitude = new System.Windows.Forms.Label();
			this.lMapX = new System.Windows.Forms.Label();
			this.lMapY = new System.Windows.Forms.Label();
			this.tbMapX = new System.Windows.Forms.TextBox();
			this.tbMapY = new System.Windows.Forms.TextBox();
			this.btnDelete = new System.Windows.Forms.Button();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.SuspendLayout();
			// 
			// tbLatitude
			// 
			this.tbLatitude.Location = new System.Drawing.Point(88, 32);
			this.tbLatitude.Name = "tbLatitude";
			this.tbLatitude.Size = new System.Drawing.Size(128, 21);
			this.tbLatitude.TabIndex = 10;
			// 
			// tbLongitude
			// 
			this.tbLongitude.Location = new System.Drawing.Point(88, 8);
			this.tbLongitude.Name = "tbLongitude";
			this.tbLongitude.Size = new System.Drawing.Size(128, 21);
			this.tbLongitude.TabIndex = 9;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(16, 112);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(56, 20);
			this.btnOK.TabIndex = 8;
			this.btnOK.Text = "Add";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(160, 112);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(56, 20);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lLatitude
			// 
			this.lLatitude.Location = new System.Drawing.Point(16, 32);
			this.lLatitude.Name = "lLatitude";
			this.lLatitude.Size = new System.Drawing.Size(56, 20);
			this.lLatitude.Text = "Latitude:";
			// 
			// lLongitude
			// 
			this.lLongitude.Location = new System.Drawing.Point(16, 8);
			this.lLongitude.Name = "lLongitude";
			this.lLongitude.Size = new System.Drawing.Size(64, 20);
			this.lLongitude.Text = "Longitude:";
			// 
			// lMapX
			// 
			this.lMapX.Location = new System.Drawing.Point(16, 56);
			this.lMapX.Name = "lMapX";
			this.lMapX.Size = new System.Drawing.Size(56, 20);
			this.lMapX.Text = "Map X:";
			// 
			// lMapY
			// 
			this.lMapY.Location = new System.Drawing.Point(16, 80);
			this.lMapY.Name = "lMapY";
			this.lMapY.Size = new System.Drawing.Size(48, 20);
			this.lMapY.Text = "Map Y:";
			// 
			// tbMapX
			// 
			this.tbMapX.Location = new System.Drawing.Point(88, 56);
			this.tbMapX.Name = "tbMapX";
			this.tbMapX.Size = new System.Drawing.Size(128, 21);
			this.tbMapX.TabIndex = 2;
			// 
			// tbMapY
			// 
			this.tbMapY.Location = new System.Drawing.Point(88, 80);
			this.tbMapY.Name = "tbMapY";
			this.tbMapY.Size = new System.Drawing.Size(128, 21);
			this.tbMapY.TabIndex = 1;
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(88, 112);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(56, 20);
			this.btnDelete.TabIndex = 0;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// FormCalibration
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.tbMapY);
			this.Controls.Add(this.tbMapX);
			this.Controls.Add(this.lMapY);
			this.Controls.Add(this.lMapX);
			this.Controls.Add(this.lLongitude);
			this.Controls.Add(this.lLatitude);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tbLongitude);
			this.Controls.Add(this.tbLatitude);
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Name = "FormCalibration";
			this.Text = "Calibration Point";
			this.Closed += new System.EventHandler(this.FormCalibration_Closed);
			this.Resize += new System.EventHandler(this.FormCalibration_Resize);
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// This is the button labelled Add; it returns OK without looking at the four fields.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Turns the soft input panel off when the form closes, whichever button closed it.
		/// </summary>
		private void FormCalibration_Closed(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = false;
		}

		/// <summary>
		/// Abort is the one result that stands for Delete, so it stays distinct from Cancel.
		/// </summary>
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Abort;
		}

		/// <summary>
		/// Base coordinates match the designer layout, so with ResK 2 tbLatitude moves from (88,32)
		/// to (176,64) and grows to 256x40. Heights here use 20 for every text box, where the
		/// designer used 21.
		/// </summary>
		private void FormCalibration_Resize(object sender, System.EventArgs e)
		{
			tbLatitude.Location = new System.Drawing.Point(88 * FormMain.ResK, 32 * FormMain.ResK);
			tbLatitude.Size = new System.Drawing.Size(128 * FormMain.ResK, 20 * FormMain.ResK);
			tbLongitude.Location = new System.Drawing.Point(88 * FormMain.ResK, 8 * FormMain.ResK);
			tbLongitude.Size = new System.Drawing.Size(128 * FormMain.ResK, 20 * FormMain.ResK);
			btnOK.Location = new System.Drawing.Point(16 * FormMain.ResK, 112 * FormMain.ResK);
			btnOK.Size = new System.Drawing.Size(56 * FormMain.ResK, 20 * FormMain.ResK);
			btnCancel.Location = new System.Drawing.Point(160 * FormMain.ResK, 112 * FormMain.ResK);
			btnCancel.Size = new System.Drawing.Size(56 * FormMain.ResK, 20 * FormMain.ResK);
			lLatitude.Location = new System.Drawing.Point(16 * FormMain.ResK, 32 * FormMain.ResK);
			lLatitude.Size = new System.Drawing.Size(56 * FormMain.ResK, 20 * FormMain.ResK);
			lLongitude.Location = new System.Drawing.Point(16 * FormMain.ResK, 8 * FormMain.ResK);
			lLongitude.Size = new System.Drawing.Size(64 * FormMain.ResK, 20 * FormMain.ResK);
			lMapX.Location = new System.Drawing.Point(16 * FormMain.ResK, 56 * FormMain.ResK);
			lMapX.Size = new System.Drawing.Size(56 * FormMain.ResK, 20 * FormMain.ResK);
			lMapY.Location = new System.Drawing.Point(16 * FormMain.ResK, 80 * FormMain.ResK);
			lMapY.Size = new System.Drawing.Size(48 * FormMain.ResK, 20 * FormMain.ResK);
			tbMapX.Location = new System.Drawing.Point(88 * FormMain.ResK, 56 * FormMain.ResK);
			tbMapX.Size = new System.Drawing.Size(128 * FormMain.ResK, 20 * FormMain.ResK);
			tbMapY.Location = new System.Drawing.Point(88 * FormMain.ResK, 80 * FormMain.ResK);
			tbMapY.Size = new System.Drawing.Size(128 * FormMain.ResK, 20 * FormMain.ResK);
			btnDelete.Location = new System.Drawing.Point(88 * FormMain.ResK, 112 * FormMain.ResK);
			btnDelete.Size = new System.Drawing.Size(56 * FormMain.ResK, 20 * FormMain.ResK);
		}
	}
}
