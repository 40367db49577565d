/*
 * Appends one operation record per call straight to OPT_yyyymmdd.log in the log folder under
 * VPath.GetAppPath(), without buffering; the path is rebuilt when the short date string changes.
 * Each line reads [date time][tag][tip]:message and ends with CRLF.
 */
using System;
using System.IO;

namespace ZALVARO
{
    public class VOptLog
    {
        private static string mPath = null;
        private static string mFN = "";

        public static void AddLog(string optTag, string optTip, string message)
        {
            DateTime dt = DateTime.Now;
            string s1 = dt.ToShortDateString();
            if (!s1.Equals(mFN))
            {
                mFN = s1;
                mPath = null;
            }

            if (mPath == null)
            {
                string s = string.Format("OPT_{0:D04}{1:D02}{2:D02}.log", dt.Year, dt.Month, dt.Day);
                mPath = VPath.GetAppPath() + @"\log\" + s;
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(VPath.GetAppPath() + @"\log");
            }

            string sDateTime = string.Format("{0:D04}年{1}月{2}日 {3:D02}:{4:D02}:{5:D02}", dt.Year, dt.Month, dt.Day,
                                             dt.Hour, dt.Minute, dt.Second);
            File.AppendAllText(mPath, string.Format("[{0}][{1}][{2}]:{3}\r\n", sDateTime, optTag, optTip, message));
        }
    }
}
