/*
 * A modal picker whose list starts empty until the caller fills it. OK closes the dialog even with
 * nothing selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace gps
{
	/// <summary>
	/// Lists the maps that the caller adds to the public listBoxMaps; the caller reads the
	/// selection after OK.
	/// </summary>
	public class FormMapLoad : System.Windows.Forms.Form
	{
		public System.Windows.Forms.ListBox listBoxMaps;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public FormMapLoad()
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
			this.listBoxMaps = new System.Windows.Forms.ListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			// 
			// listBoxMaps
			// 
			this.listBoxMaps.Location = new System.Drawing.Point(8, 8);
			this.listBoxMaps.Size = new System.Drawing.Size(224, 210);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(16, 232);
			this.btnOK.Size = new System.Drawing.Size(56, 20);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(160, 232);
			this.btnCancel.Size = new System.Drawing.Size(56, 20);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FormMapLoad
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.listBoxMaps);
			this.MinimizeBox = false;
			this.Text = "Load Map";

		}

		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Closes the dialog; SelectedIndex can still be -1 here, so the caller must check it
			// before using the selection.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
	}
}
