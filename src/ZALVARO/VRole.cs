/*
 * Keeps login state for the application as static fields. Passwords are hashed with MD5 and fixed
 * text added before and after them, then compared with the user's entry in the USER section of the
 * INI settings. Logging in as admin or sa starts a WinForms timer. When it fires, the timer stops,
 * sets dlgLogin.m_user back to "user" and raises RoleAuthTimeout. The role checks read
 * dlgLogin.m_user.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using ZALVARO;

namespace ZALVARO
{
    public class VRole
    {
        public static string USER_FUNCS = "";
        public static string USER_NAME = "";
        public static string USER_ROLE = "";
        public static string USER_UID = "";
        public static string MakeMD5(string pwd)
        {
            // The result is 32 uppercase hex characters. map reorders the 16 hash bytes, odd
            // indices first (1, 3, ..., 15) and then even ones (0, 2, ..., 14), so the text
            // differs from the plain MD5 hex.
            string txt = "sytarix" + pwd + "bili";
            byte[] bb = System.Text.Encoding.UTF8.GetBytes(txt);
            MD5 md5 = MD5.Create();
            bb = md5.ComputeHash(bb, 0, bb.Length);
            System.Text.StringBuilder bld = new System.Text.StringBuilder(128);
            int[] map = new int[] { 1,3,5,7,9,11,13,15,0,2,4,6,8,10,12,14 };
            for (int i = 0; i < 16; i++)
            {
                bld.Append(string.Format("{0:X2}", bb[map[i]]));
            }
            return bld.ToString();
        }

        static Timer tmrRoleAuth = new Timer();
        public static DateTime dtRoleAuth = DateTime.Now;
        public static event EventHandler RoleAuthTimeout;

        public static bool Login(string usr,string pwd) {
            VIniFile tx = VIniFile.getInstance();
            // The user name is appended to the password before hashing, so the same password gives
            // different keys for different users.
            string epwd = MakeMD5(pwd+usr);
            string key = tx.GetSetting("USER", usr, "");
            if (usr.Equals("admin") || usr.Equals("sa"))
            {
                tmrRoleAuth.Enabled = true;
                // The timeout is AUTH/timeout in seconds, 60 by default, multiplied by 1000 to get
                // milliseconds. Removing the handler before adding it keeps a single Tick handler
                // across repeated logins.
                tmrRoleAuth.Interval = tx.GetSettingInt32("AUTH", "timeout", 60) * 1000;
                tmrRoleAuth.Tick -= new EventHandler(tmrRoleAuth_Tick);
                tmrRoleAuth.Tick += new EventHandler(tmrRoleAuth_Tick);
            }
            if (key.Equals(epwd))
            {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// The timer disables itself, so each login or restart leads to at most one timeout.
        /// </summary>
        static void tmrRoleAuth_Tick(object sender, EventArgs e)
        {
            dlgLogin.m_user = "user";
            tmrRoleAuth.Enabled = false;
            if (RoleAuthTimeout != null)
            {
                RoleAuthTimeout(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stopping and starting again restarts the countdown from the full interval.
        /// </summary>
        public static void ResetAuthTime() {
            tmrRoleAuth.Stop();
            tmrRoleAuth.Start();
        }
        public static void AuthStopTimeout()
        {
            tmrRoleAuth.Stop();
        }

        public static bool IsAdmin() {
            // This checks the name kept by dlgLogin, not the result of Login.
            if (dlgLogin.m_user.Equals("admin") || dlgLogin.m_user.Equals("sa"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsSupperAdmin()
        {
            if (dlgLogin.m_user.Equals("sa"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
