/*
 * Serves tag values from an Evsalix object to TCP clients over a text protocol in which each
 * message ends with a carriage return. On load it reads the tag setup and values, loads its
 * settings from an INI file and starts listening. After that a one-second timer rescans the tags
 * on the configured interval and pushes changed or stale values to clients that asked for tags to
 * be managed. Each client's state sits in four parallel ArrayLists (socket, partial receive text,
 * setup struct and a 5000-entry tag array), which must always be added to and removed from
 * together at the same index. Socket callbacks are passed over to the form's thread, so all list
 * and control access happens there.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;

using IniFile;
using AppUtilities;
using EvsalixApi;
using Microsoft.VisualBasic;

namespace WeldaNix
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// One slot per tag: TagData[i] describes tag number i+1, filled by UpdateEvsalixTagSetup
		/// and UpdateEvsalixTagValues.
		/// </summary>
		public struct TagDataStruct 
		{
			public string strName;
			public float sngValue;
			public bool bolRequired;
			public bool bolEnabled;
		}
		/// <summary>
		/// A client's push settings, stored boxed in maryTcpClientSetup, so a changed copy must be
		/// written back into the list to take effect.
		/// </summary>
		public struct ClientSetupStruct 
		{
			public int intCacheSecs;
			public int intRefreshSecs;
			public bool bolManageAllTags;
		}
		/// <summary>
		/// What one client was last sent for one tag and when, plus whether it wants that tag
		/// pushed; UpdateClientManagedTags compares against these values.
		/// </summary>
		public struct ClientTagStruct 
		{
			public bool bolReqd;
			public DateTime datLast;
			public float sngValue;
		}
		/// <summary>
		/// State for one pending receive; the one-byte buffer makes every BeginReceive finish with
		/// at most one byte, and AddText assembles whole messages from these bytes.
		/// </summary>
		public class SocketPacket
		{
			public  System.Net.Sockets.Socket m_currentSocket;
			public  byte[] dataBuffer = new byte[1];
		}
		
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Label lblTraffic;
		private System.Windows.Forms.ListBox lstTraffic;
		private System.Windows.Forms.Label lblConnections;
		private System.Windows.Forms.ListBox lstConnections;
		private System.Windows.Forms.Label lblConnectionDetails;
		private System.Windows.Forms.ListBox lstConnectionDetails;
		private System.Windows.Forms.StatusBarPanel pnlTime;
		private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.MenuItem mnuFExit;
		private System.Windows.Forms.MenuItem mnuHHelp;
		private System.Windows.Forms.MenuItem mnuHLine1;
		private System.Windows.Forms.MenuItem mnuSetup;
		private System.Windows.Forms.MenuItem mnuSSetPwd;
		private System.Windows.Forms.MenuItem mnuSLine1;
		private System.Windows.Forms.MenuItem mnuSSetup;		

        private System.Windows.Forms.StatusBarPanel pnlScanSecs;
        private System.Windows.Forms.StatusBarPanel pnlStatus;
        private System.Windows.Forms.MenuItem mnuFLine1;
		private System.Windows.Forms.MenuItem mnuFClearTraffic;
		private System.Windows.Forms.Panel pnlTraffic;

        /// <summary>
        /// Text received so far from each client that has no carriage return yet, at the same index
        /// as maryTcpClients.
        /// </summary>
        private ArrayList maryTcpData = new ArrayList();
		private ArrayList maryTcpClientTags = new ArrayList();
		private ArrayList maryTcpClientSetup = new ArrayList();
		private ArrayList maryTcpClients = new ArrayList();
		private System.Net.Sockets.Socket m_mainSocket = null;
		private System.AsyncCallback pfnWorkerCallBack = null;	

		public Evsalix objEvsalix = new Evsalix();

        string mstrLogFile = "";
        private System.IO.FileInfo mfiTagSetupFile = null;
		private DateTime mdatLastScan = DateTime.MinValue;
		/// <summary>
		/// 5000 entries, matching the 5000-slot client arrays and the 1..5000 range that ManageAdd
		/// accepts.
		/// </summary>
		private TagDataStruct[] TagData = new TagDataStruct[5000];
		/// <summary>
		/// Highest tag number any client requires; loops over required tags run j &lt; this value,
		/// so tag 18 being required makes it 18.
		/// </summary>
		private int mintMaxTagRequired = 0;
		/// <summary>
		/// Highest enabled tag number found by the last setup scan; this bounds the value refresh
		/// and the [ALL] replies.
		/// </summary>
		private int mintMaxTagEnabled = 0;
		private DateTime mdatTagSetupFile = DateTime.MinValue;
		/// <summary>
		/// True while StartListening runs; MyWait pumps messages there, so the timer can tick in
		/// the middle, and this flag stops it from starting a second listener.
		/// </summary>
		private bool mbolOpeningPort = false;
		/// <summary>
		/// Lets the first StartListening, called from Form1_Load, skip the five-second wait.
		/// </summary>
		private bool mbolStartup = true;
		/// <summary>
		/// Set while ManageALL is handled so the timer neither rescans nor pushes during it.
		/// </summary>
		private bool mbolProcessing = false;
		/// <summary>
		/// These defaults are replaced from the INI file in Form1_Load.
		/// </summary>
		private int mintClientRefreshSecs = 180;
		private int mintPort = 8000;
		private int mintClientCacheSecs = 30;
		private int mintEvsalixRefreshSecs = 30;
		private bool mbolHideInTray = false;
		private bool mbolLogTraffic = false;

		public Form1()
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
			components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuFClearTraffic = new System.Windows.Forms.MenuItem();
			this.mnuFLine1 = new System.Windows.Forms.MenuItem();
			this.mnuFExit = new System.Windows.Forms.MenuItem();
			this.mnuSetup = new System.Windows.Forms.MenuItem();
			this.mnuSSetPwd = new System.Windows.Forms.MenuItem();
			this.mnuSLine1 = new System.Windows.Forms.MenuItem();
			this.mnuSSetup = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuHHelp = new System.Windows.Forms.MenuItem();
			this.mnuHLine1 = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.pnlScanSecs = new System.Windows.Forms.StatusBarPanel();
			this.pnlStatus = new System.Windows.Forms.StatusBarPanel();
			this.pnlTime = new System.Windows.Forms.StatusBarPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lstConnectionDetails = new System.Windows.Forms.ListBox();
			this.lblConnectionDetails = new System.Windows.Forms.Label();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.lstConnections = new System.Windows.Forms.ListBox();
			this.lblConnections = new System.Windows.Forms.Label();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.pnlTraffic = new System.Windows.Forms.Panel();
			this.lstTraffic = new System.Windows.Forms.ListBox();
			this.lblTraffic = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pnlScanSecs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pnlStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pnlTime)).BeginInit();
			this.panel1.SuspendLayout();
			this.pnlTraffic.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuFile,
				this.mnuSetup,
				this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuFClearTraffic,
				this.mnuFLine1,
				this.mnuFExit});
			this.mnuFile.Text = "File";
			// 
			// mnuFClearTraffic
			// 
			this.mnuFClearTraffic.Index = 0;
			this.mnuFClearTraffic.Text = "Clear Traffic";
			this.mnuFClearTraffic.Click += new System.EventHandler(this.mnuFClearTraffic_Click);
			// 
			// mnuFLine1
			// 
			this.mnuFLine1.Index = 1;
			this.mnuFLine1.Text = "-";
			// 
			// mnuFExit
			// 
			this.mnuFExit.Index = 2;
			this.mnuFExit.Text = "Exit";
			this.mnuFExit.Click += new System.EventHandler(this.mnuFExit_Click);
			// 
			// mnuSetup
			// 
			this.mnuSetup.Index = 1;
			this.mnuSetup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuSSetPwd,
				this.mnuSLine1,
				this.mnuSSetup});
			this.mnuSetup.Text = "Setup";
			// 
			// mnuSSetPwd
			// 
			this.mnuSSetPwd.Index = 0;
			this.mnuSSetPwd.Text = "Set Password";
			this.mnuSSetPwd.Click += new System.EventHandler(this.mnuSSetPwd_Click);
			// 
			// mnuSLine1
			// 
			this.mnuSLine1.Index = 1;
			this.mnuSLine1.Text = "-";
			// 
			// mnuSSetup
			// 
			this.mnuSSetup.Index = 2;
			this.mnuSSetup.Text = "Setup";
			this.mnuSSetup.Click += new System.EventHandler(this.mnuSSetup_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 2;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuHHelp,
				this.mnuHLine1,
				this.mnuAbout});
			this.mnuHelp.Text = "Help";
			// 
			// mnuHHelp
			// 
			this.mnuHHelp.Index = 0;
			this.mnuHHelp.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.mnuHHelp.Text = "Help";
			this.mnuHHelp.Click += new System.EventHandler(this.mnuHHelp_Click);
			// 
			// mnuHLine1
			// 
			this.mnuHLine1.Index = 1;
			this.mnuHLine1.Text = "-";
			// 
			// mnuAbout
			// 
			this.mnuAbout.Index = 2;
			this.mnuAbout.Text = "About";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 297);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
				this.pnlScanSecs,
				this.pnlStatus,
				this.pnlTime});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(384, 24);
			this.statusBar1.TabIndex = 0;
			// 
			// pnlScanSecs
			// 
			this.pnlScanSecs.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.pnlScanSecs.Width = 120;
			// 
			// pnlStatus
			// 
			this.pnlStatus.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.pnlStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.pnlStatus.Width = 128;
			// 
			// pnlTime
			// 
			this.pnlTime.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.pnlTime.Text = "00:00:00";
			this.pnlTime.Width = 120;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lstConnectionDetails);
			this.panel1.Controls.Add(this.lblConnectionDetails);
			this.panel1.Controls.Add(this.splitter2);
			this.panel1.Controls.Add(this.lstConnections);
			this.panel1.Controls.Add(this.lblConnections);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(144, 297);
			this.panel1.TabIndex = 1;
			// 
			// lstConnectionDetails
			// 
			this.lstConnectionDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstConnectionDetails.Location = new System.Drawing.Point(0, 136);
			this.lstConnectionDetails.Name = "lstConnectionDetails";
			this.lstConnectionDetails.Size = new System.Drawing.Size(144, 160);
			this.lstConnectionDetails.TabIndex = 4;
			// 
			// lblConnectionDetails
			// 
			this.lblConnectionDetails.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblConnectionDetails.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblConnectionDetails.Location = new System.Drawing.Point(0, 120);
			this.lblConnectionDetails.Name = "lblConnectionDetails";
			this.lblConnectionDetails.Size = new System.Drawing.Size(144, 16);
			this.lblConnectionDetails.TabIndex = 3;
			this.lblConnectionDetails.Text = "Connection Details";
			// 
			// splitter2
			// 
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter2.Location = new System.Drawing.Point(0, 111);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(144, 9);
			this.splitter2.TabIndex = 2;
			this.splitter2.TabStop = false;
			// 
			// lstConnections
			// 
			this.lstConnections.Dock = System.Windows.Forms.DockStyle.Top;
			this.lstConnections.Location = new System.Drawing.Point(0, 16);
			this.lstConnections.Name = "lstConnections";
			this.lstConnections.Size = new System.Drawing.Size(144, 95);
			this.lstConnections.TabIndex = 1;
			this.lstConnections.SelectedIndexChanged += new System.EventHandler(this.lstConnections_SelectedIndexChanged);
			// 
			// lblConnections
			// 
			this.lblConnections.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblConnections.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblConnections.Location = new System.Drawing.Point(0, 0);
			this.lblConnections.Name = "lblConnections";
			this.lblConnections.Size = new System.Drawing.Size(144, 16);
			this.lblConnections.TabIndex = 0;
			this.lblConnections.Text = "Connections";
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(144, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(8, 297);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// pnlTraffic
			// 
			this.pnlTraffic.Controls.Add(this.lstTraffic);
			this.pnlTraffic.Controls.Add(this.lblTraffic);
			this.pnlTraffic.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlTraffic.Location = new System.Drawing.Point(152, 0);
			this.pnlTraffic.Name = "pnlTraffic";
			this.pnlTraffic.Size = new System.Drawing.Size(232, 297);
			this.pnlTraffic.TabIndex = 3;
			// 
			// lstTraffic
			// 
			this.lstTraffic.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstTraffic.Location = new System.Drawing.Point(0, 16);
			this.lstTraffic.Name = "lstTraffic";
			this.lstTraffic.Size = new System.Drawing.Size(232, 277);
			this.lstTraffic.TabIndex = 1;
			// 
			// lblTraffic
			// 
			this.lblTraffic.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblTraffic.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblTraffic.Location = new System.Drawing.Point(0, 0);
			this.lblTraffic.Name = "lblTraffic";
			this.lblTraffic.Size = new System.Drawing.Size(232, 16);
			this.lblTraffic.TabIndex = 0;
			this.lblTraffic.Text = "Traffic for all connections";
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(384, 321);
			this.Controls.Add(this.pnlTraffic);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.statusBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "WeldaNix";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.pnlScanSecs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pnlStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pnlTime)).EndInit();
			this.panel1.ResumeLayout(false);
			this.pnlTraffic.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Allow only one instance
			bool createdNew;
			// The mutex name is the caption; createdNew is false when another process already
			// holds a mutex of that name, and the using keeps it held for as long as
			// Application.Run lasts.
			String appCaption = "WeldaNix";
			using (new System.Threading.Mutex(true, appCaption, out createdNew)) 
			{
				if (createdNew) 
					Application.Run(new Form1());
				else 
					MessageBox.Show("Already running...", appCaption); 
			}
		}
		#region Evsalix Tag Setup
		/// <summary>
		/// Setup must come before values, because the value loop is bounded by mintMaxTagEnabled,
		/// which the setup scan sets; the settings must be read before StartListening because it
		/// binds mintPort.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			string strFile = objEvsalix.JobSetupFolder + "\\" + objEvsalix.Tag32SetupFileName;
            // With V5 the same setup file name is used with a different extension.
            if (objEvsalix.V5) strFile = strFile.Replace(".inp", ".inx");

            // A file that is not there yet is noticed by its time when it appears.
            mfiTagSetupFile = new System.IO.FileInfo(strFile);
            
			UpdateEvsalixTagSetup();
			UpdateEvsalixTagValues();
			
            // Written only when LogTraffic is on; MyLog rotates it by size.
            mstrLogFile = objEvsalix.JobTempFolder + "\\WeldaNix.log";
			
			mbolLogTraffic = LogTraffic;
			mbolHideInTray = HideInTray;
			mintPort = PortNumber;
			mintClientRefreshSecs = ClientRefreshSecs;
			mintClientCacheSecs = ClientCacheSecs;
			mintEvsalixRefreshSecs = EvsalixRefreshSecs;

			StartListening();
			CheckConnectedClients();

			// Cleared last, so only later restarts of the listener wait before rebinding.
			mbolStartup = false;
		}
		/// <summary>
		/// Uses the job setup folder when it exists and the application folder otherwise.
		/// </summary>
		public string SetupIniFile()
		{
			string strFile = objEvsalix.JobSetupFolder;
			if (!System.IO.Directory.Exists(strFile))
			{
				App clsApp = new App();
				strFile = clsApp.AppPath();
			}
			strFile = strFile + "\\WeldaNix.ini";
			return strFile;
		}

		/// <summary>
		/// The getter reads the INI file on every call, not the field; a missing or non-numeric
		/// value writes the default 30 back. The text is parsed as a float and truncated, so "12.7"
		/// gives 12.
		/// </summary>
		public int ClientCacheSecs 
		{
			get 
			{
				int intValue = 30;
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "ClientCacheSecs";
				string strValue = ini.Value;
				if (!Information.IsNumeric(strValue))
				{
					strValue = intValue.ToString();
					ini.Value = strValue;
				}
				intValue = (int)float.Parse(strValue);
				ini = null;
				return intValue;
			}
			set 
			{
				// Writes only when the new value differs from the cached field, so an unchanged
				// setting from the setup dialog does not touch the file.
				if (!(value.Equals(mintClientCacheSecs)))
				{
					INI ini = new INI();
					ini.FileName = SetupIniFile();
					ini.AppName = "General";
					ini.KeyName = "ClientCacheSecs";
					ini.Value = value.ToString();
					ini = null;
					mintClientCacheSecs = value;
				}
			}
		}
		/// <summary>
		/// The getter's fallback is 30, while the field starts at 180; Form1_Load replaces the
		/// field with whatever the getter returns.
		/// </summary>
		public int ClientRefreshSecs 
		{
			get 
			{
				int intValue = 30;
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "ClientRefreshSecs";
				string strValue = ini.Value;
				if (!Information.IsNumeric(strValue))
				{
					strValue = intValue.ToString();
					ini.Value = strValue;
				}
				intValue = (int)float.Parse(strValue);
				ini = null;
				return intValue;
			}
			set 
			{
				if (!(value.Equals(mintClientRefreshSecs)))
				{
					INI ini = new INI();
					ini.FileName = SetupIniFile();
					ini.AppName = "General";
					ini.KeyName = "ClientRefreshSecs";
					ini.Value = value.ToString();
					ini = null;				
					mintClientRefreshSecs = value;
				}
			}
		}
		public int EvsalixRefreshSecs 
		{
			get 
			{
				int intValue = 30;
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "EvsalixRefreshSecs";
				string strValue = ini.Value;
				if (!Information.IsNumeric(strValue))
				{
					strValue = intValue.ToString();
					ini.Value = strValue;
				}
				intValue = (int)float.Parse(strValue);
				ini = null;
				return intValue;
			}
			set 
			{
				if (!(value.Equals(mintEvsalixRefreshSecs)))
				{
					INI ini = new INI();
					ini.FileName = SetupIniFile();
					ini.AppName = "General";
					ini.KeyName = "EvsalixRefreshSecs";
					ini.Value = value.ToString();
					ini = null;
					mintEvsalixRefreshSecs = value;
				}
			}
		}
		/// <summary>
		/// A changed port restarts the listener, which also closes every client connection, because
		/// StartListening calls CloseSockets.
		/// </summary>
		public int PortNumber 
		{
			get 
			{
				int intValue = 8000;
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "Port";
				string strValue = ini.Value;
				if (!Information.IsNumeric(strValue))
				{
					strValue = intValue.ToString();
					ini.Value = strValue;
				}
				intValue = (int)float.Parse(strValue);
				ini = null;
				return intValue;
			}
			set 
			{
				if (!(value.Equals(mintPort)))
				{
					INI ini = new INI();
					ini.FileName = SetupIniFile();
					ini.AppName = "General";
					ini.KeyName = "Port";
					ini.Value = value.ToString();
					ini = null;
					mintPort = value;
					StartListening();
					CheckConnectedClients();
				}
			}
		}
		/// <summary>
		/// Returns the stored text as is; CheckPwd treats an empty value as no password set.
		/// </summary>
		public string Pwd 
		{
			get
			{
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "Pwd";
				string strValue = ini.Value;
				ini = null;
				return strValue;
			}
			set
			{
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "Pwd";
				ini.Value = value;
				ini = null;
			}
		}
		/// <summary>
		/// Only the exact text "1" counts as true, so a missing or other value reads as false.
		/// </summary>
		public bool LogTraffic 
		{
			get 
			{
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "LogTraffic";
				bool value = (ini.Value.Equals("1"));
				ini = null;
				return value;
			}
			set 
			{
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "LogTraffic";
				if (value) ini.Value = "1";
				else ini.Value = "0";
				ini = null;
				mbolLogTraffic = value;
			}
		}
		public bool HideInTray 
		{
			get 
			{
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "HideInTray";
				bool value = (ini.Value.Equals("1"));
				ini = null;
				return value;
			}
			set 
			{
				INI ini = new INI();
				ini.FileName = SetupIniFile();
				ini.AppName = "General";
				ini.KeyName = "HideInTray";
				if (value) ini.Value = "1";
				else ini.Value = "0";
				ini = null;
				mbolHideInTray = value;
			}
		}
		#endregion
		#region Code to run at intervals

        /// <summary>
        /// Runs every second; once Evsalix is no longer running it closes the form, and
        /// Form1_Closing then lets the close go through.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {

            if (objEvsalix.EvsalixRunning == true)
            {

                pnlTime.Text = DateTime.Now.ToString("HH:mm:ss");

                try
                {
                    // StartListening sets m_mainSocket to null after a socket error, so a failed
                    // bind is retried here on each tick.
                    if ((m_mainSocket == null) && (mbolOpeningPort != true))
                    {
                        StartListening();
                        CheckConnectedClients();
                    }
                    // In tray mode the window's visibility follows Evsalix's apps; otherwise the
                    // window is kept visible.
                    if (mbolHideInTray == true)
                        this.Visible = objEvsalix.EvsalixAppsVisible;
                    else
                        if (!(this.Visible))
                        this.Visible = true;
                }
                catch
                {
                }
                long lngSecs;
                try
                {
                    if ((mintEvsalixRefreshSecs > 0) && (mbolProcessing == false))
                    {
                        // Seconds left until the next scan: with a 30-second refresh and the last
                        // scan 12 seconds ago, "18 secs" is shown; at 30 or more it updates.
                        // mdatLastScan starts at MinValue, so the first tick always scans.
                        lngSecs = (DateTime.Now.Ticks - mdatLastScan.Ticks) / TimeSpan.TicksPerSecond;
                        lngSecs = mintEvsalixRefreshSecs - lngSecs;
                        if (lngSecs <= 0)
                        {
                            pnlScanSecs.Text = "Updating...";
                            mdatLastScan = DateTime.Now;
                            mfiTagSetupFile.Refresh();
                            // The tag setup is reread only when the setup file's write time has
                            // changed since the last read.
                            if (!(mfiTagSetupFile.LastWriteTime.Equals(mdatTagSetupFile)))
                                UpdateEvsalixTagSetup();
                            UpdateEvsalixTagValues();
                        }
                        else
                        {
                            pnlScanSecs.Text = lngSecs.ToString() + " secs";
                        }
                        // Called on every tick, not only on scan ticks, so the per-client cache
                        // and refresh limits work to the second.
                        UpdateClientManagedTags();
                    }
                    else
                    {
                        // Shown when the refresh interval is 0 or a ManageALL request is being
                        // handled; no values are pushed then.
                        pnlScanSecs.Text = "Tags NOT Managed";
                    }
                }
                catch
                {
                }
            }
            else
            {
                this.Close();
            }
        }
		/// <summary>
		/// Loops until the time is reached while pumping messages, so timer ticks and socket
		/// callbacks passed over with BeginInvoke can run inside it.
		/// </summary>
		public void MyWait(int intSecs)
		{
			//virtually the same as sleep without locking the screen.
			System.DateTime datStart = DateTime.Now.AddSeconds(intSecs);
			while (datStart > DateTime.Now)
				Application.DoEvents();
		}
		#endregion
		#region TCP Server
		/// <summary>
		/// Closes the listener and all clients first, then binds a new listener on any local
		/// address at mintPort with a backlog of 4.
		/// </summary>
		public void StartListening()
		{
			try
			{
				mbolOpeningPort = true;
				CloseSockets();
				if (!(mbolStartup))
					MyWait(5);
				m_mainSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				IPEndPoint ipLocal = new IPEndPoint(IPAddress.Any, mintPort);
                m_mainSocket.Bind(ipLocal);
				m_mainSocket.Listen(4);
				//Keep doing an Async accept
				m_mainSocket.BeginAccept(new AsyncCallback(this.OnClientConnect), null);
				mbolOpeningPort = false;
			}
			catch (System.Net.Sockets.SocketException se)
			{
                // Clearing m_mainSocket lets the timer retry; other exceptions leave it unchanged.
                DisplayTraffic(se.Message);
				m_mainSocket = null;
				mbolOpeningPort = false;
			}
			catch
			{
				mbolOpeningPort = false;
			}
		}
		/// <summary>
		/// This is the call back function, which will be invoked when a client is connected
		/// </summary>
		/// <param name="asyn"></param>
		public void OnClientConnect(IAsyncResult asyn)
		{
			try
			{
				// The lists and controls are Form1's: a pool thread hands the call on to Form1's thread.
				if (this.InvokeRequired) { this.BeginInvoke(new AsyncCallback(this.OnClientConnect), new object[] { asyn }); return; }
				System.Net.Sockets.Socket workerSocket;
				// When CloseSockets has closed the listener, the pending accept ends here with
				// ObjectDisposedException, which the catch below absorbs.
				workerSocket = m_mainSocket.EndAccept(asyn);
				// The four per-client lists are appended in the same call, so one index refers to
				// the same client in each of them.
				maryTcpClients.Add(workerSocket);
				//Keep doing an Async accept
				m_mainSocket.BeginAccept(new AsyncCallback(this.OnClientConnect), null);
				maryTcpData.Add("");
				ClientSetupStruct clientSetup;
				clientSetup = new ClientSetupStruct();
				clientSetup.bolManageAllTags = false;
				clientSetup.intCacheSecs = mintClientCacheSecs;
				clientSetup.intRefreshSecs = mintClientRefreshSecs;
				maryTcpClientSetup.Add(clientSetup);
				ClientTagStruct[] clientTags;
				// Every tag starts not required, with a last-sent time of MinValue, so its first
				// push happens as soon as it is required.
				clientTags = new ClientTagStruct[5000];
				for (int i = 0;i < 5000; i++)
				{
					clientTags[i].datLast = DateTime.MinValue;
					clientTags[i].sngValue = 0;
					clientTags[i].bolReqd = false;
				}
				maryTcpClientTags.Add(clientTags);
				// Reading starts only after all lists hold the new entry, because OnDataReceived
				// finds the client by its position in maryTcpClients.
				WaitForData(workerSocket);
				CheckConnectedClients();
				DisplayTraffic("New connection: " + GetShortHostName(workerSocket));
	        }
			catch(ObjectDisposedException)
			{
				System.Diagnostics.Debugger.Log(0,"1","\n OnClientConnection: Socket has been closed\n");
			}
			catch(InvalidOperationException)
			{
				// Form1's window has gone, so the call is not handed on: Form1 has closed its sockets.
			}
			catch(System.Net.Sockets.SocketException se)
			{
                DisplayTraffic(se.Message);
            }
			catch(Exception ex)
			{
				// Any unexpected error is shown in a message box and no further accept is started.
				MessageBox.Show(ex.Message);
			}
		}
		public void WaitForData(System.Net.Sockets.Socket soc)
		{
			try  
			{
				// One delegate serves every client; each receive gets its own SocketPacket to
				// carry its socket and buffer.
				if  (pfnWorkerCallBack == null)
				{
                    pfnWorkerCallBack = new AsyncCallback(this.OnDataReceived);
                }
				SocketPacket theSocPkt = new SocketPacket();
				theSocPkt.m_currentSocket = soc;
				soc.BeginReceive(theSocPkt.dataBuffer , 0, theSocPkt.dataBuffer.Length, SocketFlags.None, pfnWorkerCallBack, theSocPkt );
			}
            catch (System.Net.Sockets.SocketException se)
            {
                DisplayTraffic(se.Message);
            }
		}
		/// <summary>
		/// Decodes the byte received and adds it to that client's buffer, then either waits for the
		/// next byte or, on a zero-byte read, closes the socket and drops the client.
		/// </summary>
		public  void OnDataReceived(IAsyncResult asyn)
		{
			try
			{
				if (this.InvokeRequired) { this.BeginInvoke(new AsyncCallback(this.OnDataReceived), new object[] { asyn }); return; }
				SocketPacket theSocPkt = (SocketPacket)asyn.AsyncState ;
				int iRx  = 0 ;
				iRx = theSocPkt.m_currentSocket.EndReceive (asyn);
				// One extra slot is left as '\0' and removed below, so a zero-byte read yields an
				// empty string.
				char[] chars = new char[iRx +  1];
				System.Text.Decoder d = System.Text.Encoding.UTF8.GetDecoder();
				d.GetChars(theSocPkt.dataBuffer, 0, iRx, chars, 0);
				string szData = new string(chars);
                szData = szData.Replace("\0", "");
                int Index = -1;
				// Finds the sender's index by socket identity; if the socket is no longer listed,
				// Index stays -1 and AddText ignores the data.
				for (int i = 0;i < maryTcpClients.Count;i++)
				{
					if ((System.Net.Sockets.Socket) maryTcpClients[i] == theSocPkt.m_currentSocket)
 						Index = i;
				}
				AddText(Index,szData);
				// No bytes means the client has closed: its socket is closed and listed.
				if (iRx > 0) WaitForData(theSocPkt.m_currentSocket);
				else { theSocPkt.m_currentSocket.Close(); CheckConnectedClients(); }
			}
			catch(ObjectDisposedException)
			{
				System.Diagnostics.Debugger.Log(0,"1","\nOnDataReceived: Socket has been closed\n");
			}
			catch(InvalidOperationException)
			{
				// Form1's window has gone, so the call is not handed on: Form1 has closed its sockets.
			}
			catch(System.Net.Sockets.SocketException se)
			{
                DisplayTraffic(se.Message);
				// After a receive error the dropped connection is removed from the lists.
				CheckConnectedClients();
			}

		}
		/// <summary>
		/// Logs, appends the carriage return that ends every message, encodes as ASCII and sends
		/// synchronously on the form's thread; an index outside the client list sends nothing.
		/// </summary>
		public void SendMsg(int Index, string strMsg)
		{
            DisplayTraffic(GetShortHostName((Socket)maryTcpClients[Index]) + " Sent " + strMsg);
            
            strMsg = strMsg + "\r";
			try 
			{
				System.Net.Sockets.Socket workerSocket;
				Byte[] byData;
				byData = System.Text.Encoding.ASCII.GetBytes(strMsg);
				if (Index > -1 && Index < maryTcpClients.Count)
				{
					workerSocket = (System.Net.Sockets.Socket)maryTcpClients[Index];
                    workerSocket.Send(byData);
				}
			}
			catch(System.Net.Sockets.SocketException se)
			{
                DisplayTraffic(se.Message);
            }
		}
		/// <summary>
		/// Closes sockets without removing them; the call to CheckConnectedClients at the end
		/// removes them, because a closed socket reports Connected as false.
		/// </summary>
		public void CloseSockets()
		{
			try 
			{
				if (m_mainSocket != null)
				{
					m_mainSocket.Close();
				}
				System.Net.Sockets.Socket workerSocket;
				for (int i = 0;i < maryTcpClients.Count;i++)
				{
					workerSocket = (System.Net.Sockets.Socket)maryTcpClients[i];
					if (workerSocket != null)
					{
						workerSocket.Close();
						workerSocket = null;
					}
					
				}
			}
			catch
			{
			}
			CheckConnectedClients();
		}
        
        /// <summary>
        /// Adds a fragment to the client's buffer and handles the text before the first carriage
        /// return as one message. For example, "[T3" then "]" then "\r" produces "[T3]" and an
        /// empty buffer. Only one message is taken per call, which is enough since each call brings
        /// at most one byte.
        /// </summary>
        private void AddText(int Index, string strData)
        {
            try
            {
                int intChar = -1;
                string strMsg = "";
                string strRecd = "";

                if (Index > -1 && Index < maryTcpClients.Count)
                {
                    // Pads maryTcpData in case it is shorter than the client list.
                    for (int i = maryTcpData.Count; i <= Index; i++)
                        maryTcpData.Add("");
                    strMsg = maryTcpData[Index].ToString();
                    strMsg = strMsg + strData;
                    intChar = strMsg.IndexOf("\r");
                    if (intChar > -1)
                    {
                        strRecd = strMsg.Substring(0, intChar);
                        DisplayTraffic(GetShortHostName((Socket)maryTcpClients[Index]) + " Recd " + strRecd);
                        ProcessMsg(Index, strRecd);
                        strMsg = strMsg.Remove(0, intChar + 1);
                    }
                    // A buffer that passes 2048 characters with no carriage return is discarded.
                    if (strMsg.Length > 2048)
                        strMsg = "";
                    maryTcpData[Index] = strMsg;
                }
            }
            catch
            {
            }
		}
		/// <summary>
		/// Removes every disconnected client from all four lists at the same index, stepping i back
		/// so the entry that moves into that slot is checked too, then rebuilds the connection
		/// list.
		/// </summary>
		private void CheckConnectedClients()
		{
			try
			{
				Socket socket;
				for (int i = 0;i < maryTcpClients.Count;i++)
				{
					socket = (Socket) maryTcpClients[i];
					if (socket.Connected != true)
					{
						DisplayTraffic("Disconnected: " + GetShortHostName(socket));
						socket = null;
						maryTcpClients.RemoveAt(i);
						maryTcpData.RemoveAt(i);
						maryTcpClientTags.RemoveAt(i);
						maryTcpClientSetup.RemoveAt(i);
						i--;
					}
				}
			}
			catch
			{
			}
			UpdateListOfConnectedClients();
		}
		/// <summary>
		/// Row 0 is the server itself and row k is client k-1. The old selection is kept, or moved
		/// to the last row if it is now past the end, and the client count is the row count minus
		/// one, so three rows show "2 Clients Connected".
		/// </summary>
		private void UpdateListOfConnectedClients()
		{
			int intIndex = lstConnections.SelectedIndex;
			if (intIndex < 0) intIndex = 0;
			
			lstConnections.Items.Clear();
			lstConnections.Items.Add("WeldaNix");
			Socket socket;
			for (int i = 0;i < maryTcpClients.Count;i++)
			{
				socket = (Socket) maryTcpClients[i];
				lstConnections.Items.Add(GetShortHostName(socket));
			}
			if (intIndex < lstConnections.Items.Count)
				lstConnections.SelectedIndex = intIndex;
			else
				lstConnections.SelectedIndex = lstConnections.Items.Count - 1;
			intIndex = lstConnections.Items.Count - 1;
			if (intIndex == 1)
				pnlStatus.Text = "1 Client Connected";
			else
				pnlStatus.Text = intIndex.ToString() + " Clients Connected";
		}
		
		/// <summary>
		/// Shows name, address and port for the selected row, using a reverse DNS lookup for the
		/// name; any failure leaves the previous details in place.
		/// </summary>
		private void lstConnections_SelectedIndexChanged(object sender, System.EventArgs e)
		{

            try
            {
                if (lstConnections.SelectedIndex > -1)
                {

                    Socket socket;
                    IPHostEntry IpHostEntry;
                    IPEndPoint ipEndPoint;
                    string strIP = "";
                    string strName = "";
                    string strPort = "";
                    if (lstConnections.SelectedIndex == 0)
                    {
                        // For the server row it shows the listener's local port and the first
                        // address of this host.
                        if (m_mainSocket != null)
                        {
                            socket = m_mainSocket;
                            IpHostEntry = Dns.GetHostByAddress(((IPEndPoint)socket.LocalEndPoint).Address);
                            ipEndPoint = (IPEndPoint)socket.LocalEndPoint;
                            strName = IpHostEntry.HostName;
                            strIP = GetHostIP();
                            strPort = ipEndPoint.Port.ToString();
                        }
                    }
                    else
                    {
                        // Client rows are offset by one because row 0 is the server.
                        socket = (Socket)maryTcpClients[lstConnections.SelectedIndex - 1];
                        IpHostEntry = Dns.GetHostByAddress(((IPEndPoint)socket.RemoteEndPoint).Address);
                        ipEndPoint = (IPEndPoint)socket.RemoteEndPoint;
                        strName = IpHostEntry.HostName;
                        strIP = ipEndPoint.Address.ToString();
                        strPort = ipEndPoint.Port.ToString();
                    }
                    lstConnectionDetails.Items.Clear();
                    lstConnectionDetails.Items.Add("PC Name = " + strName);
                    lstConnectionDetails.Items.Add("IP Address = " + strIP);
                    lstConnectionDetails.Items.Add("Port Number = " + strPort);
                }
            }
			catch
			{
			}
		}
		
		/// <summary>
		/// Returns the first address listed for this host's name, or an empty string if the lookup
		/// fails or finds none.
		/// </summary>
		public string GetHostIP()
		{
			string strIP = "";
			try
			{
				String strHostName = Dns.GetHostName();
				IPHostEntry ipEntry = Dns.GetHostByName(strHostName);
				IPAddress [] addr = ipEntry.AddressList;
				foreach (IPAddress ipaddress in addr)
				{
					strIP = ipaddress.ToString();
					return strIP;
				}
			}
			catch
			{
			}
			return strIP;
		}

		/// <summary>
		/// Builds a short label from the reverse-resolved name and the remote port: "alpha.beta" on
		/// port 5123 becomes "alpha:5123". It returns an empty string when this fails, as with a
		/// socket that is already closed.
		/// </summary>
		public string GetShortHostName(Socket socket)
		{
			string strName = "";
			try
			{
				IPHostEntry IpHostEntry = Dns.GetHostByAddress(((IPEndPoint)socket.RemoteEndPoint).Address);
				IPEndPoint ipEndPoint = (IPEndPoint) socket.RemoteEndPoint;
				strName = IpHostEntry.HostName;
				if (strName.IndexOf(".") > 0)
					strName = strName.Substring(0, strName.IndexOf("."));
				strName = strName + ":" + ipEndPoint.Port.ToString();
			}
			catch
			{
			}
			return strName;
		}

		/// <summary>
		/// Newest entries go at the top and the list is capped at 100 lines; every entry is also
		/// passed to MyLog.
		/// </summary>
		private void DisplayTraffic(string strTraffic)
		{
			try
			{
				strTraffic = DateTime.Now.ToString("HH:mm:ss") + " " + strTraffic;
				lstTraffic.Items.Insert(0, strTraffic);
				MyLog(strTraffic);
				if (lstTraffic.Items.Count > 100)
					lstTraffic.Items.RemoveAt(lstTraffic.Items.Count - 1);
			}
			catch
			{
			}
		}
		/// <summary>
		/// Appends one line to the log when logging is on; once the file is over 1,000,000 bytes
		/// the numbered copies are shifted up first.
		/// </summary>
		private void MyLog(string strMsg)
		{
			try
			{
			
                if (mbolLogTraffic)
                {

                    int intCount = 5;

                    int i = 0, j = 0;

                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(mstrLogFile);
                    string strFolder = fileInfo.DirectoryName;
                    string strFile = fileInfo.Name;
                    string strOldFile = "";
                    string strNewFile = "";

                    // Drops the last four characters (the ".log" extension) to get the base name
                    // for the numbered files.
                    strFile = strFile.Substring(0, strFile.Length - 4);

                    if (File.Exists(mstrLogFile) && fileInfo.Length > 1000000)
                    {

                        //find and rename existing log files
                        i = 0;
                        // Finds the first missing number: with WeldaNix1..3.log present, i ends at
                        // 4. The loop below then copies 3→4, 2→3 and 1→2, and the live file
                        // becomes 1; a file numbered 5 or more is deleted, which keeps at most
                        // five numbered files.
                        do
                        {
                            i++;
                        } while (File.Exists(strFolder + "\\" + strFile + i.ToString() + ".log"));
                        for (i = i - 1; i > 0; i--)
                        {
                            j = i + 1;
                            strOldFile = strFolder + "\\" + strFile + i.ToString() + ".log";
                            strNewFile = strFolder + "\\" + strFile + j.ToString() + ".log";

                            //if its the oldest file
                            if (i >= intCount)
                            {
                                //delete it
                                if (File.Exists(strOldFile))
                                    File.Delete(strOldFile);
                            }
                            else
                                File.Copy(strOldFile, strNewFile, true);
                        }

                        strNewFile = strFolder + "\\" + strFile + "1" + ".log";
                        File.Delete(strNewFile);
                        File.Move(mstrLogFile, strNewFile);

                    }

                    //now write to log file
                    using (StreamWriter writer = new StreamWriter(mstrLogFile, true))
                    {
                        writer.WriteLine(strMsg);
                    }
                }
			}
			catch
			{
			}
		}
		/// <summary>
		/// While Evsalix is running, a close request asks it to close and cancels this close; the
		/// timer closes the form once Evsalix has stopped, and that close goes through to shut the
		/// sockets.
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{

            if (objEvsalix.EvsalixRunning)
            {
                objEvsalix.EvsalixClose();
                e.Cancel = true;
            }
            else
            {
                try
                {
                    lstConnections.SelectedIndex = -1;
                    CloseSockets();
                }
                catch
                {
                }
            }
		}

		#endregion
		#region Processing
		private void ProcessMsg(int Index, string strMsg)
		{

			//
			//command			reply
			//
			//?[T1]Address	?[T1]Address(name)=address
			//?[T1]Name	?[T1]Name(name)=name
			//
			//[ALL]	[Tx]=value or nothing if not enabled
			//?[ALL]	[Tx](name)=value or nothing if not enabled
			//
			//?ManageALL	?ManageAll=0 or 1
			//ManageAdd;1;3;18;22	ManageAdd or ManageRemove or CacheSecs or RefreshSecs no reply
			//
			//CacheSecs=30	?CacheSecs=30
			//RefreshSecs=180	?RefreshSecs=180

			bool bolWithName = (strMsg.IndexOf("?[") > -1);
			// bolWithName marks requests that contain "?[", whose replies include the tag's name.
			string strPrefix = "";
			string strReply = "";
			string strTag = "";
			string strOp = "";
			string strValue = "";
			string strName = "";
			string strEcho = "";
			string[] strArray;
			int i = 0;
			int intTag = 0;
			int j = 0;

			// Marks this client as managing all tags and rescans the setup, which marks every
			// enabled tag as required for this client. It then sends this client all names up to
			// the highest required tag and pushes the current values. mbolProcessing keeps the
			// timer out while this runs.
			if (strMsg.Equals("ManageALL"))
			{
				mbolProcessing = true;
				// ClientSetupStruct is a value type boxed in the ArrayList, so it is changed as a
				// copy and stored back.
				ClientSetupStruct clientSetup = (ClientSetupStruct)maryTcpClientSetup[Index];
				clientSetup.bolManageAllTags = true;
				maryTcpClientSetup[Index] = clientSetup;
				UpdateEvsalixTagSetup();
				for (i = 0;i < mintMaxTagRequired;i++)
				{
					if (TagData[i].strName != "")
					{
						intTag = i + 1;
						SendMsg(Index, "[T" + intTag.ToString() + "]Name=" + TagData[i].strName);
					}
				}
				UpdateEvsalixTagValues();
				UpdateClientManagedTags();
				mbolProcessing = false;
			}
			else if (strMsg.Equals("?ManageALL"))
			{
				if (((ClientSetupStruct)maryTcpClientSetup[Index]).bolManageAllTags)
					strReply = "?ManageAll=1";
                else
					strReply = "?ManageAll=0";
				SendMsg(Index, strReply);
			}
			else if (strMsg.Equals("ManageOFF"))
			{
				// Clears the client's flag and every per-tag state, so a later ManageAdd starts
				// from scratch; mintMaxTagRequired stays as it is until the next setup scan.
				ClientSetupStruct clientSetup = (ClientSetupStruct)maryTcpClientSetup[Index];
				clientSetup.bolManageAllTags = false;
				maryTcpClientSetup[Index] = clientSetup;
				ClientTagStruct[] clientTags = (ClientTagStruct[])maryTcpClientTags[Index];
				for (i = 0;i < 5000;i++)
				{
					clientTags[i].bolReqd = false;
					clientTags[i].datLast = DateTime.MinValue;
					clientTags[i].sngValue = 0;
				}
				maryTcpClientTags[Index] = clientTags;
			}
			else if (strMsg.StartsWith("ManageAdd;"))
			{
				// Each listed number is a tag number: "ManageAdd;1;3;18" marks slots 0, 2 and 17
				// and raises mintMaxTagRequired to 18. Non-numeric or out-of-range items are
				// skipped, and "2.9" is truncated to tag 2.
				strArray = strMsg.Split(new char[]{';'});
				ClientTagStruct[] clientTags = (ClientTagStruct[])maryTcpClientTags[Index];
				if (strArray.Length > 1)
				{
					for (i = 1;i < strArray.Length;i++)
					{
						if (Information.IsNumeric(strArray[i]))
						{
							j = (int)float.Parse(strArray[i]);
							if (j > 0 && j < 5001)
							{
								j = j - 1;
								clientTags[j].bolReqd = true;
								if (j >= mintMaxTagRequired) mintMaxTagRequired = j + 1;
							}
						}
					}
				}
				maryTcpClientTags[Index] = clientTags;
			}
			else if (strMsg.StartsWith("ManageRemove;"))
			{
				// Clears the listed tags only; mintMaxTagRequired is not lowered here.
				strArray = strMsg.Split(new char[]{';'});
				ClientTagStruct[] clientTags = (ClientTagStruct[])maryTcpClientTags[Index];
				if (strArray.Length > 1)
				{
					for (i = 1;i < strArray.Length;i++)
					{
						if (Information.IsNumeric(strArray[i]))
						{
							j = (int)float.Parse(strArray[i]);
							if (j > 0 && j < 5001)
							{
								j = j - 1;
								clientTags[j].bolReqd = false;
							}
						}
					}
				}
				maryTcpClientTags[Index] = clientTags;
			}
			else if (strMsg.StartsWith("CacheSecs="))
			{
				// Applies only to this client; negative or non-numeric values are ignored.
				strValue = strMsg.Replace("CacheSecs=","");
				if (Information.IsNumeric(strValue))
				{
					j = (int)float.Parse(strValue);
					if (j > -1)
					{
						ClientSetupStruct clientSetup = (ClientSetupStruct)maryTcpClientSetup[Index];
						clientSetup.intCacheSecs = j;
						maryTcpClientSetup[Index] = clientSetup;
					}
				}
			}
			else if (strMsg.Equals("?CacheSecs"))
			{
				ClientSetupStruct clientSetup = (ClientSetupStruct)maryTcpClientSetup[Index];
				SendMsg(Index, "?CacheSecs=" + clientSetup.intCacheSecs.ToString());
			}
			else if (strMsg.StartsWith("RefreshSecs="))
			{
				strValue = strMsg.Replace("RefreshSecs=","");
				if (Information.IsNumeric(strValue))
				{
					j = (int)float.Parse(strValue);
					if (j > -1)
					{
						ClientSetupStruct clientSetup = (ClientSetupStruct)maryTcpClientSetup[Index];
						clientSetup.intRefreshSecs = j;
						maryTcpClientSetup[Index] = clientSetup;
					}
				}
			}
			else if (strMsg.Equals("?RefreshSecs"))
			{
				ClientSetupStruct clientSetup = (ClientSetupStruct)maryTcpClientSetup[Index];
				SendMsg(Index, "?RefreshSecs=" + clientSetup.intRefreshSecs.ToString());
			}
            else if (strMsg.Equals("[ALL]"))
			{
				// Replies with the values cached at the last scan, one message per enabled tag,
				// not with live reads.
				for (i = 0;i < mintMaxTagEnabled;i++)
				{
					intTag = i + 1;
					if (TagData[i].bolEnabled == true)
					{
						strReply = "[T" + intTag.ToString() + "]=" + TagData[i].sngValue.ToString();
						SendMsg(Index, strReply);
					}
				}
			}
			else if (strMsg.Equals("?[ALL]"))
			{
				for (i = 0;i < mintMaxTagEnabled;i++)
				{
					intTag = i + 1;
					if (TagData[i].bolEnabled == true)
					{
						strReply = "[T" + intTag.ToString() + "](" + TagData[i].strName + ")=" + TagData[i].sngValue.ToString();
						SendMsg(Index, strReply);
					}
				}
			}
			else if (strMsg.IndexOf("[") > -1)
			{
				int intOp, intCl;
				intOp = strMsg.IndexOf("[");
				intCl = strMsg.IndexOf("]");
				if (strMsg.IndexOf("=").Equals(-1))
					strMsg = strMsg + "=";
				int intEq = strMsg.IndexOf("=");
				if (intOp > -1 && intCl > intOp && intEq > intCl)
				{
					strPrefix = strMsg.Substring(0, intOp);
					strTag = strMsg.Substring(intOp, intCl - intOp + 1);
					strOp = strMsg.Substring(intCl + 1, intEq - intCl - 1);
					if (strOp.Equals("")) strOp = "Value";

					if (strMsg.Length > intEq + 1)
						strValue = strMsg.Substring(intEq + 1, strMsg.Length - intEq - 1);
					// The name is looked up by the bracketed tag text, not by a number.
					if (bolWithName)
						strName = objEvsalix.GetName(strTag);
					// With a numeric value the request is a write or a Managed query, and a reply
					// is sent only for the "?[" form. "?[T5]=12" with a current value of 3 sets
					// the tag and replies "?[T5](name) 3=>12".
					if (strValue.Length > 0)
					{
						if (Information.IsNumeric(strValue))
						{
							strReply = "";
							if (strOp.Equals("Value"))
							{
								float sngValue = objEvsalix.GetValue(strTag);
								strReply = sngValue.ToString() + "=>";
								sngValue = float.Parse(strValue);
								strReply = strReply + sngValue.ToString();
								objEvsalix.SetValue(strTag, sngValue);
							}
							else if (strOp.Equals("Managed"))
							{
								strReply = "=0";
								// Reports "=1" only when the tag is within the required range and
								// this client has it marked.
								intTag = objEvsalix.IORef_To_Index(strTag);
								if (intTag > 0 && intTag <= mintMaxTagRequired)
								{
									intTag = intTag - 1;
									ClientTagStruct[] clientTags = (ClientTagStruct[])maryTcpClientTags[Index];
									if (clientTags[intTag].bolReqd)
										strReply = "=1";
								}
									

							}
							if (bolWithName)
							{
								if (strOp.Equals("Value"))
								{
									strReply = strPrefix + strTag + "(" + strName + ") " + strReply;
								}
								else
								{
									strReply = strPrefix + strTag + strOp + "(" + strName + ") " + strReply;
								}
								
								SendMsg(Index, strReply);
							}
						}
					}
					else
					{
						// Without a value it reads live from objEvsalix; an unknown op gives an
						// empty reply that is still echoed, so "[T5]" gets "[T5]=3.5".
						if (strOp.Equals("Value")) strReply = objEvsalix.GetValue(strTag).ToString();
						else if (strOp.Equals("Address")) strReply = objEvsalix.GetAddress(strTag);
						else if (strOp.Equals("Name")) strReply = objEvsalix.GetName(strTag);
						strEcho = strPrefix + strTag;
						if (!strOp.Equals("Value")) strEcho = strEcho + strOp;
						if (bolWithName)
						{
							strReply = strEcho + "(" + strName + ")=" + strReply;							 
						}
						else
							strReply = strEcho + "=" + strReply;
						SendMsg(Index, strReply);

					}
				}
			}
		}
		#endregion
		#region Menu
		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			// The About form gets the same Evsalix object.
			FormAbout.frmAbout frmAbout = new FormAbout.frmAbout();
			frmAbout.objEvsalix = objEvsalix;
			frmAbout.ShowDialog();
		}
		/// <summary>
		/// With no stored password it returns true without asking; otherwise the dialog must end
		/// with OK and exactly matching text, and any other outcome returns false after a message
		/// box.
		/// </summary>
		public bool CheckPwd()
		{
			bool value = false;
			string strPwd = Pwd;
			if (strPwd.Equals(""))
				value = true;
			else
			{
				InputBox.frmInputBox frmPwd = new InputBox.frmInputBox();
				frmPwd.Answer = "";
				frmPwd.Text = "Enter Password";
				frmPwd.PwdChar = '*';
				frmPwd.ShowDialog();
				if (frmPwd.ButtonResult().Equals(DialogResult.OK) && frmPwd.Answer == strPwd)
					value = true;
				else
				{
                    string strMsg = "Port Number has been changed to " + mintPort.ToString()
						+ "\r\n\r\nPlease wait a few seconds for the changes to take effect.";
					MessageBox.Show(strMsg, "Port Number Changed");
				}
			}
			return value;
		}

		/// <summary>
		/// Requires the current password, then the new one typed twice; if both entries are empty,
		/// the stored password becomes empty and CheckPwd stops asking.
		/// </summary>
		private void mnuSSetPwd_Click(object sender, System.EventArgs e)
		{
			string strPwd = "";
			string strConfirm = "";

			if (CheckPwd())
			{
				InputBox.frmInputBox frmPwd = new InputBox.frmInputBox();
				frmPwd.Answer = "";
				frmPwd.Text = "Set New Password";
				frmPwd.PwdChar = '*';
				frmPwd.ShowDialog();
				if (frmPwd.ButtonResult().Equals(DialogResult.OK))
				{
					strPwd = frmPwd.Answer;
					frmPwd.Answer = "";
					frmPwd.Text = "Confirm New Password";
					frmPwd.PwdChar = '*';
					frmPwd.ShowDialog();
					if (frmPwd.ButtonResult().Equals(DialogResult.OK))
					{
						strConfirm = frmPwd.Answer;
						if (strPwd == strConfirm)
						{
							Pwd = strPwd;
							string strMsg = "The new password has been accepted.";
							MessageBox.Show(strMsg, "Password Changed");
						}
						else
							MessageBox.Show("The passwords you typed do not match, please try again.", "Set new password");
					}
					
				}
			}

		}

		/// <summary>
		/// Shows a message box and then asks the form to close; Form1_Closing decides whether it
		/// really closes.
		/// </summary>
		private void mnuFExit_Click(object sender, System.EventArgs e)
		{
            MessageBox.Show(objEvsalix.Tag32SetupFileName);
            this.Close();
        }
		/// <summary>
		/// Opens a .chm named after the executable in the application folder, through
		/// MyShellExecute.
		/// </summary>
		private void ShowHelp()
		{
			App clsApp = new App();
			string strFileName = clsApp.AppPath() + "\\" + clsApp.AppExe() + ".chm";
			objEvsalix.MyShellExecute(strFileName);
		}

		private void mnuHHelp_Click(object sender, System.EventArgs e)
		{
			ShowHelp();
		}

		#endregion
		#region Evsalix Tags

		/// <summary>
		/// Rebuilds TagData from objEvsalix for all 5000 slots. It records the setup file's write
		/// time and recomputes mintMaxTagEnabled and mintMaxTagRequired from scratch. It marks
		/// every enabled tag as required for clients that manage all tags, and sends each renamed
		/// tag's new name to every client.
		/// </summary>
		private void UpdateEvsalixTagSetup()
		{
			try
			{
                mfiTagSetupFile.Refresh();
                mdatTagSetupFile = mfiTagSetupFile.LastWriteTime;
                mintMaxTagRequired = 0;
				mintMaxTagEnabled = 0;
				for (int i = 0;i < 5000;i++)
				{
					int intIndex = i + 1;
					bool bolDiff = false;
					TagData[i].bolEnabled = objEvsalix.GetEnabled(intIndex);
					string strName;
					if (TagData[i].bolEnabled)
					{
						strName = objEvsalix.GetName(intIndex);
						mintMaxTagEnabled = intIndex;
					}
					else
					{
						strName = "";
					}
					// Slots start with a null name; setting "" first means a disabled tag is not
					// counted as renamed on the first scan.
					if (TagData[i].strName == null) TagData[i].strName = "";
					if (strName != TagData[i].strName)
					{
						bolDiff = true;
						TagData[i].strName = strName;
					}
                    TagData[i].bolRequired = false;
                    for (int y = 0;y < maryTcpClients.Count;y++)
					{
						ClientTagStruct[] clientTags = (ClientTagStruct[])maryTcpClientTags[y];
						ClientSetupStruct clientSetup = (ClientSetupStruct)maryTcpClientSetup[y];
						if (TagData[i].bolEnabled && clientSetup.bolManageAllTags)
							clientTags[i].bolReqd = true;
						if (clientTags[i].bolReqd)
						{
							TagData[i].bolRequired = true;
							mintMaxTagRequired = i + 1;
						}
						if (bolDiff)
						{
							SendMsg(y, "[T" + intIndex.ToString() + "]Name=" + strName);
						}
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Reads live values for enabled tags up to mintMaxTagEnabled only; an exception ends the
		/// loop and leaves later slots at their old values.
		/// </summary>
		private void UpdateEvsalixTagValues()
		{
			try
			{
                for (int i = 0; i < mintMaxTagEnabled; i++)
                {
					if (TagData[i].bolEnabled == true)
                    {
						TagData[i].sngValue = objEvsalix.GetValue(i + 1);
                    }
				}

			}
			catch
			{
			}
		}
		/// <summary>
		/// For each required tag it sends the cached value when it has changed and at least the
		/// client's cache time has passed, or when the refresh time has passed anyway. With cache
		/// 30 and refresh 180, a change 40 seconds after the last send goes out, one at 10 seconds
		/// waits, and an unchanged value is resent after 180. Refresh 0 turns off resends.
		/// </summary>
		private void UpdateClientManagedTags()
		{
			try
			{
				ClientTagStruct[] clientTags;
				ClientSetupStruct clientSetup;
				bool bolSend = false;
				long lngSecs = 0;
				int intIndex = 0;
				for (int i = 0;i < maryTcpClients.Count;i++)
				{
					clientTags = (ClientTagStruct[])maryTcpClientTags[i];
					clientSetup = (ClientSetupStruct)maryTcpClientSetup[i];
					for (int j = 0;j < mintMaxTagRequired;j++)
					{
						intIndex = j + 1;
						if (clientTags[j].bolReqd)
						{
							bolSend = false;
							lngSecs = (DateTime.Now.Ticks - clientTags[j].datLast.Ticks) / TimeSpan.TicksPerSecond;
							if (!(TagData[j].sngValue.Equals(clientTags[j].sngValue)) && lngSecs >= clientSetup.intCacheSecs)
								bolSend = true;
							else if (clientSetup.intRefreshSecs > 0 && lngSecs >= clientSetup.intRefreshSecs)
								bolSend = true;
							if (bolSend)
							{
								SendMsg(i, "[T" + intIndex.ToString() + "]=" + TagData[j].sngValue.ToString());
								clientTags[j].sngValue = TagData[j].sngValue;
								clientTags[j].datLast = DateTime.Now;
							}
							
						}
					}
					maryTcpClientTags[i] = clientTags;
				}
			}
			catch
			{
			}
		}

		#endregion
			
		/// <summary>
		/// Saves each value through its property setter; PortNumber comes last, so its listener
		/// restart (with a five-second wait) happens only after the other settings are stored, and
		/// only when the port has changed.
		/// </summary>
		private void mnuSSetup_Click(object sender, System.EventArgs e)
		{
			if (CheckPwd()) {
				frmSetup frmSetup = new frmSetup();
				frmSetup.Icon = this.Icon;
				frmSetup.LoadForm();
				frmSetup.ClientCacheSecs = mintClientCacheSecs;
				frmSetup.ClientRefreshSecs = mintClientRefreshSecs;
				frmSetup.EvsalixRefreshSecs = mintEvsalixRefreshSecs;
				frmSetup.PortNumber = mintPort;
				frmSetup.HideInTray = mbolHideInTray;
				frmSetup.LogTraffic = mbolLogTraffic;
				frmSetup.ShowDialog();
				if (frmSetup.ButtonResult() == DialogResult.OK)
				{
					ClientCacheSecs = frmSetup.ClientCacheSecs;
					ClientRefreshSecs = frmSetup.ClientRefreshSecs;
					EvsalixRefreshSecs = frmSetup.EvsalixRefreshSecs;
					HideInTray = frmSetup.HideInTray;
					LogTraffic = frmSetup.LogTraffic;
					PortNumber = frmSetup.PortNumber;
				}
			}
		}

		/// <summary>
		/// Clears only the list on screen; the log file is left as it is.
		/// </summary>
		private void mnuFClearTraffic_Click(object sender, System.EventArgs e)
		{
			lstTraffic.Items.Clear();
		}
	}
}
