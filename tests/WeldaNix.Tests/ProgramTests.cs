/*
 * Runs WeldaNix end to end. One test launches the built executable as a separate process; the rest
 * create Form1 in-process through Host, talk to it over loopback TCP with Client, and drive its
 * menus. Dialogs opened by a menu click are answered by Host.Answer timers registered before the
 * click. The asserts pin the text protocol: a bare reference returns its value, a leading "?"
 * echoes the request and adds the name, a suffix such as Name or Address picks a field, and
 * "=value" writes. They also cover managed tags, scans of the tag setup file, the connection and
 * traffic lists, logging, setup, passwords, help, about, exit and tray hiding.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace WeldaNix.Tests
{
	/// <summary>
	/// The jobs of WeldaNix as a user reaches them: the program, TCP clients on loopback, menus.
	/// </summary>
	public class ProgramTests
	{
		[Fact]
		public void Main_StartsForm1_WritesMissingSettings_AndServesTheRecorder()
		{
			using (Host host = new Host())
			{
				// The executable runs from the test output folder under mono. MONO_IOMAP=all makes
				// mono resolve backslashes and differently cased paths, which the program's
				// Windows-style paths need.
				ProcessStartInfo psi = new ProcessStartInfo("mono", "WeldaNix.exe");
				psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
				psi.UseShellExecute = false;
				psi.EnvironmentVariables["MONO_IOMAP"] = "all";
				using (Process process = Process.Start(psi))
				{
					try
					{
						string strReply = null;
						// Connecting is retried up to 100 times, 200 ms apart, while the process
						// starts listening; a refused connection throws SocketException.
						for (int i = 0; i < 100 && strReply == null; i++)
						{
							try { using (Client client = new Client(host.intPort)) strReply = client.Ask("?[T2]"); }
							catch (SocketException) { System.Threading.Thread.Sleep(200); }
						}
						// By the time it answers, the program has added the three interval
						// settings, each 30, to an ini that held only Port.
						Assert.Equal("?[T2](Boiler Pressure)=3.2", strReply);
						string strIni = File.ReadAllText(host.strIniFile);
						Assert.Contains("ClientCacheSecs=30", strIni);
						Assert.Contains("ClientRefreshSecs=30", strIni);
						Assert.Contains("EvsalixRefreshSecs=30", strIni);
					}
					finally { process.Kill(); }
				}
			}
		}

		[Fact]
		public void Protocol_ReadsAndWritesTagsAndLines_ByValueNameAndAddress()
		{
			using (Host host = new Host())
			{
				host.Start();
				Client client = new Client(host.intPort);
				client.Send("[ALL]");
				// [ALL] returns one line per enabled tag, three here, and ?[ALL] adds each name in
				// parentheses.
				Assert.Equal(new[] { "[T1]=21.5", "[T2]=3.2", "[T3]=1" }, client.Read(3000, 3));
				client.Send("?[ALL]");
				Assert.Equal(new[] { "[T1](Boiler Temp)=21.5", "[T2](Boiler Pressure)=3.2", "[T3](Pump Running)=1" }, client.Read(3000, 3));
				Assert.Equal("[T1]=21.5", client.Ask("[T1]"));
				Assert.Equal("?[T1](Boiler Temp)=21.5", client.Ask("?[T1]"));
				Assert.Equal("[T2]Name=Boiler Pressure", client.Ask("[T2]Name"));
				// With "?", the field name stays after the reference and the tag name comes before
				// "=".
				Assert.Equal("?[T2]Address(Boiler Pressure)=1.1.2", client.Ask("?[T2]Address"));
				// A line's address is returned as stored, whether a formula, a tag reference or a
				// dotted address.
				Assert.Equal("[P1L1]Address=Math;T1;T2;;", client.Ask("[P1L1]Address"));
				Assert.Equal("[P1L2]Address=[T3]", client.Ask("[P1L2]Address"));
				Assert.Equal("?[P1L3]Address(Flow)=2.1.4", client.Ask("?[P1L3]Address"));
				// A plain write sends no reply, so the next Ask gets the answer to the "?" write,
				// which shows the old and new value as "3.2=>4".
				client.Send("[T1]=12.5");
				Assert.Equal("?[T2](Boiler Pressure) 3.2=>4", client.Ask("?[T2]=4"));
				Assert.Equal("[T1]=12.5", client.Ask("[T1]"));
				client.Send("[P1L3]=7");
				Assert.Equal("?[P1L3](Flow)=7", client.Ask("?[P1L3]"));
				client.Dispose();
			}
		}

		[Fact]
		public void Protocol_IgnoresNonNumericAndOutOfRangeInput()
		{
			// No scan, so the tag that ManageAdd takes is not pushed between the replies.
			using (Host host = new Host(5, "EvsalixRefreshSecs=0\n"))
			{
				host.Start();
				using (Client client = new Client(host.intPort))
				{
					// None of these inputs may send a reply or change anything, otherwise the Asks
					// below would read the wrong lines.
					client.Send("[T1]=abc");
					client.Send("[T1");
					client.Send("CacheSecs=abc");
					client.Send("CacheSecs=-1");
					client.Send("RefreshSecs=-5");
					// In a ManageAdd list only valid indexes count: 0, 5001 and x are skipped
					// while 2 is added, as the Managed query below shows.
					client.Send("ManageAdd;0;5001;x;2");
					Assert.Equal("[T1]=21.5", client.Ask("[T1]"));
					Assert.Equal("?CacheSecs=30", client.Ask("?CacheSecs"));
					Assert.Equal("?RefreshSecs=30", client.Ask("?RefreshSecs"));
					// With "?", writing Managed only reports the state: [T2] is already managed
					// and [T1] stays unmanaged.
					Assert.Equal("?[T2]Managed(Boiler Pressure) =1", client.Ask("?[T2]Managed=1"));
					Assert.Equal("?[T1]Managed(Boiler Temp) =0", client.Ask("?[T1]Managed=1"));
					// A tag with no data reads as 0 rather than giving an error.
					Assert.Equal("[T9]=0", client.Ask("[T9]"));
					client.Send("CacheSecs=7");
					Assert.Equal("?CacheSecs=7", client.Ask("?CacheSecs"));
				}
			}
		}

		[Fact]
		public void ManagedTags_AllAddRemoveOff_GetPushedWhenChanged()
		{
			using (Host host = new Host(5, "EvsalixRefreshSecs=1\n"))
			{
				host.Start();
				using (Client client = new Client(host.intPort))
				{
					// Zeroing both client intervals removes the wait after a send and the periodic
					// resend, so pushes follow the one-second scan.
					client.Send("CacheSecs=0");
					client.Send("RefreshSecs=0");
					client.Send("ManageALL");
					// ManageALL first sends every tag's name, then every value.
					Assert.Equal(new[] { "[T1]Name=Boiler Temp", "[T2]Name=Boiler Pressure", "[T3]Name=Pump Running", "[T1]=21.5", "[T2]=3.2", "[T3]=1" }, client.Read(3000, 6));
					Assert.Equal("?ManageAll=1", client.Ask("?ManageALL"));
					client.Send("[T1]=5");
					Assert.Contains("[T1]=5", client.Read(3000, 1));
					client.Send("ManageOFF");
					Assert.Equal("?ManageAll=0", client.Ask("?ManageALL"));
					client.Send("[T1]=6");
					// After ManageOFF a change is no longer pushed; Read without a count waits out
					// the full 2.5 s.
					Assert.Empty(client.Read(2500));
					client.Send("ManageAdd;2");
					client.Send("[T2]=7");
					Assert.Contains("[T2]=7", client.Read(3000));
					client.Send("ManageRemove;2");
					client.Send("[T2]=8");
					Assert.Empty(client.Read(2500));
				}
			}
		}

		[Fact]
		public void ManagedTags_WaitCacheSecsAfterASend_AndRepeatAfterRefreshSecs()
		{
			using (Host host = new Host(5, "EvsalixRefreshSecs=1\n"))
			{
				host.Start();
				using (Client client = new Client(host.intPort))
				{
					client.Send("CacheSecs=3");
					client.Send("RefreshSecs=0");
					client.Send("ManageAdd;1");
					// CacheSecs=3 holds back a change made within three seconds of the last send:
					// nothing comes in 1.2 s, and the new value follows later.
					Assert.Equal(new[] { "[T1]=21.5" }, client.Read(2000, 1));
					client.Send("[T1]=5");
					Assert.Empty(client.Read(1200));
					Assert.Equal(new[] { "[T1]=5" }, client.Read(3000, 1));
					client.Send("CacheSecs=0");
					client.Send("RefreshSecs=1");
					// RefreshSecs=1 resends an unchanged value every second, so 3.5 s brings at
					// least two copies.
					Assert.True(client.Read(3500).Count(s => s == "[T1]=5") >= 2);
				}
			}
		}

		[Fact]
		public void ScanTimer_SendsChangedNamesAndValues_WhenTheTagSetupFileChangesOrAppears()
		{
			using (Host host = new Host(5, "EvsalixRefreshSecs=1\n"))
			{
				host.Start();
				using (Client client = new Client(host.intPort))
				{
					client.Send("CacheSecs=0");
					client.Send("ManageALL");
					client.Read(3000, 6);
					File.WriteAllText(host.strTagFile, File.ReadAllText(host.strTagFile).Replace("Boiler Pressure", "Steam Pressure").Replace("value=21.5", "value=22.5"));
					// Setting the write time ahead makes the file count as newer than the copy
					// already loaded; only the changed name and the changed value are pushed.
					File.SetLastWriteTime(host.strTagFile, DateTime.Now.AddMinutes(1));
					string[] strLines = client.Read(4000);
					Assert.Contains("[T2]Name=Steam Pressure", strLines);
					Assert.Contains("[T1]=22.5", strLines);
				}
			}
			using (Host host = new Host(5, "EvsalixRefreshSecs=1\n"))
			{
				// Without the tag file the program starts with no tags, so [ALL] gets no reply
				// until the file is back and the next scan loads it.
				File.Move(host.strTagFile, host.strTagFile + ".away");
				host.Start();
				using (Client client = new Client(host.intPort))
				{
					client.Send("[ALL]");
					Assert.Empty(client.Read(1500));
					File.Move(host.strTagFile + ".away", host.strTagFile);
					File.SetLastWriteTime(host.strTagFile, DateTime.Now);
					Assert.Contains("[T2]Name=Boiler Pressure", client.Read(2500));
					client.Send("[ALL]");
					Assert.Equal(new[] { "[T1]=21.5", "[T2]=3.2", "[T3]=1" }, client.Read(3000, 3));
				}
			}
		}

		[Fact]
		public void Connections_ListClientsWithDetails_AndNoticeDisconnects()
		{
			// Windows Forms then refuses a control's handle to a socket's pool thread.
			Control.CheckForIllegalCrossThreadCalls = true;
			using (Host host = new Host())
			try
			{
				host.Start();
				ListBox lstConnections = Host.Field<ListBox>(host.form, "lstConnections");
				Client client = new Client(host.intPort);
				Host.Pump(300);
				// The list holds the listener at index 0 and one line per client ending in that
				// client's local port.
				Assert.Equal(2, host.Items("lstConnections").Length);
				Assert.EndsWith(":" + client.LocalPort, host.Items("lstConnections")[1]);
				Assert.Equal("1 Client Connected", Host.Field<StatusBarPanel>(host.form, "pnlStatus").Text);
				lstConnections.SelectedIndex = 1;
				Assert.Contains("IP Address = 127.0.0.1", host.Items("lstConnectionDetails"));
				Assert.Contains("Port Number = " + client.LocalPort, host.Items("lstConnectionDetails"));
				lstConnections.SelectedIndex = 0;
				Assert.Contains("Port Number = " + host.intPort, host.Items("lstConnectionDetails"));
				client.Dispose();
				Host.Pump(1000);
				Assert.Equal(new[] { "WeldaNix" }, host.Items("lstConnections"));
				// The traffic list puts the newest line first; each line has a nine-character
				// prefix before the event text.
				Assert.StartsWith("Disconnected:", host.Items("lstTraffic")[0].Substring(9));
				Assert.Equal("0 Clients Connected", Host.Field<StatusBarPanel>(host.form, "pnlStatus").Text);
			}
			finally { Control.CheckForIllegalCrossThreadCalls = false; }
		}

		[Fact]
		public void Traffic_NewestFirst_KeepsAHundredLines_AndClears()
		{
			using (Host host = new Host())
			{
				host.Start();
				using (Client client = new Client(host.intPort))
				{
					// The loop makes enough traffic to reach the cap of 100 lines, with the
					// disconnect newest and the last reply just below it.
					for (int i = 0; i < 60; i++)
						Assert.Equal("[T1]=21.5", client.Ask("[T1]"));
				}
				Host.Pump(1000);
				string[] strTraffic = host.Items("lstTraffic");
				Assert.Equal(100, strTraffic.Length);
				Assert.StartsWith("Disconnected:", strTraffic[0].Substring(9));
				Assert.EndsWith("Sent [T1]=21.5", strTraffic[1]);
				host.Click("mnuFClearTraffic");
				Assert.Empty(host.Items("lstTraffic"));
			}
		}

		[Fact]
		public void TrafficLog_WrittenWhenOn_AndRolledOverPastAMillionBytes()
		{
			using (Host host = new Host(5, "LogTraffic=1\n"))
			{
				Directory.CreateDirectory(host.strTempFolder);
				string strLog = Path.Combine(host.strTempFolder, "WeldaNix");
				// A log over a million bytes is rolled over on the next write: WeldaNix.log
				// becomes WeldaNix1.log, each numbered log moves up one, the old fifth is dropped,
				// and a fresh WeldaNix.log takes the new traffic.
				File.WriteAllText(strLog + ".log", new string('x', 1000001));
				for (int i = 1; i <= 5; i++)
					File.WriteAllText(strLog + i + ".log", "old " + i);
				host.Start();
				using (Client client = new Client(host.intPort))
					client.Ask("[T1]");
				Assert.Equal(1000001, new FileInfo(strLog + "1.log").Length);
				Assert.Equal("old 1", File.ReadAllText(strLog + "2.log"));
				Assert.Equal("old 4", File.ReadAllText(strLog + "5.log"));
				Assert.False(File.Exists(strLog + "6.log"));
				Assert.Contains("Sent [T1]=21.5", File.ReadAllText(strLog + ".log"));
			}
		}

		[Fact]
		public void Setup_SavesTheSixSettings_AndANewPortRestartsTheListener()
		{
			using (Host host = new Host())
			{
				host.Start();
				int intNewPort = Host.FreePort();
				// Pressing OK saves all six settings; because the port changed, the old listener
				// closes and a new one opens on intNewPort.
				Host.Answer("WeldaNix Setup", f =>
				{
					frmSetup frm = (frmSetup)f;
					Assert.Equal(host.intPort, frm.PortNumber);
					frm.PortNumber = intNewPort;
					frm.ClientCacheSecs = 5;
					frm.ClientRefreshSecs = 60;
					frm.EvsalixRefreshSecs = 10;
					frm.LogTraffic = true;
					frm.HideInTray = true;
					Host.Press(frm, "btnOK");
				});
				host.Click("mnuSSetup");
				string strIni = File.ReadAllText(host.strIniFile);
				foreach (string strSetting in new[] { "Port=" + intNewPort, "ClientCacheSecs=5", "ClientRefreshSecs=60", "EvsalixRefreshSecs=10", "LogTraffic=1", "HideInTray=1" })
					Assert.Contains(strSetting, strIni);
				// The old port now refuses connections, which shows its listener was stopped.
				Assert.Throws<SocketException>(() => new Client(host.intPort));
				using (Client client = new Client(intNewPort))
				{
					Assert.Equal("?CacheSecs=5", client.Ask("?CacheSecs"));
					Assert.Equal("?RefreshSecs=60", client.Ask("?RefreshSecs"));
				}
				// LogTraffic takes effect at once: this client's traffic creates WeldaNix.log in
				// the job's Temp folder.
				Assert.True(File.Exists(Path.Combine(host.strTempFolder, "WeldaNix.log")));
			}
		}

		[Fact]
		public void Setup_AsksThePassword_AndCancelChangesNothing()
		{
			using (Host host = new Host(5, "Pwd=secret\n"))
			{
				host.Start();
				string strIni = File.ReadAllText(host.strIniFile);
				bool bolRefused = false, bolShown = false;
				// When a password is set, Setup asks for it first; a wrong answer brings a message
				// captioned "Port Number Changed" instead of the dialog.
				Host.Answer("Enter Password", f => { ((InputBox.frmInputBox)f).Answer = "wrong"; Host.Press(f, "btnOK"); });
				Host.Answer("Port Number Changed", f => { bolRefused = true; f.Close(); });
				host.Click("mnuSSetup");
				Assert.True(bolRefused);
				Host.Answer("Enter Password", f => { ((InputBox.frmInputBox)f).Answer = "secret"; Host.Press(f, "btnOK"); });
				// Cancel discards the edited port, so the ini text stays exactly as before.
				Host.Answer("WeldaNix Setup", f => { bolShown = true; ((frmSetup)f).PortNumber = 1234; Host.Press(f, "btnCancel"); });
				host.Click("mnuSSetup");
				Assert.True(bolShown);
				Assert.Equal(strIni, File.ReadAllText(host.strIniFile));
			}
		}

		[Fact]
		public void SetPassword_TypedTwiceIsSaved_AndAMismatchIsRefused()
		{
			using (Host host = new Host())
			{
				host.Start();
				string strMessage = null;
				// The input box masks typing with '*'. The new password is asked twice and kept
				// only when both answers match.
				Host.Answer("Set New Password", f => { Assert.Equal('*', ((InputBox.frmInputBox)f).PwdChar); ((InputBox.frmInputBox)f).Answer = "pw1"; Host.Press(f, "btnOK"); });
				Host.Answer("Confirm New Password", f => { ((InputBox.frmInputBox)f).Answer = "pw1"; Host.Press(f, "btnOK"); });
				Host.Answer("Password Changed", f => { strMessage = "accepted"; f.Close(); });
				host.Click("mnuSSetPwd");
				Assert.Equal("accepted", strMessage);
				Assert.Equal("pw1", host.form.Pwd);
				// Once a password exists, changing it first asks for the current one. The mismatch
				// message's caption differs from the prompt only in case, which Answer tells
				// apart.
				Host.Answer("Enter Password", f => { ((InputBox.frmInputBox)f).Answer = "pw1"; Host.Press(f, "btnOK"); });
				Host.Answer("Set New Password", f => { ((InputBox.frmInputBox)f).Answer = "pw2"; Host.Press(f, "btnOK"); });
				Host.Answer("Confirm New Password", f => { ((InputBox.frmInputBox)f).Answer = "pw3"; Host.Press(f, "btnOK"); });
				Host.Answer("Set new password", f => { strMessage = "mismatch"; f.Close(); });
				host.Click("mnuSSetPwd");
				Assert.Equal("mismatch", strMessage);
				Assert.Equal("pw1", host.form.Pwd);
			}
		}

		[Fact]
		public void Help_OpensTheCompiledHelpFileBesideTheProgram()
		{
			using (Host host = new Host())
			{
				host.Start();
				string strFolder = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
				// The help file must sit beside the program assembly, and its first four bytes
				// must read ITSF.
				byte[] byHelp = File.ReadAllBytes(Path.Combine(strFolder, "WeldaNix.chm"));
				Assert.Equal("ITSF", System.Text.Encoding.ASCII.GetString(byHelp, 0, 4));
				// The menu opens the file by a path joined with a backslash, and StdErr captures
				// the open request.
				Assert.Equal("ShellExecute open " + strFolder + "\\WeldaNix.chm\n", Host.StdErr(() => host.Click("mnuHHelp")));
			}
		}

		[Fact]
		public void About_ShowsTheProgramAndTheRecorder()
		{
			using (Host host = new Host())
			{
				host.Start();
				string[] strItems = null;
				string strProgram = null;
				Host.Answer("About WeldaNix", f =>
				{
					strProgram = Host.Field<Label>(f, "lblProgram").Text;
					strItems = Host.Field<ListBox>(f, "lstEvsalix").Items.Cast<object>().Select(o => o.ToString()).ToArray();
					Host.Press(f, "btnOK");
				});
				host.Click("mnuAbout");
				Assert.Equal("WeldaNix Version 1.0", strProgram);
				// The list shows the same install details that PartsTests reads, and an empty
				// licence module list still gives its line.
				Assert.Equal(new[] { "Folder = " + host.strInstall, "Job Name = Example", "Job Type = Recorder Only", "Operating Mode = End User Mode", "User Mode = Single Job Mode", "Install Name = Example install", "Licence Modules = " }, strItems);
			}
		}

		[Fact]
		public void Exit_AsksTheRecorderToClose_ThenClosesOnTheNextTick()
		{
			using (Host host = new Host())
			{
				host.Start();
				bool bolShown = false;
				// Exit closes the recorder and shows a message with an empty caption at once. The
				// form is still alive right after the click and is gone within the 1.5 s pump,
				// together with its listener.
				Host.Answer("", f => { bolShown = true; f.Close(); });
				host.Click("mnuFExit");
				Assert.True(bolShown);
				Assert.False(host.form.IsDisposed);
				Assert.False(host.form.objEvsalix.EvsalixRunning);
				Host.Pump(1500);
				Assert.True(host.form.IsDisposed);
				Assert.Throws<SocketException>(() => new Client(host.intPort));
			}
		}

		[Fact]
		public void HideInTray_FollowsTheRecorderWindowsVisibility()
		{
			using (Host host = new Host(5, "HideInTray=1\n"))
			{
				host.Start();
				string strStartup = Path.Combine(host.strInstall, "Startup.ini");
				// With HideInTray on, the form hides when the recorder reports its windows hidden
				// and shows again when they are visible. Each change is noticed within the 1.5 s
				// pump.
				File.WriteAllText(strStartup, File.ReadAllText(strStartup).Replace("appsvisible=1", "appsvisible=0"));
				Host.Pump(1500);
				Assert.False(host.form.Visible);
				File.WriteAllText(strStartup, File.ReadAllText(strStartup).Replace("appsvisible=0", "appsvisible=1"));
				Host.Pump(1500);
				Assert.True(host.form.Visible);
			}
		}
	}
}
