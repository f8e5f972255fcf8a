/*
 * Reads and writes one key in one section of an INI-style profile file through the ANSI Win32
 * profile functions. AppName selects the section, KeyName the key and FileName the file. Value
 * goes to the file on every get and set.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace IniFile
{
	public class INI
	{

		[DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA", SetLastError = true)]
		public static extern int GetPrivateProfileStringA(string strAppName, string strKeyName, string strDefault, System.Text.StringBuilder stbReturnedString, int nSize, string strFileName);

		[DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA", SetLastError = true)]
		public static extern int WritePrivateProfileStringA(string strAppName, string strKeyName, string strValue, string strFileName);


		/// <summary>
		/// Without a path, Windows looks for the file in the Windows directory.
		/// </summary>
		private string mstrFileName = "win.ini";
		private string mstrAppName = "MyAppName";
		private string mstrKeyName = "MyKeyName";
		private Int32 mintMaxSize = 256;


		internal string FileName
		{
		        get { return mstrFileName; }
		        set { mstrFileName = value; }
		}

		public string AppName
		{
		        get { return mstrAppName; }
		        set { mstrAppName = value; }
		}

		public String KeyName
		{
		        get { return mstrKeyName; }
		        set { mstrKeyName = value; }
		}

		public string Value
		{
			get
			{

				// Values longer than the buffer are cut short. At the default of 256 characters,
				// at most 255 come back, because the size includes the terminating null.
				StringBuilder stbReturnedString = new StringBuilder(mintMaxSize, mintMaxSize);
				string strResult = "";

				try
				{
					// A missing section or key returns the "" default.
					GetPrivateProfileStringA(mstrAppName, mstrKeyName, "", stbReturnedString, mintMaxSize, mstrFileName);
					strResult =  stbReturnedString.ToString();
				}

				catch
				{
					strResult = "";
				}

				return strResult;

			}
				

			set
			{
				try
					{
					// A null value deletes the key from the section.
					WritePrivateProfileStringA(mstrAppName, mstrKeyName, value, mstrFileName);
					}

				catch { }

			}

		}

		/// <summary>
		/// Values below 1 make the Value getter throw while building its buffer, before its try
		/// block.
		/// </summary>
		public int LengthMaxValue
		{
		        get { return mintMaxSize; }
		        set { mintMaxSize = value; }
		}
	}

}
