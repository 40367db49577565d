/*
 * Connects a form's PLC-bound text boxes, buttons, labels and combo boxes to the link held in MB.
 * InitForm walks the control tree, wires input handlers and sorts the controls into refresh lists,
 * so it must run before StartUpdate. StartUpdate starts a background thread that reads the boxes
 * without PlcShowSoon once. Then, every 400 ms, it refreshes the PlcShowSoon boxes, labels,
 * buttons and combo boxes from the PLC and calls Update on the bound IO monitors and alarm
 * manager. User input flows the other way: buttons write M coils, combo boxes write their index,
 * and text boxes validate, scale and write D registers when focus leaves. LoadXml and SaveXml
 * store per-control settings by control name, InitRole applies read-only and enabled state from
 * the current role, and ParsePlcAddress turns address text into a number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Threading;

namespace ZALVARO
{
    /// <summary>
    /// State is built by InitForm and read by the polling thread, while the event handlers send
    /// every write through MB.
    /// </summary>
    public class VHmiApi
    {
        /// <summary>
        /// Optional monitors and alarm manager set by BindIO and BindAlarm; each is updated once
        /// per polling cycle, after the controls, and skipped while null.
        /// </summary>
        private VIOMonitor m_iomIn;
        private VIOMonitor m_iomOut;
        private VAlarmMan m_alarmMan;
        /// <summary>
        /// The polling thread; null while stopped, so StartUpdate creates at most one at a time.
        /// </summary>
        private Thread m_thd;
        /// <summary>
        /// Loop flag: StopUpdate clears it, and both the thread loop and each refresh loop test it
        /// so they can finish early.
        /// </summary>
        private bool m_bLoop = false;

        /// <summary>
        /// Text boxes with PlcShowSoon, refreshed on every cycle.
        /// </summary>
        private List<PlcTextBox> m_lstUpdateBox = new List<PlcTextBox>();
        /// <summary>
        /// Text boxes without PlcShowSoon, read only once when the polling thread starts.
        /// </summary>
        private List<PlcTextBox> m_lstBox = new List<PlcTextBox>();
        private List<PlcLabel> m_lstUpdateLbl = new List<PlcLabel>();
        private List<PlcButton> m_lstUpdateBtn = new List<PlcButton>();
        private List<PlcComboBox> m_lstUpdateComboBox = new List<PlcComboBox>();
        /// <summary>
        /// Text of the focused box at the moment it got focus, compared on leave to decide whether
        /// to log; one field is enough because only one box has focus at a time.
        /// </summary>
        private string m_txtOld = "";
        /// <summary>
        /// PLC link used for all reads and writes; while it is null the refresh methods read
        /// nothing.
        /// </summary>
        private VPlcXinje m_mbCurr;

        public void InitForm(Form frm)
        {
            InitForm(frm.Controls);
        }

        /// <summary>
        /// A missing file is not an error: the method returns and the controls keep their current
        /// settings. The document's first child node is taken as the root, holding one child
        /// element per control as SaveXml writes them.
        /// </summary>
        public void LoadXml(Form frm, string filename)
        {
            if(!System.IO.File.Exists(filename))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);

            LoadXml(frm.Controls, doc.ChildNodes[0]);
        }

        /// <summary>
        /// Either argument may be null; ThreadMain skips a null monitor.
        /// </summary>
        public void BindIO(VIOMonitor iomIn, VIOMonitor iomOut)
        {
            this.m_iomIn = iomIn;
            this.m_iomOut = iomOut;
        }

        public void BindAlarm(VAlarmMan alarmMan)
        {
            this.m_alarmMan = alarmMan;
        }

        /// <summary>
        /// Sets the flag before checking the thread, so a second call while running keeps the one
        /// existing thread. Set MB before calling, because the boxes without PlcShowSoon are read
        /// only once at thread start and updateBox reads nothing while MB is null.
        /// </summary>
        public void StartUpdate()
        {
            m_bLoop = true;
            if (m_thd == null)
            {
                m_thd = new Thread(ThreadMain);
                m_thd.Start();
            }
        }

        /// <summary>
        /// Join blocks the caller until the thread leaves its loop, which can take up to one 400 ms
        /// sleep plus the cycle in progress; the thread is then dropped so StartUpdate can create a
        /// new one.
        /// </summary>
        public void StopUpdate()
        {
            m_bLoop = false;
            if (m_thd != null)
            {
                m_thd.Join();
                m_thd = null;
            }
        }

        void ThreadMain()
        {
            // One-time read of the boxes without PlcShowSoon; a failure on any box is logged and
            // ends this pass for the boxes after it.
            try
            {
                foreach (var t in m_lstBox)
                {
                    updateBox(t);
                }
            }
            catch (Exception ex)
            {
                VLog.AddError(ex.Message);
            }

            // Each cycle sleeps first, so the first refresh comes 400 ms after start.
            while (m_bLoop)
            {
                Thread.Sleep(400);

                try
                {
                    // Order within a cycle: PlcShowSoon boxes, labels, buttons, combo boxes, then
                    // the monitors and alarm manager. An exception not caught inside a refresh
                    // method skips the rest of this cycle and is logged, and the loop goes on.
                    updateBox();
                    updateLbl();
                    updateBtn();
                    updateComboBox();

                    if(m_iomIn != null)
                    {
                        m_iomIn.Update(m_mbCurr);
                    }

                    if (m_iomOut != null)
                    {
                        m_iomOut.Update(m_mbCurr);
                    }

                    if(m_alarmMan != null)
                    {
                        m_alarmMan.Update(m_mbCurr);
                    }
                }
                catch (Exception ex)
                {
                    VLog.AddError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Recurses into any control that has children, and such a container is not itself checked
        /// for the PLC types. Each PLC control is matched to the child element of items that
        /// carries the control's Name. Combo boxes are not read, matching SaveXml.
        /// </summary>
        private void LoadXml(Control.ControlCollection ctrls, XmlNode items)
        {
            foreach (Control ctrl in ctrls)
            {
                if (ctrl.Controls != null && ctrl.Controls.Count > 0)
                {
                    LoadXml(ctrl.Controls, items);
                }
                else if (ctrl is PlcTextBox)
                {
                    PlcTextBox tb = ctrl as PlcTextBox;
                    // SelectSingleNode takes the name as an XPath expression, so it finds a child
                    // element of that name.
                    XmlNode item = items.SelectSingleNode(tb.Name);
                    tb.PlcNumberStyle.FromString(item.Attributes["PlcNumberStyle"].Value);
                    tb.PlcReadOnly = bool.Parse(item.Attributes["PlcReadOnly"].Value);
                }
                else if(ctrl is PlcButton)
                {
                    PlcButton btn = ctrl as PlcButton;
                    XmlNode item = items.SelectSingleNode(btn.Name);

                    btn.PlcAddressAction = item.Attributes["PlcAddressAction"].Value;
                    btn.PlcAddressWatch = item.Attributes["PlcAddressWatch"].Value;
                    // The type text is matched exactly, and any other text, Swap included, gives
                    // Swap. The accepted strings are the enum names that SaveXml writes.
                    string st = item.Attributes["PlcButtonType"].Value;

                    if (st.Equals("AllOff"))
                    {
                        btn.PlcButtonType = ButtonType.AllOff;
                    }
                    else if (st.Equals("AllOn"))
                    {
                        btn.PlcButtonType = ButtonType.AllOn;
                    }
                    else if (st.Equals("Down1Up0"))
                    {
                        btn.PlcButtonType = ButtonType.Down1Up0;
                    }
                    else
                    {
                        btn.PlcButtonType = ButtonType.Swap;
                    }

                    // PlcStyles is replaced by a new array with one ButtonStyle per child node in
                    // document order, each built from its value attribute; no children gives an
                    // empty array.
                    int i = 0;
                    btn.PlcStyles = new ButtonStyle[item.ChildNodes.Count];
                    foreach (XmlNode style in item.ChildNodes)
                    {
                        st = style.Attributes["value"].Value;
                        btn.PlcStyles[i] = new ButtonStyle();
                        btn.PlcStyles[i].FromString(st);
                        ++i;
                    }
                }
                else if (ctrl is PlcLabel)
                {
                    PlcLabel lbl = ctrl as PlcLabel;
                    XmlNode item = items.SelectSingleNode(lbl.Name);

                    lbl.PlcAddressWatch = item.Attributes["PlcAddressWatch"].Value;

                    // Same style rebuild as for buttons.
                    int i = 0;
                    lbl.PlcStyles = new ButtonStyle[item.ChildNodes.Count];
                    foreach (XmlNode style in item.ChildNodes)
                    {
                        string st = style.Attributes["value"].Value;
                        lbl.PlcStyles[i] = new ButtonStyle();
                        lbl.PlcStyles[i].FromString(st);
                        ++i;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new document with an items root and overwrites filename with it; controls
        /// appear in the order the control tree is walked.
        /// </summary>
        public void SaveXml(Form frm, string filename)
        {
            XmlDocument doc = new XmlDocument();

            XmlNode items = doc.CreateElement("items");
            doc.AppendChild(items);

            SaveXml(frm.Controls, doc, items);

            doc.Save(filename);
        }

        /// <summary>
        /// Same walk as LoadXml: containers are only descended into. Each text box, button and
        /// label becomes an element named after the control, with the attributes LoadXml reads
        /// back; combo boxes are not saved.
        /// </summary>
        private void SaveXml(Control.ControlCollection ctrls, XmlDocument doc, XmlNode items)
        {
            foreach (Control ctrl in ctrls)
            {
                if (ctrl.Controls != null && ctrl.Controls.Count > 0)
                {
                    SaveXml(ctrl.Controls, doc, items);
                }
                else if(ctrl is PlcTextBox)
                {
                    PlcTextBox tb = ctrl as PlcTextBox;
                    XmlNode item = doc.CreateElement(tb.Name);
                    XmlAttribute attr = doc.CreateAttribute("PlcNumberStyle");
                    item.Attributes.Append(attr);
                    attr.Value = tb.PlcNumberStyle.ToString();
                    XmlAttribute attr1 = doc.CreateAttribute("PlcReadOnly");
                    item.Attributes.Append(attr1);
                    attr1.Value = tb.PlcReadOnly.ToString();

                    items.AppendChild(item);
                }
                else if (ctrl is PlcButton)
                {
                    PlcButton btn = ctrl as PlcButton;
                    XmlNode item = doc.CreateElement(btn.Name);
                    items.AppendChild(item);

                    XmlAttribute attr = doc.CreateAttribute("PlcAddressAction");
                    item.Attributes.Append(attr);
                    attr.Value = btn.PlcAddressAction.ToString();
                    XmlAttribute attr1 = doc.CreateAttribute("PlcAddressWatch");
                    item.Attributes.Append(attr1);
                    attr1.Value = btn.PlcAddressWatch.ToString();
                    XmlAttribute attr2 = doc.CreateAttribute("PlcButtonType");
                    item.Attributes.Append(attr2);
                    // Enum ToString gives the member name, one of the four texts LoadXml matches.
                    attr2.Value = btn.PlcButtonType.ToString();

                    // A null style array writes no style elements, which LoadXml reads back as an
                    // empty array.
                    if (btn.PlcStyles != null)
                    {
                        foreach (var bs in btn.PlcStyles)
                        {
                            XmlNode style = doc.CreateElement("style");
                            item.AppendChild(style);

                            XmlAttribute attrst = doc.CreateAttribute("value");
                            style.Attributes.Append(attrst);
                            attrst.Value = bs.ToString();
                        }
                    }
                }
                else if (ctrl is PlcLabel)
                {
                    PlcLabel lbl = ctrl as PlcLabel;
                    XmlNode item = doc.CreateElement(lbl.Name);
                    items.AppendChild(item);

                    XmlAttribute attr1 = doc.CreateAttribute("PlcAddressWatch");
                    item.Attributes.Append(attr1);
                    attr1.Value = lbl.PlcAddressWatch.ToString();

                    if (lbl.PlcStyles != null)
                    {
                        foreach (var bs in lbl.PlcStyles)
                        {
                            XmlNode style = doc.CreateElement("style");
                            item.AppendChild(style);

                            XmlAttribute attrst = doc.CreateAttribute("value");
                            style.Attributes.Append(attrst);
                            attrst.Value = bs.ToString();
                        }
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Reads the current role from VRole at call time, so it must run again after the role
        /// changes for the states to follow.
        /// </summary>
        public void InitRole(Form frm)
        {
            InitRole(frm.Controls);
        }

        private void InitRole(Control.ControlCollection ctrls)
        {
            foreach (Control ctrl in ctrls)
            {
                if (ctrl.Controls != null && ctrl.Controls.Count > 0)
                {
                    InitRole(ctrl.Controls);
                }
                else if (ctrl is PlcTextBox)
                {
                    PlcTextBox tb = ctrl as PlcTextBox;
                    // A box is read-only if it is marked PlcReadOnly, or its RoleLevel is
                    // roleAdmin and the user is not admin, or roleSuperAdmin and the user is not
                    // super admin; other levels add no limit. Example: PlcReadOnly false,
                    // roleAdmin and IsAdmin false give read-only.
                    tb.ReadOnly = (tb.PlcReadOnly || (tb.PlcNumberStyle.RoleLevel == VRoleLevel.roleAdmin ? !VRole.IsAdmin() : (tb.PlcNumberStyle.RoleLevel == VRoleLevel.roleSuperAdmin ? !VRole.IsSupperAdmin() : false)));
                    // Clears the shown value; updateBox writes it again the next time it reads
                    // this box, because the text then differs.
                    tb.Text = "";
                }
                else if (ctrl is PlcButton)
                {
                    PlcButton btn = ctrl as PlcButton;
                    // Enabled for roleUser, for roleAdmin only if IsAdmin, and for roleSuperAdmin
                    // only if IsSupperAdmin; any other level disables the button, unlike text
                    // boxes, where other levels add no limit.
                    btn.Enabled = (btn.PlcRoleLevel == VRoleLevel.roleUser || (btn.PlcRoleLevel == VRoleLevel.roleAdmin ? VRole.IsAdmin() : (btn.PlcRoleLevel == VRoleLevel.roleSuperAdmin ? VRole.IsSupperAdmin() : false)));
                }
                else if (ctrl is PlcComboBox)
                {
                    PlcComboBox cb = ctrl as PlcComboBox;
                    // Same rule as for buttons.
                    cb.Enabled = (cb.PlcRoleLevel == VRoleLevel.roleUser || (cb.PlcRoleLevel == VRoleLevel.roleAdmin ? VRole.IsAdmin() : (cb.PlcRoleLevel == VRoleLevel.roleSuperAdmin ? VRole.IsSupperAdmin() : false)));
                }
            }
        }

        /// <summary>
        /// The link can be swapped at any time; the polling thread reads the field again on each
        /// use.
        /// </summary>
        public VPlcXinje MB
        {
            get { return m_mbCurr; }
            set { m_mbCurr = value; }
        }

        /// <summary>
        /// Turns address text into a numeric address and says whether it is a coil. Returns false
        /// for empty text or an unknown first letter, with address 0 and isCoil false; malformed
        /// numbers make int.Parse throw. Two-letter prefixes are tested before the one-letter
        /// prefix that shares their first letter, so SM and SD come before S and TD before T.
        /// </summary>
        public static bool ParsePlcAddress(string s, out int address, out bool isCoil)
        {
            address = 0;
            isCoil = false;

            if (s.Equals(""))
            {
                return false;
            }

            if (s[0] == 'D')
            {
                // D with a dot names a bit of a D word and is placed in the coil range above
                // 100000. Example: D100.3 gives 100 * 16 = 1600, bit 3 becomes 11, so 1611 +
                // 100000 = 101611.
                if (s.IndexOf('.') > 0)
                {
                    isCoil = true;
                    string[] tmp = s.Split('.');
                    address = int.Parse(tmp[0].Substring(1));
                    address = address * 16;
                    int tt = int.Parse(tmp[1]);
                    // Bit indexes 0 to 7 move up by 8 and 8 to 15 move down by 8, which swaps the
                    // two byte halves: 12 becomes 4.
                    tt = (tt < 8 ? (tt + 8) : (tt - 8));
                    address = address + tt;
                    address = address + 100000;
                }
                else
                {
                    // D without a dot is a plain register number: D200 gives 200 and is not a
                    // coil.
                    address = int.Parse(s.Substring(1));
                }
            }
            else if (s[0] == 'A')
            {
                isCoil = true;
                string[] tmp = s.Split('.');
                if (tmp.Length == 2)
                {
                    // The bit part is hex: A5.F gives 5 * 16 + 15 = 95, plus 100000 = 100095.
                    address = int.Parse(tmp[0].Substring(1));
                    address = address * 16;
                    address = address + int.Parse(tmp[1], System.Globalization.NumberStyles.HexNumber);
                    address = address + 100000;
                }
                else
                {
                    // Without a dot, the number after A is taken as the final address and must
                    // already be at least 100000.
                    address = int.Parse(s.Substring(1));
                    if (address < 100000)
                    {
                        throw new Exception("address must be more than 100000!");
                    }
                }

            }
            else if (s[0] == 'M')
            {
                isCoil = true;
                // M numbers pass through unchanged: M10 gives coil 10.
                address = int.Parse(s.Substring(1));
            }
            else if (s[0] == 'S' && s[1] == 'M')
            {
                // SM5 gives 5 + 36864 = 36869, a coil.
                isCoil = true;
                address = int.Parse(s.Substring(2));
                address = address + 36864;
            }
            else if (s[0] == 'S' && s[1] == 'D')
            {
                address = int.Parse(s.Substring(2));
                address = address + 28672;
            }
            else if (s[0] == 'S')
            {
                isCoil = true;
                address = int.Parse(s.Substring(1));
                address = address + 28672;
            }
            else if (s[0] == 'T' && s[1] == 'D')
            {
                address = int.Parse(s.Substring(2));
                address = address + 32768;
            }
            else if (s[0] == 'H' && s[1] == 'D')
            {
                address = int.Parse(s.Substring(2));
                address = address + 41088;
            }
            else if (s[0] == 'H' && s[1] == 'S' && s[2] == 'D')
            {
                // HSD reaches this branch because the HD test needs D as the second letter: HSD3
                // gives 3 + 47232 = 47235.
                address = int.Parse(s.Substring(3));
                address = address + 47232;
            }
            else if (s[0] == 'H' && s[1] == 'M')
            {
                isCoil = true;
                address = int.Parse(s.Substring(2));
                address = address + 49408;
            }
            else if (s[0] == 'X')
            {
                isCoil = true;
                int at = int.Parse(s.Substring(1));
                if (at >= 10000)
                {
                    // For 10000 and up, the digits after the leading 1 split into groups of 64,
                    // groups of 8 and a unit, and 256 is added. Example: X10203 gives 2 * 64 + 0 *
                    // 8 + 3 = 131, then 131 + 20480 + 256 = 20867.
                    address = (at - 10000) / 100 * 64 + (at % 100 / 10) * 8 + at % 10;
                    address += 20480 + 256;
                }
                else
                {
                    // The tens part counts in eights: X25 gives 2 * 8 + 5 = 21, then 21 + 20480 =
                    // 20501.
                    address = at / 10 * 8 + at % 10;
                    address += 20480;
                }
            }
            else if (s[0] == 'Y')
            {
                isCoil = true;
                int at = int.Parse(s.Substring(1));
                if (at >= 10000)
                {
                    // Same layout as X on the Y base: Y10 gives 1 * 8 + 0 + 24576 = 24584.
                    address = (at - 10000) / 100 * 64 + (at % 100 / 10) * 8 + at % 10;
                    address += 24576 + 256;
                }
                else
                {
                    address = at / 10 * 8 + at % 10;
                    address += 24576;
                }
            }
            else if (s[0] == 'T')
            {
                // Reached only when the TD test failed: T7 gives coil 7 + 40960 = 40967.
                isCoil = true;
                address = int.Parse(s.Substring(1));
                address = address + 40960;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Container controls are descended into but not wired themselves. Each call subscribes the
        /// handlers and appends to the lists again, so calling it twice on the same form doubles
        /// both the events and the refresh work.
        /// </summary>
        private void InitForm(Control.ControlCollection ctrls)
        {
            foreach (Control ctrl in ctrls)
            {
                if (ctrl.Controls != null && ctrl.Controls.Count > 0)
                {
                    InitForm(ctrl.Controls);
                }
                else if (ctrl is PlcTextBox)
                {
                    PlcTextBox tb = ctrl as PlcTextBox;
                    // Copies the designer's ReadOnly into PlcReadOnly, which InitRole then
                    // combines with the role check.
                    tb.PlcReadOnly = tb.ReadOnly;
                    tb.Enter += tb_Enter;
                    tb.Leave += tb_Leave;
                    tb.KeyPress += tb_KeyPress;
                    // PlcShowSoon decides whether the box is polled every cycle or read once at
                    // thread start.
                    if (tb.PlcShowSoon)
                    {
                        m_lstUpdateBox.Add(tb);
                    }
                    else
                    {
                        m_lstBox.Add(tb);
                    }
                }
                else if(ctrl is PlcButton)
                {
                    PlcButton btn = ctrl as PlcButton;
                    btn.Click += btn_Click;
                    btn.MouseDown += btn_MouseDown;
                    btn.MouseUp += btn_MouseUp;
                    m_lstUpdateBtn.Add(btn);
                }
                else if(ctrl is PlcLabel)
                {
                    PlcLabel lbl = ctrl as PlcLabel;
                    m_lstUpdateLbl.Add(lbl);
                }
                else if(ctrl is PlcComboBox)
                {
                    PlcComboBox cb = ctrl as PlcComboBox;
                    cb.ValueChange += new EventHandler(cb_ValueChange);
                    m_lstUpdateComboBox.Add(cb);
                }
            }

        }

        /// <summary>
        /// Writes the selected index as a word to the combo box's address exactly as given, with no
        /// prefix added, then logs the address, text and index. Any failure is discarded, and the
        /// auth time is reset either way.
        /// </summary>
        private void cb_ValueChange(object sender, EventArgs e)
        {
            try
            {
                PlcComboBox cb = sender as PlcComboBox;
                int v = cb.SelectedIndex;
                m_mbCurr.WriteWord(cb.PlcAddress, (short)v);
                VOptLog.AddLog(cb.PlcAddress, cb.Text, v.ToString());
            }
            catch (Exception ex)
            {
            }

            VRole.ResetAuthTime();
        }

        void tb_Enter(object sender, EventArgs e)
        {
            // Saves the text at the moment of focus for the change check in tb_Leave.
            m_txtOld = (sender as PlcTextBox).Text;
        }

        /// <summary>
        /// Together with MouseDown, makes a Down1Up0 button momentary: its M coil is true while the
        /// button is pressed and false on release. Other button types write nothing here.
        /// </summary>
        void btn_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                PlcButton btn = sender as PlcButton;
                if (btn.PlcButtonType == ButtonType.Down1Up0)
                {
                    m_mbCurr.WriteCoil("M" + btn.GetAddressAction(), false);
                }
            }
            catch(Exception ex)
            {

            }

            VRole.ResetAuthTime();
        }

        void btn_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                PlcButton btn = sender as PlcButton;
                if (btn.PlcButtonType == ButtonType.Down1Up0)
                {
                    m_mbCurr.WriteCoil("M" + btn.GetAddressAction(), true);
                }
            }
            catch (Exception ex)
            {

            }

            VRole.ResetAuthTime();
        }


        /// <summary>
        /// Swap reads the coil and writes the opposite value, AllOn writes true and AllOff writes
        /// false, each at M plus the action address. Down1Up0 writes nothing here because the mouse
        /// handlers write it, yet the log entry still runs with finalValue false.
        /// </summary>
        void btn_Click(object sender, EventArgs e)
        {
            try
            {
                PlcButton btn = sender as PlcButton;
                bool finalValue = false;
                if (btn.PlcButtonType == ButtonType.Swap)
                {
                    bool t = m_mbCurr.ReadCoil("M" + btn.GetAddressAction());
                    if (t)
                    {
                        m_mbCurr.WriteCoil("M" + btn.GetAddressAction(), finalValue = false);
                    }
                    else
                    {
                        m_mbCurr.WriteCoil("M" + btn.GetAddressAction(), finalValue = true);
                    }
                }
                else if (btn.PlcButtonType == ButtonType.AllOn)
                {
                    m_mbCurr.WriteCoil("M" + btn.GetAddressAction(), finalValue = true);
                }
                else if (btn.PlcButtonType == ButtonType.AllOff)
                {
                    m_mbCurr.WriteCoil("M" + btn.GetAddressAction(), finalValue = false);
                }
                // The log gets an empty address, the button text, and the on or off text for the
                // final value.
                VOptLog.AddLog("", btn.Text, finalValue ? "开" : "关");
            }
            catch (Exception ex)
            {

            }

            VRole.ResetAuthTime();
        }

        /// <summary>
        /// Enter is turned into Tab, which moves focus on so that tb_Leave runs and the value is
        /// written.
        /// </summary>
        void tb_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                SendKeys.Send("{tab}");
            }
        }

        /// <summary>
        /// Validates the text according to the box's NumberType and writes it to D plus its
        /// address. On a format or range error it shows a message, selects all the text, takes
        /// focus back and writes nothing. A NumberType outside the five handled types writes
        /// nothing.
        /// </summary>
        void tb_Leave(object sender, EventArgs e)
        {
            PlcTextBox tb = sender as PlcTextBox;
            // Read-only boxes, whether set so in the designer or by role, never write.
            if (tb.ReadOnly)
            {
                return;
            }

            // Logs and resets the auth time only when the text changed since focus; this check
            // comes before parsing, so the log holds the text as entered.
            if (!tb.Text.Equals(m_txtOld))
            {
                VRole.ResetAuthTime();
                // Tag supplies the name recorded in the log.
                VOptLog.AddLog(tb.PlcNumberStyle.Address, tb.Tag.ToString(), tb.Text);
            }


            // Float values are range-checked as typed and written as a float, with no Decimals
            // scaling.
            if (tb.PlcNumberStyle.NumberType == VNumberType.Float)
            {
                float f = 0;
                if (!float.TryParse(tb.Text, out f))
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                if (f < tb.PlcNumberStyle.MinValue || f > tb.PlcNumberStyle.MaxValue)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                m_mbCurr.WriteFloat("D" + tb.PlcNumberStyle.GetPlcAddress(), f);
            }
            else if (tb.PlcNumberStyle.NumberType == VNumberType.Integer)
            {
                double d = 0;
                if (!double.TryParse(tb.Text, out d))
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                // The range applies to the typed value before scaling: with Decimals 2 and
                // MaxValue 100, 99.5 passes and 9950 is written.
                if (d < tb.PlcNumberStyle.MinValue || d > tb.PlcNumberStyle.MaxValue)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                // Scales to a fixed-point integer, rounded to the nearest: 12.34 with Decimals 2
                // gives 1234, and 0.29 gives 29, not 28.999...
                d = Math.Round(d * Math.Pow(10, tb.PlcNumberStyle.Decimals));
                if (!tb.PlcNumberStyle.IsDWord)
                {
                    // A one-word field keeps only the low 16 bits: -1 becomes 65535.
                    d = ((int)d) & 0xFFFF;
                }

                if (tb.PlcNumberStyle.IsDWord)
                {
                    m_mbCurr.WriteDWord("D" + tb.PlcNumberStyle.GetPlcAddress(), (int)d);
                }
                else
                {
                    m_mbCurr.WriteWord("D" + tb.PlcNumberStyle.GetPlcAddress(), (short)d);
                }

            }
            else if (tb.PlcNumberStyle.NumberType == VNumberType.Hex)
            {
                int i = 0;
                if (!int.TryParse(tb.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out i))
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                // The mask comes before the range check, so the range is compared with the 16-bit
                // value: 1FFFF in a one-word box is checked as 65535.
                if (!tb.PlcNumberStyle.IsDWord)
                {
                    i = i & 0xFFFF;
                }

                if (i < tb.PlcNumberStyle.MinValue || i > tb.PlcNumberStyle.MaxValue)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                if (tb.PlcNumberStyle.IsDWord)
                {
                    m_mbCurr.WriteDWord("D" + tb.PlcNumberStyle.GetPlcAddress(), i);
                }
                else
                {
                    m_mbCurr.WriteWord("D" + tb.PlcNumberStyle.GetPlcAddress(), (short)i);
                }

            }
            else if (tb.PlcNumberStyle.NumberType == VNumberType.Char)
            {
                if (tb.Text.Length != 1)
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                // The character code is the value: A gives 65.
                int c = tb.Text[0];

                if (!tb.PlcNumberStyle.IsDWord)
                {
                    c = c & 0xFFFF;
                }

                if (c < tb.PlcNumberStyle.MinValue || c > tb.PlcNumberStyle.MaxValue)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                if (tb.PlcNumberStyle.IsDWord)
                {
                    m_mbCurr.WriteDWord("D" + tb.PlcNumberStyle.GetPlcAddress(), c);
                }
                else
                {
                    m_mbCurr.WriteWord("D" + tb.PlcNumberStyle.GetPlcAddress(), (short)c);
                }
            }
            else if (tb.PlcNumberStyle.NumberType == VNumberType.Unsigned)
            {
                double d = 0;
                if (!double.TryParse(tb.Text, out d))
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }

                // As with Integer, the range is compared with the typed number, not the scaled
                // one.
                if (d < tb.PlcNumberStyle.MinValue || d > tb.PlcNumberStyle.MaxValue)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }


                // Rounded to the nearest whole count before masking.
                d = (int)Math.Round(d * Math.Pow(10, tb.PlcNumberStyle.Decimals));
                if (!tb.PlcNumberStyle.IsDWord)
                {
                    d = ((int)d) & 0xFFFF;
                }

                if (tb.PlcNumberStyle.IsDWord)
                {
                    m_mbCurr.WriteDWord("D" + tb.PlcNumberStyle.GetPlcAddress(), (int)d);
                }
                else
                {
                    m_mbCurr.WriteWord("D" + tb.PlcNumberStyle.GetPlcAddress(), (short)d);
                }
            }


        }

        /// <summary>
        /// Runs on the polling thread. A coil watch reads M plus the watch address and passes 1 or
        /// 0 to UpdateStyle; otherwise the D word is passed as a short. UpdateStyle is called
        /// directly here, not through VUiUpdater.AsyncAction.
        /// </summary>
        private void updateLbl()
        {
            foreach (var lbl in m_lstUpdateLbl)
            {
                if(!m_bLoop)
                {
                    break;
                }

                if (m_mbCurr == null)
                {
                    continue;
                }

                // Each label has its own catch, so one failing read does not stop the rest.
                try
                {
                    if (lbl.IsCoilWatch())
                    {
                        bool val = m_mbCurr.ReadCoil("M" + lbl.GetAddressWatch());
                        lbl.UpdateStyle(val ? 1 : 0);
                    }
                    else
                    {
                        int val = m_mbCurr.ReadWord("D" + lbl.GetAddressWatch());
                        lbl.UpdateStyle((short)val);
                    }

                }
                catch (Exception ex)
                {
                }

            }
        }

        /// <summary>
        /// Same reads and style update as updateLbl, applied to buttons.
        /// </summary>
        private void updateBtn()
        {
            foreach (var btn in m_lstUpdateBtn)
            {
                if(!m_bLoop)
                {
                    break;
                }

                if (m_mbCurr == null)
                {
                    continue;
                }

                try
                {
                    if (btn.IsCoilWatch())
                    {
                        bool val = m_mbCurr.ReadCoil("M" + btn.GetAddressWatch());
                        btn.UpdateStyle(val ? 1 : 0);
                    }
                    else
                    {
                        int val = m_mbCurr.ReadWord("D" + btn.GetAddressWatch());
                        btn.UpdateStyle((short)val);
                    }

                }
                catch (Exception ex)
                {
                }

            }
        }

        /// <summary>
        /// A focused combo box is skipped so the user's choice is not overwritten. The read uses
        /// PlcAddress exactly as given, and there is no per-box catch, so a failed read skips the
        /// rest of this cycle's updates.
        /// </summary>
        private void updateComboBox()
        {
            int v;

            foreach (var cb in m_lstUpdateComboBox)
            {
                if(!m_bLoop)
                {
                    break;
                }

                if (cb.Focused)
                {
                    continue;
                }

                if (m_mbCurr == null)
                {
                    continue;
                }

                v = m_mbCurr.ReadWord(cb.PlcAddress);
                // The index is applied through VUiUpdater.AsyncAction; a value below 0 or past the
                // last item selects 0, so 5 with three items shows the first item.
                VUiUpdater.AsyncAction(cb, new object[] { v }, (ctrl, args) =>
                {
                    PlcComboBox cb1 = ctrl as PlcComboBox;
                    int tmp = System.Convert.ToInt32(args[0]);
                    cb1.SelectedIndex = tmp < 0 ? 0 : (tmp >= cb1.Items.Count ? 0 : tmp);
                });
            }
        }

        /// <summary>
        /// Reads one text box's value and formats it by NumberType and Decimals. It is skipped
        /// while the box has focus, so typing is not overwritten, and while MB is null.
        /// </summary>
        private void updateBox(PlcTextBox tb)
        {
            if (tb.Focused)
            {
                return;
            }

            if (m_mbCurr == null)
            {
                return;
            }

            int temp = 0;
            if (tb.PlcNumberStyle.NumberType == VNumberType.Float)
            {
                float fTemp = m_mbCurr.ReadFloat("D" + tb.PlcNumberStyle.GetPlcAddress());
                // Rounds half away from zero to Decimals places: 1.236 with Decimals 2 gives r =
                // 1000, then (1236 + 5) / 10 = 124.1, stored as 124 and shown as 1.24; -1.236
                // gives -124.
                double r = Math.Pow(10, tb.PlcNumberStyle.Decimals) * 10;
                temp = fTemp > 0 ? (int)((fTemp * r + 5) / 10) : (int)((fTemp * r - 5) / 10);
            }
            else
            {
                // Two words are always read; for a one-word field the low word is taken as a
                // signed short, or unsigned for the unsigned and hex types, as they are written.
                int i = m_mbCurr.ReadDWord("D" + tb.PlcNumberStyle.GetPlcAddress());

                if (!tb.PlcNumberStyle.IsDWord)
                {
                    temp = (tb.PlcNumberStyle.NumberType == VNumberType.Unsigned || tb.PlcNumberStyle.NumberType == VNumberType.Hex) ? i & 0xFFFF : (int)((short)(i & 0xFFFF));
                }
                else
                {
                    temp = i;
                }
            }


            string s = "";
            if (tb.PlcNumberStyle.NumberType == VNumberType.Char)
            {
                // Char shows the value as a single character: 65 shows A.
                s = new string((char)temp, 1);
            }
            else if (tb.PlcNumberStyle.NumberType == VNumberType.Hex)
            {
                // Shown in hex, as the write side parses it.
                s = temp.ToString("X");
            }
            else if (tb.PlcNumberStyle.Decimals == 0)
            {
                s = temp.ToString();
            }
            else if (tb.PlcNumberStyle.Decimals == 1)
            {
                // Decimals 1 to 4 divide the scaled integer back: 1234 with Decimals 2 shows
                // 12.34. Decimals above 4 show invalid.
                s = string.Format("{0:F1}", temp / 10.0);
            }
            else if (tb.PlcNumberStyle.Decimals == 2)
            {
                s = string.Format("{0:F2}", temp / 100.0);
            }
            else if (tb.PlcNumberStyle.Decimals == 3)
            {
                s = string.Format("{0:F3}", temp / 1000.0);
            }
            else if (tb.PlcNumberStyle.Decimals == 4)
            {
                s = string.Format("{0:F4}", temp / 10000.0);
            }
            else
            {
                s = "invalid";
            }

            // Text is handed to VUiUpdater.AsyncAction only when it differs, so an unchanged value
            // causes no update.
            if (!tb.Text.Equals(s))
            {
                VUiUpdater.AsyncAction(tb, new object[] { s }, (ctrl, args) =>
                {
                    ctrl.Text = args[0] as string;
                });
            }
        }

        /// <summary>
        /// Refreshes the PlcShowSoon boxes with no per-box catch, so an exception skips the rest of
        /// the cycle.
        /// </summary>
        private void updateBox()
        {
            foreach (var t in m_lstUpdateBox)
            {
                if(!m_bLoop)
                {
                    break;
                }

                updateBox(t);
            }

        }
    }
}
