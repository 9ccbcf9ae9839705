/*
 * Statistics window with one public multiline text box, filled by outside code, and a Close
 * button. On resize both controls are scaled by FormMain.ResK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace gps
{
	public class FormStats : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox tbStats;
		private System.Windows.Forms.Button btnClose;

		public FormStats()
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
			this.btnClose = new System.Windows.Forms.Button();
			this.tbStats = new System.Windows.Forms.TextBox();
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(80, 240);
			this.btnClose.Size = new System.Drawing.Size(64, 22);
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// tbStats
			// 
			this.tbStats.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.tbStats.Location = new System.Drawing.Point(8, 8);
			this.tbStats.Multiline = true;
			this.tbStats.Size = new System.Drawing.Size(224, 216);
			this.tbStats.Text = "";
			// 
			// FormStats
			// 
			this.Controls.Add(this.tbStats);
			this.Controls.Add(this.btnClose);
			this.MinimizeBox = false;
			this.Text = "Statistics";
			this.Resize += new System.EventHandler(this.FormStats_Resize);
		}

		#endregion

		/// <summary>
		/// Calls Close instead of setting DialogResult, so it ends the form whether it was shown
		/// modally or not.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void FormStats_Resize(object sender, System.EventArgs e)
		{
			btnClose.Location = new System.Drawing.Point(80 * FormMain.ResK, 240 * FormMain.ResK);
			btnClose.Size = new System.Drawing.Size(64 * FormMain.ResK, 22 * FormMain.ResK);
			tbStats.Location = new System.Drawing.Point(8 * FormMain.ResK, 8 * FormMain.ResK);
			tbStats.Size = new System.Drawing.Size(224 * FormMain.ResK, 216 * FormMain.ResK);
		}
	}
}
