/*
 * Tests that bind form controls to PLC addresses on a served module. HmiForm builds one form of
 * PlcTextBox, PlcLabel, PlcButton and PlcComboBox controls, used by three of the tests: VHmiApi
 * polls it and writes edits back, saves and loads its bindings as XML, and InitRole locks controls
 * by role. Another test drives VBiliHmi's tag-string bindings on plain controls with a WinForms
 * timer, and the last checks VAlarmMan and VIOMonitor rows against raised coils. Raise fires
 * Enter, Leave and mouse events through reflection, without real input.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ZALVARO.Tests
{
    public class HmiTests
    {
        static void Raise(Control c, string method, EventArgs e)
        {
            // Looks the method up on Control itself, so it works on any derived control for
            // Control's protected On... methods that take one argument.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        static ButtonStyle[] Styles(params string[] s)
        {
            // Each string goes through ButtonStyle.FromString as text, value and colour, for
            // example 运行,1,#00FF00 when the watched value is 1.
            return s.Select(x => { ButtonStyle b = new ButtonStyle(); b.FromString(x); return b; }).ToArray();
        }

        static Form HmiForm()
        {
            Form f = new Form();
            f.Controls.Add(new Button { Name = "btnFocus" });   // the focused box is not refreshed
            // D100 holds 253 in the binding test and shows as 25.3 with one decimal.
            f.Controls.Add(new PlcTextBox { Name = "tbDec", PlcShowSoon = true, Tag = "温度", PlcNumberStyle = { Address = "D100", Decimals = 1, IsDWord = false, MinValue = -50 } });
            f.Controls.Add(new PlcTextBox { Name = "tbFloat", PlcShowSoon = true, Tag = "速度", PlcNumberStyle = { Address = "D110", Decimals = 2, NumberType = VNumberType.Float } });
            f.Controls.Add(new PlcTextBox { Name = "tbHex", PlcShowSoon = true, Tag = "状态", PlcNumberStyle = { Address = "D120", NumberType = VNumberType.Hex, IsDWord = false } });
            f.Controls.Add(new PlcTextBox { Name = "tbChar", PlcShowSoon = true, Tag = "代号", PlcNumberStyle = { Address = "D130", NumberType = VNumberType.Char, IsDWord = false } });
            // tbAdmin needs roleAdmin to edit and reads D132 as unsigned.
            f.Controls.Add(new PlcTextBox { Name = "tbAdmin", Tag = "上限", PlcNumberStyle = { Address = "D132", NumberType = VNumberType.Unsigned, RoleLevel = VRoleLevel.roleAdmin, MinValue = 0, MaxValue = 900 } });
            // The label shows the style whose value matches M20: 停止 for 0 and 运行 for 1, each with
            // its colour.
            f.Controls.Add(new PlcLabel { Name = "lblRun", PlcAddressWatch = "M20", PlcStyles = Styles("停止,0,#FF0000", "运行,1,#00FF00") });
            // btnSwap toggles M21 on each click and takes its text from D140 through its styles;
            // btnPress sets M22 on mouse down, clears it on mouse up, and needs roleSuperAdmin.
            f.Controls.Add(new PlcButton { Name = "btnSwap", Text = "风机", PlcAddressAction = "M21", PlcAddressWatch = "D140", PlcButtonType = ButtonType.Swap, PlcStyles = Styles("低,0,#FFFFFF", "高,5,#0000FF") });
            f.Controls.Add(new PlcButton { Name = "btnPress", Text = "点动", PlcAddressAction = "M22", PlcAddressWatch = "M22", PlcButtonType = ButtonType.Down1Up0, PlcRoleLevel = VRoleLevel.roleSuperAdmin });
            // The combo box selects the index it reads from D150 and writes a newly chosen index
            // back.
            PlcComboBox cb = new PlcComboBox { Name = "cbMode", PlcAddress = "D150" };
            cb.Items.AddRange(new object[] { "手动", "自动", "维修" });
            f.Controls.Add(cb);
            return f;
        }

        [Fact]
        public void FormBindingPollsShowsAndWritesBack()
        {
            VPlcXinje plc = Plc.Connect("127.0.0.6");
            plc.WriteWord("D100", 253);
            plc.WriteFloat("D110", 1.25f);
            plc.WriteWord("D120", 0x1A);
            plc.WriteWord("D130", (short)'A');
            // unchecked keeps the bit pattern of 40000 in a short, and the unsigned box shows it
            // as 40000.
            plc.WriteWord("D132", unchecked((short)40000));
            plc.WriteCoil("M20", true);
            plc.WriteWord("D140", 5);
            plc.WriteWord("D150", 2);
            VHmiApi api = new VHmiApi();
            Form f = Ui.Run(() =>
            {
                Form x = HmiForm();
                x.Show();
                // The updater gets the handle of the shown form; StopUpdate and UninitUpdater undo
                // this in finally.
                VUiUpdater.InitUpdater(x.Handle);
                api.InitForm(x);
                return x;
            });
            Func<string, Control> c = n => f.Controls[n];
            // The link is set after InitForm and before StartUpdate, so polling starts with a
            // module to read.
            api.MB = plc;
            api.StartUpdate();
            try
            {
                // 253 with one decimal, 1.25 with two, 0x1A as hex 1A, the char code of A, and
                // 40000 as unsigned.
                Assert.True(Ui.Wait(() => Ui.Run(() => c("tbDec").Text == "25.3" && c("tbFloat").Text == "1.25" && c("tbHex").Text == "1A" && c("tbChar").Text == "A" && c("tbAdmin").Text == "40000")));
                Assert.True(Ui.Wait(() => Ui.Run(() => c("lblRun").Text == "运行" && c("lblRun").BackColor.G == 255 && c("btnSwap").Text == "高")));
                Assert.True(Ui.Wait(() => Ui.Run(() => ((ComboBox)c("cbMode")).SelectedIndex == 2)));

                // a default (decimal) box is written through the Integer branch, scaled by its decimals
                Ui.Run(() => { Raise(c("tbDec"), "OnEnter", EventArgs.Empty); c("tbDec").Text = "30.5"; Raise(c("tbDec"), "OnLeave", EventArgs.Empty); });
                // 30.5 with one decimal is stored as 305.
                Assert.Equal(305, plc.ReadWord("D100"));
                // the hex box shows what it writes back: leaving it untouched keeps the value
                Ui.Run(() => { Raise(c("tbHex"), "OnEnter", EventArgs.Empty); Raise(c("tbHex"), "OnLeave", EventArgs.Empty); });
                Assert.Equal(0x1A, plc.ReadWord("D120"));
                Ui.Run(() => { Raise(c("tbHex"), "OnEnter", EventArgs.Empty); c("tbHex").Text = "1F"; Raise(c("tbHex"), "OnLeave", EventArgs.Empty); });
                // Hex 1F is stored as 31.
                Assert.Equal(31, plc.ReadWord("D120"));
                Ui.Run(() => { Raise(c("tbFloat"), "OnEnter", EventArgs.Empty); c("tbFloat").Text = "2.5"; Raise(c("tbFloat"), "OnLeave", EventArgs.Empty); });
                Assert.Equal(2.5f, plc.ReadFloat("D110"));
                // Each write is also logged to OPT_ plus today's date, with address, Tag and the
                // entered text.
                string opt = File.ReadAllText(Path.Combine(VPath.GetAppPath(), "log", "OPT_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
                Assert.Contains("[D100][温度]:30.5", opt);

                // Two clicks toggle M21 on and then off again.
                Ui.Run(() => ((Button)c("btnSwap")).PerformClick());
                Assert.True(plc.ReadCoil("M21"));
                Ui.Run(() => ((Button)c("btnSwap")).PerformClick());
                Assert.False(plc.ReadCoil("M21"));
                Ui.Run(() => Raise(c("btnPress"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));
                Assert.True(plc.ReadCoil("M22"));
                Ui.Run(() => Raise(c("btnPress"), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));
                Assert.False(plc.ReadCoil("M22"));
                // Choosing index 1 writes 1 to D150.
                Ui.Run(() => ((ComboBox)c("cbMode")).SelectedIndex = 1);
                Assert.Equal(1, plc.ReadWord("D150"));
            }
            finally
            {
                // Polling stops before the updater is undone and the form closed.
                api.StopUpdate();
                Ui.Run(() => { VUiUpdater.UninitUpdater(); f.Close(); });
            }
        }

        [Fact]
        public void BindingsSurviveSaveXmlAndLoadXml()
        {
            string xml = Path.Combine(VPath.GetAppPath(), "hmi-test.xml");
            VHmiApi api = new VHmiApi();
            Ui.Run(() =>
            {
                Form a = HmiForm();
                // Saves the bindings of form a, by control name.
                api.SaveXml(a, xml);
                Form b = new Form();
                // ToArray is needed because adding a control to b removes it from the source
                // form's collection during the loop; clearing the number and button styles means
                // anything they hold after LoadXml came from the file.
                foreach (Control x in HmiForm().Controls.Cast<Control>().ToArray())
                {
                    if (x is PlcTextBox) ((PlcTextBox)x).PlcNumberStyle = new NumberStyle();
                    if (x is PlcButton) ((PlcButton)x).PlcStyles = null;
                    b.Controls.Add(x);
                }
                api.LoadXml(b, xml);
                foreach (string n in new[] { "tbDec", "tbFloat", "tbHex", "tbChar", "tbAdmin" })
                {
                    // NumberStyle.ToString serves as a summary of each style for the comparison.
                    Assert.Equal(((PlcTextBox)a.Controls[n]).PlcNumberStyle.ToString(), ((PlcTextBox)b.Controls[n]).PlcNumberStyle.ToString());
                }
                // The number type, button type, action address, styles and watch address all come
                // back from the file.
                Assert.Equal(VNumberType.Unsigned, ((PlcTextBox)b.Controls["tbAdmin"]).PlcNumberStyle.NumberType);
                PlcButton bs = (PlcButton)b.Controls["btnSwap"];
                Assert.Equal(ButtonType.Swap, bs.PlcButtonType);
                Assert.Equal("M21", bs.PlcAddressAction);
                Assert.Equal(((PlcButton)a.Controls["btnSwap"]).PlcStyles[1].ToString(), bs.PlcStyles[1].ToString());
                Assert.Equal("M20", ((PlcLabel)b.Controls["lblRun"]).PlcAddressWatch);
            });
        }

        [Fact]
        public void InitRoleFollowsTheLoggedInUser()
        {
            VHmiApi api = new VHmiApi();
            // m_user is static and shared with the rest of the app, so it is saved here and
            // restored in finally.
            string user = dlgLogin.m_user;
            try
            {
                Ui.Run(() =>
                {
                    Form f = HmiForm();
                    // As user, tbAdmin (roleAdmin) is read-only, tbDec (no role level) stays
                    // editable, btnPress (roleSuperAdmin) is disabled and btnSwap stays enabled.
                    dlgLogin.m_user = "user";
                    api.InitRole(f);
                    Assert.True(((TextBox)f.Controls["tbAdmin"]).ReadOnly);
                    Assert.False(((TextBox)f.Controls["tbDec"]).ReadOnly);
                    Assert.False(f.Controls["btnPress"].Enabled);
                    Assert.True(f.Controls["btnSwap"].Enabled);
                    // admin unlocks tbAdmin but still not btnPress; only sa enables btnPress.
                    dlgLogin.m_user = "admin";
                    api.InitRole(f);
                    Assert.False(((TextBox)f.Controls["tbAdmin"]).ReadOnly);
                    Assert.False(f.Controls["btnPress"].Enabled);
                    dlgLogin.m_user = "sa";
                    api.InitRole(f);
                    Assert.True(f.Controls["btnPress"].Enabled);
                });
            }
            finally
            {
                dlgLogin.m_user = user;
            }
        }

        [Fact]
        public void BiliHmiTagsReachTheirTypedBranches()
        {
            VPlcXinje plc = Plc.Connect("127.0.0.6");
            plc.WriteFloat("D300", 2.5f);
            plc.WriteWord("D310", 123);
            plc.WriteWord("D320", 0x1A);
            plc.WriteCoil("M30", true);
            // A WinForms timer drives VBiliHmi's polling, and it is started only after MB is set.
            Timer tmr = null;
            Form f = Ui.Run(() =>
            {
                Form x = new Form();
                x.Controls.Add(new Button { Name = "btnFocus" });
                // From its text the box binds to D300 and shows the float 2.5 as 2.50.
                x.Controls.Add(new TextBox { Name = "tbF", Text = "TF-F2-D300" });
                // Shows D310's 123 as 1.23 and writes 0.29 back as 29.
                x.Controls.Add(new TextBox { Name = "tbI", Text = "UD-TD-F2-B16-D310" });
                // Shows D320 in hex and writes 1F back as 31.
                x.Controls.Add(new TextBox { Name = "tbH", Text = "TH-B16-D320" });
                // Labels and buttons carry their binding in Tag: the label turns green while M30
                // is set, btnS sets M31 on click, and btnP holds M32 only while the mouse is down.
                x.Controls.Add(new Label { Name = "lblM", Tag = "M30" });
                x.Controls.Add(new Button { Name = "btnS", Tag = "US-M31" });
                x.Controls.Add(new Button { Name = "btnP", Tag = "M32" });
                tmr = new Timer { Interval = 100 };
                VBiliHmi.InitForm(x, tmr);
                x.Show();
                return x;
            });
            // VBiliHmi takes the MB link of the module, not the VPlcXinje itself.
            VBiliHmi.MB = plc.MB;
            Ui.Run(() => tmr.Start());
            Func<string, Control> c = n => f.Controls[n];
            try
            {
                Assert.True(Ui.Wait(() => Ui.Run(() => c("tbF").Text == "2.50" && c("tbI").Text == "1.23" && c("tbH").Text == "1A" && c("lblM").BackColor == Color.Green)));
                // The timer is stopped first so a poll cannot overwrite the edited texts before
                // they are written on leave.
                Ui.Run(() => { tmr.Stop(); c("tbI").Text = "0.29"; Raise(c("tbI"), "OnLeave", EventArgs.Empty); c("tbH").Text = "1F"; Raise(c("tbH"), "OnLeave", EventArgs.Empty); c("tbF").Text = "-0.5"; Raise(c("tbF"), "OnLeave", EventArgs.Empty); });
                Assert.Equal(29, plc.ReadWord("D310"));
                Assert.Equal(31, plc.ReadWord("D320"));
                Assert.Equal(-0.5f, plc.ReadFloat("D300"));
                Ui.Run(() => ((Button)c("btnS")).PerformClick());
                Assert.True(plc.ReadCoil("M31"));
                Ui.Run(() => Raise(c("btnP"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));
                Assert.True(plc.ReadCoil("M32"));
                Ui.Run(() => Raise(c("btnP"), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));
                Assert.False(plc.ReadCoil("M32"));
                // with no link set, leaving a box writes nothing
                VBiliHmi.MB = null;
                Ui.Run(() => { c("tbI").Text = "1"; Raise(c("tbI"), "OnLeave", EventArgs.Empty); });
                Assert.Equal(29, plc.ReadWord("D310"));
            }
            finally
            {
                // Reset here so the static link does not carry into later tests.
                VBiliHmi.MB = null;
                Ui.Run(() => f.Close());
            }
        }

        [Fact]
        public void AlarmGridAndIoRowsFollowTheRaisedBits()
        {
            VPlcXinje plc = Plc.Connect("127.0.0.6");
            string xml = Path.Combine(VPath.GetAppPath(), "io-test.xml");
            // IO rows for M0, M2000 and M2001; only M2000 is raised below, so row 1 turns green
            // and row 2 does not.
            File.WriteAllText(xml, "<items><item addr=\"M0\" content=\"启动\"/><item addr=\"M2000\" content=\"边界\"/><item addr=\"M2001\" content=\"末尾\"/></items>");
            MyDataGridView alarms = null;
            DataGridView io = null;
            VAlarmMan am = new VAlarmMan();
            VIOMonitor iom = new VIOMonitor();
            Ui.Run(() =>
            {
                // The updater is bound to the host form's handle, since these grids live on it.
                VUiUpdater.InitUpdater(Ui.Host.Handle);
                alarms = new MyDataGridView();
                alarms.Columns.Add("a", "a");
                alarms.Columns.Add("b", "b");
                io = new DataGridView();
                io.Columns.Add("a", "a");
                io.Columns.Add("b", "b");
                Ui.Host.Controls.Add(alarms);
                Ui.Host.Controls.Add(io);
                iom.Load(xml, io);
            });
            // Two alarm rules; with only M61 raised, one row for M61 appears.
            am.Load(VJson.Decode("[{addr:\"M60\",content:\"超温\"},{addr:\"M61\",content:\"断路\"}]"), alarms);
            plc.WriteCoil("M61", true);
            plc.WriteCoil("M2000", true);
            // Update returns true when the set of raised alarms has changed: a second call with
            // nothing new returns false, and clearing M61 returns true again and empties the grid.
            Assert.True(am.Update(plc));
            Assert.True(am.HappenAlarm);
            Assert.True(Ui.Wait(() => Ui.Run(() => alarms.RowCount == 1 && "M61".Equals(alarms.Rows[0].Cells[0].Value))));
            Assert.False(am.Update(plc));

            // iom.Update also reports the change, and then the row colours follow the raised bits.
            Assert.True(iom.Update(plc));
            Assert.True(Ui.Wait(() => Ui.Run(() => io.Rows[1].DefaultCellStyle.BackColor == Color.Green)));
            Assert.NotEqual(Color.Green, Ui.Run(() => io.Rows[2].DefaultCellStyle.BackColor));
            plc.WriteCoil("M61", false);
            Assert.True(am.Update(plc));
            Assert.True(Ui.Wait(() => Ui.Run(() => alarms.RowCount == 0)));
        }
    }
}
