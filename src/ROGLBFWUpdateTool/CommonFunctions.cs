/*
 * Reads and writes Windows INI files through the kernel32 private-profile functions: three thin
 * wrappers pass their arguments straight to the native calls, and ReadVersionIni uses GetProfile
 * to pull one version string out of a given INI file.
 */
using System;
using System.Text;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows;

namespace ROGLBFWUpdateTool
{
    class CommonFunctions
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WritePrivateProfileString(string sectionName, string keyName, string keyValue, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string sectionName, string keyName, string defaultReturnString, System.Text.StringBuilder returnString, int returnStringLength, string filePath);


        /// <summary>
        /// Declared without a CharSet, so the default ANSI marshalling applies and the byte buffer
        /// receives the section names as null-separated ANSI strings, with one more null after the
        /// last.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string lpFileName);

        public void WriteProfile(string sectionName, string keyName, string keyValue, string filePath)
        {
            WritePrivateProfileString(sectionName, keyName, keyValue, filePath);
        }

        public void GetProfile(string sectionName, string keyName, string defaultReturnString, StringBuilder returnString, int returnStringLength, string filePath)
        {
            GetPrivateProfileString(sectionName, keyName, defaultReturnString, returnString, returnStringLength, filePath);
        }

        public void GetAllSection(byte[] lpszReturnBuffer, int nSize, string lpFileName)
        {
            GetPrivateProfileSectionNames(lpszReturnBuffer, nSize, lpFileName);
        }

        public string ReadVersionIni(string ini_file_path)
        {
            // The value is read into a 255-character buffer, so a longer value comes back cut to
            // 254 characters, and a missing file, section or Version key yields the default "0".
            StringBuilder temp = new StringBuilder(255);
            GetProfile("ASUSLBFWUpdate", "Version", "0", temp, 255, ini_file_path);
            return temp.ToString();
        }

    }
}
