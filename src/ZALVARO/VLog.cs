/*
 * Buffered application log. AddLog stamps each line with the time and appends it to three buffers:
 * mSBLog holds text not yet written, mSBContent keeps a rolling history used by Filter, and
 * mSBShow holds the lines shown in an optional TextBox. A WinForms timer created by AddLog writes
 * mSBLog to the day's file every 500 ms and refreshes the box; its ticks need a message loop on
 * the thread that created it. FlushLog writes at once. Each buffer is locked while it is changed.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;

namespace ZALVARO
{
    public class VLog
    {
        /// <summary>
        /// Null makes AddLog rebuild the path and restart the timer, which happens when the short
        /// date string changes.
        /// </summary>
        private static string mPath = null;

        private static StringBuilder mSBShow = new StringBuilder(64*1024);
        private static StringBuilder mSBLog = new StringBuilder(64*1024);
        private static StringBuilder mSBContent = new StringBuilder(8*1024*1024);
        private static Timer mTmrWrite = null;
        private static TextBox mTb = null;

        private static string mFilter = null;
        private static string mFN = "";

        /// <summary>
        /// Once RenameLogFile sets this, the date check stops resetting mPath, so logging stays in
        /// the renamed file.
        /// </summary>
        private static bool mRenameLog = false;
        public static string LOG_TITLE = "";

        public static void AddLog(string text)
        {
            string s1;

            s1 = DateTime.Now.ToShortDateString();
            if (!mRenameLog && !s1.Equals(mFN))
            {
                mFN = s1;
                mPath = null;
            }
            
            if (mPath == null)
            {
                mPath = "";
                string s = Assembly.GetExecutingAssembly().Location;
                // Drops the file name from the assembly location, accepting either slash;
                // C:\app\x.exe gives the file C:\app\log\ plus LOG_TITLE plus yyyymmdd.log.
                int n = Math.Max(s.LastIndexOf('\\'), s.LastIndexOf('/'));
                s = s.Substring(0, n);
                s += @"\log\";
                if (!Directory.Exists(s))
                {
                    Directory.CreateDirectory(s);
                }
                DateTime dt = DateTime.Now;
                string fn = LOG_TITLE + string.Format("{0:D04}{1:D02}{2:D02}.log", 
                    dt.Year, 
                    dt.Month, 
                    dt.Day);
                s += fn;
                mPath = s;

                // A new day makes a new timer; the one before it stops.
                if (mTmrWrite != null) mTmrWrite.Dispose();
                mTmrWrite = new Timer();
                mTmrWrite.Enabled = true;
                mTmrWrite.Interval = 500;
                mTmrWrite.Tick += new EventHandler(mTmrWrite_Tick);
                mTmrWrite.Start();
            }
            text = string.Format("[{0:F}]: ", DateTime.Now) + text;

            lock (mSBLog)
            {
                mSBLog.AppendLine(text);
            }

            lock (mSBContent)
            {
                mSBContent.AppendLine(text);

                // Past 5 Mi characters the oldest 3 Mi are cut by character count, so the first
                // kept line may be partial.
                if (mSBContent.Length > 5*1024*1024)
                {
                    mSBContent.Remove(0, 3 * 1024 * 1024);
                }
            }

            lock (mSBShow)
            {
                // A set filter limits which new lines reach the box buffer, which drops its oldest
                // 16 Ki characters once it passes 32 Ki.
                if (mFilter != null && mFilter.Length > 0)
                {
                    if (text.IndexOf(mFilter) >= 0)
                    {
                        mSBShow.AppendLine(text);
                    }
                }
                else
                {
                    mSBShow.AppendLine(text);
                }

                if (mSBShow.Length > 32*1024)
                {
                    mSBShow.Remove(0, 16 * 1024);
                }
            }
        }

        public static void AddError(string text)
        {
            AddLog("[ERROR]" + text);
        }

        /// <summary>
        /// With a box attached, rebuilds its text from mSBContent: with no filter it shows the last
        /// 4 Ki characters (of 10000, those from index 5904 on), otherwise each line containing the
        /// filter. The next length change of mSBShow makes updateBox replace this text.
        /// </summary>
        public static void Filter(string filter)
        {
            mFilter = filter;
            if (null == mTb)
            {
                return;
            }

            if (null == mFilter || mFilter.Length == 0)
            {
                int len = mSBContent.Length>4*1024 ? 4*1024 : mSBContent.Length;
                char[] buff = new char[len];
                mSBContent.CopyTo(mSBContent.Length - len, buff, 0, len);

                mTb.Text = new string(buff);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1024 * 1024);
                StringBuilder sb2 = new StringBuilder(1024);

                for (int i = 0; i < mSBContent.Length; i++)
                {
                    char ch = mSBContent[i];

                    // CR and LF both end a line, and the empty piece between them is skipped;
                    // AppendLine ends every entry, so no last line is missed.
                    if (ch == '\r' || ch == '\n')
                    {
                        string s = sb2.ToString();

                        if (s.Length > 0)
                        {
                            if (s.IndexOf(mFilter) >= 0)
                            {
                                sb.AppendLine(s);
                            }
                            sb2.Remove(0, sb2.Length);
                        }
                    }
                    else
                    {
                        sb2.Append(ch);
                    }
                }

                mTb.Text = sb.ToString();
            }
        }

        /// <summary>
        /// Writes and clears pending text under AddLog's lock, so no line is lost or written twice
        /// between append and clear.
        /// </summary>
        private static void mTmrWrite_Tick(object sender, EventArgs e)
        {
            lock (mSBLog)
            {
                if (mSBLog.Length > 0)
                {
                    File.AppendAllText(mPath, mSBLog.ToString());

                    mSBLog.Remove(0, mSBLog.Length);
                }
            }

            if (null != mTb)
            {
                updateBox();
            }
        }

        public static void FlushLog()
        {
            lock (mSBLog)
            {
                if (mSBLog.Length > 0)
                {
                    File.AppendAllText(mPath, mSBLog.ToString());

                    mSBLog.Remove(0, mSBLog.Length);
                }
            }

        }

        public static void ShowLog()
        {
            try
            {
                System.Diagnostics.Process.Start(mPath);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Moves the current file, if any, to filename; lines still in mSBLog go to the new name on
        /// the next tick.
        /// </summary>
        public static void RenameLogFile(string filename)
        {
            lock (mSBShow)
            {
                if (mPath != null && File.Exists(mPath))
                {
                    File.Move(mPath, filename);
                }
                mPath = filename;

                mRenameLog = true;
            }
        }

        public static void UpdateTextBox(TextBox tb)
        {
            mTb = tb;
        }

        private static bool m_bPauseUpdate = false;
        private static int m_LastLength = 0;

        /// <summary>
        /// Redraws only when mSBShow's length has changed since the last redraw, then scrolls to
        /// the end.
        /// </summary>
        private static void updateBox()
        {
            if (m_bPauseUpdate)
            {
                return;
            }

            lock (mSBShow)
            {
                if (mSBShow.Length != m_LastLength)
                {
                    mTb.Text = mSBShow.ToString();
                    mTb.SelectionStart = mTb.Text.Length;
                    mTb.ScrollToCaret();

                    m_LastLength = mSBShow.Length;
                }
            }
        }
        public static void PauseUpdate(bool bPause)
        {
            m_bPauseUpdate = bPause;
        }
    }
}
