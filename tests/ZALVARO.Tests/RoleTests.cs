/*
 * Covers login and the admin session timeout, and the licence and unlock dialogs that read their
 * data from a PLC. Ini writes the login data to app.ini and Restore puts the old file back.
 * Dialogs run modally on the shared UI thread through Ui.Start and Ui.Open. Any message box they
 * raise must be closed with Ui.CloseBox before the blocked click returns. Each test resets
 * dlgLogin.m_user to user in finally, since that static name carries over between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZALVARO.Tests
{
    public class RoleTests
    {
        /// <summary>
        /// Returns the previous file text, or null when there was none, for Restore to put back.
        /// </summary>
        static string Ini(string text)
        {
            string path = Path.Combine(VPath.GetAppPath(), "app.ini");
            string old = File.Exists(path) ? File.ReadAllText(path) : null;
            File.WriteAllText(path, text);
            return old;
        }

        static void Restore(string old)
        {
            string path = Path.Combine(VPath.GetAppPath(), "app.ini");
            if (old == null) File.Delete(path); else File.WriteAllText(path, old);
        }

        [Fact]
        public void LoginChecksTheIniHashAndAdminSessionsTimeOut()
        {
            // Each stored hash is MD5 of the password followed by the user name. For op with pw1
            // that is the hash of pw1op, which is why Login(op, pw1) succeeds and pw9 fails.
            string old = Ini("[USER]\r\nadmin=" + VRole.MakeMD5("pw9admin") + "\r\nop=" + VRole.MakeMD5("pw1op") + "\r\n[AUTH]\r\ntimeout=1\r\n");
            int timeouts = 0;
            EventHandler h = (o, e) => timeouts++;
            VRole.RoleAuthTimeout += h;
            try
            {
                Assert.True(Ui.Run(() => VRole.Login("op", "pw1")));
                Assert.False(Ui.Run(() => VRole.Login("op", "pw9")));
                Assert.False(Ui.Run(() => VRole.Login("nobody", "")));

                // ShowDialog blocks, so Modal starts it on the UI thread and fills in the fields
                // while it is open.
                DialogResult r = Ui.Modal<dlgLogin, DialogResult>(() => new dlgLogin().ShowDialog(), d =>
                {
                    Ui.Field<TextBox>(d, "tbUser").Text = "admin";
                    Ui.Field<TextBox>(d, "tbPwd").Text = "pw9";
                    Ui.Field<Button>(d, "btnOK").PerformClick();
                });
                Assert.Equal(DialogResult.OK, r);
                Assert.Equal("admin", dlgLogin.m_user);
                Assert.True(VRole.IsAdmin());
                Assert.False(VRole.IsSupperAdmin());
                // With timeout=1, the admin session is expected to fall back to user within five
                // seconds and raise RoleAuthTimeout exactly once.
                Assert.True(Ui.Wait(() => dlgLogin.m_user == "user", 5000));
                Assert.Equal(1, timeouts);
                Assert.False(VRole.IsAdmin());

                Func<DialogResult> wrong = Ui.Start(() => new dlgLogin().ShowDialog());
                dlgLogin dlg = Ui.Open<dlgLogin>();
                Ui.Run(() => { Ui.Field<TextBox>(dlg, "tbUser").Text = "admin"; Ui.Field<TextBox>(dlg, "tbPwd").Text = "bad"; });
                // The click is started without waiting, because it blocks in the error box until
                // CloseBox closes it.
                Func<object> ok = Ui.Start(() => { Ui.Field<Button>(dlg, "btnOK").PerformClick(); });
                Assert.Contains("用户名或密码错误", Ui.CloseBox());
                ok();
                Ui.Run(() => dlg.Close());
                // Closing the dialog after a failed login gives Cancel and leaves the user
                // unchanged.
                Assert.Equal(DialogResult.Cancel, wrong());
                Assert.Equal("user", dlgLogin.m_user);
            }
            finally
            {
                VRole.RoleAuthTimeout -= h;
                // Stops the session timer on the UI thread so it cannot fire into later tests.
                Ui.Run(() => VRole.AuthStopTimeout());
                dlgLogin.m_user = "user";
                Restore(old);
            }
        }

        /// <summary>
        /// Writes year, month and day into SD18 down to SD16, and the hour into SD15. This is the
        /// PLC clock that ReadLicInfo counts days from.
        /// </summary>
        static void Clock(VPlcXinje plc, int yy, int mm, int dd, int hh)
        {
            plc.WriteWord("SD18", (short)yy);
            plc.WriteWord("SD17", (short)mm);
            plc.WriteWord("SD16", (short)dd);
            plc.WriteWord("SD15", (short)hh);
        }

        [Fact]
        public void LicenceDaysCountFromThePlcClock()
        {
            VPlcXinje plc = Plc.Connect("127.0.0.7");
            Clock(plc, 26, 12, 14, 10);
            // HD60 feeds LicenseInfo, HD56 feeds RepairInfo and HD66 feeds the id code, as the
            // assertions below show. The clock must be written before ReadLicInfo reads them.
            plc.WriteDWord("HD60", 26123108);
            plc.WriteDWord("HD56", 27010100);
            plc.WriteDWord("HD66", 4321);
            VLicense.ReadLicInfo(plc);
            Assert.Equal(16, VLicense.LicenseInfo.updays);
            Assert.Equal(17, VLicense.RepairInfo.updays);
            Assert.Equal(4321u, VLicense.LicenseInfo.id_code);
            // A smaller HD60 value makes the day count negative. The unlock test below relies on
            // this to show -13.
            plc.WriteDWord("HD60", 26120100);
            VLicense.ReadLicInfo(plc);
            Assert.Equal(-13, VLicense.LicenseInfo.updays);
        }

        [Fact]
        public void UnlockRefusesAWrongKeyAndOnlySaReachesTheAdminView()
        {
            VPlcXinje plc = Plc.Connect("127.0.0.7");
            Clock(plc, 26, 12, 14, 10);
            plc.WriteDWord("HD60", 26120100);
            // HD64 supplies the present id that the dialog shows, 77.
            plc.WriteDWord("HD64", 77);
            VLicense.ReadLicInfo(plc);
            try
            {
                dlgLogin.m_user = "admin";
                // ShowForm blocks in a modal loop, so it runs through Ui.Start, and the returned
                // function is called only after the dialog is closed.
                Func<object> shown = Ui.Start(() => { dlgUnlock.ShowForm(plc, null, VLicense.LicenseInfo.updays, "系统激活"); });
                dlgUnlock dlg = Ui.Open<dlgUnlock>();
                Assert.False(Ui.Run(() => Ui.Field<Button>(dlg, "btnAdmin").Enabled));
                Assert.Equal("77", Ui.Run(() => Ui.Field<TextBox>(dlg, "tbpresentid").Text));
                Assert.Contains("-13 天", Ui.Run(() => Ui.Field<Label>(dlg, "lblTip").Text));
                Ui.Run(() =>
                {
                    Ui.Field<TextBox>(dlg, "tbKey1").Text = "1";
                    Ui.Field<TextBox>(dlg, "tbKey2").Text = "1";
                });
                // A wrong key must raise the error box and leave HD60 as it was.
                Func<object> ok = Ui.Start(() => { Ui.Field<Button>(dlg, "btnOK").PerformClick(); });
                Assert.Contains("解锁码不正确", Ui.CloseBox());
                ok();
                Assert.Equal(26120100, plc.ReadDWord("HD60"));
                Ui.Run(() => dlg.Close());
                shown();

                // Only sa gets btnAdmin enabled, whereas admin above saw it disabled.
                dlgLogin.m_user = "sa";
                shown = Ui.Start(() => { dlgUnlock.ShowForm(plc, null, 0, "维修激活"); });
                dlg = Ui.Open<dlgUnlock>();
                Assert.True(Ui.Run(() => Ui.Field<Button>(dlg, "btnAdmin").Enabled));
                Func<object> admin = Ui.Start(() => { Ui.Field<Button>(dlg, "btnAdmin").PerformClick(); });
                dlgAdmin info = Ui.Open<dlgAdmin>();
                // The admin view lists values in its second column, and the value from HD60 must
                // be among them.
                Assert.Contains("26120100", Ui.Run(() => string.Join("|", Ui.Field<ListView>(info, "lvInfo").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text))));
                Ui.Run(() => info.Close());
                admin();
                Ui.Run(() => dlg.Close());
                shown();
            }
            finally
            {
                // Resetting the user here keeps later tests from starting as sa.
                dlgLogin.m_user = "user";
            }
        }
    }
}
