/*
 * Brings an already running window to the front, and provides helpers that find the running
 * executable's folder, name and version, load and free native libraries and launch files. It also
 * keeps a name/value setup table in a DataSet, saved as a semicolon-delimited text file next to
 * the executable. App's constructor takes the assembly's short name as the base name for the setup
 * file. LoadSetupData must run before GetSetupValue, SetSetupValue or SaveSetupData, because those
 * read Tables[0], which exists only after loading.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;


namespace AppUtilities
{

	public class StartUp
	{

		[DllImport("User32", EntryPoint = "FindWindow")]
		private static extern int FindWindow(string strClassName, string strWindowName);

		[DllImport("User32", EntryPoint = "SetForegroundWindow")]
		private static extern int SetForegroundWindow(int hwnd);

		[DllImport("User32", EntryPoint = "ShowWindow")]
		private static extern int ShowWindow(int hwnd, int nCmdShow);

		[DllImport("User32", EntryPoint = "IsWindowVisible")]
		private static extern int IsWindowVisible(int hwnd);

		private const int SW_HIDE = 0;
		/// <summary>
		/// ShowWindow command that restores a minimised or maximised window to its normal size and
		/// position.
		/// </summary>
		private const int SW_RESTORE = 9;

		public StartUp()
		{
		}


		/// <summary>
		/// Looks for a top-level window whose title equals strCaption exactly; the null class name
		/// matches any window class. When found, it restores and activates that window and returns
		/// true.
		/// </summary>
		public bool IsAppRunning ( string strCaption)
			{

				// check to see if appl is already running
				// if yes, activate it

				bool blnResult = false;
				int hwnd;
				hwnd = FindWindow(null, strCaption);

				if (hwnd > 0)
				{
				    blnResult = true;

				    // window found - if minimised -> restore
					ShowWindow(hwnd, SW_RESTORE);

					// set as foreground
					SetForegroundWindow(hwnd);
				} 

				return (blnResult);

			}
	}


	public class App
	{
		[DllImport("kernel32", EntryPoint = "GetWindowsDirectory", SetLastError = true)]
		private static extern int GetWindowsDirectory(StringBuilder lpBuffer, uint uSize);

		[DllImport("shell32.dll", EntryPoint = "ShellExecute")]
		public static extern int ShellExecuteA(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);


		[DllImport("kernel32.dll", EntryPoint = "LoadLibraryA")]
		private static extern IntPtr LoadLibrary(string strFile);

		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
		private static extern int FreeLibrary(IntPtr i);


		/// <summary>
		/// Empty until LoadSetupData adds its single "AppSetup" table; GetSetupDataSet hands out
		/// this same instance.
		/// </summary>
		DataSet mdsSetup = new DataSet("AppSetup");
		private string mstrSetupFile =  "";


		public App()
		{

			mstrSetupFile = AppExe();
		}

		public IntPtr Dll_Load(string strFile)
		{

			IntPtr hLib = System.IntPtr.Zero;
		  
		        // A missing file returns IntPtr.Zero, the same value LoadLibrary gives on failure,
		        // so a zero handle covers both cases.
		        if (System.IO.File.Exists(strFile)) hLib = LoadLibrary(strFile);

			return hLib;

		}
		public void Dll_Free(IntPtr hLib)
		{
		        FreeLibrary(hLib);

		}
		public string WinDir()
		{

			// The capacity and maximum are both 512 characters, matching the size passed to the
			// call, so the buffer cannot grow past what the API was told.
			StringBuilder lpDirectoryPath = new StringBuilder(512, 512);
		        GetWindowsDirectory(lpDirectoryPath, 512);

			return lpDirectoryPath.ToString();


		}
		public string AppPath()
		{

			string strPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
			strPath = System.IO.Path.GetDirectoryName(strPath);

			// Six characters is the length of "file:\"; under Mono the prefix is "file:" before an
			// absolute path. A path without either prefix is returned unchanged.
			if (strPath.StartsWith("file:\\")) strPath = strPath.Substring(6,strPath.Length - 6);
			else if (strPath.StartsWith("file:/")) strPath = strPath.Substring(5);

			return strPath;


		}
		public void RunApp(string strFile)
		{

			// Opens the file with its associated program in a normal window (show command 1) and
			// with no owner window.
			ShellExecuteA(0, "open", strFile, null, null, 1);


		}
		


		public string AppExe()
			{
				string ret;

				// The display name looks like "MyApp, Version=..., Culture=neutral, ..."; cutting
				// at the first comma leaves "MyApp".
				ret = System.Reflection.Assembly.GetExecutingAssembly().GetName().ToString();
				int p = ret.IndexOf(",",0);
				if (p>-1) ret = ret.Substring(0,p);
				return (ret);
			}
		public string Version()
			{
				String strId;

				FileVersionInfo objVersion = FileVersionInfo.GetVersionInfo(AppPath() + "\\" + AppExe() + ".exe");
				strId = objVersion.FileMajorPart.ToString() + "." + objVersion.FileMinorPart.ToString();


				return strId;
			}

		public string AppSetupFile()
		{

			// For example, C:\Tools\MyApp.set.txt when the base name is MyApp.
			string strFile = AppPath() + "\\" + mstrSetupFile + ".set.txt";
			return strFile;
		}
		public string AppIniFile()
		{
			string strFile = AppPath() + "\\" + mstrSetupFile + ".ini";
			return strFile;
		}
		public DataSet GetSetupDataSet()
		{
		        return mdsSetup;
		}
		public string GetSetupValue(string strDescription)
		{
			string strValue = "";

			// The match on the Description column is exact and case-sensitive. An unknown name
			// returns "", the same as a stored empty value.
			foreach( DataRow myRow in mdsSetup.Tables[0].Rows )
				{
				  if (strDescription == myRow[0].ToString())
					{
					  strValue = myRow[1].ToString();
					  break;
					}
				}

			return strValue;

		}
		public void SetSetupValue(string strDescription, string strValue)
		{

			bool blnFound = false;


		       // The file splits each line at its first ';', so semicolons are stored as commas;
		       // "a;b" is kept as "a,b".
		       if (strDescription != null) strDescription = strDescription.Replace(";",",");
		        if (strValue != null) strValue = strValue.Replace(";",",");

			foreach( DataRow myRow in mdsSetup.Tables[0].Rows )
				{
				  if (strDescription == myRow[0].ToString())
					{
					  myRow.BeginEdit();
					  myRow[1] = strValue;
					  myRow.EndEdit();
					  blnFound = true;
					  break;
					}
				}

			// No existing row had this name, so a new row is appended; it is written to disk only
			// by SaveSetupData.
			if (blnFound == false)
				{

					// create a row
					DataRow myRow;
					myRow = mdsSetup.Tables[0].NewRow();

					myRow[0] = strDescription;
					myRow[1] = strValue;

				 	 // add this row to the data table
				  	mdsSetup.Tables[0].Rows.Add(myRow);
				}

		}
		public void LoadSetupData()
		{

		        // The table is built only once. Later calls do nothing, so the file is not read
		        // again into the same App.
		        if (mdsSetup.Tables.Count == 0)
		          {
				DataTable dtbl = new DataTable("AppSetup");
				// Names are found by an exact match, so the unique name is exact too.
				dtbl.CaseSensitive = true;

				// Create data columns and constraints for the table.
				DataColumn col;
				col = dtbl.Columns.Add("Description", typeof(string));
				col.AllowDBNull = false;
				// With this constraint, a repeated name makes Rows.Add throw a
				// ConstraintException, which the reader below catches.
				col.Unique = true;
		            
				col = dtbl.Columns.Add("Value", typeof(string));
		            
				// setup file name
		            
				String strFile = AppSetupFile();
		 
				String strLine = "";
				String strDescription = "";
				String strValue = "";
				int iPos = -1;



		            
				// A missing file still leaves an empty table added below, so the setup accessors
				// work.
				if (System.IO.File.Exists(strFile))
				{
					using (StreamReader oRead = new StreamReader(strFile))
					{

					while (oRead.Peek() >= 0)
		                    {
						strLine = oRead.ReadLine();
						// Lines of two characters or fewer are skipped: "ab;" is kept with an
						// empty value, but "a;" is dropped.
						if (strLine.Length > 2)
						{
							// split the string at the delimiter ;
							iPos = strLine.IndexOf(";");
							// iPos > 0 drops lines with no ';' and lines that start with one (an
							// empty name). "Port;8080" gives iPos 4, the name "Port" and the value
							// "8080"; in "A;b;c" the value is "b;c".
							if ((iPos > 0) && (iPos < strLine.Length))
			                            {
								strDescription = strLine.Substring(0, iPos);
								strValue = strLine.Substring(iPos + 1, strLine.Length - iPos - 1);

								// create a row
								DataRow myRow;
								myRow = dtbl.NewRow();
								myRow[0] = strDescription;
								myRow[1] = strValue;

								// add this row to the data table; a name read before keeps its first value
								try { dtbl.Rows.Add(myRow); } catch (ConstraintException) { }
			                            }

						}

		                    }

					}

				}

				//	 finished reading

				mdsSetup.Tables.Add(dtbl);



		         }
		}
		public void SaveSetupData()
		{

			DataTable dtbl = mdsSetup.Tables[0];

			string strFile;
			String strDescription = "";
			String strValue = "";

			strFile = AppSetupFile();


			// The file is overwritten with one "name;value" line per row, in table order, matching
			// the format LoadSetupData reads.
			using ( StreamWriter sw = new StreamWriter(strFile)) {

			   	foreach(DataRow myRow in dtbl.Rows )
					{ 
						strDescription = myRow[0].ToString();
						strValue = myRow[1].ToString();

						sw.WriteLine(strDescription + ";" + strValue);
					}

			}
		}




		/// <summary>
		/// Changes the base name used by AppSetupFile and AppIniFile; set it before LoadSetupData
		/// to read a different setup file.
		/// </summary>
		public String SetupFileName
		{
		        get { return mstrSetupFile; }
		        set { mstrSetupFile = value; }
		}

		}

}
