/*
 * Tests for the gather window, run against two served PLC modules. GatherWindow opens one dlgMain
 * that every GatherTests test shares through the class fixture, and closes it through the exit
 * menu when the fixture is disposed; GatherMenuTests opens its own. The tests write registers and
 * coils on the modules, then wait for the effect to show in stored samples, in coils the worker
 * sets, in the log files, or in the HTTP alarm service. Log and Count read every *.log file, so
 * each count is compared with a value taken before the action, not with a fixed number.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZALVARO.Tests
{
    /// <summary>
    /// The gather window as Program.Main opens it, on the PLC stand-in serving default.json's
    /// modules (127.0.0.1 with parts 1#-3# and 4 test points, 127.0.0.2 with parts 4#-5#).
    /// </summary>
    public class GatherWindow : IDisposable
    {
        public dlgMain Form;
        /// <summary>
        /// The tests' own connections to the two modules, used to set and read what the gather
        /// worker sees.
        /// </summary>
        public VPlcXinje Plc1 = Plc.Connect("127.0.0.1");
        public VPlcXinje Plc2 = Plc.Connect("127.0.0.2");

        public GatherWindow()
        {
            // Built and shown on the UI thread; the tray test still expects it not to be visible
            // afterwards.
            Form = Ui.Run(() => { dlgMain f = new dlgMain(); f.Show(); return f; });
        }

        public void Click(string item)
        {
            // Menu items are found by field name on the form and clicked as the tray menu would
            // click them.
            Ui.Run(() => Ui.Field<ToolStripMenuItem>(Form, item).PerformClick());
        }

        /// <summary>
        /// Joins all log files, so a line found in any of them adds to the total.
        /// </summary>
        public static string Log()
        {
            string dir = Path.Combine(VPath.GetAppPath(), "log");
            // nothing logged yet on a new checkout
            if (!Directory.Exists(dir)) return "";
            // shared read: the log writer must never meet a sharing violation
            return string.Concat(Directory.GetFiles(dir, "*.log").Select(f =>
                new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
        }

        public static int Count(string text)
        {
            // Pending log output is flushed first, so a line written just before is counted.
            VLog.FlushLog();
            string log = Log();
            int n = 0;
            // Each search restarts one character past the last match, so every occurrence is
            // counted, overlapping ones too.
            for (int i = log.IndexOf(text); i >= 0; i = log.IndexOf(text, i + 1)) n++;
            return n;
        }

        public void Dispose()
        {
            // Skipped once a test has already exited the form, so disposing never clicks a menu on
            // a closed window.
            if (!Form.IsDisposed) Click("mnuExit");
        }
    }

    public class GatherTests : IClassFixture<GatherWindow>
    {
        GatherWindow g;
        public GatherTests(GatherWindow g) { this.g = g; }

        [Fact]
        public void SamplesHoldThePartsAndTestPointsThePlcsHold()
        {
            // Parts go to D200 on each module and test points to D250 on the first; the samples
            // are expected in that order, parts then the 4 points, as indexes 0 to 8.
            g.Plc1.WriteMultiWord("D200", new short[] { 1801, 1802, 1803 });
            g.Plc2.WriteMultiWord("D200", new short[] { 2804, 2805 });
            g.Plc1.WriteMultiWord("D250", new short[] { 51, 52, 53, 54 });
            // The wait ends once index 8 has a sample at or after this second of the day, so the
            // values checked below come from a pass made after the writes.
            int since = (int)DateTime.Now.TimeOfDay.TotalSeconds;
            short[] want = { 1801, 1802, 1803, 2804, 2805, 51, 52, 53, 54 };
            Assert.True(Ui.Wait(() => VSampleApi.Query(DateTime.Now, 8).Any(s => s.secondes >= since), 25000));
            for (int i = 0; i < want.Length; i++)
            {
                Assert.Equal(want[i], VSampleApi.Query(DateTime.Now, i).Last().val);
            }
        }

        [Fact]
        public void HeartbeatCoilIsSetOnEveryModuleEachPass()
        {
            // Both coils are cleared first, so seeing both set again shows that a pass reached
            // each module.
            g.Plc1.WriteCoil("M196", false);
            g.Plc2.WriteCoil("M196", false);
            Assert.True(Ui.Wait(() => g.Plc1.ReadCoil("M196") && g.Plc2.ReadCoil("M196"), 15000));
        }

        [Fact]
        public void AlarmIsLoggedOnceAndAgainOnlyAfterItClears()
        {
            string line = "[ALARM]2#,M101:风机故障";
            // The wait and the fixed sleeps give time for several passes, so a held alarm logged
            // twice would show; clearing it and raising it again must add exactly one more line.
            int before = GatherWindow.Count(line);
            g.Plc2.WriteCoil("M101", true);
            Assert.True(Ui.Wait(() => GatherWindow.Count(line) == before + 1, 15000));
            Thread.Sleep(2500);
            Assert.Equal(before + 1, GatherWindow.Count(line));
            g.Plc2.WriteCoil("M101", false);
            Thread.Sleep(2500);
            g.Plc2.WriteCoil("M101", true);
            Assert.True(Ui.Wait(() => GatherWindow.Count(line) == before + 2, 15000));
            g.Plc2.WriteCoil("M101", false);
        }

        [Fact]
        public void AlarmServiceAnswersEveryRequest()
        {
            g.Plc1.WriteCoil("M102", true);
            // Once a pass has seen M102 on the first module, a raw request to port 8081 returns
            // the alarm text.
            Assert.True(Ui.Wait(() => Plc.Http(8081, "GET /VCApi?Cmd=Alarm HTTP/1.1").Contains("急停"), 15000));
            // Data lists the active alarms, each with its module index (0 for the first module)
            // and coil address.
            VJsonElement data = VJson.Decode(VHttpHelper.HttpGet("http://127.0.0.1:8081/VCApi?Cmd=Alarm"))["Data"];
            Assert.Equal(1, data.Length);
            Assert.Equal(0, data[0]["mod"].asInt32());
            Assert.Equal("M102", data[0]["addr"].asString());
            g.Plc1.WriteCoil("M102", false);
            // With no alarm left, Data is written as null.
            Assert.True(Ui.Wait(() => Plc.Http(8081, "GET /VCApi?Cmd=Alarm HTTP/1.1").EndsWith("\"Data\":null}"), 5000));

            // Any other Cmd, or none, gets only Status 0, and a path other than /VCApi gets 400.
            Assert.EndsWith("{\"Status\":0}", Plc.Http(8081, "GET /VCApi?Cmd=Other HTTP/1.1"));
            Assert.EndsWith("{\"Status\":0}", Plc.Http(8081, "GET /VCApi?x=1 HTTP/1.1"));
            Assert.StartsWith("HTTP/1.1 400", Plc.Http(8081, "GET /other HTTP/1.1"));
        }
    }

    public class GatherMenuTests
    {
        [Fact]
        public void TrayMenuStopsStartsReloadsAndExits()
        {
            string appJson = Path.Combine(VPath.GetAppPath(), "app.json");
            using (GatherWindow g = new GatherWindow())
            {
                // The tray icon uses the form's cmsMenu, and the form stays hidden until mnuShow.
                Assert.Same(Ui.Field<ContextMenuStrip>(g.Form, "cmsMenu"), Ui.Run(() => Ui.Field<NotifyIcon>(g.Form, "trayIcon").ContextMenuStrip));
                Assert.False(Ui.Run(() => g.Form.Visible));
                g.Click("mnuShow");
                Assert.True(Ui.Run(() => g.Form.Visible));
                // closing only minimises (to the tray); Xvfb has no window manager to iconify it
                Ui.Run(() => g.Form.Close());
                Assert.False(Ui.Run(() => g.Form.IsDisposed));

                // Baselines for the stop message and for the new rule's alarm, taken before any
                // menu click.
                int stops = GatherWindow.Count("停止服务: sytarix.garletor.gather"), alarms = GatherWindow.Count("[ALARM]1#,M103:新规则");
                g.Click("mnustop");
                // The count is checked right after the click, so mnustop logs its stop before the
                // click returns.
                Assert.Equal(stops + 1, GatherWindow.Count("停止服务: sytarix.garletor.gather"));

                g.Click("mnustart");
                // the started worker reads the settings until its HTTP service is up; not before that is the file changed
                Assert.True(Ui.Wait(() => { try { return Plc.Http(8081, "GET /VCApi?Cmd=Other HTTP/1.1") != null; } catch (System.Net.Sockets.SocketException) { return false; } }, 15000));
                try
                {
                    // 重新采集 takes an alarm rule that only the new settings file has
                    File.WriteAllText(appJson, File.ReadAllText(Path.Combine(VPath.GetAppPath(), "default.json"))
                        .Replace("\"M102\", \"content\": \"急停\"", "\"M103\", \"content\": \"新规则\""));
                    // Restarting logs another stop and starts again with app.json, whose M103 rule
                    // replaces the M102 one, so raising M103 produces the new alarm.
                    g.Click("mnurestart");
                    Assert.Equal(stops + 2, GatherWindow.Count("停止服务: sytarix.garletor.gather"));
                    g.Plc1.WriteCoil("M103", true);
                    Assert.True(Ui.Wait(() => GatherWindow.Count("[ALARM]1#,M103:新规则") > alarms, 15000));
                    g.Plc1.WriteCoil("M103", false);
                }
                finally
                {
                    // Deleted in finally so the changed settings never outlive this test.
                    File.Delete(appJson);
                }
                // Windows ending the session is not cancelled, and stops the worker
                FormClosingEventArgs end = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
                // OnFormClosing is protected, so reflection calls it with the WindowsShutDown
                // reason; the worker is stopped a third time and Cancel stays false.
                Ui.Run(() => typeof(Form).GetMethod("OnFormClosing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(g.Form, new object[] { end }));
                Assert.False(end.Cancel);
                Assert.Equal(stops + 3, GatherWindow.Count("停止服务: sytarix.garletor.gather"));
                // Exiting hides both the form and the tray icon and logs no further stop.
                g.Click("mnuExit");
                Assert.False(Ui.Run(() => g.Form.Visible || Ui.Field<NotifyIcon>(g.Form, "trayIcon").Visible));
                Assert.Equal(stops + 3, GatherWindow.Count("停止服务: sytarix.garletor.gather"));
            }
        }

        [Fact]
        public void ProgramStartsOnceAndLogsItsStart()
        {
            // Both module addresses are served before the real program starts, so it has its
            // modules to reach.
            Plc.Serve("127.0.0.1", "127.0.0.2");
            string dir = VPath.GetAppPath();
            // Runs ZALVARO.exe under mono from the app folder, so it reads the same settings and
            // writes to the same log folder.
            Func<Process> start = () => Process.Start(new ProcessStartInfo("mono", "ZALVARO.exe") { WorkingDirectory = dir, UseShellExecute = false });
            int starts = GatherWindow.Count("sytarix.garletor.gather.app start");
            int services = GatherWindow.Count("开始服务: sytarix.garletor.gather");
            Process first = start();
            try
            {
                Assert.True(Ui.Wait(() => GatherWindow.Count("开始服务: sytarix.garletor.gather") > services, 20000));
                Assert.Equal(starts + 1, GatherWindow.Count("sytarix.garletor.gather.app start"));
                // The log file is named gather plus today's date as yyyyMMdd.
                Assert.True(File.Exists(Path.Combine(dir, "log", "gather" + DateTime.Now.ToString("yyyyMMdd") + ".log")));
                // A second start while the first is running exits with code 0 and logs no second
                // start line.
                Process second = start();
                Assert.True(second.WaitForExit(15000));
                Assert.Equal(0, second.ExitCode);
                Assert.Equal(starts + 1, GatherWindow.Count("sytarix.garletor.gather.app start"));
            }
            finally
            {
                // Killed in finally, so the started program never outlives the test.
                first.Kill();
                first.WaitForExit();
            }
        }
    }
}
