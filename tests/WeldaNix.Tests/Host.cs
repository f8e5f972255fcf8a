/*
 * Gives each test a throwaway folder under the temp path holding a copy of the recorder install, a
 * win.ini that points at it through WINDIR, and a WeldaNix.ini with a port that was free a moment
 * earlier. Tests create Form1 through Start and reach it only through its menus, its list boxes
 * and TCP. Pump runs the Windows Forms message loop on the test thread so that timers and socket
 * events get handled. Because WINDIR is process-wide, parallel test runs are turned off for the
 * whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WeldaNix.Tests
{
	/// <summary>
	/// One test's own copy of the stand-in's Windows folder and example install (WINDIR points at
	/// it), a port of its own in WeldaNix.ini, and the ways a user reaches Form1.
	/// </summary>
	public class Host : IDisposable
	{
		public string strRoot, strInstall, strSetupFolder, strTempFolder, strIniFile, strTagFile;
		public int intPort;
		public Form1 form;

		/// <summary>
		/// Version 5 writes an [mscanv5] section and places the job under Jobs/Example; any other
		/// value writes an [inscan] section with name1=Example and keeps setup and temp in the
		/// install folder itself. strSettings is appended after the Port line, so each setting in
		/// it must end in a newline.
		/// </summary>
		public Host(int intVersion = 5, string strSettings = "")
		{
			strRoot = Path.Combine(Path.GetTempPath(), "weldanix-" + Guid.NewGuid().ToString("N"));
			strInstall = Path.Combine(strRoot, "evsalix");
			Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "evsalix"), strInstall);
			Directory.CreateDirectory(Path.Combine(strRoot, "windows"));
			File.WriteAllText(Path.Combine(strRoot, "windows", "win.ini"), intVersion == 5
				? "[mscanv5]\ndirectory=" + strInstall + "\n"
				: "[inscan]\ndirectory=" + strInstall + "\nname1=Example\n");
			// WINDIR is set only after win.ini exists, so anything created from here on finds the
			// install through it.
			Environment.SetEnvironmentVariable("WINDIR", Path.Combine(strRoot, "windows"));
			strSetupFolder = intVersion == 5 ? Path.Combine(strInstall, "Jobs", "Example", "Setup") : strInstall;
			strTempFolder = intVersion == 5 ? Path.Combine(strInstall, "Jobs", "Example", "Temp") : Path.Combine(strInstall, "Temp");
			strTagFile = intVersion == 5 ? Path.Combine(strSetupFolder, "Example.inx") : Path.Combine(strInstall, "Example.inp");
			// Binding port 0 lets the system pick a free port. The listener stops at once, so the
			// port is known to be free only at the moment FreePort returns.
			intPort = FreePort();
			strIniFile = Path.Combine(strSetupFolder, "WeldaNix.ini");
			File.WriteAllText(strIniFile, "[General]\nPort=" + intPort + "\n" + strSettings);
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int intFree = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return intFree;
		}

		static void Copy(string strFrom, string strTo)
		{
			// The copy recurses into each subfolder, so the target mirrors the whole source tree.
			// File.Copy would throw on an existing file, which a fresh folder named by a new GUID
			// rules out.
			Directory.CreateDirectory(strTo);
			foreach (string strFile in Directory.GetFiles(strFrom))
				File.Copy(strFile, Path.Combine(strTo, Path.GetFileName(strFile)));
			foreach (string strDir in Directory.GetDirectories(strFrom))
				Copy(strDir, Path.Combine(strTo, Path.GetFileName(strDir)));
		}

		public Form1 Start()
		{
			form = new Form1();
			// Show rather than ShowDialog keeps the test thread free, and the 300 ms pump lets the
			// form's startup events run before the test continues.
			form.Show();
			Pump(300);
			return form;
		}

		public void Dispose()
		{
			if (form != null && !form.IsDisposed)
			{
				// Closing the recorder first makes EvsalixRunning false before the form goes. The
				// folder delete ignores any failure, such as a file still in use.
				form.objEvsalix.EvsalixClose();
				form.Close();
				form.Dispose();
			}
			try { Directory.Delete(strRoot, true); } catch { }
		}

		public static void Pump(int intMs)
		{
			// The loop never returns early: it handles pending messages about every 10 ms until
			// intMs have passed.
			DateTime datEnd = DateTime.Now.AddMilliseconds(intMs);
			while (DateTime.Now < datEnd)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public static T Field<T>(object obj, string strName)
		{
			// The field is looked up on the object's runtime type, public or not. GetField returns
			// null for an unknown name, so a misspelt name ends in NullReferenceException.
			return (T)obj.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(obj);
		}

		public string[] Items(string strListBox)
		{
			return Field<ListBox>(form, strListBox).Items.Cast<object>().Select(o => o.ToString()).ToArray();
		}

		public void Click(string strMenu)
		{
			// PerformClick raises the menu's Click on this thread, so a modal dialog opened by it
			// blocks here until an Answer timer closes it.
			Field<MenuItem>(form, strMenu).PerformClick();
		}

		/// <summary>
		/// Answers, from a timer on this thread, the next visible form with this caption; a form
		/// still open after ten seconds is closed so that a test fails instead of hanging.
		/// </summary>
		public static void Answer(string strCaption, Action<Form> answer)
		{
			// Call Answer before the click that opens the dialog, because the click does not
			// return until the dialog closes. The Windows Forms timer still ticks inside that
			// dialog's message loop.
			DateTime datEnd = DateTime.Now.AddSeconds(10);
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// The caption must match exactly, case included, so an empty string matches only a
				// visible modal form with an empty caption.
				Form frm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && f.Text == strCaption);
				// Polling goes on every 100 ms until a match or the deadline. The timer is stopped
				// before answer runs, so each call answers at most one form.
				if (frm == null && DateTime.Now < datEnd) return;
				timer.Stop();
				timer.Dispose();
				if (frm != null) answer(frm);
				else foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) f.Close();
			};
			timer.Start();
		}

		public static void Press(Form frm, string strButton)
		{
			Field<Button>(frm, strButton).PerformClick();
		}

		[DllImport("libc")] static extern int dup(int fd);
		[DllImport("libc")] static extern int dup2(int fd, int fd2);
		[DllImport("libc")] static extern int open(string path, int flags, int mode);
		[DllImport("libc")] static extern int close(int fd);

		/// <summary>
		/// What the stand-in writes on standard error while action runs.
		/// </summary>
		public static string StdErr(Action action)
		{
			string strFile = Path.GetTempFileName();
			int intSaved = dup(2);
			// After dup2, descriptor 2 refers to the temp file, so fd can be closed at once. The
			// descriptor saved in intSaved is put back in finally even when action throws.
			int fd = open(strFile, 1 | 512, 0);
			dup2(fd, 2);
			close(fd);
			try { action(); }
			finally { dup2(intSaved, 2); close(intSaved); }
			string strText = File.ReadAllText(strFile);
			File.Delete(strFile);
			return strText;
		}
	}

	/// <summary>
	/// A TCP client of WeldaNix on 127.0.0.1; replies are read while Form1's events are pumped.
	/// </summary>
	public class Client : IDisposable
	{
		TcpClient tcp;
		string mstrReceived = "";

		public Client(int intPort)
		{
			// The constructor throws SocketException when nothing listens on the port, which tests
			// use to show a listener has stopped. The pump then lets Form1 accept the connection.
			tcp = new TcpClient("127.0.0.1", intPort);
			Host.Pump(200);
		}

		/// <summary>
		/// The client's own port is what Form1's connection list shows for this client.
		/// </summary>
		public int LocalPort { get { return ((IPEndPoint)tcp.Client.LocalEndPoint).Port; } }

		public void Send(string strMsg)
		{
			// Each message ends in a single carriage return, with no line feed.
			byte[] byData = Encoding.ASCII.GetBytes(strMsg + "\r");
			tcp.GetStream().Write(byData, 0, byData.Length);
		}

		/// <summary>
		/// The whole replies received within intMs, or as soon as intCount have come.
		/// </summary>
		public string[] Read(int intMs, int intCount = int.MaxValue)
		{
			DateTime datEnd = DateTime.Now.AddMilliseconds(intMs);
			string[] strLines = new string[0];
			while (DateTime.Now < datEnd && strLines.Length < intCount)
			{
				Host.Pump(20);
				while (tcp.Available > 0)
				{
					byte[] byData = new byte[tcp.Available];
					int intRead = tcp.GetStream().Read(byData, 0, byData.Length);
					mstrReceived += Encoding.ASCII.GetString(byData, 0, intRead);
				}
				// Only text before the last carriage return counts, so a half-received reply stays
				// buffered. For example, a buffer "a\rb\rc" gives the lines a and b and keeps c.
				int intEnd = mstrReceived.LastIndexOf("\r");
				strLines = intEnd < 0 ? new string[0] : mstrReceived.Substring(0, intEnd).Split('\r');
			}
			int intCut = mstrReceived.LastIndexOf("\r");
			// Lines already returned are discarded here, so no reply is returned twice, and a
			// partial tail waits for the next Read.
			if (intCut > -1) mstrReceived = mstrReceived.Substring(intCut + 1);
			return strLines;
		}

		public string Ask(string strMsg)
		{
			Send(strMsg);
			// Waits up to five seconds for the first whole reply and returns null if none comes.
			// Any other replies that arrived in the same read are discarded with it.
			return Read(5000, 1).FirstOrDefault();
		}

		public void Dispose()
		{
			tcp.Close();
		}
	}
}
