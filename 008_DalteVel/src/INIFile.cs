/*
 * Reads and writes key/value pairs in one INI file through the Windows private-profile functions.
 * The path given to the constructor, or set later through FilePath, is used by every later call.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DalteVel
{
    class INIFile
    {
        private string filePath;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Windows looks up a path without a folder part in the Windows directory, not the working
        /// directory, so pass a full path to use any other folder.
        /// </summary>
        public INIFile(string filePath)
        {
            this.filePath = filePath;
        }

        public void Write(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, this.filePath);
        }

        /// <summary>
        /// Returns "" when the section, key or file is missing, because "" is passed as the
        /// default. A longer value is cut to 254 characters, because the 255-character buffer also
        /// holds the terminator.
        /// </summary>
        public string Read(string section, string key)
        {
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString(section, key, "", temp, 255, this.filePath);
            return temp.ToString();

        }

        public string FilePath
        {
            get
            {
                return (this.filePath);
            }
            set
            {
                this.filePath = value;
            }
        }
    }
}
