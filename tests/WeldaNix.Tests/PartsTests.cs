/*
 * Exercises the helper libraries directly, without Form1: reference conversion and the tag, line,
 * job and mode lookups of Evsalix under install versions 5 and 4, App's setup table, paths and
 * library loading, StartUp's running check, and INI's single-key access. Every test except the
 * setup-table one builds a Host first, because these classes find the install through WINDIR.
 * Several tests edit Startup.ini between two calls on the same object and expect a new answer, so
 * those properties read the file on every call.
 */
using System;
using System.IO;
using AppUtilities;
using IniFile;
using EvsalixApi;
using Xunit;

namespace WeldaNix.Tests
{
	/// <summary>
	/// The public calls of Evsalix, App, StartUp and INI against the host's stand-in.
	/// </summary>
	public class PartsTests
	{
		[Fact]
		public void Evsalix_ConvertsReferencesToIndexesAndBack()
		{
			using (Host host = new Host())
			{
				Evsalix objEvsalix = new Evsalix();
				// A [T..] reference maps to its tag number, and a fraction after a dot is ignored.
				Assert.Equal(12, objEvsalix.IORef_To_Index("[T12]"));
				Assert.Equal(12, objEvsalix.IORef_To_Index("[T12.7]"));
				// Line references map to negative indexes, and a rack prefix R2 turns the -24 of
				// [P3L4] into -124.
				Assert.Equal(-24, objEvsalix.IORef_To_Index("[P3L4]"));
				Assert.Equal(-124, objEvsalix.IORef_To_Index("[R2P3L4]"));
				// A wrong letter, a non-numeric part, a missing line number or null all give 0,
				// which Index_To_IORef maps back to an empty string.
				foreach (string strBad in new[] { "[X1]", "[Tabc]", "[P3]", "[R1PxL2]", "[R1P2]", null })
					Assert.Equal(0, objEvsalix.IORef_To_Index(strBad));
				Assert.Equal("[T5]", objEvsalix.Index_To_IORef(5));
				Assert.Equal("[P3L4]", objEvsalix.Index_To_IORef(-24));
				Assert.Equal("", objEvsalix.Index_To_IORef(0));
				// Once win.ini is gone, a new Evsalix finds no install: neither version flag is
				// set, line indexes convert to an empty string, and the recorder counts as not
				// running.
				File.Delete(Path.Combine(host.strRoot, "windows", "win.ini"));
				Evsalix msNone = new Evsalix();
				Assert.False(msNone.V5 || msNone.V4);
				Assert.Equal("", msNone.Index_To_IORef(-24));
				Assert.False(msNone.EvsalixRunning);
			}
		}

		[Fact]
		public void Evsalix_V4_TagRangesOutputTagsAndRecorderLines()
		{
			using (Host host = new Host(4))
			{
				Evsalix objEvsalix = new Evsalix();
				Assert.True(objEvsalix.V4);
				// Under version 4, rack references also convert back from their index.
				Assert.Equal("[R2P3L4]", objEvsalix.Index_To_IORef(-124));
				Assert.True(objEvsalix.GetEnabled(1));
				Assert.Equal("Boiler Temp", objEvsalix.GetName(1));
				Assert.Equal("1.1.1", objEvsalix.GetAddress(1));
				// Tag 1500 is disabled and has no name, while 2001 is enabled, so the enabled tags
				// need not be contiguous.
				Assert.False(objEvsalix.GetEnabled(1500));
				Assert.Equal("", objEvsalix.GetName(1500));
				Assert.True(objEvsalix.GetEnabled("[T2001]"));
				Assert.Equal("Burner Setpoint", objEvsalix.GetName("[T2001]"));
				Assert.Equal("3.1.1", objEvsalix.GetAddress(2001));
				Assert.Equal(60f, objEvsalix.GetValue(2001));
				// These writes are not kept: the RefreshData call at the end brings back 21.5 and
				// 12.5.
				objEvsalix.SetValue(2001, 65f);
				objEvsalix.SetValue("[T1]", 30f);
				Assert.Equal(65f, objEvsalix.GetValue("[T2001]"));
				Assert.Equal(30f, objEvsalix.GetValue(1));
				Assert.True(objEvsalix.GetEnabled("[R1P1L2]"));
				Assert.False(objEvsalix.GetEnabled("[R1P1L4]"));
				Assert.Equal("Burner", objEvsalix.GetName("[R1P1L2]"));
				// A line's address can be a formula string, another tag's reference or a dotted
				// address.
				Assert.Equal("Math;T1;T2;;", objEvsalix.GetAddress("[R1P1L1]"));
				Assert.Equal("[T2001]", objEvsalix.GetAddress("[R1P1L2]"));
				Assert.Equal("2.1.4", objEvsalix.GetAddress("[R1P1L3]"));
				Assert.Equal(12.5f, objEvsalix.GetValue("[R1P1L3]"));
				objEvsalix.SetValue("[R1P1L3]", 9f);
				Assert.Equal(9f, objEvsalix.GetValue("[R1P1L3]"));
				objEvsalix.RefreshData();
				Assert.Equal(21.5f, objEvsalix.GetValue(1));
				Assert.Equal(12.5f, objEvsalix.GetValue("[R1P1L3]"));
			}
		}

		[Fact]
		public void Evsalix_RecorderAndJobDetails_UnderV5AndV4()
		{
			using (Host host = new Host())
			{
				Evsalix objEvsalix = new Evsalix();
				// Job paths are joined with '/', while the startup ini uses a backslash, so these
				// expectations mix both separators.
				string strJob = host.strInstall + "/Jobs/Example";
				Assert.Equal(host.strInstall, objEvsalix.EvsalixFolder);
				Assert.Equal(host.strInstall + "\\Startup.ini", objEvsalix.EvsalixStartupIniFile);
				Assert.Equal(host.strInstall + "/Master.ini", objEvsalix.EvsalixMasterIniFile);
				Assert.Equal("Example", objEvsalix.JobName);
				Assert.Equal(host.strInstall + "/Jobs", objEvsalix.JobsRootFolder);
				Assert.Equal(strJob, objEvsalix.JobFolder);
				Assert.Equal(strJob + "/Data", objEvsalix.JobDataFolder);
				Assert.Equal(strJob + "/Setup", objEvsalix.JobSetupFolder);
				Assert.Equal(strJob + "/Temp", objEvsalix.JobTempFolder);
				Assert.Equal(strJob + "/Example.ini", objEvsalix.JobWinIniFile);
				Assert.Equal("Recorder Only", objEvsalix.JobType);
				Assert.Equal("End User Mode", objEvsalix.EvsalixOperatingMode);
				Assert.Equal("Single Job Mode", objEvsalix.EvsalixUserMode);
				Assert.Equal("Example install", objEvsalix.InstallName);
				Assert.Equal("Recorder stand-in with one example job", objEvsalix.InstallComment);
				Assert.Equal("Example.inp", objEvsalix.Tag32SetupFileName);
				string strStartup = Path.Combine(host.strInstall, "Startup.ini");
				// The same object sees the edit, so these properties read Startup.ini afresh. Job
				// type 4 gives "Tag", and an unknown operating mode gives an empty string.
				File.WriteAllText(strStartup, File.ReadAllText(strStartup).Replace("jobtype=2", "jobtype=4").Replace("operatingmode=0", "operatingmode=9"));
				Assert.Equal("Tag", objEvsalix.JobType);
				Assert.Equal("", objEvsalix.EvsalixOperatingMode);
			}
			using (Host host = new Host(4))
			{
				Evsalix objEvsalix = new Evsalix();
				Assert.Equal(host.strInstall, objEvsalix.EvsalixFolder);
				Assert.Equal("Example", objEvsalix.JobName);
				// Under version 4, the setup folder is the install folder, temp and win.ini paths
				// use a backslash, there is no jobs root, and job type and modes come back as
				// fixed labels.
				Assert.Equal(host.strInstall, objEvsalix.JobSetupFolder);
				Assert.Equal(host.strInstall + "\\Temp", objEvsalix.JobTempFolder);
				Assert.True(Directory.Exists(Path.Combine(host.strInstall, "Temp")));
				Assert.Equal(Path.Combine(host.strRoot, "windows") + "\\win.ini", objEvsalix.JobWinIniFile);
				Assert.Equal("", objEvsalix.JobsRootFolder);
				Assert.Equal("V3", objEvsalix.JobType);
				Assert.Equal("V4 Operating Mode", objEvsalix.EvsalixOperatingMode);
				Assert.Equal("V4 User Mode", objEvsalix.EvsalixUserMode);
			}
		}

		[Fact]
		public void Evsalix_RunningVisibleAndClose_UnderV5AndV4()
		{
			foreach (int intVersion in new[] { 5, 4 })
				using (Host host = new Host(intVersion))
				{
					Evsalix objEvsalix = new Evsalix();
					// The copied install counts as running and visible as soon as the Host is
					// built. After EvsalixClose it is no longer running but reports visible again,
					// though appsvisible is still 0.
					Assert.True(objEvsalix.EvsalixRunning);
					Assert.True(objEvsalix.EvsalixAppsVisible);
					string strStartup = Path.Combine(host.strInstall, "Startup.ini");
					File.WriteAllText(strStartup, File.ReadAllText(strStartup).Replace("appsvisible=1", "appsvisible=0"));
					Assert.False(objEvsalix.EvsalixAppsVisible);
					objEvsalix.EvsalixClose();
					Assert.False(objEvsalix.EvsalixRunning);
					Assert.True(objEvsalix.EvsalixAppsVisible);
				}
		}

		[Fact]
		public void Evsalix_LicenceRefuses_AndShellAndAboutReachTheStandIn()
		{
			using (Host host = new Host())
			{
				Evsalix objEvsalix = new Evsalix();
				// With no licence data, the module list is empty and any module's quantity is 0.
				Assert.Equal("", objEvsalix.LicenceModules());
				Assert.Equal(0, objEvsalix.LicenceQty("A"));
				Assert.Equal(0, objEvsalix.LicenceQty("Module"));
				string strFile = Path.Combine(host.strInstall, "Startup.ini");
				// MyShellExecute writes one line on standard error for a file that exists and
				// nothing for a missing one; StdErr captures that output.
				Assert.Equal("ShellExecute open " + strFile + "\n", Host.StdErr(() => objEvsalix.MyShellExecute(strFile)));
				Assert.Equal("", Host.StdErr(() => objEvsalix.MyShellExecute(strFile + ".missing")));
				Assert.Equal("DisplayAboutDlg Example install, version 5\n", Host.StdErr(() => objEvsalix.Tag32_DisplayAboutDialog()));
			}
		}

		[Fact]
		public void App_SetupTable_LoadsGetsSetsAndSaves()
		{
			App app = new App();
			// This test has no Host, so the setup file gets a unique name beside the test assembly
			// and is deleted in finally.
			app.SetupFileName = "setup-" + Guid.NewGuid().ToString("N");
			string strFile = app.AppSetupFile();
			// The two lines with no value part are dropped on load, so the saved file no longer
			// holds them. "List;a;b;c" keeps everything after the first semicolon as its value.
			File.WriteAllLines(strFile, new[] { "ab", ";novalue", "Port;8000", "List;a;b;c" });
			try
			{
				app.LoadSetupData();
				Assert.Equal("8000", app.GetSetupValue("Port"));
				Assert.Equal("a;b;c", app.GetSetupValue("List"));
				Assert.Equal("", app.GetSetupValue("ab"));
				Assert.Equal("", app.GetSetupValue(""));
				app.SetSetupValue("Port", "9000");
				// Keys are case-sensitive, so "port" becomes a second entry; new entries are saved
				// after the loaded ones, in the order they were added.
				app.SetSetupValue("port", "1");
				// Semicolons in a new key or value are saved as commas, so "New;Name" is read back
				// only as "New,Name".
				app.SetSetupValue("New;Name", "x;y");
				app.LoadSetupData();
				Assert.Equal("9000", app.GetSetupValue("Port"));
				Assert.Equal("1", app.GetSetupValue("port"));
				app.SaveSetupData();
				Assert.Equal(new[] { "Port;9000", "List;a;b;c", "port;1", "New,Name;x,y" }, File.ReadAllLines(strFile));
				App appAgain = new App();
				appAgain.SetupFileName = app.SetupFileName;
				appAgain.LoadSetupData();
				Assert.Equal("x,y", appAgain.GetSetupValue("New,Name"));
			}
			finally { File.Delete(strFile); }
		}

		[Fact]
		public void App_PathsVersionLibrariesAndStartUp()
		{
			using (Host host = new Host())
			{
				App app = new App();
				string strPath = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
				// AppPath is the folder of the program assembly; the ini and setup file paths join
				// it to a name with a backslash.
				Assert.Equal(strPath, app.AppPath());
				Assert.Equal("WeldaNix", app.AppExe());
				Assert.Equal("1.0", app.Version());
				Assert.Equal(Path.Combine(host.strRoot, "windows"), app.WinDir());
				Assert.Equal(strPath + "\\WeldaNix.ini", app.AppIniFile());
				Assert.Equal(strPath + "\\WeldaNix.set.txt", app.AppSetupFile());
				// Dll_Load gives IntPtr.Zero for a missing library and a nonzero handle for one
				// that exists; Dll_Free releases that handle.
				Assert.Equal(IntPtr.Zero, app.Dll_Load(Path.Combine(host.strInstall, "Missing.dll")));
				IntPtr hLib = app.Dll_Load(Path.Combine(host.strInstall, "Tag32.dll"));
				Assert.NotEqual(IntPtr.Zero, hLib);
				app.Dll_Free(hLib);
				string strFile = Path.Combine(host.strInstall, "Example.inp");
				Assert.Equal("ShellExecute open " + strFile + "\n", Host.StdErr(() => app.RunApp(strFile)));
				StartUp startUp = new StartUp();
				// The recorder's tray entry counts as running until EvsalixClose, and an unknown
				// name never does.
				Assert.True(startUp.IsAppRunning("Evsalix Tray"));
				Assert.False(startUp.IsAppRunning("WeldaNix Elsewhere"));
				new Evsalix().EvsalixClose();
				Assert.False(startUp.IsAppRunning("Evsalix Tray"));
			}
		}

		[Fact]
		public void INI_ReadsWritesAndRemovesOneKey_InTheWindowsFolderByDefault()
		{
			using (Host host = new Host())
			{
				INI ini = new INI();
				ini.AppName = "General";
				ini.KeyName = "Greeting";
				Assert.Equal("", ini.Value);
				ini.Value = "hello world";
				INI iniOther = new INI();
				iniOther.AppName = "GENERAL";
				iniOther.KeyName = "greeting";
				// Section and key names match regardless of case, so a second INI object reads the
				// value written by the first.
				Assert.Equal("hello world", iniOther.Value);
				iniOther.LengthMaxValue = 5;
				// A limit of 5 returns only the first 4 characters.
				Assert.Equal("hell", iniOther.Value);
				// Writing null removes the key, so the other object reads an empty string, and
				// win.ini keeps its directory line without the key.
				ini.Value = null;
				Assert.Equal("", iniOther.Value);
				string strWinIni = File.ReadAllText(Path.Combine(host.strRoot, "windows", "win.ini"));
				Assert.Contains("directory=" + host.strInstall, strWinIni);
				Assert.DoesNotContain("Greeting", strWinIni);
			}
		}
	}
}
