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
				Evsalix ms = new Evsalix();
				Assert.Equal(12, ms.IORef_To_Index("[T12]"));
				Assert.Equal(12, ms.IORef_To_Index("[T12.7]"));
				Assert.Equal(-24, ms.IORef_To_Index("[P3L4]"));
				Assert.Equal(-124, ms.IORef_To_Index("[R2P3L4]"));
				foreach (string strBad in new[] { "[X1]", "[Tabc]", "[P3]", "[R1PxL2]", "[R1P2]", null })
					Assert.Equal(0, ms.IORef_To_Index(strBad));
				Assert.Equal("[T5]", ms.Index_To_IORef(5));
				Assert.Equal("[P3L4]", ms.Index_To_IORef(-24));
				Assert.Equal("", ms.Index_To_IORef(0));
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
				Evsalix ms = new Evsalix();
				Assert.True(ms.V4);
				Assert.Equal("[R2P3L4]", ms.Index_To_IORef(-124));
				Assert.True(ms.GetEnabled(1));
				Assert.Equal("Boiler Temp", ms.GetName(1));
				Assert.Equal("1.1.1", ms.GetAddress(1));
				Assert.False(ms.GetEnabled(1500));
				Assert.Equal("", ms.GetName(1500));
				Assert.True(ms.GetEnabled("[T2001]"));
				Assert.Equal("Burner Setpoint", ms.GetName("[T2001]"));
				Assert.Equal("3.1.1", ms.GetAddress(2001));
				Assert.Equal(60f, ms.GetValue(2001));
				ms.SetValue(2001, 65f);
				ms.SetValue("[T1]", 30f);
				Assert.Equal(65f, ms.GetValue("[T2001]"));
				Assert.Equal(30f, ms.GetValue(1));
				Assert.True(ms.GetEnabled("[R1P1L2]"));
				Assert.False(ms.GetEnabled("[R1P1L4]"));
				Assert.Equal("Burner", ms.GetName("[R1P1L2]"));
				Assert.Equal("Math;T1;T2;;", ms.GetAddress("[R1P1L1]"));
				Assert.Equal("[T2001]", ms.GetAddress("[R1P1L2]"));
				Assert.Equal("2.1.4", ms.GetAddress("[R1P1L3]"));
				Assert.Equal(12.5f, ms.GetValue("[R1P1L3]"));
				ms.SetValue("[R1P1L3]", 9f);
				Assert.Equal(9f, ms.GetValue("[R1P1L3]"));
				ms.RefreshData();
				Assert.Equal(21.5f, ms.GetValue(1));
				Assert.Equal(12.5f, ms.GetValue("[R1P1L3]"));
			}
		}

		[Fact]
		public void Evsalix_RecorderAndJobDetails_UnderV5AndV4()
		{
			using (Host host = new Host())
			{
				Evsalix ms = new Evsalix();
				string strJob = host.strInstall + "/Jobs/Example";
				Assert.Equal(host.strInstall, ms.EvsalixFolder);
				Assert.Equal(host.strInstall + "\\Startup.ini", ms.EvsalixStartupIniFile);
				Assert.Equal(host.strInstall + "/Master.ini", ms.EvsalixMasterIniFile);
				Assert.Equal("Example", ms.JobName);
				Assert.Equal(host.strInstall + "/Jobs", ms.JobsRootFolder);
				Assert.Equal(strJob, ms.JobFolder);
				Assert.Equal(strJob + "/Data", ms.JobDataFolder);
				Assert.Equal(strJob + "/Setup", ms.JobSetupFolder);
				Assert.Equal(strJob + "/Temp", ms.JobTempFolder);
				Assert.Equal(strJob + "/Example.ini", ms.JobWinIniFile);
				Assert.Equal("Recorder Only", ms.JobType);
				Assert.Equal("End User Mode", ms.EvsalixOperatingMode);
				Assert.Equal("Single Job Mode", ms.EvsalixUserMode);
				Assert.Equal("Example install", ms.InstallName);
				Assert.Equal("Recorder stand-in with one example job", ms.InstallComment);
				Assert.Equal("Example.inp", ms.Tag32SetupFileName);
				string strStartup = Path.Combine(host.strInstall, "Startup.ini");
				File.WriteAllText(strStartup, File.ReadAllText(strStartup).Replace("jobtype=2", "jobtype=4").Replace("operatingmode=0", "operatingmode=9"));
				Assert.Equal("Tag", ms.JobType);
				Assert.Equal("", ms.EvsalixOperatingMode);
			}
			using (Host host = new Host(4))
			{
				Evsalix ms = new Evsalix();
				Assert.Equal(host.strInstall, ms.EvsalixFolder);
				Assert.Equal("Example", ms.JobName);
				Assert.Equal(host.strInstall, ms.JobSetupFolder);
				Assert.Equal(host.strInstall + "\\Temp", ms.JobTempFolder);
				Assert.True(Directory.Exists(Path.Combine(host.strInstall, "Temp")));
				Assert.Equal(Path.Combine(host.strRoot, "windows") + "\\win.ini", ms.JobWinIniFile);
				Assert.Equal("", ms.JobsRootFolder);
				Assert.Equal("V3", ms.JobType);
				Assert.Equal("V4 Operating Mode", ms.EvsalixOperatingMode);
				Assert.Equal("V4 User Mode", ms.EvsalixUserMode);
			}
		}

		[Fact]
		public void Evsalix_RunningVisibleAndClose_UnderV5AndV4()
		{
			foreach (int intVersion in new[] { 5, 4 })
				using (Host host = new Host(intVersion))
				{
					Evsalix ms = new Evsalix();
					Assert.True(ms.EvsalixRunning);
					Assert.True(ms.EvsalixAppsVisible);
					string strStartup = Path.Combine(host.strInstall, "Startup.ini");
					File.WriteAllText(strStartup, File.ReadAllText(strStartup).Replace("appsvisible=1", "appsvisible=0"));
					Assert.False(ms.EvsalixAppsVisible);
					ms.EvsalixClose();
					Assert.False(ms.EvsalixRunning);
					Assert.True(ms.EvsalixAppsVisible);
				}
		}

		[Fact]
		public void Evsalix_LicenceRefuses_AndShellAndAboutReachTheStandIn()
		{
			using (Host host = new Host())
			{
				Evsalix ms = new Evsalix();
				Assert.Equal("", ms.LicenceModules());
				Assert.Equal(0, ms.LicenceQty("A"));
				Assert.Equal(0, ms.LicenceQty("Module"));
				string strFile = Path.Combine(host.strInstall, "Startup.ini");
				Assert.Equal("ShellExecute open " + strFile + "\n", Host.StdErr(() => ms.MyShellExecute(strFile)));
				Assert.Equal("", Host.StdErr(() => ms.MyShellExecute(strFile + ".missing")));
				Assert.Equal("DisplayAboutDlg Example install, version 5\n", Host.StdErr(() => ms.Tag32_DisplayAboutDialog()));
			}
		}

		[Fact]
		public void App_SetupTable_LoadsGetsSetsAndSaves()
		{
			App app = new App();
			app.SetupFileName = "setup-" + Guid.NewGuid().ToString("N");
			string strFile = app.AppSetupFile();
			File.WriteAllLines(strFile, new[] { "ab", ";novalue", "Port;8000", "List;a;b;c" });
			try
			{
				app.LoadSetupData();
				Assert.Equal("8000", app.GetSetupValue("Port"));
				Assert.Equal("a;b;c", app.GetSetupValue("List"));
				Assert.Equal("", app.GetSetupValue("ab"));
				Assert.Equal("", app.GetSetupValue(""));
				app.SetSetupValue("Port", "9000");
				app.SetSetupValue("port", "1");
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
				Assert.Equal(strPath, app.AppPath());
				Assert.Equal("WeldaNix", app.AppExe());
				Assert.Equal("1.0", app.Version());
				Assert.Equal(Path.Combine(host.strRoot, "windows"), app.WinDir());
				Assert.Equal(strPath + "\\WeldaNix.ini", app.AppIniFile());
				Assert.Equal(strPath + "\\WeldaNix.set.txt", app.AppSetupFile());
				Assert.Equal(IntPtr.Zero, app.Dll_Load(Path.Combine(host.strInstall, "Missing.dll")));
				IntPtr hLib = app.Dll_Load(Path.Combine(host.strInstall, "Tag32.dll"));
				Assert.NotEqual(IntPtr.Zero, hLib);
				app.Dll_Free(hLib);
				string strFile = Path.Combine(host.strInstall, "Example.inp");
				Assert.Equal("ShellExecute open " + strFile + "\n", Host.StdErr(() => app.RunApp(strFile)));
				StartUp startUp = new StartUp();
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
				Assert.Equal("hello world", iniOther.Value);
				iniOther.LengthMaxValue = 5;
				Assert.Equal("hell", iniOther.Value);
				ini.Value = null;
				Assert.Equal("", iniOther.Value);
				string strWinIni = File.ReadAllText(Path.Combine(host.strRoot, "windows", "win.ini"));
				Assert.Contains("directory=" + host.strInstall, strWinIni);
				Assert.DoesNotContain("Greeting", strWinIni);
			}
		}
	}
}
