/*
 * Checks two helpers. VUiUpdater must run an action queued from a worker thread on the thread
 * whose handle it was given. VIniFile must read a hand-written app.ini and save changes into the
 * right section. The ini test restores the previous file in finally, so other tests that write
 * app.ini are unaffected.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZALVARO.Tests
{
    public class Win32StubTests
    {
        [Fact]
        public void AsyncActionFromAWorkerRunsOnTheUiThread()
        {
            // InitUpdater gets the host handle on the UI thread, and that thread's id is the one
            // the action must run on.
            int uiThread = Ui.Run(() => { VUiUpdater.InitUpdater(Ui.Host.Handle); return Thread.CurrentThread.ManagedThreadId; });
            Label lbl = Ui.Run(() => new Label());
            int ranOn = -1;
            Thread worker = new Thread(() => VUiUpdater.AsyncAction(lbl, new object[] { "已更新" }, (c, args) =>
            {
                ranOn = Thread.CurrentThread.ManagedThreadId;
                c.Text = (string)args[0];
            }));
            worker.Start();
            // Join alone is not enough because the action is queued, so the test then waits for it
            // to run.
            worker.Join();
            Assert.True(Ui.Wait(() => ranOn != -1));
            Assert.Equal(uiThread, ranOn);
            Assert.Equal("已更新", Ui.Run(() => lbl.Text));
        }

        [Fact]
        public void IniFileReadsWhatItWroteAndAHandWrittenFile()
        {
            string path = Path.Combine(VPath.GetAppPath(), "app.ini");
            string old = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                // The hand-written file has a comment line, spaces around a key and its value, and
                // a non-numeric count.
                File.WriteAllText(path, "; 注释\r\n[print]\r\n printer = PDF \r\ncount=x2\r\n[peach]\r\nport=9100\r\n");
                VIniFile ini = VIniFile.getInstance();
                // Section and key match regardless of case, and the value comes back trimmed.
                Assert.Equal("PDF", ini.GetSetting("PRINT", "Printer", "none"));
                Assert.Equal("none", ini.GetSetting("print", "missing", "none"));
                Assert.Equal("", ini.GetSetting("nosection", "port"));
                Assert.Equal(9100, ini.GetSettingInt32("peach", "port"));
                // count=x2 is not a number, so the default 3 comes back.
                Assert.Equal(3, ini.GetSettingInt32("print", "count", 3));

                ini.SaveSetting("peach", "port", "9200");
                ini.SaveSetting("peach", "ip", "127.0.0.1");
                ini.SaveSetting("新节", "键", "值");
                Assert.Equal(9200, ini.GetSettingInt32("peach", "port"));
                Assert.Equal("127.0.0.1", ini.GetSetting("peach", "ip"));
                Assert.Equal("值", ini.GetSetting("新节", "键"));
                Assert.Equal("PDF", ini.GetSetting("print", "printer"));
                // The changed port stays in place, and the new key follows it inside [peach].
                Assert.Contains("[peach]\r\nport=9200\r\nip=127.0.0.1\r\n", File.ReadAllText(path));
            }
            finally
            {
                if (old == null) File.Delete(path); else File.WriteAllText(path, old);
            }
        }
    }
}
