using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SDL2.Dependency.Common;
using Sytarix.Common;
using Xunit;

namespace ZALVARO.Tests
{
    /// <summary>
    /// The oven monitor as a host opens it (VAppSL.ShowForm), on the PLC stand-in, with the gather
    /// program's alarm service.
    /// </summary>
    public class MonitorWindow : IDisposable
    {
        public MainFormSL Form;
        public VPlcXinje Plc1 = Plc.Connect("127.0.0.1");
        public VPlcXinje Plc2 = Plc.Connect("127.0.0.2");
        Func<object> m_shown;

        public MonitorWindow()
        {
            m_shown = Ui.Start(() => { VAppSL.getInstance().ShowForm(null); });
            Form = Ui.Open<MainFormSL>();
        }

        public VPlcSetting Setting { get { return Ui.Field<VPlcSetting>(Form, "mSetting"); } }
        public VMonitor Monitor { get { return Ui.Field<VMonitor>(Form, "mMonitor"); } }
        public string Status(string label) { return Ui.Run(() => Ui.Field<ToolStripStatusLabel>(Form, label).Text); }

        /// <summary>
        /// Counts the entries of the m_curves list inside the chart's mCurves field.
        /// </summary>
        public static int CurveCount(UChat chat)
        {
            return Ui.Run(() => Ui.Field<IList>(Ui.Field<object>(chat, "mCurves"), "m_curves").Count);
        }

        public void Dispose()
        {
            Ui.Run(() => Form.Close());
            m_shown();
        }
    }

    public class MonitorTests : IClassFixture<MonitorWindow>
    {
        MonitorWindow w;
        public MonitorTests(MonitorWindow w) { this.w = w; }

        [Fact]
        public void MainFormShowsCurvesPlcStatusAndTheGatherAlarm()
        {
            VGather gather = new VGather();
            gather.Start();
            try
            {
                // Register values are tenths of a degree: 1805 shows as 180.5 and 2155 as 215.5;
                // three parts on the first PLC and two on the second give the five curves checked
                // below.
                w.Plc1.WriteMultiWord("D200", new short[] { 1805, 1750, 1602 });
                w.Plc2.WriteMultiWord("D200", new short[] { 2100, 2155 });
                WQPart last = w.Setting.mModules[1].parts[1];
                Assert.True(Ui.Wait(() => last.mi.GetNodes().Length > 0 && last.mi.GetNodes().Last().val == 215.5f));
                Assert.Equal(180.5f, w.Setting.mModules[0].parts[0].mi.GetNodes().Last().val);
                Assert.True(Ui.Wait(() => MonitorWindow.CurveCount(Ui.Field<UChat>(w.Form, "mChat")) == 5));
                Assert.Equal("PLC 连接成功", w.Status("lblPlc"));

                w.Plc1.WriteCoil("M100", true);
                // The alarm comes through VGather after M100 rises, so the wait here is long.
                Assert.True(Ui.Wait(() => w.Status("lblAlarm") == "设备报警", 20000));
                w.Plc1.WriteCoil("M100", false);
                Assert.True(Ui.Wait(() => w.Status("lblAlarm") == "无报警", 10000));
            }
            finally
            {
                gather.Stop();
            }
        }

        [Fact]
        public void MonitorPollsFanTestPointsAutoResetAndReposition()
        {
            // D1200 feeds the fan value of each part of module 0 (the third reads 33), and D250
            // feeds the four test points, so 1001 shows as 100.1.
            w.Plc1.WriteMultiWord("D1200", new short[] { 31, 32, 33 });
            w.Plc1.WriteMultiWord("D250", new short[] { 1001, 1002, 1003, 1004 });
            // M204 on the second PLC and M6 on the first turn on AutoResetting and Reposition
            // together, and clearing both turns them off again.
            w.Plc2.WriteCoil("M204", true);
            w.Plc1.WriteCoil("M6", true);
            Assert.True(Ui.Wait(() => w.Setting.mModules[0].parts[2].CoilValue == 33 && w.Setting.mTest.parts[3].CurValue == 1004));
            Assert.Equal(100.1f, w.Setting.mTest.parts[0].mi.GetNodes().Last().val);
            // The test points are the last parts, so part count minus test count is the index of
            // the first test point's item.
            Assert.Same(w.Setting.mTest.parts[0].mi, w.Monitor.GetItem(w.Setting.GetPartCount() - w.Setting.mTest.parts.Count));
            Assert.True(Ui.Wait(() => w.Monitor.AutoResetting && w.Monitor.Reposition));
            Assert.True(Ui.Wait(() => w.Status("lblState") == "复位中"));
            w.Plc1.WriteCoil("M6", false);
            w.Plc2.WriteCoil("M204", false);
            Assert.True(Ui.Wait(() => !w.Monitor.AutoResetting && !w.Monitor.Reposition));

            VPlcXinje[] plcs = VMonitor.PLC;
            try
            {
                VMonitor.PLC = new VPlcXinje[] { plcs[0], new VPlcXinje("127.0.0.9", 502) };
                VMonitor.PLC[1].ReadWord("D0");
                Assert.Equal("PLC 未连接127.0.0.9", VMonitor.GetPlcStatus());
            }
            finally
            {
                VMonitor.PLC = plcs;
            }
        }

        [Fact]
        public void TestWatchShowsTheTestPointCurves()
        {
            Ui.Run(() => ((ToolStrip)Ui.Field<ToolStrip>(w.Form, "tsMain")).Items["btnTestWatch"].PerformClick());
            dlgTestWatch dlg = Ui.Open<dlgTestWatch>();
            Assert.True(Ui.Wait(() => MonitorWindow.CurveCount(dlgTestWatch.mChat) == 4));
            Ui.Run(() => dlg.Close());
        }

        [Fact]
        public void SettingDialogReadsEditsWritesAndKeepsRecipes()
        {
            // Register layout behind the grids: HD100 holds part set points (1810 shows as
            // "181.0"), HD120 the second column (the second PLC's second part, HD121, is 35),
            // HD502 a pair shown as "150,250", HD600 the diff value.
            w.Plc1.WriteWord("HD500", 90);
            w.Plc1.WriteMultiWord("HD502", new short[] { 150, 250 });
            w.Plc1.WriteCoil("HM10", true);
            w.Plc2.WriteWord("HD600", -5);
            w.Plc1.WriteMultiWord("HD100", new short[] { 1800, 1810, 1820 });
            w.Plc2.WriteMultiWord("HD120", new short[] { 30, 35 });
            Func<object> shown = Ui.Start(() => { Ui.Field<ToolStrip>(w.Form, "tsMain").Items["btnSetting"].PerformClick(); });
            dlgSettingPLC dlg = Ui.Open<dlgSettingPLC>();
            DataGridView part = Ui.Field<DataGridView>(dlg, "dgvPart");
            DataGridView other = Ui.Field<DataGridView>(dlg, "dgvOther");
            DataGridView diff = Ui.Field<DataGridView>(dlg, "dgvDiff");

            Ui.Click(dlg, "btnRead");
            Assert.Equal("181.0", Ui.Run(() => part.Rows[1].Cells[0].Value));
            Assert.Equal("35", Ui.Run(() => part.Rows[4].Cells[1].Value));
            Assert.Equal("150,250", Ui.Run(() => other.Rows[1].Cells[1].Value));
            Assert.Equal("-5", Ui.Run(() => diff.Rows[0].Cells[2].Value));
            // HD121 is cleared after the read; reading 35 back after the write shows that the
            // first write also sends unchanged cells.
            w.Plc2.WriteWord("HD121", 0);

            // first write sends every cell; then only the changed ones
            Ui.Run(() => { part.Rows[0].Cells[0].Value = "182.5"; other.Rows[0].Cells[1].Value = "95"; ((DataTable)diff.DataSource).Rows[0][1] = "7"; });
            Func<object> wrote = Ui.Start(() => { Ui.Field<Button>(dlg, "btnWrite").PerformClick(); });
            Assert.Contains("写配置到PLC成功", Ui.CloseBox());
            wrote();
            Assert.Equal(1825, w.Plc1.ReadWord("HD100"));
            Assert.Equal(95, w.Plc2.ReadWord("HD500"));
            Assert.Equal(7, w.Plc1.ReadWord("HD600"));
            Assert.Equal(35, w.Plc2.ReadWord("HD121"));
            Assert.True(w.Plc2.ReadCoil("HM10"));
            Assert.True(w.Plc1.ReadCoil("M53") && w.Plc2.ReadCoil("M53"));
            // The operation log is named by the current date, one entry per written register with
            // its path and new value.
            string opt = File.ReadAllText(Path.Combine(VPath.GetAppPath(), "log", "OPT_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("[HD100][0#.1#.设定温度(℃)]:1825", opt);

            // 整列修改
            Ui.Run(() => part.CurrentCell = part.Rows[0].Cells[1]);
            Ui.Modal<InputBox, object>(() => { Ui.Field<Button>(dlg, "btnUpdateCol").PerformClick(); return null; }, box =>
            {
                Ui.Field<TextBox>(box, "tbValue").Text = "42";
                Ui.Field<Button>(box, "btnOK").PerformClick();
            });
            Assert.True(Ui.Run(() => part.Rows.Cast<DataGridViewRow>().All(r => "42".Equals(r.Cells[1].Value))));

            // 保存方案, change the grids, 加载方案 brings the saved values back
            string recipe = Path.Combine(VPath.GetAppPath(), "recipe-test.json");
            File.Delete(recipe);
            Func<object> saved = Ui.Start(() => { Ui.Field<Button>(dlg, "btnSaveSln").PerformClick(); });
            Ui.ChooseFile(recipe);
            Assert.Contains("保存烘烤方案成功", Ui.CloseBox());
            saved();
            VJsonElement root = VJson.DecodeFile(recipe);
            Assert.Equal("42", root["part"]["mod1.HD121"].asString());
            Assert.Equal("7", root["diff"]["mod0.HD600"].asString());
            Assert.Equal("1", root["gen"]["HM10"].asString());
            // The grids are changed, and loading the recipe must bring back the saved values,
            // including the unsaved "150,250" pair.
            Ui.Run(() => { part.Rows[0].Cells[1].Value = "1"; ((DataTable)diff.DataSource).Rows[0][1] = "0"; other.Rows[1].Cells[1].Value = "1,2"; });
            Func<object> loaded = Ui.Start(() => { Ui.Field<Button>(dlg, "btnLoadSln").PerformClick(); });
            Ui.ChooseFile(recipe);
            loaded();
            Assert.Equal("42", Ui.Run(() => part.Rows[0].Cells[1].Value));
            Assert.Equal("7", Ui.Run(() => ((DataTable)diff.DataSource).Rows[0][1]));
            Assert.Equal("150,250", Ui.Run(() => other.Rows[1].Cells[1].Value));

            Ui.Run(() => dlg.Close());
            shown();
        }

        [Fact]
        public void LineBreakKeepsItsHeightWhenLaidOutAgain()
        {
            ULayoutStream ls = new ULayoutStream();
            // Element heights and spacing give 8 + 20 + 8 + 30 = 66 for the second element, and
            // laying out again must not add the break height twice.
            ls.Relayout(0, 0, 200, 1000);
            ls.AddElement(new BaseElement(), 50, 20);
            ls.AddNL(30);
            IUiElement b = ls.AddElement(new BaseElement(), 50, 20);
            // space 8, row of 20, space 8, break of 30
            Assert.Equal(66, b.Bound.Y);
            ls.Relayout(0, 0, 200, 1000);
            Assert.Equal(66, b.Bound.Y);
        }

        [Fact]
        public void SettingDialogReportsAPlcThatIsDown()
        {
            // The second PLC is replaced by an address with no server, so btnRead must show the
            // failure box and leave m_readOk false.
            VPlcXinje[] plcs = VMonitor.PLC;
            try
            {
                VMonitor.PLC = new VPlcXinje[] { plcs[0], new VPlcXinje("127.0.0.9", 502) };
                Func<object> shown = Ui.Start(() => { Ui.Field<ToolStrip>(w.Form, "tsMain").Items["btnSetting"].PerformClick(); });
                dlgSettingPLC dlg = Ui.Open<dlgSettingPLC>();
                Func<object> read = Ui.Start(() => { Ui.Field<Button>(dlg, "btnRead").PerformClick(); });
                Assert.Contains("读PLC配置失败", Ui.CloseBox());
                read();
                Assert.False(w.Setting.m_readOk);
                Ui.Run(() => dlg.Close());
                shown();
            }
            finally
            {
                VMonitor.PLC = plcs;
            }
        }
    }
}
