/*
 * A ComboBox that keeps its own focus flag from its Enter and Leave events and raises ValueChange
 * when the user or code changes the selection, but not on the first selection. PlcAddress stores
 * the address text and also parses it into a numeric address and a coil-or-word flag through
 * VHmiApi.ParsePlcAddress. PlcRoleLevel only stores a role value. All three event handlers are
 * attached in InitializeComponent, so the constructor must run it for any of this to work.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;


namespace ZALVARO
{
    /// <summary>
    /// 与PLC绑定的下拉框
    /// </summary>
    public class PlcComboBox : ComboBox
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PlcComboBox()
        {
            
            // Without this wiring, Focused would stay false and ValueChange would never be raised.
            this.InitializeComponent();
        }
        /// <summary>
        /// 失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlcComboBox_Leave(object sender, EventArgs e)
        {
            m_bFocused = false;
        }
        /// <summary>
        /// 获取是否获得焦点
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override bool Focused
        {
            get
            {
                // The base control's focus state is not used here; the value stays true for the
                // whole span between Enter and Leave.
                return m_bFocused;
            }
        }
        /// <summary>
        /// 获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlcComboBox_Enter(object sender, EventArgs e)
        {
            m_bFocused = true;
        }
        /// <summary>
        /// 选中项变化时输出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlcComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting the same index again does nothing, because the comparison is against the
            // last index seen.
            if (m_val != this.SelectedIndex)
            {
                // While m_val is -1, a change only records the index. For example, setting
                // SelectedIndex to 0 after filling the list is silent, and a later change to 2
                // raises ValueChange. A return to -1 makes the next selection silent again.
                if (m_val == -1)
                {
                    m_val = this.SelectedIndex;
                    return;
                }
                else
                {
                    m_val = this.SelectedIndex;
                    if (ValueChange != null)
                    {
                        // The combo box itself is passed on as sender.
                        ValueChange(sender, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PlcComboBox
            // 
            this.Leave += new System.EventHandler(this.PlcComboBox_Leave);
            this.Enter += new System.EventHandler(this.PlcComboBox_Enter);
            this.SelectedIndexChanged += new System.EventHandler(this.PlcComboBox_SelectedIndexChanged);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// PLC地址
        /// </summary>
        [DefaultValue("")]
        [Category("Plc")]
        public string PlcAddress
        {
            get { return m_addr; }
            set 
            { 
                m_addr = value;
                // Parsing runs on every assignment, so m_nAddr and m_bCoil always follow the
                // latest address text.
                VHmiApi.ParsePlcAddress(m_addr, out m_nAddr, out m_bCoil);
            }
        }
        /// <summary>
        /// 操作者级别
        /// </summary>
        [DefaultValue(VRoleLevel.roleUser)]
        [Category("Plc")]
        public VRoleLevel PlcRoleLevel
        {
            get { return m_role; }
            set { m_role = value; }
        }

        /// <summary>
        /// 监听选择变化事件
        /// </summary>
        public event EventHandler ValueChange;
        /** 地址 **/
        string m_addr;
        /** 树形地址 **/
        int m_nAddr;
        /** 是否为线圈，否则为WORD**/
        bool m_bCoil;
        /** 角色级别 **/
        VRoleLevel m_role = VRoleLevel.roleUser;
        /**获得焦点**/
        bool m_bFocused;
        /** 值 **/
        int m_val = -1;
    }
}
