using System.Runtime.InteropServices;
using System.Text;

namespace EnvoyWatch
{
    /// <summary>
    /// Create a New INI file to store or load data
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Full path to the file. Without a directory, the Win32 profile functions look in the
        /// Windows directory.
        /// </summary>
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
        string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
        string key, string def, StringBuilder retVal,
        int size, string filePath);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        public string IniReadValue(string Section, string Key, string DefaultValue)
        {
            // The buffer holds 255 characters including the terminator, so longer values come back
            // cut to 254.
            StringBuilder temp = new StringBuilder(255);
            // A missing key or section returns DefaultValue.
            GetPrivateProfileString(Section, Key, DefaultValue, temp, 255, this.path);
            return temp.ToString();

        }
    }
}
