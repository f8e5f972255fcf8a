/*
 * Edits six settings in a fixed dialog: four number boxes, one for a port and three for intervals
 * in seconds, and two check boxes. Each setting is exposed as a typed property that reads and
 * writes its control directly, so no separate copy of the values has to be kept in step. The OK
 * and Cancel buttons set DialogResult themselves, and Enter and Escape reach them through
 * AcceptButton and CancelButton.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WeldaNix
{
	/// <summary>
	/// Shows the six settings of WeldaNix.ini for editing; Form1 calls LoadForm, sets the values,
	/// shows the form and reads them back when ButtonResult is OK.
	/// </summary>
	public class frmSetup : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.NumericUpDown nudPort;
		private System.Windows.Forms.Label lblClientCacheSecs;
		private System.Windows.Forms.NumericUpDown nudClientCacheSecs;
		private System.Windows.Forms.Label lblClientRefreshSecs;
		private System.Windows.Forms.NumericUpDown nudClientRefreshSecs;
		private System.Windows.Forms.Label lblEvsalixRefreshSecs;
		private System.Windows.Forms.NumericUpDown nudEvsalixRefreshSecs;
		private System.Windows.Forms.CheckBox chkHideInTray;
		private System.Windows.Forms.CheckBox chkLogTraffic;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmSetup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblPort = new System.Windows.Forms.Label();
			this.nudPort = new System.Windows.Forms.NumericUpDown();
			this.lblClientCacheSecs = new System.Windows.Forms.Label();
			this.nudClientCacheSecs = new System.Windows.Forms.NumericUpDown();
			this.lblClientRefreshSecs = new System.Windows.Forms.Label();
			this.nudClientRefreshSecs = new System.Windows.Forms.NumericUpDown();
			this.lblEvsalixRefreshSecs = new System.Windows.Forms.Label();
			this.nudEvsalixRefreshSecs = new System.Windows.Forms.NumericUpDown();
			this.chkHideInTray = new System.Windows.Forms.CheckBox();
			this.chkLogTraffic = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nudPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudClientCacheSecs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudClientRefreshSecs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEvsalixRefreshSecs)).BeginInit();
			this.SuspendLayout();
			// 
			// lblPort
			// 
			this.lblPort.Location = new System.Drawing.Point(8, 10);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(160, 16);
			this.lblPort.TabIndex = 0;
			this.lblPort.Text = "Port Number";
			// 
			// nudPort
			// 
			this.nudPort.Location = new System.Drawing.Point(176, 8);
			this.nudPort.Name = "nudPort";
			this.nudPort.Size = new System.Drawing.Size(80, 20);
			this.nudPort.TabIndex = 1;
			// 
			// lblClientCacheSecs
			// 
			this.lblClientCacheSecs.Location = new System.Drawing.Point(8, 38);
			this.lblClientCacheSecs.Name = "lblClientCacheSecs";
			this.lblClientCacheSecs.Size = new System.Drawing.Size(160, 16);
			this.lblClientCacheSecs.TabIndex = 2;
			this.lblClientCacheSecs.Text = "Client Cache Secs";
			// 
			// nudClientCacheSecs
			// 
			this.nudClientCacheSecs.Location = new System.Drawing.Point(176, 36);
			this.nudClientCacheSecs.Name = "nudClientCacheSecs";
			this.nudClientCacheSecs.Size = new System.Drawing.Size(80, 20);
			this.nudClientCacheSecs.TabIndex = 3;
			// 
			// lblClientRefreshSecs
			// 
			this.lblClientRefreshSecs.Location = new System.Drawing.Point(8, 66);
			this.lblClientRefreshSecs.Name = "lblClientRefreshSecs";
			this.lblClientRefreshSecs.Size = new System.Drawing.Size(160, 16);
			this.lblClientRefreshSecs.TabIndex = 4;
			this.lblClientRefreshSecs.Text = "Client Refresh Secs";
			// 
			// nudClientRefreshSecs
			// 
			this.nudClientRefreshSecs.Location = new System.Drawing.Point(176, 64);
			this.nudClientRefreshSecs.Name = "nudClientRefreshSecs";
			this.nudClientRefreshSecs.Size = new System.Drawing.Size(80, 20);
			this.nudClientRefreshSecs.TabIndex = 5;
			// 
			// lblEvsalixRefreshSecs
			// 
			this.lblEvsalixRefreshSecs.Location = new System.Drawing.Point(8, 94);
			this.lblEvsalixRefreshSecs.Name = "lblEvsalixRefreshSecs";
			this.lblEvsalixRefreshSecs.Size = new System.Drawing.Size(160, 16);
			this.lblEvsalixRefreshSecs.TabIndex = 6;
			this.lblEvsalixRefreshSecs.Text = "Evsalix Refresh Secs";
			// 
			// nudEvsalixRefreshSecs
			// 
			this.nudEvsalixRefreshSecs.Location = new System.Drawing.Point(176, 92);
			this.nudEvsalixRefreshSecs.Name = "nudEvsalixRefreshSecs";
			this.nudEvsalixRefreshSecs.Size = new System.Drawing.Size(80, 20);
			this.nudEvsalixRefreshSecs.TabIndex = 7;
			// 
			// chkHideInTray
			// 
			this.chkHideInTray.Location = new System.Drawing.Point(8, 120);
			this.chkHideInTray.Name = "chkHideInTray";
			this.chkHideInTray.Size = new System.Drawing.Size(248, 20);
			this.chkHideInTray.TabIndex = 8;
			this.chkHideInTray.Text = "Hide In Tray with Evsalix";
			// 
			// chkLogTraffic
			// 
			this.chkLogTraffic.Location = new System.Drawing.Point(8, 144);
			this.chkLogTraffic.Name = "chkLogTraffic";
			this.chkLogTraffic.Size = new System.Drawing.Size(248, 20);
			this.chkLogTraffic.TabIndex = 9;
			this.chkLogTraffic.Text = "Log Traffic";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(100, 176);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(181, 176);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 11;
			this.btnCancel.Text = "Cancel";
			// 
			// frmSetup
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(264, 208);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.chkLogTraffic);
			this.Controls.Add(this.chkHideInTray);
			this.Controls.Add(this.nudEvsalixRefreshSecs);
			this.Controls.Add(this.lblEvsalixRefreshSecs);
			this.Controls.Add(this.nudClientRefreshSecs);
			this.Controls.Add(this.lblClientRefreshSecs);
			this.Controls.Add(this.nudClientCacheSecs);
			this.Controls.Add(this.lblClientCacheSecs);
			this.Controls.Add(this.nudPort);
			this.Controls.Add(this.lblPort);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSetup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "WeldaNix Setup";
			((System.ComponentModel.ISupportInitialize)(this.nudPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudClientCacheSecs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudClientRefreshSecs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEvsalixRefreshSecs)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Sets the ranges of the number boxes; call it before setting the values, which would not
		/// fit the default range of 0 to 100.
		/// </summary>
		public void LoadForm()
		{
			// A minimum of 1 keeps port 0 out of the box, and 65535 is the largest TCP port
			// number.
			nudPort.Minimum = 1;
			nudPort.Maximum = 65535;
			// 86400 is the number of seconds in a day, so each interval runs from the default
			// minimum of 0 up to one day.
			nudClientCacheSecs.Maximum = 86400;
			nudClientRefreshSecs.Maximum = 86400;
			nudEvsalixRefreshSecs.Maximum = 86400;
		}

		public int PortNumber
		{
			// The cast to int drops any fraction held in the control's decimal Value.
			get { return (int)nudPort.Value; }
			// NumericUpDown throws ArgumentOutOfRangeException for a value outside its range, so
			// assigning, say, 8000 before LoadForm has raised the maximum would fail.
			set { nudPort.Value = value; }
		}
		public int ClientCacheSecs
		{
			get { return (int)nudClientCacheSecs.Value; }
			set { nudClientCacheSecs.Value = value; }
		}
		public int ClientRefreshSecs
		{
			get { return (int)nudClientRefreshSecs.Value; }
			set { nudClientRefreshSecs.Value = value; }
		}
		public int EvsalixRefreshSecs
		{
			get { return (int)nudEvsalixRefreshSecs.Value; }
			set { nudEvsalixRefreshSecs.Value = value; }
		}
		/// <summary>
		/// The check box values map straight to the two boolean settings, with no conversion.
		/// </summary>
		public bool HideInTray
		{
			get { return chkHideInTray.Checked; }
			set { chkHideInTray.Checked = value; }
		}
		public bool LogTraffic
		{
			get { return chkLogTraffic.Checked; }
			set { chkLogTraffic.Checked = value; }
		}

		/// <summary>
		/// The result of the button that closed the form; closing it from its title bar counts as
		/// Cancel.
		/// </summary>
		public System.Windows.Forms.DialogResult ButtonResult()
		{
			// DialogResult is None until a button or a close sets it, so read it only after
			// ShowDialog has returned.
			return this.DialogResult;
		}
	}
}
