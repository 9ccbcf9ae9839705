/*
 * Modal settings dialog for the GPS receiver and for sharing positions over the network. It offers
 * a COM port (Auto or 1 to 10), a baud rate (Auto or 2400 to 115200), an enable check box, send
 * and receive intervals in seconds, and a choice of who may see the user's position. All of these
 * are public controls that outside code sets and reads. OK and Cancel only set DialogResult, and
 * the form itself stores and checks nothing. On resize every control is laid out again from base
 * coordinates times FormMain.ResK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace gps
{
	public class FormOptionsGPS : System.Windows.Forms.Form
	{
		/// <summary>
		/// Index 0 is Auto, and for n from 1 to 10 the item at index n reads n, because the items
		/// are added in that order.
		/// </summary>
		public System.Windows.Forms.ComboBox cbComPort;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lCOMPort;
		private System.Windows.Forms.Label lBaudRate;
		private System.Windows.Forms.Label lGPS;
		private System.Windows.Forms.Label lNet;
		private System.Windows.Forms.Label lPosSend;
		private System.Windows.Forms.Label lPosReceive;
		/// <summary>
		/// Both interval lists hold the same 17 values, from 1 to 300 seconds, as strings. Index 3
		/// therefore reads 5, not 4.
		/// </summary>
		public System.Windows.Forms.ComboBox cbGPSSendInterval;
		public System.Windows.Forms.ComboBox cbGPSReceiveInterval;
		private System.Windows.Forms.Label lShowMyPos;
		/// <summary>
		/// Three choices in a fixed order: index 0 is Everybody, 1 is My Users Only, 2 is Nobody.
		/// </summary>
		public System.Windows.Forms.ComboBox cbShowMyPosTo;
		public System.Windows.Forms.CheckBox cbGPSEnabled;
		/// <summary>
		/// Item 0 is Auto, and items 1 to 7 are rates from 2400 to 115200 in rising order, stored
		/// as text rather than numbers.
		/// </summary>
		public System.Windows.Forms.ComboBox cbBaudRate;

		public FormOptionsGPS()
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
			this.cbComPort = new System.Windows.Forms.ComboBox();
			this.lCOMPort = new System.Windows.Forms.Label();
			this.lBaudRate = new System.Windows.Forms.Label();
			this.cbBaudRate = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lGPS = new System.Windows.Forms.Label();
			this.lNet = new System.Windows.Forms.Label();
			this.lPosSend = new System.Windows.Forms.Label();
			this.cbGPSSendInterval = new System.Windows.Forms.ComboBox();
			this.lPosReceive = new System.Windows.Forms.Label();
			this.cbGPSReceiveInterval = new System.Windows.Forms.ComboBox();
			this.cbShowMyPosTo = new System.Windows.Forms.ComboBox();
			this.lShowMyPos = new System.Windows.Forms.Label();
			this.cbGPSEnabled = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// cbComPort
			// 
			this.cbComPort.Items.Add("Auto");
			this.cbComPort.Items.Add("1");
			this.cbComPort.Items.Add("2");
			this.cbComPort.Items.Add("3");
			this.cbComPort.Items.Add("4");
			this.cbComPort.Items.Add("5");
			this.cbComPort.Items.Add("6");
			this.cbComPort.Items.Add("7");
			this.cbComPort.Items.Add("8");
			this.cbComPort.Items.Add("9");
			this.cbComPort.Items.Add("10");
			this.cbComPort.Location = new System.Drawing.Point(96, 20);
			this.cbComPort.Name = "cbComPort";
			this.cbComPort.Size = new System.Drawing.Size(100, 22);
			this.cbComPort.TabIndex = 14;
			this.cbComPort.SelectedIndexChanged += new System.EventHandler(this.cbComPort_SelectedIndexChanged);
			// 
			// lCOMPort
			// 
			this.lCOMPort.Location = new System.Drawing.Point(24, 23);
			this.lCOMPort.Name = "lCOMPort";
			this.lCOMPort.Size = new System.Drawing.Size(64, 20);
			this.lCOMPort.Text = "COM Port:";
			// 
			// lBaudRate
			// 
			this.lBaudRate.Location = new System.Drawing.Point(24, 47);
			this.lBaudRate.Name = "lBaudRate";
			this.lBaudRate.Size = new System.Drawing.Size(64, 20);
			this.lBaudRate.Text = "Baud Rate:";
			// 
			// cbBaudRate
			// 
			this.cbBaudRate.Items.Add("Auto");
			this.cbBaudRate.Items.Add("2400");
			this.cbBaudRate.Items.Add("4800");
			this.cbBaudRate.Items.Add("9600");
			this.cbBaudRate.Items.Add("19200");
			this.cbBaudRate.Items.Add("38400");
			this.cbBaudRate.Items.Add("57600");
			this.cbBaudRate.Items.Add("115200");
			this.cbBaudRate.Location = new System.Drawing.Point(96, 43);
			this.cbBaudRate.Name = "cbBaudRate";
			this.cbBaudRate.Size = new System.Drawing.Size(100, 22);
			this.cbBaudRate.TabIndex = 11;
			this.cbBaudRate.SelectedIndexChanged += new System.EventHandler(this.cbBaudRate_SelectedIndexChanged);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(32, 232);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(64, 22);
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(128, 232);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(64, 22);
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lGPS
			// 
			this.lGPS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lGPS.Location = new System.Drawing.Point(32, 0);
			this.lGPS.Name = "lGPS";
			this.lGPS.Size = new System.Drawing.Size(184, 20);
			this.lGPS.Text = "GPS Port Parameters:";
			this.lGPS.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lNet
			// 
			this.lNet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lNet.Location = new System.Drawing.Point(24, 104);
			this.lNet.Name = "lNet";
			this.lNet.Size = new System.Drawing.Size(192, 20);
			this.lNet.Text = "Internet GPS Position Update:";
			this.lNet.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lPosSend
			// 
			this.lPosSend.Location = new System.Drawing.Point(8, 128);
			this.lPosSend.Name = "lPosSend";
			this.lPosSend.Size = new System.Drawing.Size(120, 20);
			this.lPosSend.Text = "Send Interval (secs):";
			// 
			// cbGPSSendInterval
			// 
			this.cbGPSSendInterval.Items.Add("1");
			this.cbGPSSendInterval.Items.Add("2");
			this.cbGPSSendInterval.Items.Add("3");
			this.cbGPSSendInterval.Items.Add("5");
			this.cbGPSSendInterval.Items.Add("10");
			this.cbGPSSendInterval.Items.Add("15");
			this.cbGPSSendInterval.Items.Add("20");
			this.cbGPSSendInterval.Items.Add("25");
			this.cbGPSSendInterval.Items.Add("30");
			this.cbGPSSendInterval.Items.Add("40");
			this.cbGPSSendInterval.Items.Add("50");
			this.cbGPSSendInterval.Items.Add("60");
			this.cbGPSSendInterval.Items.Add("90");
			this.cbGPSSendInterval.Items.Add("120");
			this.cbGPSSendInterval.Items.Add("180");
			this.cbGPSSendInterval.Items.Add("240");
			this.cbGPSSendInterval.Items.Add("300");
			this.cbGPSSendInterval.Location = new System.Drawing.Point(136, 128);
			this.cbGPSSendInterval.Name = "cbGPSSendInterval";
			this.cbGPSSendInterval.Size = new System.Drawing.Size(80, 22);
			this.cbGPSSendInterval.TabIndex = 5;
			// 
			// lPosReceive
			// 
			this.lPosReceive.Location = new System.Drawing.Point(8, 152);
			this.lPosReceive.Name = "lPosReceive";
			this.lPosReceive.Size = new System.Drawing.Size(128, 20);
			this.lPosReceive.Text = "Receive Interval (secs):";
			// 
			// cbGPSReceiveInterval
			// 
			this.cbGPSReceiveInterval.Items.Add("1");
			this.cbGPSReceiveInterval.Items.Add("2");
			this.cbGPSReceiveInterval.Items.Add("3");
			this.cbGPSReceiveInterval.Items.Add("5");
			this.cbGPSReceiveInterval.Items.Add("10");
			this.cbGPSReceiveInterval.Items.Add("15");
			this.cbGPSReceiveInterval.Items.Add("20");
			this.cbGPSReceiveInterval.Items.Add("25");
			this.cbGPSReceiveInterval.Items.Add("30");
			this.cbGPSReceiveInterval.Items.Add("40");
			this.cbGPSReceiveInterval.Items.Add("50");
			this.cbGPSReceiveInterval.Items.Add("60");
			this.cbGPSReceiveInterval.Items.Add("90");
			this.cbGPSReceiveInterval.Items.Add("120");
			this.cbGPSReceiveInterval.Items.Add("180");
			this.cbGPSReceiveInterval.Items.Add("240");
			this.cbGPSReceiveInterval.Items.Add("300");
			this.cbGPSReceiveInterval.Location = new System.Drawing.Point(136, 152);
			this.cbGPSReceiveInterval.Name = "cbGPSReceiveInterval";
			this.cbGPSReceiveInterval.Size = new System.Drawing.Size(80, 22);
			this.cbGPSReceiveInterval.TabIndex = 3;
			// 
			// cbShowMyPosTo
			// 
			this.cbShowMyPosTo.Items.Add("Everybody");
			this.cbShowMyPosTo.Items.Add("My Users Only");
			this.cbShowMyPosTo.Items.Add("Nobody");
			this.cbShowMyPosTo.Location = new System.Drawing.Point(28, 200);
			this.cbShowMyPosTo.Name = "cbShowMyPosTo";
			this.cbShowMyPosTo.Size = new System.Drawing.Size(184, 22);
			this.cbShowMyPosTo.TabIndex = 1;
			// 
			// lShowMyPos
			// 
			this.lShowMyPos.Location = new System.Drawing.Point(24, 176);
			this.lShowMyPos.Name = "lShowMyPos";
			this.lShowMyPos.Size = new System.Drawing.Size(184, 20);
			this.lShowMyPos.Text = "Show my GPS position to:";
			this.lShowMyPos.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// cbGPSEnabled
			// 
			this.cbGPSEnabled.Location = new System.Drawing.Point(32, 72);
			this.cbGPSEnabled.Name = "cbGPSEnabled";
			this.cbGPSEnabled.Size = new System.Drawing.Size(176, 20);
			this.cbGPSEnabled.TabIndex = 0;
			this.cbGPSEnabled.Text = "Enable GPS Receiver";
			// 
			// FormOptionsGPS
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.cbGPSEnabled);
			this.Controls.Add(this.cbShowMyPosTo);
			this.Controls.Add(this.lShowMyPos);
			this.Controls.Add(this.cbGPSReceiveInterval);
			this.Controls.Add(this.lPosReceive);
			this.Controls.Add(this.cbGPSSendInterval);
			this.Controls.Add(this.lPosSend);
			this.Controls.Add(this.lNet);
			this.Controls.Add(this.lGPS);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cbBaudRate);
			this.Controls.Add(this.lBaudRate);
			this.Controls.Add(this.lCOMPort);
			this.Controls.Add(this.cbComPort);
			this.MinimizeBox = false;
			this.Name = "FormOptionsGPS";
			this.Text = "Zalrevo Options";
			this.Resize += new System.EventHandler(this.FormOptionsGPS_Resize);
			this.ResumeLayout(false);
		}
		#endregion

		private void cbBaudRate_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void cbComPort_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// No selection is required: a combo box that nobody set still has SelectedIndex -1 when OK
		/// is returned.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// With ResK 2, btnOK moves from (32,232) to (64,464) at 128x44. lGPS keeps y 0, because 0
		/// times any factor is 0.
		/// </summary>
		private void FormOptionsGPS_Resize(object sender, System.EventArgs e)
		{
			cbComPort.Location = new System.Drawing.Point(96 * FormMain.ResK, 20*FormMain.ResK);
			cbComPort.Size = new System.Drawing.Size(100*FormMain.ResK, 21*FormMain.ResK);
			lCOMPort.Location= new System.Drawing.Point(24 * FormMain.ResK, 23*FormMain.ResK);
			lCOMPort.Size = new System.Drawing.Size(64 * FormMain.ResK, 20 * FormMain.ResK);
			lBaudRate.Location = new System.Drawing.Point(24 * FormMain.ResK, 47 * FormMain.ResK);
			lBaudRate.Size = new System.Drawing.Size(64 * FormMain.ResK, 20 * FormMain.ResK);
			cbBaudRate.Location = new System.Drawing.Point(96 * FormMain.ResK, 43 * FormMain.ResK);
			cbBaudRate.Size = new System.Drawing.Size(100 * FormMain.ResK, 21 * FormMain.ResK);
			btnOK.Location = new System.Drawing.Point(32 * FormMain.ResK, 232 * FormMain.ResK);
			btnOK.Size = new System.Drawing.Size(64 * FormMain.ResK, 22 * FormMain.ResK);
			btnCancel.Location = new System.Drawing.Point(128 * FormMain.ResK, 232 * FormMain.ResK);
			btnCancel.Size = new System.Drawing.Size(64 * FormMain.ResK, 22 * FormMain.ResK);
			lGPS.Location = new System.Drawing.Point(32 * FormMain.ResK, 0 * FormMain.ResK);
			lGPS.Size = new System.Drawing.Size(184 * FormMain.ResK, 20 * FormMain.ResK);
			lNet.Location = new System.Drawing.Point(24 * FormMain.ResK, 104 * FormMain.ResK);
			lNet.Size = new System.Drawing.Size(192 * FormMain.ResK, 20 * FormMain.ResK);
			lPosSend.Location = new System.Drawing.Point(8 * FormMain.ResK, 128 * FormMain.ResK);
			lPosSend.Size = new System.Drawing.Size(120 * FormMain.ResK, 20 * FormMain.ResK);
			cbGPSSendInterval.Location = new System.Drawing.Point(136 * FormMain.ResK, 128 * FormMain.ResK);
			cbGPSSendInterval.Size = new System.Drawing.Size(80 * FormMain.ResK, 21 * FormMain.ResK);
			lPosReceive.Location = new System.Drawing.Point(8 * FormMain.ResK, 152 * FormMain.ResK);
			lPosReceive.Size = new System.Drawing.Size(128 * FormMain.ResK, 20 * FormMain.ResK);
			cbGPSReceiveInterval.Location = new System.Drawing.Point(136 * FormMain.ResK, 152 * FormMain.ResK);
			cbGPSReceiveInterval.Size = new System.Drawing.Size(80 * FormMain.ResK, 21 * FormMain.ResK);
			cbShowMyPosTo.Location = new System.Drawing.Point(28 * FormMain.ResK, 200 * FormMain.ResK);
			cbShowMyPosTo.Size = new System.Drawing.Size(184 * FormMain.ResK, 21 * FormMain.ResK);
			lShowMyPos.Location = new System.Drawing.Point(24 * FormMain.ResK, 176 * FormMain.ResK);
			lShowMyPos.Size = new System.Drawing.Size(184 * FormMain.ResK, 20 * FormMain.ResK);
			cbGPSEnabled.Location = new System.Drawing.Point(32 * FormMain.ResK, 72 * FormMain.ResK);
			cbGPSEnabled.Size = new System.Drawing.Size(176 * FormMain.ResK, 20 * FormMain.ResK);
		}
	}
}
