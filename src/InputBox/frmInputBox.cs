using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace InputBox
{
	/// <summary>
	/// Asks for one line of text with OK and Cancel; the caller sets the caption through Text and
	/// may show the same instance more than once.
	/// </summary>
	public class frmInputBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtAnswer;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmInputBox()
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
			this.txtAnswer = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtAnswer
			// 
			this.txtAnswer.Location = new System.Drawing.Point(8, 8);
			this.txtAnswer.Name = "txtAnswer";
			this.txtAnswer.Size = new System.Drawing.Size(272, 20);
			this.txtAnswer.TabIndex = 0;
			this.txtAnswer.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(120, 40);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(205, 40);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// frmInputBox
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(288, 72);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtAnswer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmInputBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Input";
			this.ResumeLayout(false);

		}
		#endregion

		public string Answer
		{
			get { return txtAnswer.Text; }
			set { txtAnswer.Text = value; }
		}

		public char PwdChar
		{
			get { return txtAnswer.PasswordChar; }
			set { txtAnswer.PasswordChar = value; }
		}

		/// <summary>
		/// The result of the button that closed the form; closing it from its title bar counts as
		/// Cancel.
		/// </summary>
		public System.Windows.Forms.DialogResult ButtonResult()
		{
			return this.DialogResult;
		}
	}
}
