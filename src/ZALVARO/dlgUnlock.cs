/*
 * Shows a modal dialog with the days remaining and the current license identifiers, and checks two
 * entered unlock codes against the present id. On success it writes the combined value to a PLC
 * register and reloads the license info.
 */
using System;
using System.Windows.Forms;

namespace ZALVARO
{
    public partial class dlgUnlock : dlgBase
    {
        private VPlcXinje m_mb;
        private int m_updays;

        /// <summary>
        /// The constructor is protected, so ShowForm is the way to open the dialog with its PLC,
        /// day count and title set.
        /// </summary>
        protected dlgUnlock()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示此窗口
        /// <param name="mb">plc 实例</param>
        /// <param name="parent">窗口父亲</param>
        /// <param name="title">标题</param>
        /// </summary>
        public static void ShowForm(VPlcXinje mb, Form parent, int updays, string title)
        {
            dlgUnlock dlg = new dlgUnlock();
            dlg.Text = title;
            dlg.m_mb = mb;
            dlg.m_updays = updays;

            dlg.ShowDialog(parent);
        }

        private void btnAdmin_Click(object sender, EventArgs e)
        {
            dlgAdmin.ShowAdmin(m_mb, this);
        }

        private void dlgUnlock_Load(object sender, EventArgs e)
        {
            lblTip.Text = "感谢您选择蓝鲸实业的产品！您的隧道炉设备将在 " + m_updays + " 天后到期，为了不影响您的使用，请即时联系相关客服人员，并输入新的解锁密钥。";

            // The admin button works only for the login user "sa".
            btnAdmin.Enabled = (dlgLogin.m_user.Equals("sa"));
            tbUnlockCode.Text = VLicense.LicenseInfo.id_code.ToString();
            tbpresentid.Text = VLicense.LicenseInfo.presentid.ToString();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int iKey1 = 0;
            int iKey2 = 0;
            int presentId = 0;
            int.TryParse(tbKey1.Text, out iKey1);
            int.TryParse(tbKey2.Text, out iKey2);
            int.TryParse(tbpresentid.Text, out presentId);

            // Fields that do not parse count as 0. The two codes are shifted by fixed offsets and
            // by the present id in opposite directions. The pair is accepted only when both
            // results are equal, and that shared value is what gets written.
            int iKeySum = iKey1 + 1020345 - presentId;
            int iKeySum1 = iKey2 + 1100223 + presentId;

            if (iKeySum != iKeySum1)
            {
                MessageBox.Show("您输入的解锁码不正确，请联系供应商！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // The register is chosen by the title passed to ShowForm: the designer's default
                // title selects HD60, and any other title selects HD56.
                if (Text.Equals("系统激活"))
                {
                    m_mb.WriteDWord("HD60", iKeySum);
                }
                else
                {
                    m_mb.WriteDWord("HD56", iKeySum);
                }

                MessageBox.Show("产品密钥已经更新！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // License info is re-read from the PLC after the write, so later checks see the
                // new key.
                VLicense.ReadLicInfo(m_mb);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
    }
}
