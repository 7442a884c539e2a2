/*
 * Reads string values from a Windows INI file through the kernel32 GetPrivateProfileString call.
 * The constructor resolves and checks the file path once, and each read queries the file again.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Bravevex.Endoscopy.ImageCaptureService
{
    class IniFile
    {
        private readonly string _path;

        [DllImport("kernel32", CharSet=CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string Section,
            string Key,
            string Default,
            StringBuilder RetVal,
            int Size,
            string FilePath);

        /// <summary>
        /// Relative paths resolve against the application base directory rather than the working
        /// directory, so a bare file name means the file beside the executable. A missing file
        /// fails here, not on the first read.
        /// </summary>
        public IniFile(string iniPath)
        {
            if (!Path.IsPathRooted(iniPath))
            {
                iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniPath);
            }
            _path = new FileInfo(iniPath).FullName;
            if (!File.Exists(_path))
            {
                throw new FileNotFoundException("File does not exist", _path);
            }
        }

        public string Read(string key, string section)
        {
            // The 255-character buffer includes the terminator, so longer values come back cut
            // short. A missing key or section yields the empty default.
            var temp = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", temp, 255, _path);
            return temp.ToString();
        }

        public bool KeyExists(string key, string section)
        {
            // A key that exists with an empty value counts as absent.
            return Read(key, section).Length > 0;
        }
    }
}
