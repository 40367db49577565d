/*
 * Binds ordinary WinForms controls to PLC data through one static VModbus connection. InitForm
 * walks the form's controls, turns TextBox text and Button or Label tags into VUiItem descriptors
 * stored in Tag, wires the event handlers and hooks the timer. On each tick, while MB is set,
 * registered text boxes are refreshed from registers and coil labels are coloured. Edits are
 * written back when a box loses focus, and buttons write coils on press, release or click
 * depending on their type. Every handler reads m_mbCurr when it runs, so assigning MB switches all
 * bound controls to the new connection.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System;
using System.Drawing;

namespace ZALVARO
{
    /// <summary>
    /// 毕厉检测的HMI界面相关
    /// 使用方法：InitForm(this, tmr_update)
    ///  tabcontrol,tabpage,groupbox,panel下的子控件会被递归搜索
    ///  TextBox：在Text中填写参数，初始化后清空
    ///  采用控件的“ReadOnly”属性为只读显示，否则为可输入值
    ///  Button：添加Tag，以 D@1 M0格式
    ///  Label：添加tag 以D@1格式
    ///     
    /// </summary>
    public class VBiliHmi
    {
        /// <summary>
        /// Call it after the form's controls exist. The handlers are static, so each call adds
        /// another Tick subscription and the shared lists keep growing with every form that is
        /// initialised.
        /// </summary>
        public static void InitForm(Form frm, Timer tmr)
        {
            InitForm(frm.Controls);
            tmr.Tick += new EventHandler(tmr_Tick);
        }
        /// <summary>
        /// 设置当前主界面操作的Modbus，该属性由主界面tmr_update控制，相当于保持界面的其它控制在投产时一直往PLC中输入数据
        /// </summary>
        public static VModbus MB
        {
            get { return m_mbCurr; }
            set { m_mbCurr = value; }
        }
        /// <summary>
        /// 保存当前后界面的MB
        /// </summary>
        private static VModbus m_mbCurr = null;
        /// <summary>
        /// Does nothing until MB is assigned; text boxes are refreshed before labels, each with its
        /// own PLC reads.
        /// </summary>
        private static void tmr_Tick(object sender, EventArgs e)
        {
            if (m_mbCurr == null) return;
            updateBox();
            updateLbl();
        }
        /// <summary>
        /// 在Form创建时搜索控件，设置HMI相关控制
        /// </summary>
        /// <param name="ctrls"></param>
        private static void InitForm(Control.ControlCollection ctrls)
        {
            foreach (Control c in ctrls)
            {
                if (c is TabControl)
                {
                    InitForm((c as TabControl).Controls);
                }
                else if (c is TabPage)
                {
                    InitForm((c as TabPage).Controls);
                }
                else if (c is GroupBox)
                {
                    InitForm((c as GroupBox).Controls);
                }
                else if (c is Panel)
                {
                    InitForm((c as Panel).Controls);
                }
                else if (c is TextBox)
                {
                    TextBox tb = c as TextBox;
                    // Only boxes with a non-blank parameter string are registered for refresh and
                    // writing; the text is cleared either way.
                    if (tb.Text.Trim().Length > 0)
                    {
                        VUiItem item = new VUiItem();
                        item.uiType = VUiType.utTextBox;
                        item.Parse(tb.Text);
                        item.isReadOnly = tb.ReadOnly;
                        tb.Tag = item;
                        tb.Leave += new EventHandler(tb_Leave);//当输入值内容从控件改动后，通写PLC
                        tb.KeyPress += new KeyPressEventHandler(tb_KeyPress);//当输入值内容从控件改动后，通写PLC
                        m_lstUpdateBox.Add(tb);
                    }
                    tb.Text = "";
                }
                else if (c is Button)
                {
                    Button btn = c as Button;
                    if (btn.Tag != null)
                    {
                        string param = btn.Tag.ToString();
                        VUiItem item = new VUiItem();
                        item.uiType = VUiType.utD1U0;//默认按下置ON
                        // uiType is set before Parse, so it stays utD1U0 unless Parse assigns
                        // another type.
                        item.Parse(param);
                        btn.Tag = item;
                        // All three handlers go on every tagged button and each one checks uiType,
                        // so a D1U0 button acts on MouseDown and MouseUp and an MSwap button acts
                        // on Click.
                        btn.Click += new EventHandler(btn_Click);//当button交互时，通写PLC
                        btn.MouseDown += new MouseEventHandler(btn_MouseDown);//当button交互时，通写PLC
                        btn.MouseUp += new MouseEventHandler(btn_MouseUp);//当button交互时，通写PLC
                    }
                }
                else if (c is Label)
                {
                    Label lbl = c as Label;
                    if (lbl.Tag != null)
                    {
                        string param = lbl.Tag.ToString();
                        // An empty tag leaves the label unbound.
                        if (param.Length > 0)
                        {
                            VUiItem item = new VUiItem();
                            item.Parse(param);
                            lbl.Tag = item;
                            m_lstUpdateLbl.Add(lbl);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 在D@0->1U@3时按钮“弹起”恢复为D@0.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void btn_MouseUp(object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            VUiItem item = btn.Tag as VUiItem;
            if (m_mbCurr == null) return;
            try
            {
                if (item.uiType == VUiType.utD1U0)
                {
                    m_mbCurr.WriteSingleCoil(item.address, false);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 在D@0->1U@3时按钮被按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void btn_MouseDown(object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            VUiItem item = btn.Tag as VUiItem;
            if (m_mbCurr == null) return;
            try
            {
                if (item.uiType == VUiType.utD1U0)
                {
                    m_mbCurr.WriteSingleCoil(item.address, true);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// TextBox收到回车按键时，发送TAB
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void tb_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 13)
            {
                SendKeys.Send("{tab}");
            }
        }
        /// <summary>
        /// 当按钮的交互采用切换（Swap）控制时的代码段
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void btn_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            VUiItem item = btn.Tag as VUiItem;
            if (m_mbCurr == null) return;
            try
            {
                if (item.uiType == VUiType.utMSwap)
                {
                    byte[] rcv = m_mbCurr.ReadMultipleCoils(item.address, 1);
                    if (rcv != null && rcv[0] == 1)
                    {
                        m_mbCurr.WriteSingleCoil(item.address, false);
                    }
                    else
                    {
                        m_mbCurr.WriteSingleCoil(item.address, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// TextBox失去焦点时就检查输入是否合法，如果合法就通写PLC。之前不会被刷新。如果输入不合法，立即报错。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void tb_Leave(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            VUiItem item = tb.Tag as VUiItem;
            if (tb.ReadOnly) return;
            if (m_mbCurr == null) return;
            #region Float类型
            // Floats are range-checked on the entered value and written without any nFixedCount
            // scaling.
            if (item.dt == VDataType.dtFloat)
            {
                float value = 0;
                if (!float.TryParse(tb.Text, out value))
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }
                //检查范围
                if (value < item.nMin || value > item.nMax)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }
                //放松数据
                m_mbCurr.WriteMultipleRegisters(item.address, VModbus.FromFloat(value));
            }
            #endregion
            #region Int类型
            else if (item.dt == VDataType.dtInt)
            {
                double value = 0;
                if (!double.TryParse(tb.Text, out value))
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }
                if (!item.isDW)
                {
                    // A negative single-word value is wrapped by 65536 before the range check, so -1
                    // is checked as 65535; its decimals are kept for the scaling below.
                    value = value < 0 ? value + 65536 : value;
                }
                //检查范围
                if (value < item.nMin || value > item.nMax)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }
                // Scales to the PLC's fixed-point integer, rounded to the nearest. For example
                // 12.34 with nFixedCount 2 gives 1234, and 0.29 gives 29, not 28.999...
                double mul = Math.Pow(10, (int)item.nFixedCount);
                value = Math.Round(value * mul);
                //放松数据
                if (item.isDW)
                {
                    // DW values go out as a 32-bit encoding and single words as 16-bit; a wrapped
                    // 65535 is written as 0xFFFF.
                    m_mbCurr.WriteMultipleRegisters(item.address, VModbus.FromInt32((uint)value));
                }
                else
                {
                    m_mbCurr.WriteMultipleRegisters(item.address, VModbus.FromInt16((ushort)value));
                }
            }
            #endregion
            #region Hex类型
            else if (item.dt == VDataType.dtHex)
            {
                int value = 0;
                System.Globalization.CultureInfo cul = System.Globalization.CultureInfo.CurrentCulture;//当前计算机设置的区域语言环境

                // HexNumber accepts only hex digits, with no 0x prefix; eight digits such as
                // FFFFFFFF parse as the int -1.
                if (!int.TryParse(tb.Text, System.Globalization.NumberStyles.HexNumber,cul.NumberFormat,out value))
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }
                if (!item.isDW)
                {
                    // Only the low 16 bits of a single word count: 1FFFF becomes FFFF (65535)
                    // before the range check.
                    value = (ushort)value;
                }
                //检查范围
                if (value < item.nMin || value > item.nMax)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }
                //放松数据
                if (item.isDW)
                {
                    m_mbCurr.WriteMultipleRegisters(item.address, VModbus.FromInt32((uint)value));
                }
                else
                {
                    m_mbCurr.WriteMultipleRegisters(item.address, VModbus.FromInt16((ushort)value));
                }
            }
            #endregion
            #region Unsigned类型
            else if (item.dt == VDataType.dtUnsigned)
            {
                double value = 0;
                // Here an out-of-range value is reported as a format error and is caught before
                // the single-word cast; the check below runs again after that cast.
                if (!double.TryParse(tb.Text, out value) || value < item.nMin || value > item.nMax)
                {
                    MessageBox.Show("数据格式不正确，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }
                if (!item.isDW)
                {
                    value = (ushort)value;
                }
                //检查范围
                if (value < item.nMin || value > item.nMax)
                {
                    MessageBox.Show("数据大小超出范围，清重新输入", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                    tb.Focus();
                    return;
                }
                // Scaled and rounded as in the Int case; no negative wrap is applied for this
                // type.
                double mul = Math.Pow(10, (int)item.nFixedCount);
                value = Math.Round(value * mul);
                //放松数据
                if (item.isDW)
                {
                    m_mbCurr.WriteMultipleRegisters(item.address, VModbus.FromInt32((uint)value));
                }
                else
                {
                    m_mbCurr.WriteMultipleRegisters(item.address, VModbus.FromInt16((ushort)value));
                }
            }
            #endregion
        }
        /// <summary>
        /// 保存在界面中更新过的Label
        /// </summary>
        private static List<Label> m_lstUpdateLbl = new List<Label>();
        /// <summary>
        /// Only labels whose item is a coil are updated: green when the coil reads 1 and red for
        /// any other value. A failed read leaves the colour unchanged, and each label costs one
        /// read per tick.
        /// </summary>
        private static void updateLbl()
        {
            foreach (Label item in m_lstUpdateLbl)
            {
                VUiItem ui = item.Tag as VUiItem;
                #region Coil类型
                if (ui.isCoil && m_mbCurr!=null)
                {
                    byte[] result = m_mbCurr.ReadMultipleCoils(ui.address, 1);
                    if (result != null)
                    {
                        item.BackColor = (result[0] == 1 ? System.Drawing.Color.Green : System.Drawing.Color.Red);
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// 保存在界面中更新过的Textbox数据内容
        /// </summary>
        private static List<TextBox> m_lstUpdateBox = new List<TextBox>();
        /// <summary>
        /// Reads four registers for each box whatever its type, enough for a float or a 32-bit
        /// value. It turns them into an int scaled by 10^nFixedCount and formats that back with the
        /// same number of decimals.
        /// </summary>
        private static void updateBox()
        {
            foreach (TextBox item in m_lstUpdateBox)
            {
                if (item.Focused == true) continue;//当该控件处于编辑状态时不刷新界面的值，会重新获得光标
                
                VUiItem ui = item.Tag as VUiItem;
                // A missing connection ends the whole refresh, not just this box.
                if (m_mbCurr == null) return;
                byte[] result = m_mbCurr.ReadMultipleRegisters(ui.address, 4);
                // A failed read leaves the box showing its previous text.
                if(result==null)continue;
                int value = 0;
                #region Float类型
                if (ui.dt == VDataType.dtFloat)
                {
                    float fv = VModbus.MakeFloat(result);
                    // Rounds half away from zero at nFixedCount decimals: with fv 1.236 and
                    // nFixedCount 2, mul is 1000 and (1236 + 5) / 10 = 124.1 gives 124, shown as
                    // 1.24; -1.236 gives -124 in the same way.
                    double mul = Math.Pow(10, (int)ui.nFixedCount) * 10;
                    double ee = (fv > 0) ? ((fv * mul + 5) / 10) : ((fv * mul - 5) / 10);
                    value = (int)ee;
                }
                #endregion
                #region Int类型
                else
                {
                    // Int, hex and unsigned values are decoded by VModbus.MakeUInt32 from the
                    // register data.
                    uint uv = VModbus.MakeUInt32(result);
                    if (!ui.isDW)
                    {
                        // A single word is taken as signed 16-bit, so 0xFFFF shows as -1; hex and
                        // unsigned show it unsigned, as their write paths store it.
                        value = ui.dt == VDataType.dtHex || ui.dt == VDataType.dtUnsigned ? (int)(uv & 0xffff) : (short)(uv & 0xffff);
                    }
                    else
                    {
                        // DW values are taken as signed, so 0xFFFFFFFF shows as -1 in decimal and
                        // as FFFFFFFF in hex.
                        value = (int)uv;
                    }
                }
                #endregion
                // Hex ignores nFixedCount. Other types divide by 10^nFixedCount, so 1234 with
                // nFixedCount 2 shows 12.34; only 0 to 4 decimals are handled, and any other count
                // shows "invalid".
                if (ui.dt == VDataType.dtHex)
                {
                    item.Text = value.ToString("X");
                }
                else if (ui.nFixedCount == 0)
                {
                    item.Text = value.ToString();
                }
                else if (ui.nFixedCount == 1)
                {
                    item.Text = string.Format("{0:F1}", (double)value / 10.0);
                }
                else if (ui.nFixedCount == 2)
                {
                    item.Text = string.Format("{0:F2}", (double)value / 100.0);
                }
                else if (ui.nFixedCount == 3)
                {
                    item.Text = string.Format("{0:F3}", (double)value / 1000.0);
                }
                else if (ui.nFixedCount == 4)
                {
                    item.Text = string.Format("{0:F4}", (double)value / 10000.0);
                }
                else
                {
                    item.Text = "invalid";
                }
            }
        }
    }
}
