/*
 * Shows the path names from the "Paths" table of the dsMaps DataSet in a list and closes with OK
 * or Cancel through DialogResult. dsMaps has to be assigned before the form loads, and the list
 * box is public so its selection can be read after the dialog returns.
 */
using System;
using System.Windows;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Drawing;
using System.Data;


namespace gps
{
    public class FormPathLoad : System.Windows.Forms.Form
    {
        public System.Windows.Forms.ListBox listBoxPaths;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// Set from outside before showing the form. The Load handler reads its "Paths" table
        /// without a null check.
        /// </summary>
        public DataSet dsMaps;

        public FormPathLoad()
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
            this.listBoxPaths = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            // 
            // listBoxPaths
            // 
            this.listBoxPaths.Location = new System.Drawing.Point(8, 8);
            this.listBoxPaths.Size = new System.Drawing.Size(224, 210);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(16, 232);
            this.btnOK.Size = new System.Drawing.Size(56, 20);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(88, 232);
            this.btnDelete.Size = new System.Drawing.Size(56, 20);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(160, 232);
            this.btnCancel.Size = new System.Drawing.Size(56, 20);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FormPathLoad
            // 
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.listBoxPaths);
            this.MinimizeBox = false;
            this.Text = "Load Path";
            this.Load += new System.EventHandler(this.FormPathLoad_Load);

        }
        #endregion

        private void FormPathLoad_Load(object sender, EventArgs e)
        {
            // Rows are added in table order, so list index i matches row i of "Paths".
            foreach (DataRow dr in dsMaps.Tables["Paths"].Rows)
            {
                listBoxPaths.Items.Add(dr["PathName"]);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // On a modal form, setting DialogResult closes the dialog with this value.
            DialogResult=DialogResult.OK;
            
        }

        private void btnDelete_Click(object sender, EventArgs e)
        { 
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult=DialogResult.Cancel;
        }

    }
}
