/*
 * Builds a fixed-size About dialog that, when it loads, fills a title label with the running
 * program's name and version and a list box with one line per recorder detail read from
 * objEvsalix. The single OK button is both the accept and the cancel button, so Enter and Escape
 * both close the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using AppUtilities;
using EvsalixApi;

namespace FormAbout
{
	/// <summary>
	/// Shows the program's name and version and the details of the recorder in objEvsalix, which
	/// the caller sets before ShowDialog.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblProgram;
		private System.Windows.Forms.Label lblEvsalix;
		private System.Windows.Forms.ListBox lstEvsalix;
		private System.Windows.Forms.Button btnOK;
		private System.ComponentModel.Container components = null;

		public Evsalix objEvsalix = null;

		public frmAbout()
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
			this.lblProgram = new System.Windows.Forms.Label();
			this.lblEvsalix = new System.Windows.Forms.Label();
			this.lstEvsalix = new System.Windows.Forms.ListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblProgram
			// 
			this.lblProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.lblProgram.Location = new System.Drawing.Point(8, 8);
			this.lblProgram.Name = "lblProgram";
			this.lblProgram.Size = new System.Drawing.Size(368, 24);
			this.lblProgram.TabIndex = 0;
			this.lblProgram.Text = "WeldaNix";
			// 
			// lblEvsalix
			// 
			this.lblEvsalix.Location = new System.Drawing.Point(8, 40);
			this.lblEvsalix.Name = "lblEvsalix";
			this.lblEvsalix.Size = new System.Drawing.Size(368, 16);
			this.lblEvsalix.TabIndex = 1;
			this.lblEvsalix.Text = "Evsalix";
			// 
			// lstEvsalix
			// 
			this.lstEvsalix.Location = new System.Drawing.Point(8, 56);
			this.lstEvsalix.Name = "lstEvsalix";
			this.lstEvsalix.Size = new System.Drawing.Size(368, 108);
			this.lstEvsalix.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(301, 176);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// frmAbout
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(384, 208);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lstEvsalix);
			this.Controls.Add(this.lblEvsalix);
			this.Controls.Add(this.lblProgram);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About WeldaNix";
			this.Load += new System.EventHandler(this.frmAbout_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void frmAbout_Load(object sender, System.EventArgs e)
		{
			App clsApp = new App();
			// The designer text of lblProgram is replaced here; for example, App values WeldaNix
			// and 1.0 give "WeldaNix Version 1.0".
			lblProgram.Text = clsApp.AppExe() + " Version " + clsApp.Version();

			lstEvsalix.Items.Clear();
			// When no recorder object was set, the list stays empty because it was cleared just
			// before.
			if (objEvsalix != null)
			{
				lstEvsalix.Items.Add("Folder = " + objEvsalix.EvsalixFolder);
				lstEvsalix.Items.Add("Job Name = " + objEvsalix.JobName);
				lstEvsalix.Items.Add("Job Type = " + objEvsalix.JobType);
				lstEvsalix.Items.Add("Operating Mode = " + objEvsalix.EvsalixOperatingMode);
				lstEvsalix.Items.Add("User Mode = " + objEvsalix.EvsalixUserMode);
				lstEvsalix.Items.Add("Install Name = " + objEvsalix.InstallName);
				// LicenceModules is called each time the form loads, and an empty result still
				// adds the line "Licence Modules = ".
				lstEvsalix.Items.Add("Licence Modules = " + objEvsalix.LicenceModules());
			}
		}
	}
}
