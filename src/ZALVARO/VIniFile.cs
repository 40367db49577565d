/*
 * Reads and writes settings in app.ini, in the folder VPath.GetAppPath returns, through the
 * Windows profile-string API. One shared instance, made by the protected constructor on the first
 * getInstance call, holds the path. Every read and write goes straight to the file without
 * caching, and integer reads parse the string form.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ZALVARO
{
    public class VIniFile
	{
        // ini文件读写
        [DllImport("kernel32")]
        static extern bool GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
        [DllImport("kernel32")]
        static extern bool WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);
        static VIniFile s_this;
        string fileName;
        protected VIniFile()
        {
            fileName = VPath.GetAppPath() + "\\app.ini";
        }
        public static VIniFile getInstance()
        {
            if (s_this == null)
            {
                s_this = new VIniFile();
            }
            return s_this;
        }
        public void SaveSetting(string strSection, string strKey, string strValue)
        {
            WritePrivateProfileString(strSection, strKey, strValue, fileName);
        }
        public string GetSetting(string strSection, string strKey, string strDefault)
        {
            StringBuilder temp = new StringBuilder(4096);
            // A missing key or section yields strDefault, and values longer than 4096 characters
            // are cut to fit the buffer.
            GetPrivateProfileString(strSection, strKey, strDefault, temp, temp.Capacity, fileName);
            return temp.ToString(); 
        }
        public string GetSetting(string strSection, string strKey)
        {
            return GetSetting(strSection, strKey, "");
        }
        public int GetSettingInt32(string strSection, string strKey)
        {
            return GetSettingInt32(strSection, strKey, 0);
        }
        public int GetSettingInt32(string strSection, string strKey, int def)
        {
            // The default goes in as text, so a missing key parses back to def; a present but
            // non-numeric value also returns def.
            string strValue = GetSetting(strSection, strKey, def.ToString());
            int nValue = 0;
            if (int.TryParse(strValue, out nValue))
                return nValue;
            return def;
        }
    }
}
