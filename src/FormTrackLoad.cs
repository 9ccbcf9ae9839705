/*
 * Lists the track files (*.trk) in the "_logs" folder under FormMain.m_AppPath, lets the user
 * delete one, and closes with Load (OK) or Cancel through DialogResult. The public list box holds
 * bare file names, so the selected name must be combined with the same folder path to reach the
 * file. On resize, every control is laid out again at the designer coordinates multiplied by
 * FormMain.ResK.
 */
using System;
using System.Windows;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace gps
{
    public class FormTrackLoad : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnDelete;
        public System.Windows.Forms.ListBox lbTracks;

        public FormTrackLoad()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbTracks = new System.Windows.Forms.ListBox();
            this.btnDelete = new System.Windows.Forms.Button();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(8, 232);
            this.btnOK.Size = new System.Drawing.Size(56, 22);
            this.btnOK.Text = "Load";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(168, 232);
            this.btnCancel.Size = new System.Drawing.Size(56, 22);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lbTracks
            // 
            this.lbTracks.Location = new System.Drawing.Point(8, 8);
            this.lbTracks.Size = new System.Drawing.Size(224, 210);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(88, 232);
            this.btnDelete.Size = new System.Drawing.Size(56, 22);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // FormTrackLoad
            // 
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.lbTracks);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.MinimizeBox = false;
            this.Text = "Load Track";
            this.Resize += new System.EventHandler(this.FormTrackLoad_Resize);
            this.Load += new System.EventHandler(this.frmTrackLoad_Load);

        }
        #endregion

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult=DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult=DialogResult.Cancel;
        }

        private void frmTrackLoad_Load(object sender, EventArgs e)
        {
            string strFileName;

            // GetFiles returns full paths and throws if the folder does not exist. Sorting the
            // full paths still orders by name, because they all share the same folder prefix.
            string[] myFiles = Directory.GetFiles(FormMain.m_AppPath + "_logs\\","*.trk");
            Array.Sort(myFiles);
            foreach (string file in myFiles) 
            { 
                strFileName=Path.GetFileName(file);
                lbTracks.Items.Add(strFileName); 
            }           
        }

        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            // Does nothing when no item is selected.
            if (lbTracks.SelectedItem!=null && (string)lbTracks.SelectedItem!="")
            {
                // The file is deleted first, so if File.Delete throws, the list entry stays in
                // place.
                File.Delete(FormMain.m_AppPath + "_logs\\" + (string)lbTracks.SelectedItem);
                lbTracks.Items.RemoveAt(lbTracks.SelectedIndex);
            }
        }

        private void FormTrackLoad_Resize(object sender, System.EventArgs e)
        {
            // These are the designer values scaled by ResK. With a ResK of 2, for example, the
            // Load button moves from (8,232) to (16,464) and grows from 56x22 to 112x44.
            btnOK.Location = new Point(8 * FormMain.ResK, 232 * FormMain.ResK);
            btnOK.Size = new Size(56 * FormMain.ResK, 22 * FormMain.ResK);
            btnCancel.Location = new Point(168 * FormMain.ResK, 232 * FormMain.ResK); 
            btnCancel.Size = new Size(56 * FormMain.ResK, 22 * FormMain.ResK);
            lbTracks.Location = new Point(8 * FormMain.ResK, 8 * FormMain.ResK); 
            lbTracks.Size = new Size(224 * FormMain.ResK, 210 * FormMain.ResK);
            btnDelete.Location = new Point(88 * FormMain.ResK, 232 * FormMain.ResK);
            btnDelete.Size = new Size(56 * FormMain.ResK, 22 * FormMain.ResK);
        }
    }
}// namespace gps
