/*
 * Wraps an installed application's native libraries behind one class whose members choose the
 * version-4 or version-5 call for each request. The constructor finds the install folder through
 * win.ini and loads six libraries from it. It sets V4 or V5 only when every library loaded, and
 * later members branch on those flags, returning empty strings, zero or false when neither is set.
 * Points are addressed by one signed index, positive for tags and negative for recorder lines, and
 * text references such as [T12] or [R2P3L4] are turned into that index by IORef_To_Index.
 * Exceptions from native calls are mostly caught and turned into those default results.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;

namespace EvsalixApi
{
    /// <summary>
    /// Constructing an instance does all discovery and loading at once; there is no separate
    /// initialise call. The outcome stays fixed in the V4 and V5 flags unless a caller overwrites
    /// them through the properties.
    /// </summary>
    public class Evsalix
    {

        #region "Constructor Elements"

        /// <summary>
        /// True only when startup chose the version-4 folder and all six library handles are
        /// non-zero. Startup never sets both flags, because mstrEvsalixVer holds only one version
        /// string.
        /// </summary>
        bool mbolV4 = false;
        /// <summary>
        /// The setter only assigns the field and loads nothing, yet every version-gated member
        /// switches its native calls on this flag. Forcing it on without the matching libraries
        /// leaves the wrappers calling into whatever is loaded.
        /// </summary>
        public bool V5
        {
            get {return mbolV5;}
            set {mbolV5 = value;}
        }
        /// <summary>
        /// Set at the end of EvsalixStartup under the same all-libraries rule as mbolV4, for the
        /// version-5 folder.
        /// </summary>
        bool mbolV5 = false;
        /// <summary>
        /// Same pass-through as V5, over mbolV4; reading it after construction tells whether a
        /// version-4 install was found and fully loaded.
        /// </summary>
        public bool V4
        {
            get {return mbolV4;}
            set {mbolV4 = value;}
        }
        /// <summary>
        /// Because lookups are guarded by File.Exists and try blocks, a missing install folder
        /// leaves an object with both flags false rather than an exception.
        /// </summary>
        public Evsalix()
        { 
            EvsalixStartup();
        }

        /// <summary>
        /// Handles returned by Dll_Load for each library; IntPtr.Zero means the file was absent or
        /// did not load. Only their zero or non-zero state is read: once for Line32 and Tag32
        /// follow-up calls, and in the flag test at the end of EvsalixStartup.
        /// </summary>
        IntPtr mhLine32Dll = IntPtr.Zero;
        IntPtr mhTag32Dll = IntPtr.Zero;
        IntPtr mhData32Dll = IntPtr.Zero;
        IntPtr mhStoreDll = IntPtr.Zero;
        IntPtr mhLMDll = IntPtr.Zero;
        IntPtr mhlsapiw32 = IntPtr.Zero;
        /// <summary>
        /// Lower-cased install folder chosen at startup, or empty when neither win.ini entry names
        /// an existing folder; JobFolder returns it directly for version 4.
        /// </summary>
        string mstrEvsalixDir = "";
        /// <summary>
        /// Holds "5.0", "4.0" or an empty string, and is compared by exact string in startup to
        /// pick the SetRecorderVersion argument and which flag to set.
        /// </summary>
        string mstrEvsalixVer = "";

        /// <summary>
        /// The order of steps matters here. The folder and version must be known before any library
        /// path is built, and the libraries must be loaded before the flags are computed.
        /// RefreshData comes last because it does nothing until a flag is true.
        /// </summary>
        private void EvsalixStartup()
        {

            IniFile.INI objFile = new IniFile.INI();
            AppUtilities.App objApp = new AppUtilities.App();

            // Reset before the lookup, so a failed or throwing lookup leaves both the folder and
            // version empty.
            mstrEvsalixDir = "";
            mstrEvsalixVer = "";
		        
            string strV5Folder;
            string strV4Folder;

            try
            {
                // The same INI object is reused for both reads: the key stays "directory" and only
                // the section changes, first mscanv5 and then inscan, in win.ini under the Windows
                // folder.
                objFile.FileName = objApp.WinDir() + "\\win.ini";
                objFile.AppName = "mscanv5";
                objFile.KeyName = "directory";
                // Values are lower-cased here, so mstrEvsalixDir and every library path built from
                // it are lower-case, while the EvsalixV4Folder and EvsalixV5Folder getters return
                // the raw text.
                strV5Folder = objFile.Value.ToLower();

                objFile.AppName = "inscan";
                strV4Folder = objFile.Value.ToLower();

                // The version-5 folder wins when both exist. The version-4 folder is used only
                // when the version-5 entry is missing or names no existing directory.
                if (Directory.Exists(strV5Folder))
                {
                    mstrEvsalixDir = strV5Folder;
                    mstrEvsalixVer = "5.0";
                }
                else if (Directory.Exists(strV4Folder))
                {
                    mstrEvsalixDir = strV4Folder;
                    mstrEvsalixVer = "4.0";
                }
            }
            catch
            {
            }

            // Each library is loaded only if its file exists in the chosen folder. With an empty
            // folder each path becomes a rooted name such as \Line32.dll on the current drive, so
            // the file checks normally fail and the handles stay zero.
            string strFile = "";

            strFile = mstrEvsalixDir + "\\Line32.dll";
            if (File.Exists(strFile))
            {
                // Line32 is told its version right after a successful load and before any other
                // line call. An exception from that call is ignored, so the flag test below still
                // depends only on the handle.
                mhLine32Dll = objApp.Dll_Load(strFile);
                 if(!(mhLine32Dll.Equals(IntPtr.Zero)))
                    if (mstrEvsalixVer.Equals("4.0"))
                    {
                        try { SetRecorderVersion(4); } catch { }
                    }
                    else if (mstrEvsalixVer.Equals("5.0"))
                    {
                        try { SetRecorderVersion(5); } catch { }
                    }
            }

            strFile = mstrEvsalixDir + "\\Tag32.dll";
            if (File.Exists(strFile))
            {
                // Only when Tag32 loaded and the version is "4.0", the executable from the same
                // folder is started through RunApp; version 5 skips this step.
                mhTag32Dll = objApp.Dll_Load(strFile);
                if (!(mhTag32Dll.Equals(IntPtr.Zero)) && (mstrEvsalixVer.Equals("4.0")))
                {
                    strFile = mstrEvsalixDir + "\\Tagmon.exe";
                    objApp.RunApp(strFile);
                }
            }

            // These four libraries have no follow-up call; they only need a non-zero handle to
            // pass the flag test.
            strFile = mstrEvsalixDir + "\\Store.dll";
            if (File.Exists(strFile))
                mhStoreDll = objApp.Dll_Load(strFile);

            strFile = mstrEvsalixDir + "\\Data32.dll";
            if (File.Exists(strFile))
                mhData32Dll = objApp.Dll_Load(strFile);

            strFile = mstrEvsalixDir + "\\lsapiw32.dll";
            if (File.Exists(strFile))
                mhlsapiw32 = objApp.Dll_Load(strFile);

            strFile = mstrEvsalixDir + "\\LM.dll";
            if (File.Exists(strFile))
                mhLMDll = objApp.Dll_Load(strFile);

            objFile = null;
            objApp = null;

            // All six handles must be non-zero. Example: a version-5 folder holding every file
            // except LM.dll gives bolLoaded false, so V5 stays false and every member behaves as
            // if nothing were installed, even though five libraries are loaded.
            bool bolLoaded = mhLine32Dll != IntPtr.Zero && mhTag32Dll != IntPtr.Zero && mhData32Dll != IntPtr.Zero && mhStoreDll != IntPtr.Zero && mhLMDll != IntPtr.Zero && mhlsapiw32 != IntPtr.Zero;
            mbolV4 = mstrEvsalixVer.Equals("4.0") && bolLoaded;
            mbolV5 = mstrEvsalixVer.Equals("5.0") && bolLoaded;

            // Performs the first input and recorder-setup read; it is skipped when neither flag
            // was set above.
            RefreshData();

        }

        #endregion

        #region "DLL Definitions"

        #region "Line32.DLL"

        //Get function definitions
        [System.Runtime.InteropServices.DllImport("Data32.dll")]
        private static extern float GetLineParamData(int LineIndex, int LineParam);
        /// <summary>
        /// These line-data entry points are bound to Data32.dll. SetValue uses SetLineParamData
        /// with a 0-based line index and a code from eLineDataParam.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Data32.dll")]
        private static extern int GetLineParamDataText(int LineIndex, int LineParam, System.Text.StringBuilder stbReturn80);
        [System.Runtime.InteropServices.DllImport("Data32.dll")]
        private static extern int SetLineParamData(int LineIndex, int LineParam, float Value);
        [System.Runtime.InteropServices.DllImport("Data32.dll")]
        private static extern int SaveLogMessage(string strTitle10, string strMsg60);

        //Get function definitions
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetLineAddress(int LineIndex, InterfaceAddress lplineaddress);
        /// <summary>
        /// GetLineAddressSZ writes the line's address text into the caller's buffer; GetAddress
        /// allocates 40 characters for it, matching the number in the parameter name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetLineAddressSZ(int LineIndex, System.Text.StringBuilder stbReturn40);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetLineComboIndex(int hwnd);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetLineCount();
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetLineLabel(int LineIndex, System.Text.StringBuilder stbReturn40);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetLineListIndex(int hwnd);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern float GetLineParamSetup(int LineIndex, int param);
        /// <summary>
        /// Fills an 80-character buffer with the text form of one line setting, chosen by an
        /// eLineTextParam code. getLineText is the caller, and it converts the 1-based line number
        /// to 0-based first.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetLineText(int LineIndex, int param, System.Text.StringBuilder stbReturn80);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetMaxLineCount();
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetMaxPageCount();
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetMaxRecorderCount();
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetPageCount();
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetPageLabel(int pageindex, System.Text.StringBuilder stbReturn40);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetRecorderCount();
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetRecorderStoreDirectory(System.Text.StringBuilder stbReturn256, int size);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetRecorderVersion();
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetRelayAddressSZ(int relayindex, System.Text.StringBuilder stbReturn40);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetRelayLabel(int relayindex, System.Text.StringBuilder stbReturn40);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetTagRelayAddressSZ(int tagrelayindex, System.Text.StringBuilder stbReturn40);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int GetTagRelayLabel(int tagrelayindex, System.Text.StringBuilder stbReturn40);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int IsLineActive(int LineIndex);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int IsPageActive(int pageindex);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int IsRelayActive(int relayindex);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int IsTagRelayActive(int tagrelayindex);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int LoadLineCombo(int hwnd, int linecursel);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int LoadLineList(int hwnd, int linecursel);
        /// <summary>
        /// RefreshData calls this right after ReadInputModule, inside the same try.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int ReloadRecorderSetup();
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int SetLineComboIndex(int hwnd, int linecursel);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int SetLineListIndex(int hwnd, int LineIndex);
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int SetLineParamSetup(int LineIndex, int param, float sngValue);
        /// <summary>
        /// Startup calls this with 4 or 5 immediately after Line32 loads, according to the folder
        /// found.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("line32.dll")]
        private static extern int SetRecorderVersion(int Version);
        /// <summary>
        /// Codes passed as the param argument of GetLineText. The numbering has gaps (nothing
        /// between 3 and 7, or between 25 and 30), so values must be kept exactly as listed rather
        /// than renumbered. GetAddress uses LineType, Tag and MathInputA to MathInputD.
        /// </summary>
        public enum eLineTextParam : int
        {
            Label = 1,
            Active = 2,
            LineType = 3,
            Units = 7,
            Tag = 8,
            Range = 10,
            LineScale = 11,
            offset = 12,
            Calibration = 13,
            Resolution = 14,
            SoftwareOffset = 15,
            sqrroot = 16,
            FilterFunction = 17,
            SyncTagTotal = 18,
            DecimalPoint = 20,
            Totaliser = 21,
            Averager = 22,
            LowCutOff = 23,
            LineColour = 24,
            NoInitialLineDisplay = 25,
            EnablePrint = 30,
            PrintMin = 31,
            PrintMax = 32,
            PrintAlarm = 33,
            Print24hrAverage = 34,
            PrintBatchAverage = 35,
            EnableAlarm = 40,
            GlobalNotify = 41,
            SwitchToCancel = 42,
            AlarmBeep = 43,
            Differential = 44,
            AlarmPrint = 45,
            PagerMessage = 46,
            AlarmMode = 47,
            CommsAlarm = 48,
            HighSetpoint = 50,
            HighDelay = 51,
            HighPrint = 52,
            HighFileLog = 53,
            ResetOnHour1 = 54,
            AlarmonTotal = 55,
            AlarmLinkHigh = 56,
            EventMessage1 = 57,
            HighEnableOut = 60,
            HighRelayA = 61,
            HighRelayB = 62,
            HighRelayC = 63,
            HighRelayD = 64,
            LowSetpoint = 70,
            LowDelay = 71,
            LowPrint = 72,
            LowFileLog = 73,
            ResetonHour2 = 74,
            AlarmLink = 75,
            EventMessage2 = 76,
            LowEnableOut = 80,
            LowRelayA = 81,
            LowRelayB = 82,
            LowRelayC = 83,
            LowRelayD = 84,
            MatchFunction = 90,
            MathInputA = 91,
            MathInputB = 92,
            MathInputC = 93,
            MathInputD = 94,
            MathTimesScale = 95,
            MathAddCalibration = 96,
            MathAbsolute = 97,
            ncDiInvert = 100,
            UserDefinedIndication = 101,
            IndicateHealthy = 102,
            IndicateFaulty = 103,
            HealthyIsThin = 104,
            PrintClearHigh = 110
        }
            /// <summary>
            /// Codes for GetLineParamData and SetLineParamData, starting at 101. SetValue writes
            /// LineData_Data to replace a line's current value.
            /// </summary>
            public enum eLineDataParam : int
        {
	        LineData_Data = 101,
	        LineData_Average = 102,
	        LineData_DayTotal = 103,
	        LineData_GrandTotal = 104,
	        LineData_DayMin = 105,
	        LineData_DayMax = 106,
	        LineData_DayMinTime = 107,
	        LineData_DayMaxTime = 108,
	        LineData_GrandMin = 109,
	        LineData_GrandMax = 110,
	        LineData_GrandMinTime = 111,
	        LineData_GrandMaxTime = 112,
	        LineData_DataValid = 113,
	        LineData_Error = 114
        }
        /// <summary>
        /// Five int fields in declaration order. A C# struct defaults to sequential layout, so this
        /// order is the layout the native address calls receive.
        /// </summary>
        public struct InterfaceAddress
        {
            public int _interface;
            public int _station;
            public int _slot;
            public int _channel;
            public int _bit;
        }

        #endregion

        #region "Kernel32.dll"
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int FreeLibrary(int hLibModule);
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int GetWindowsDirectoryA(System.Text.StringBuilder stbReturn, int nSize);
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int LoadLibraryA(string strLibFileName);
        #endregion

        #region "Shell32.dll"

        /// <summary>
        /// MyShellExecute is the caller, and it ignores the returned code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern int ShellExecuteA(int hwnd, string strOperation, string strFile, string strParameters, string strDirectory, int nShowCmd);

        #endregion

        #region "lm.DLL"

        //Get function definitions
        [System.Runtime.InteropServices.DllImport("lm.dll")]
        private static extern int LM_GetFeatureModuleString(string feature, string Version, System.Text.StringBuilder stbModule100);
        /// <summary>
        /// LicenceQty treats a result above zero as "installed" before it asks
        /// LM_GetFeatureModuleString for the module list.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lm.dll")]
        private static extern int LM_IsFeatureInstalled(string feature, string Version);
        [System.Runtime.InteropServices.DllImport("lm.dll")]
        private static extern int LM_GetFeatureTimeLeft(string feature, string Version);
        [System.Runtime.InteropServices.DllImport("lm.dll")]
        private static extern int LM_GetLockingCode(int lockcriteria);
        [System.Runtime.InteropServices.DllImport("lm.dll")]
        private static extern int LM_GetLastError();
        [System.Runtime.InteropServices.DllImport("lm.dll")]
        private static extern int LM_Restart();
        [System.Runtime.InteropServices.DllImport("lm.dll")]
        private static extern int LM_GetFeatureVersions(string feature, System.Text.StringBuilder stbVersions80, int stringlen);
        [System.Runtime.InteropServices.DllImport("lm.dll")]
        private static extern int LM_GetLMVersion(System.Text.StringBuilder stbLmVersion80);

        #endregion

        #region "Tag32.dll"

        //Function definitions
        [System.Runtime.InteropServices.DllImport("Tag32.dll")]
        private static extern int CancelAccess();
        [System.Runtime.InteropServices.DllImport("Tag32.dll")]
        private static extern int CloseVersion5(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int ConvertBCDToBin(int bcdvalue);
        [System.Runtime.InteropServices.DllImport("Tag32.dll")]
        private static extern int ConvertBinToBCD(int binaryvalue);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int ConvertTagFloatToInt(int lngTagType, int TagIndex, float tagvalue);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int ConvertTagFloatToIntEx(int lngTagIndex, float sngTagValue);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float ConvertTagIntToFloat(int lngTagType, int lngTagIndex, int lngTagValue);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float ConvertTagIntToFloatEx(int lngTagType, int lngTagIndex, int lngTagValue);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int DisplayAccessDlg(int hwnd, int lngMode);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int DisplayTagNumberDlg(int hwnd, int lngTagType, int lngTagIndex, string dlgtitle);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int DisplayTagNumberDlgEx(int hwnd, int lngTagIndex, string dlgtitle);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetAccessoryAccess(int level);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetInstallComment(System.Text.StringBuilder stbReturn250, int stringlen);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetInstallDir(System.Text.StringBuilder stbReturn250, int stringlen);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetInstallName(System.Text.StringBuilder stbReturn250, int stringlen);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetJobDataDir(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetJobDir(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetJobINIFile(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetJobName(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetJobPath(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetJobSetupDir(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetJobTempDir(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetJobType();
        /// <summary>
        /// Tag32 line calls come in two shapes: recorder, page and line for version 4, and page and
        /// line for the Ex form used by version 5. This matches the RecPagLin fields GetValue
        /// passes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern double GetLineDayTotal(int Recorder, int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern double GetLineDayTotalEx(int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern double GetLineGrandTotal(int Recorder, int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern double GetLineGrandTotalEx(int page, int Line);
        /// <summary>
        /// GetValue passes the 1-based rec, pag and lin from Index_To_RecPagLin straight through,
        /// unlike the Line32 calls, which take a 0-based flat line index.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float GetLineReading(int Rec, int Pag, int Lin);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float GetLineReadingEx(int Pag, int Lin);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetLineState(int Recorder, int page, int Line, System.Text.StringBuilder stbReturn8, int statelen);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetLineStateEx(int page, int Line, System.Text.StringBuilder stbReturn8, int statelen);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetLineUnit(int Recorder, int page, int Line, System.Text.StringBuilder stbReturn8, int stringlen);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetLineUnitEx(int page, int Line, System.Text.StringBuilder stbReturn8, int stringlen);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetMasterINIFile(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetMaxTagCount();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetEvsaLixSubVersion(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetEvsaLixVersion(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetOperatingMode();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetStartupINIFile(System.Text.StringBuilder stbReturn250, int lngLength);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTag32SubVersion();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTag32Version();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagComboIndex(int hwnd, int TagType);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagComboIndexEx(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagCount();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern double GetTagDayTotal(int Tag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern double GetTagGrandTotal(int Tag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagListIndex(int hwnd, int TagType);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagListIndexEx(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagOutputReadState(int lngTag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagOutputReadStateEx(int lngTagIndex);
        /// <summary>
        /// GetValue reads a version-4 output by calling ReadTagOutputValue first and then this
        /// function, with the same 0-based output index Index - 2001.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float GetTagOutputReadValue(int lngTag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float GetTagOutputReadValueEx(int lngTagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagOutputWriteState(int lngTagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagOutputWriteStateEx(int lngTagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float GetTagOutputWriteValue(int lngTagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float GetTagOutputWriteValueEx(int lngTagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagParamEx(int lngTagIndex, int lngParam);
        /// <summary>
        /// Used for version-4 input tags and for every version-5 tag, always with the 0-based index
        /// Index - 1.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern float GetTagReading(int TagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagStringEx(int Tag, System.Text.StringBuilder stbReturn80, int stringlen);
        /// <summary>
        /// Both fill an 80-character buffer with one tag setting chosen by an eTagTextParam code.
        /// getTagText uses the plain form for version 4, and getTagTextEx uses the Ex form with the
        /// flat version-5 tag index.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagText(int TagIndex, int param, System.Text.StringBuilder stbReturn80);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetTagTextEx(int TagIndex, int param, System.Text.StringBuilder stbReturn80);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int GetUserMode();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int HideVersion5Window();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsLineInAlarm(int Recorder, int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsLineInAlarmEx(int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsLineInError(int Recorder, int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsLineInErrorEx(int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsLineOffline(int Recorder, int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsLineOfflineEx(int page, int Line);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsPagerEnabled();
        /// <summary>
        /// GetEnabled passes 0 for version-4 input tags and 1 for output tags as TagType. Only a
        /// return of exactly 1 counts as enabled.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsTagActive(int TagType, int TagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsTagActiveEx(int TagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsTagDataValid(int Tag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsTagInAlarm(int Tag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsTagInAlarmEx(int Tag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsTagInError(int Tag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsTagInErrorEx(int Tag);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsVersion5JobRunning();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int IsVersion5Running();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int ReadTagOutputValue(int lngTag, int lngFlags, int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int ReadTagOutputValueEx(int lngTagIndex, int Flags, int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int SetAccessoryAccess(int level, int state);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int SetTagDayTotal(int Tag, double dblValue);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int SetTagGrandTotal(int Tag, double dblValue);
        /// <summary>
        /// SetValue uses this for version-4 output tags and passes 0 for both the flags and hwnd
        /// arguments.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int SetTagOutputValue(int lngTag, float sngValue, int lngFlags, int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int SetTagOutputValueEx(int lngTagIndex, float sngDataValue, int Flags, int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int SetTagParamEx(int lngTagIndex, int lngParam, float sngValue);
        /// <summary>
        /// SetValue uses this only for version-4 input tags; version-5 writes to any positive index
        /// go through SetTagOutputValueEx instead.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int SetTagReading(int TagIndex, float sngValue);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int SetTagStringEx(int Tag, string tagstring);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int ShowVersion5Page(int lngPage);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern int ShowVersion5Window();

        #endregion

        #region "Tag32.dll - Litel"

        /// <summary>
        /// These entry points are declared with no return value, so a failure can only surface as
        /// an exception, which the wrappers here catch.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplayAboutDlg(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplayReadTagOutputValueDlg(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplayReadTagOutputValueDlgEx(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplaySetTagOutputValueDlg(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplaySetTagOutputValueDlgEx(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplayTag32About(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplayTagOutputStatusDlg(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplayTagOutputStatusDlgEx(int hwnd);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplayTagSettingsDlg(int hwnd, int lngTagType, int lngTagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void DisplayTagSettingsDlgEx(int hwnd, int lngTagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void GetTagAddress(int lngTagType, int lngTagIndex, InterfaceAddress lpTagAddress);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void GetTagAddressEx(int lngTagIndex, InterfaceAddress lpTagAddress);
        /// <summary>
        /// Tag32SetupFileName supplies a 128-character buffer for this call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void GetTagFileName(System.Text.StringBuilder stbReturn128);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void GetTagName(int TagType, int TagIndex, System.Text.StringBuilder stbReturn80);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void GetTagNameEx(int TagIndex, System.Text.StringBuilder stbReturn80);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void LoadTagCombo(int hwnd, int TagType, int TagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void LoadTagComboEx(int hwnd, int TagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void LoadTagList(int hwnd, int TagType, int TagIndex);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void LoadTagListEx(int hwnd, int TagIndex);
        /// <summary>
        /// RefreshData makes this call first, followed by ReloadRecorderSetup.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void ReadInputModule();
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void SetTagComboIndex(int hwnd, int TagType, int tagcursel);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void SetTagComboIndexEx(int hwnd, int tagcursel);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void SetTagListIndex(int hwnd, int TagType, int tagcursel);
        [System.Runtime.InteropServices.DllImport("tag32.dll")]
        private static extern void SetTagListIndexEx(int hwnd, int tagcursel);
        #endregion

        #region "Store.dll"

        //function definitions
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetBuildVersion(System.Text.StringBuilder stbReturn80);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetBuildDate(System.Text.StringBuilder stbReturn80);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileVersion(string strFile);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileRecordCount(string strFile);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileInfo(string strFile, StoreInfo lpStoreInfo);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileBatchVersion(string strFile);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileBatchUserName(string strFile, string strUserName);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileBatchCode(string strFile, string strBatchCode);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileBatchComment(string strFile, string strBatchComment);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFilePageName(string strFile, string strPageName);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileLineName(string strFile, int Line, System.Text.StringBuilder stbReturn40);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileLineUnits(string strFile, int Line, System.Text.StringBuilder stbReturn10);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileLineEnable(string strFile, int Line);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileLineType(string strFile, int Line);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileRecordInfo(string strFile, int recpos, StoreRecInfo lprecinfo);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern float GetStoreFileRecordData(string strFile, int recpos, int Line);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern float GetStoreFileRecordTime(string strFile, int recpos, System.Text.StringBuilder stbReturn10);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern float GetStoreFileRecordDate(string strFile, int recpos, System.Text.StringBuilder stbReturn16);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileTotalRecordCount(string strFile);
        [System.Runtime.InteropServices.DllImport("Store.dll")]
        private static extern int GetStoreFileTotalRecord(string strFile, int recpos, StoreTotalRecord lprecinfo);
        /// <summary>
        /// Start and end times are split into separate int fields in the order the native struct
        /// lays them out, so the field order must not change.
        /// </summary>
        public struct StoreInfo
        {
            public int Version;
            public int subversion;
            public int count;
            public int starthour;
            public int startminute;
            public int startsecond;
            public int startday;
            public int startmonth;
            public int startyear;
            public int endhour;
            public int endminute;
            public int endsecond;
            public int endday;
            public int endmonth;
            public int endyear;
        }
        /// <summary>
        /// StoreData is marshaled inline as exactly 10 floats because of SizeConst, so the struct's
        /// size matches a native record holding a 10-element array after the seven ints.
        /// </summary>
        public struct StoreRecInfo
        {
            public int ScanNumber;
            public int hour;
            public int minute;
            public int second;
            public int day;
            public int month;
            public int year;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 10)]
            public float[] StoreData;
        }
        /// <summary>
        /// Unlike StoreRecInfo, the time fields here start with seconds. daytotal and grandtotal
        /// are each 10 inline doubles, in that order.
        /// </summary>
        public struct StoreTotalRecord
        {
            public int second;
            public int minute;
            public int hour;
            public int day;
            public int month;
            public int year;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 10)]
            public double[] daytotal;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 10)]
            public double[] grandtotal;
        }

        #endregion

        #region "User32.dll"
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetFocus(int hwnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowRect(int hwnd, RECT lpRect);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetForegroundWindow();
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int FindWindowA(string strClassName, string strWindowName);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int InvalidateRect(int hwnd, RECT lpRect, int bErase);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int IsWindowVisible(int hwnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int LockWindowUpdate(int hwndLock);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int PostMessageA(int hwnd, int wMsg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int RegisterWindowMessageA(string strString);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetForegroundWindow(int hwnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowPos(int hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int ShowWindow(int hwnd, int nCmdShow);
        /// <summary>
        /// The fields follow the Win32 RECT order: Left, Top, Right, Bottom.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #endregion

        #endregion

        #region "Enumerations"

        /// <summary>
        /// Codes returned by GetOperatingMode; EvsalixOperatingMode turns each one into display
        /// text.
        /// </summary>
        public enum eJobOperatingMode : int
        {
            EndUser = 0,
            Agent = 1,
            Demo = 2
        }
        /// <summary>
        /// Codes returned by GetJobType for version 5; JobType maps each one to its own label.
        /// </summary>
        public enum eJobTypeMode : int
        {
            Lite16 = 0,
            Lite32 = 1,
            Recorder = 2,
            RecorderMimic = 3,
            Tag = 4
        }
        /// <summary>
        /// Codes returned by GetUserMode, mapped to text by EvsalixUserMode.
        /// </summary>
        public enum eJobUserMode : int
        {
            SingleJob = 0,
            TerminalServer = 1
        }
        public enum eScriptingSpecialFolder : int
        {
            Windows = 0,
            System = 1,
            Temp = 2
        }
        public enum eTagTextInputType : int
        {
            Analogue = 0,
            Digital = 1,
            NoScanAnalogue = 2,
            NoScanDigital = 3,
            CounterInput = 4,
            PsuedoDigital = 5,
            MathAnalogue = 6,
            MathDigital = 7
        }
        /// <summary>
        /// Codes for GetTagText and GetTagTextEx. The numbering jumps between groups (11 to 17, 40
        /// to 49, 71 to 100), so values must stay as listed. GetAddress uses SetupRealAddress.
        /// </summary>
        public enum eTagTextParam : int
        {
            SetupName = 1,
            SetupEnabled = 2,
            SetupType = 3,
            SetupStationType = 4,
            SetupScanMode = 5,
            SetupUnits = 6,
            SetupStationNumber = 7,
            SetupStationParam = 8,
            SetupTagAddress = 9,
            SetupTagDescription = 10,
            SetupRealAddress = 11,
            ScaleRange = 17,
            ScaleScale = 18,
            ScaleOffset = 19,
            ScaleCalibration = 20,
            ScaleSteps = 21,
            ScaleSoftwareOffset = 22,
            ScaleSqrRoot = 23,
            ScaleBCDPreScale = 24,
            ScaleInverted = 25,
            ScaleUserDefined = 26,
            ScaleFaultyText = 27,
            ScaleHealthyText = 28,
            AlarmEnabled = 33,
            AlarmFileLog = 34,
            AlarmOutputTag = 35,
            AlarmNotify = 36,
            AlarmPrint = 37,
            AlarmPrintWithinLimit = 38,
            AlarmScreenSwitch = 39,
            AlarmGroup = 40,
            Alarm1Type = 49,
            Alarm1SetPoint = 50,
            Alarm1Differential = 51,
            Alarm1Delay = 52,
            Alarm1Device = 53,
            Alarm1Mask = 54,
            Alarm1EventMsg = 55,
            Alarm2Type = 65,
            Alarm2SetPoint = 66,
            Alarm2Differential = 67,
            Alarm2Delay = 68,
            Alarm2Device = 69,
            Alarm2Mask = 70,
            Alarm2EventMsg = 71,
            OutputTagDescription = 100,
            OutputTagActive = 101,
            OutputTagOutputType = 102,
            OutputTagStationType = 103,
            OutputTagStationNumber = 104,
            OutputTagStationParam = 105,
            OutputTagRealAddress = 106,
            OutputTagOutputRange = 110,
            OutputTagScale = 111,
            OutputTagOffset = 112,
            OutputTagSteps = 113,
            OutputTagSoftwareOffset = 114,
            OutputTagBCDPrescale = 115
        }
        public enum eTagTextScanMode : int
        {
            Fast = 0,
            Medium = 1,
            Slow = 2,
            Off = 3,
            OutputOnly = 4
        }
        /// <summary>
        /// Version-4 tag type argument. GetName passes InputTag for indexes 1 to 1024 and OutputTag
        /// for indexes above 2000.
        /// </summary>
        public enum eV4TagType : int
        {
            InputTag = 0,
            OutputTag = 1
        }
        public enum sStoreFileVersion : int
        {
            V3Only = 768,
            V345Standard = 769,
            V345HiSpeed = 784,
            V34Comment = 789
        }

        #endregion

        #region "Index Utilities"

        /// <summary>
        /// Turns a text reference into the signed index every Get and Set member takes. The leading
        /// letter picks the form: T gives a positive tag number, R...P...L... a negative
        /// recorder/page/line code, and P...L... a negative page/line code. Any other text, a
        /// non-numeric part, a wrong part count or an exception gives 0, and every consumer here
        /// treats 0 as no point.
        /// </summary>
        public int IORef_To_Index(string strIORef)
        {
            int intRet = 0;
            try
            {
                // Brackets are optional, so "T12" and "[T12]" give the same result. The prefix
                // checks are case-sensitive, so "t12" gives 0.
                strIORef = strIORef.Replace("[", "");
                strIORef = strIORef.Replace("]", "");
                if (strIORef.StartsWith("T"))
                {
                    strIORef = strIORef.Remove(0, 1);
                    if(Information.IsNumeric(strIORef))
                        intRet = (int)float.Parse(strIORef);
                }
                else if (strIORef.StartsWith("R"))
                {
                    // R form example: "[R2P3L4]" becomes "2;3;4", then (2-1)*100 + (3-1)*10 + 4 =
                    // 124, returned as -124. Each recorder spans 100 codes and each page 10.
                    strIORef = strIORef.Remove(0, 1);
                    strIORef = strIORef.Replace("P", ";");
                    strIORef = strIORef.Replace("L", ";");
                    string[] strTemp = strIORef.Split(';');
                    // A reference without exactly three parts, such as "[R2P3]", skips this block
                    // and returns 0.
                    if (strTemp.Length == 3)
                    {
                        if (Information.IsNumeric(strTemp[0]) && Information.IsNumeric(strTemp[1]) && Information.IsNumeric(strTemp[2]))
                        {
                            intRet = ((int)float.Parse(strTemp[0]) - 1) * 100;
                            intRet += ((int)float.Parse(strTemp[1]) - 1) * 10;
                            intRet += (int)float.Parse(strTemp[2]);
                        }
                        // Negation runs whenever there are three parts, even if one is not
                        // numeric; intRet is then still 0, so the result is 0.
                        intRet = -intRet;
                    }
                }
                else if (strIORef.StartsWith("P"))
                {
                    // P form example: "[P3L4]" becomes "3;4", giving (3-1)*10 + 4 = 24 and so -24.
                    // There is no recorder term, which matches version-5 decoding with rec fixed
                    // at 1.
                    strIORef = strIORef.Remove(0, 1);
                    strIORef = strIORef.Replace("L", ";");
                    string[] strTemp = strIORef.Split(';');
                    if (strTemp.Length == 2)
                    {
                        if (Information.IsNumeric(strTemp[0]) && Information.IsNumeric(strTemp[1]))
                        {
                            intRet = ((int)float.Parse(strTemp[0]) - 1) * 10;
                            intRet += (int)float.Parse(strTemp[1]);
                        }
                        intRet = -intRet;
                    }
                }
            }
            catch
            {
            }
            return intRet;
        }
        public string Index_To_IORef(int Index)
        {
            string strRet = "";
            if (Index > 0)
                strRet = "[T" + Index + "]";
            else if (Index < 0)
            {
                Evsalix.RecPagLin objRecPagLin = Index_To_RecPagLin(Index);
                if (mbolV5)
                    strRet = "[P" + objRecPagLin.pag + "L" + objRecPagLin.lin + "]";
                else if (mbolV4)
                    strRet = "[R" + objRecPagLin.rec + "P" + objRecPagLin.pag + "L" + objRecPagLin.lin + "]";
            }
            return strRet;
        }
        /// <summary>
        /// Holds the 1-based recorder, page and line decoded from a negative index; all three are
        /// zero when the index is not negative.
        /// </summary>
        public struct RecPagLin
        {
            public int rec;
            public int pag;
            public int lin;
        }
        /// <summary>
        /// Takes the negative index as given and flips its sign before decoding. For version 4 the
        /// recorder is the hundreds part plus one; for version 5 it is fixed at 1, so subtracting
        /// (rec - 1) * 100 removes nothing. Version-4 example: 124 gives rec 124/100 + 1 = 2, pag
        /// (124 - 100)/10 + 1 = 3, lin 124 - 100 - 20 = 4.
        /// </summary>
        private Evsalix.RecPagLin Index_To_RecPagLin(int Index)
        {
            Evsalix.RecPagLin objRecPagLin;
            objRecPagLin.rec = 0;
            objRecPagLin.pag = 0;
            objRecPagLin.lin = 0;
            Index = -Index;
            // A zero or positive input becomes zero or negative after the flip, so all three
            // fields stay 0.
            if (Index > 0)
            {
                if(mbolV4)
                        objRecPagLin.rec = (Index / 100) + 1;
                    else if(mbolV5)
                        objRecPagLin.rec = 1;

                objRecPagLin.pag = ((Index - ((objRecPagLin.rec - 1) * 100)) / 10) + 1;
                objRecPagLin.lin = Index - ((objRecPagLin.rec - 1) * 100) - ((objRecPagLin.pag - 1) * 10);
            }
            return objRecPagLin;
        }

        #endregion

        #region "Evsalix Utilities"

        /// <summary>
        /// Converts the 1-based tag number to the 0-based index the library expects and returns the
        /// text left in the 80-character buffer. A thrown call and a call that writes nothing both
        /// give an empty string, so callers cannot tell them apart.
        /// </summary>
        private string getTagText(int Index, int intParam)
        {
            string strRet = "";
            System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(80);
            try
            {
                GetTagText(Index - 1, intParam, strBuffer);
                strRet = strBuffer.ToString();
            }
            catch
            {
            }
            return strRet;
        }
        /// <summary>
        /// Same as getTagText, but through the Ex entry point, which takes the flat version-5 tag
        /// index.
        /// </summary>
        private string getTagTextEx(int Index, int intParam)
        {
            string strRet = "";
            System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(80);
            try
            {
                GetTagTextEx(Index - 1, intParam, strBuffer);
                strRet = strBuffer.ToString();
            }
            catch
            {
            }
            return strRet;
        }
        private string getLineText(int Index, int intParam)
        {
            string strRet = "";
            System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(80);
            try
            {
                GetLineText(Index - 1, intParam, strBuffer);
                strRet = strBuffer.ToString();
            }
            catch
            {
            }
            return strRet;
        }

        #region "Tag32.dll - Litel"
        /// <summary>
        /// The owner of the dialog is whatever window is in the foreground at call time, which may
        /// belong to another application. No version check is made first, and any exception is
        /// swallowed.
        /// </summary>
        public void Tag32_DisplayAboutDialog()
        {
            try
            {
                DisplayAboutDlg(GetForegroundWindow());
            }
            catch
            {
            }
        }
        #endregion
        
        /// <summary>
        /// Searches for a top-level window by class name only. The version-5 class is searched
        /// whenever V4 is false, including when neither flag is set. FindWindowA returns 0 when no
        /// window matches, so the result is true only when a handle is found.
        /// </summary>
        public bool EvsalixRunning
        {
            get
            {
                int intRet = 0;
                if (mbolV4)
                    intRet = FindWindowA("LoaderWClass", null);
                else 
                    intRet = FindWindowA("EvsaLixV5", null);
                return intRet > 0;
            }
        }
        /// <summary>
        /// Asks the application to close without waiting for it. The "APPCLOSE" message number is
        /// registered by name, so it matches any process that registers the same string, and it is
        /// posted to the tray window class. If that window is absent nothing is sent, and the flags
        /// play no part.
        /// </summary>
        public void EvsalixClose()
        {
            int intTrayhwnd = 0;
            int intCloseMsg = 0;

            intTrayhwnd = FindWindowA("Tray32WndClass", null);
            intCloseMsg = RegisterWindowMessageA("APPCLOSE");
            if (intTrayhwnd > 0)
                PostMessageA(intTrayhwnd, intCloseMsg, 0, 0);
        }
        /// <summary>
        /// Re-reads win.ini on every access through the version-specific getter instead of
        /// returning the folder cached at startup. The result is therefore the raw, not
        /// lower-cased, entry, and it is empty when neither flag is set.
        /// </summary>
        public string EvsalixFolder
        {
            get
            {
                string strRet = "";
                if (mbolV4)
                    strRet = EvsalixV4Folder;
                else if (mbolV5)
                    strRet = EvsalixV5Folder;
                return strRet;
            }
        }
        /// <summary>
        /// These two folder getters read win.ini directly and ignore the version flags, unlike
        /// EvsalixFolder. They return whatever the key holds, even when that folder does not
        /// exist.
        /// </summary>
        public string EvsalixV4Folder
        {
            get
            {
                string strRet = "";
                IniFile.INI objINI = new IniFile.INI();
                // The file name is given without a folder here, unlike EvsalixStartup, which
                // prefixes the Windows folder; resolving the bare name is left to the INI helper.
                objINI.FileName = "win.ini";
                objINI.AppName = "inscan";
                objINI.KeyName = "directory";
                strRet = objINI.Value;
                objINI = null;
                return strRet;
            }
        }
        public string EvsalixV5Folder
        {
            get
            {
                string strRet = "";
                IniFile.INI objINI = new IniFile.INI();
                objINI.FileName = "win.ini";
                objINI.AppName = "mscanv5";
                objINI.KeyName = "directory";
                strRet = objINI.Value;
                objINI = null;
                return strRet;
            }
        }
        /// <summary>
        /// Defaults to true when nothing is found running. When running, version 4 checks the same
        /// window class EvsalixRunning found, while version 5 checks a different class. If that
        /// window is absent, or neither flag is set, the handle stays 0 and the result comes from
        /// IsWindowVisible(0).
        /// </summary>
        public bool EvsalixAppsVisible
        {
            get
            {
                bool bolRet = true;
                int intHwnd = 0;

                if (EvsalixRunning)
                {
                    if(mbolV4)
                        intHwnd = FindWindowA("LoaderWClass", null);
                    else if(mbolV5)
                        intHwnd = FindWindowA("Intech32printserver", null);

                    bolRet = IsWindowVisible(intHwnd) > 0;
                }

                return bolRet;
            }
        }
        /// <summary>
        /// For version 4 the master INI is win.ini in the Windows folder. For version 5 the library
        /// writes the path into a buffer capped at 250 characters, and a failed call leaves it
        /// empty. With neither flag set the result is an empty string.
        /// </summary>
        public string EvsalixMasterIniFile
        {
            get
            {
                string strRet = "";

                if (mbolV4)
                {
                    AppUtilities.App objApp = new AppUtilities.App();
                    strRet = objApp.WinDir() + "\\win.ini";
                    objApp = null;
                }
                else if (mbolV5)
                {
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(250, 250);
                    try
                    {
                        GetMasterINIFile(strBuffer, 250);
                    }
                    catch
                    {
                    }
                    strRet = strBuffer.ToString();
                }

                return strRet;

            }
        }
        /// <summary>
        /// Builds the path from the raw win.ini folder of the active version, not from the
        /// lower-cased startup folder, and does not check that the file exists.
        /// </summary>
        public string EvsalixStartupIniFile
        {
            get
            {
                string strRet = "";

                if (mbolV4)
                    strRet = EvsalixV4Folder + "\\Startup.ini";
                else if (mbolV5)
                    strRet = EvsalixV5Folder + "\\Startup.ini";

                return strRet;

            }
        }
        /// <summary>
        /// Version 4 gets a fixed label without asking the library. For version 5, an exception
        /// sets the code to -1, which, like any value outside 0 to 2, matches no branch and gives
        /// an empty string.
        /// </summary>
        public string EvsalixOperatingMode
        {
            get
            {
                string strRet = "";
                int lngOperatingMode = 0;

                if (mbolV4)
                    strRet = "V4 Operating Mode";
                else if (mbolV5)
                {
                    try
                    {
                        lngOperatingMode = GetOperatingMode();
                    }
                    catch
                    {
                        lngOperatingMode = -1;
                    }
                    if (lngOperatingMode == (int)eJobOperatingMode.EndUser)
                        strRet = "End User Mode";
                    else if (lngOperatingMode == (int)eJobOperatingMode.Agent)
                        strRet = "Agent Mode";
                    else if (lngOperatingMode == (int)eJobOperatingMode.Demo)
                        strRet = "Demo Mode";
                }

                return strRet;

            }
        }
        
        /// <summary>
        /// Uses the same pattern as EvsalixOperatingMode. A failure (-1) or an unknown value
        /// gives an empty string.
        /// </summary>
        public string EvsalixUserMode
        {
            get
            {
                string strRet = "";
                int lngUserMode = 0;

                if (mbolV4)
                    strRet = "V4 User Mode";
                else if (mbolV5)
                {
                    try
                    {
                        lngUserMode = GetUserMode();
                    }
                    catch
                    {
                        lngUserMode = -1;
                    }

                    if (lngUserMode == (int)eJobUserMode.SingleJob)
                        strRet = "Single Job Mode";
                    else if (lngUserMode == (int)eJobUserMode.TerminalServer)
                        strRet = "Terminal Server Mode";
                    
                }

                return strRet;

            }
        }
        /// <summary>
        /// Version 4 reads key name1 of the inscan section in win.ini; version 5 asks the library
        /// through a 250-character buffer. Either path returns empty when nothing is found.
        /// </summary>
        public string JobName
        {
            get
            {
                string strRet = "";
                if (mbolV4)
                {
                    IniFile.INI objINI = new IniFile.INI();
                    objINI.FileName = "win.ini";
                    objINI.AppName = "inscan";
                    objINI.KeyName = "name1";
                    strRet = objINI.Value;
                    objINI = null;
                }
                else if (mbolV5)
                {
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(250, 250);
                    try
                    {
                        GetJobName(strBuffer, 250);
                    }
                    catch
                    {
                    }
                    strRet = strBuffer.ToString();
                }

                return strRet;
            }
        }
        /// <summary>
        /// Version 4 returns the lower-cased folder cached at startup and never re-reads win.ini;
        /// version 5 asks GetJobDir on each access.
        /// </summary>
        public string JobFolder
        {
            get
            {
                string strRet = "";
                if (mbolV4)
                    strRet = mstrEvsalixDir;
                else if (mbolV5)
                {
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(250, 250);
                    try
                    {
                        GetJobDir(strBuffer, 250);
                    }
                    catch
                    {
                    }
                    strRet = strBuffer.ToString();
                }
            return strRet;
            }
        }
        /// <summary>
        /// For version 5, an empty answer from GetJobPath, including one left by a failed call,
        /// falls back to the raw mscanv5 folder from win.ini.
        /// </summary>
        public string JobsRootFolder
        {
            get
            {
                string strRet = "";
                if (mbolV4)
                    strRet = EvsalixV5Folder;
                else if (mbolV5)
                {
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(250, 250);
                    try
                    {
                        GetJobPath(strBuffer, 250);
                    }
                    catch
                    {
                    }
                    strRet = strBuffer.ToString();
                    if (strRet.Equals(""))
                        strRet = EvsalixV5Folder;
                }
                return strRet;
            }
        }
        /// <summary>
        /// Version 4 takes the storedirectory key of the inscan section; version 5 asks
        /// GetJobDataDir. The folder is neither checked nor created, unlike in JobTempFolder.
        /// </summary>
        public string JobDataFolder
        {
            get
            {
                string strRet = "";

                if (mbolV4)
                {
                    IniFile.INI objINI = new IniFile.INI();
                    objINI.FileName = "win.ini";
                    objINI.AppName = "inscan";
                    objINI.KeyName = "storedirectory";
                    strRet = objINI.Value;
                    objINI = null;
                }
                else if (mbolV5)
                {
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(250, 250);
                    try
                    {
                        GetJobDataDir(strBuffer, 250);
                    }
                    catch
                    {
                    }
                    strRet = strBuffer.ToString();
                }
                return strRet;

            }
        }
        /// <summary>
        /// For version 4 the setup folder is the install folder itself, read fresh from win.ini.
        /// </summary>
        public string JobSetupFolder
        {
            get
            {
                string strRet = "";
                if (mbolV4)
                    strRet = EvsalixV4Folder;
                else if (mbolV5)
                {
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(250, 250);
                    try
                    {
                        GetJobSetupDir(strBuffer, 250);
                    }
                    catch
                    {
                    }
                    strRet = strBuffer.ToString();
                }
                return strRet;
            }
        }
        /// <summary>
        /// This is the only folder getter with a fallback for no install, in which case it uses the
        /// application's own path. It also creates the folder when it is missing; an empty result
        /// from the V5 call is returned as it is.
        /// </summary>
        public string JobTempFolder
        {
            get
            {
                string strRet = "";
                if (mbolV4)
                    strRet = EvsalixV4Folder + "\\Temp";
                else if (mbolV5)
                {
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(250, 250);
                    try
                    {
                        GetJobTempDir(strBuffer, 250);
                    }
                    catch
                    {
                    }
                    strRet = strBuffer.ToString();
                }
                else
                {
                        AppUtilities.App objApp = new AppUtilities.App();
                        strRet = objApp.AppPath();
                        objApp = null;
                }
                // Creation is attempted only for a non-empty path. An exception from
                // CreateDirectory, for example on an invalid path, is not caught here and reaches
                // the caller.
                if (strRet != "" && !Directory.Exists(strRet))
                    Directory.CreateDirectory(strRet);

                return strRet;
            }
        }
        /// <summary>
        /// Same two-way choice as EvsalixMasterIniFile, but version 5 asks GetJobINIFile for the
        /// job's own INI file instead of the master one.
        /// </summary>
        public string JobWinIniFile
        {
            get
            {
                string strRet = "";
                if (mbolV4)
                {
                    AppUtilities.App objApp = new AppUtilities.App();
                    strRet = objApp.WinDir() + "\\win.ini";
                    objApp = null;
                }
                else if (mbolV5)
                {
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(250, 250);
                    try
                    {
                        GetJobINIFile(strBuffer, 250);
                    }
                    catch
                    {
                    }
                    strRet = strBuffer.ToString();
                }

                return strRet;

            }
        }
        /// <summary>
        /// Version 4 reads two keys from the Setup.Manager section. A v4lite value of "1" or "2"
        /// names a Lite edition; otherwise v4mode decides, where "1" means V4 and anything else,
        /// including a missing key, means V3, so version 4 never returns empty. Version 5 maps the
        /// five eJobTypeMode codes; -1 from a failed call, or any other code, gives empty.
        /// </summary>
        public string JobType
        {
            get
            {
                string strRet = "";
                int lngJobType = 0;

                if (mbolV4)
                {
                    IniFile.INI objINI = new IniFile.INI();
                    objINI.FileName = "win.ini";
                    objINI.AppName = "Setup.Manager";
                    objINI.KeyName = "v4lite";
                    strRet = objINI.Value;
                    if (strRet.Equals("1"))
                        strRet = "V4 Lite16";
                    else if (strRet.Equals("2"))
                        strRet = "V4 Lite32";
                    else
                        strRet = "";

                    if (strRet.Equals(""))
                    {
                        objINI.KeyName = "v4mode";
                        strRet = objINI.Value;
                        if (strRet.Equals("1"))
                            strRet = "V4";
                        else
                            strRet = "V3";
                    }

                    objINI = null;

                }
                else if (mbolV5)
                {
                    try
                    {
                        lngJobType = GetJobType();
                    }
                    catch
                    {
                        lngJobType = -1;
                    }


                    if (lngJobType == (int)eJobTypeMode.Lite16)
                        strRet = "Lite 16";
                    else if (lngJobType == (int)eJobTypeMode.Lite32)
                        strRet = "Lite 32";
                    else if (lngJobType == (int)eJobTypeMode.Recorder)
                        strRet = "Recorder Only";
                    else if (lngJobType == (int)eJobTypeMode.RecorderMimic)
                        strRet = "Recorder and Mimic";
                    else if (lngJobType == (int)eJobTypeMode.Tag)
                        strRet = "Tag";


                }


                return strRet;
            }
        }
        /// <summary>
        /// Reads from Startup.ini in the folder chosen by EvsalixStartupIniFile. With no version
        /// flag set, that path is empty, and the result depends on how the INI helper handles an
        /// empty file name.
        /// </summary>
        public string InstallName
        {
            get
            {
                IniFile.INI objINI = new IniFile.INI();
                objINI.FileName = EvsalixStartupIniFile;
                objINI.AppName = "setup";
                objINI.KeyName = "installname";
                string strRet = objINI.Value;
                return strRet;
            }
        }
        /// <summary>
        /// Same lookup as InstallName, reading the installcomment key of the setup section instead.
        /// </summary>
        public string InstallComment
        {
            get
            {

                IniFile.INI objINI = new IniFile.INI();
                objINI.FileName = EvsalixStartupIniFile;
                objINI.AppName = "setup";
                objINI.KeyName = "installcomment";
                string strRet = objINI.Value;
                return strRet;
            }
        }
        /// <summary>
        /// Calls into Tag32 without checking the version flags. If the call throws, the
        /// 128-character buffer is still empty and an empty string is returned.
        /// </summary>
        public string Tag32SetupFileName
        {
            get
            {
                string strRet = "";
                System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(128, 128);
                try
                {
                    GetTagFileName(strBuffer);
                }
                catch
                {
                }
                strRet = strBuffer.ToString();
                return strRet;
            }
        }
        /// <summary>
        /// Both calls share one try, so if ReadInputModule throws, ReloadRecorderSetup is skipped
        /// for that refresh. The method is public, so callers can repeat the step the constructor
        /// ends with.
        /// </summary>
        public void RefreshData()
        {
            if (mbolV4 || mbolV5)
            {
                try { ReadInputModule(); ReloadRecorderSetup(); }
                catch { }
            }
        }


        /// <summary>
        /// Unlike most native calls here, this one is not wrapped in a try, so an exception from
        /// lm.dll reaches the caller. Any state other than V4, including neither flag, asks for the
        /// version-5 feature.
        /// </summary>
        public string LicenceModules()
        {
            System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(100, 100);
            if(mbolV4)
                LM_GetFeatureModuleString("mscanv4", "4.0", strBuffer);
            else
                LM_GetFeatureModuleString("mscanv5", "5.0", strBuffer);

            return strBuffer.ToString();
        }
        /// <summary>
        /// Returns 0 unless a version flag is set and strModule is non-empty. Both feature names
        /// are tried in turn, and a later match overwrites an earlier one. A module name longer
        /// than one character only tests for presence and yields 1; a single letter is treated as
        /// the prefix of comma-separated entries whose remainder is the quantity.
        /// </summary>
        public int LicenceQty(string strModule)
        {
            int intRet = 0;
            int intResult = 0;
            string[] strLicenceString = { "mscanv4", "mscanV5" };
            string[] strVersion = { "4.0", "5.0" };
            
            if (mbolV4 || mbolV5)
                if (!string.IsNullOrEmpty(strModule))
                {
                    int i = -1;
                    System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(100, 100);
                    string strModules = "";


                    for (i = 0; i < strLicenceString.Length; i += 1)
                    {
                        strModules = "";
                        // Each pass starts from an empty buffer, so the second feature's module
                        // string is not read together with the first one.
                        if (strBuffer.Length > 0)
                            strBuffer = strBuffer.Remove(0, strBuffer.Length);
                        try
                        {
                            intResult = LM_IsFeatureInstalled(strLicenceString[i], strVersion[i]);
                        }
                        catch
                        {
                        }
                        if (intResult > 0)
                        {
                            try
                            {
                                intResult = LM_GetFeatureModuleString(strLicenceString[i], strVersion[i], strBuffer);
                            }
                            catch
                            {
                            }

                            if (intResult > 0)
                            {
                                strModules = strBuffer.ToString();

                                if (strModules.Length > 0)
                                {
                                    // Multi-character example: with strModule "AB" and a module
                                    // string containing "AB" anywhere, the result is 1, with no
                                    // quantity parsed.
                                    if (strModule.Length > 1)
                                    {
                                        if (strModules.IndexOf(strModule, 0) > -1)
                                            intRet = 1;
                                    }
                                    else
                                    {
                                        // Single-letter example: the module string "A5, B12" with
                                        // strModule "B" splits and trims to "A5" and "B12". "B12"
                                        // starts with B, so its remainder 12 is parsed and
                                        // returned. An entry whose remainder is not an integer is
                                        // skipped and leaves intRet unchanged.
                                        string[] strSplitArr = strModules.Split(',');
                                        if (strSplitArr.Length > 0)
                                        {

                                            for (int j = 0; j < strSplitArr.Length; j += 1)
                                            {
                                                strSplitArr[j] = strSplitArr[j].Trim();
                                                if (strSplitArr[j].StartsWith(strModule) && strSplitArr[j].Length > 1)
                                                {
                                                    try { intRet = int.Parse(strSplitArr[j].Substring(1, strSplitArr[j].Length - 1)); }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            return intRet;
        }
        /// <summary>
        /// Positive indexes return the tag's real-address setting through the version's tag-text
        /// call. Negative indexes first read the line's type text. Math lines return "Math;"
        /// followed by their four inputs joined with semicolons, tag-fed lines return the tag
        /// reference in brackets, and other lines return the library's address text. Index 0, or
        /// neither flag, gives empty.
        /// </summary>
        public string GetAddress(int Index)
        {
            string strRet = "";

            if (Index > 0)
            {
                if (mbolV4)
                    strRet = getTagText(Index, (int)eTagTextParam.SetupRealAddress);
                else if (mbolV5)
                    strRet = getTagTextEx(Index, (int)eTagTextParam.SetupRealAddress);
            }
            else if (Index < 0)
            {
                // The sign is dropped once here, so getLineText and GetLineAddressSZ below both
                // receive the positive line code.
                Index = -Index;
                if (mbolV4 || mbolV5)
                {
                    strRet = getLineText(Index, (int)eLineTextParam.LineType);
                    if (strRet.Equals("Math"))
                        strRet = "Math;" + getLineText(Index, (int)eLineTextParam.MathInputA) + ";" + getLineText(Index, (int)eLineTextParam.MathInputB) + ";" + getLineText(Index, (int)eLineTextParam.MathInputC) + ";" + getLineText(Index, (int)eLineTextParam.MathInputD);
                    else if (strRet.Equals("Tag Analogue") || strRet.Equals("Tag Digital"))
                        strRet = "[" + getLineText(Index, (int)eLineTextParam.Tag).Replace("ag ", "") + "]";
                    else
                    {
                        try
                        {
                            System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(40);
                            GetLineAddressSZ(Index - 1, strBuffer);
                            strRet = strBuffer.ToString();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return strRet;
        }
        /// <summary>
        /// Every string overload routes through IORef_To_Index, so an unparseable reference becomes
        /// index 0 and gets the empty or default result.
        /// </summary>
        public string GetAddress(string strIORef)
        {
            return GetAddress(IORef_To_Index(strIORef));
        }
        /// <summary>
        /// Version 4 splits positive indexes into inputs 1 to 1024 (0-based Index - 1) and outputs
        /// above 2000 (0-based Index - 2001). Indexes 1025 to 2000 match no version-4 branch and
        /// give false. Lines use IsLineActive at Index - 1 with no flag check, and an exception
        /// gives false.
        /// </summary>
        public bool GetEnabled(int Index)
        {
            int intRet = 0;
            try
            {
                if (Index > 0)
                {
                    if (mbolV4 && Index < 1025)
                        intRet = IsTagActive(0, Index - 1);
                    else if (mbolV4 && Index > 2000)
                        intRet = IsTagActive(1, Index - 2001);
                    else if (mbolV5)
                        intRet = IsTagActiveEx(Index - 1);
                }
                else if (Index < 0)
                {
                    Index = -Index;
                    intRet = IsLineActive(Index - 1);
                }
            }
            catch
            {
            }
            return intRet.Equals(1);
        }
        public bool GetEnabled(string strIORef)
        {
            return GetEnabled(IORef_To_Index(strIORef));
        }
        /// <summary>
        /// Tags use an 80-character buffer and lines a 40-character one, matching their native
        /// calls. The version-4 ranges are the same as in GetEnabled, so index 2001 maps to output
        /// 0. Line labels are read with no flag check, and an exception gives empty.
        /// </summary>
        public string GetName(int Index)
        {
            string strRet = "";
            System.Text.StringBuilder strBuffer = new System.Text.StringBuilder(80, 80);
            System.Text.StringBuilder strBufferLabel = new System.Text.StringBuilder(40, 40);
            try
            {
                if (Index > 0)
                {
                    if (mbolV4 && Index < 1025)
                    {
                        GetTagName((int)eV4TagType.InputTag, Index - 1, strBuffer);
                        strRet = strBuffer.ToString();
                    }
                    else if (mbolV4 && Index > 2000)
                    {
                        GetTagName((int)eV4TagType.OutputTag, Index - 2001, strBuffer);
                        strRet = strBuffer.ToString();
                    }
                    else if (mbolV5)
                    {
                        GetTagNameEx(Index - 1, strBuffer);
                        strRet = strBuffer.ToString();
                    }
                }
                else if (Index < 0)
                {
                    Index = -Index;
                    GetLineLabel(Index - 1, strBufferLabel);
                    strRet = strBufferLabel.ToString();
                }
            }
            catch
            {
            }
            return strRet;
        }
        public string GetName(string strIORef)
        {
            return GetName(IORef_To_Index(strIORef));
        }
        public float GetValue(int Index)
        {
            float sngRet = 0;

            try
            {
                if (Index > 0)
                {
                    if (mbolV4 && Index < 1025)
                        sngRet = GetTagReading(Index - 1);
                    else if (mbolV4 && Index > 2000)
                    {

                        ReadTagOutputValue(Index - 2001, 0, 0);
                        sngRet = GetTagOutputReadValue(Index - 2001);
                    }
                    else if (mbolV5)
                        sngRet = GetTagReading(Index - 1);
                }
                else if (Index < 0)
                {
                    // Index_To_RecPagLin does its own sign flip, so the negative index is passed
                    // in unchanged.
                    Evsalix.RecPagLin objRecPagLin = Index_To_RecPagLin(Index);
                    if (mbolV4)
                        sngRet = GetLineReading(objRecPagLin.rec, objRecPagLin.pag, objRecPagLin.lin);
                    else if (mbolV5)
                        sngRet = GetLineReadingEx(objRecPagLin.pag, objRecPagLin.lin);
                }
            }
            catch
            {
            }

            return sngRet;
        }
        public float GetValue(string strIORef)
        {
            return GetValue(IORef_To_Index(strIORef));
        }
        /// <summary>
        /// Uses the same index ranges as GetValue: version-4 inputs go to SetTagReading, version-4
        /// outputs to SetTagOutputValue, and every version-5 tag to SetTagOutputValueEx. Lines are
        /// written through SetLineParamData at the 0-based flat line index, not by recorder, page
        /// and line. Exceptions are swallowed and nothing is returned, so a failed write is silent.
        /// </summary>
        public void SetValue(int Index, float Value)
        {
            try
            {
                if (Index > 0)
                {
                    if (mbolV4 && Index < 1025)
                        SetTagReading(Index - 1, Value);
                    else if (mbolV4 && Index > 2000)
                        SetTagOutputValue(Index - 2001, Value, 0, 0);
                    else if (mbolV5)
                        SetTagOutputValueEx(Index - 1, Value, 0, 0);
                }
                else if (Index < 0)
                {
                    Index = -Index;
                    if (mbolV4 || mbolV5)
                        SetLineParamData(Index - 1, (int)eLineDataParam.LineData_Data, Value);
                }
            }
            catch
            {
            }
        }
        public void SetValue(string strIORef, float Value)
        {
            SetValue(IORef_To_Index(strIORef), Value);
        }
        /// <summary>
        /// Opens only files that exist, using the "open" verb, the file's own folder as working
        /// directory, and show command 9, the Win32 SW_RESTORE value. The return code is ignored
        /// and exceptions are swallowed, so the caller cannot tell whether anything started.
        /// </summary>
        public void MyShellExecute(string strFile)
        {
            try
            {
                if (File.Exists(strFile))
                {
                    FileInfo objFileInfo = new FileInfo(strFile);
                    ShellExecuteA(0, "open", strFile, null, objFileInfo.DirectoryName, 9);
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
