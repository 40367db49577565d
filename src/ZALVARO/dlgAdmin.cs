/*
 * Read-only window of license and repair information. ShowAdmin first has VLicense read its data
 * from the given PLC. It then lists the identification code, license expiry and days left, and
 * repair expiry and days left as name/value rows in a modal dialog that is disposed on return.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZALVARO
{
    /// <summary>
    /// 管理员信息窗口: 只显示 VLicense.ReadLicInfo 从 PLC 读出的授权与维修状态, 不写 PLC。
    /// </summary>
    public class dlgAdmin : dlgBase
    {
        private ListView lvInfo = new ListView();

        /// <summary>
        /// The constructor is private, so the window is only built by ShowAdmin.
        /// </summary>
        private dlgAdmin()
        {
            this.Text = "授权信息";
            this.ClientSize = new Size(360, 200);
            this.lvInfo.Dock = DockStyle.Fill;
            this.lvInfo.View = View.Details;
            this.lvInfo.FullRowSelect = true;
            this.lvInfo.Columns.Add("项目", 150);
            this.lvInfo.Columns.Add("值", 190);
            this.Controls.Add(lvInfo);
        }

        private void AddItem(string name, object value)
        {
            lvInfo.Items.Add(new ListViewItem(new string[] { name, value.ToString() }));
        }

        public static void ShowAdmin(VPlcXinje mb, Form owner)
        {
            VLicense.ReadLicInfo(mb);
            using (dlgAdmin dlg = new dlgAdmin())
            {
                dlg.AddItem("识别码", VLicense.LicenseInfo.id_code);
                dlg.AddItem("授权到期", VLicense.LicenseInfo.expireDay);
                dlg.AddItem("授权剩余天数", VLicense.LicenseInfo.updays);
                dlg.AddItem("维修到期", VLicense.RepairInfo.expireDay);
                dlg.AddItem("维修剩余天数", VLicense.RepairInfo.updays);
                dlg.ShowDialog(owner);
            }
        }
    }
}
