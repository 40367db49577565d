/*
 * Login dialog. The login button trims the user name and checks it with the password through
 * VRole.Login. On success it stores the name in the static m_user, logs the login and closes with
 * OK. A wrong name or password shows an error and leaves the dialog open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZALVARO
{
    /// <summary>
    /// 登录窗口: 按 app.ini [USER] 中的口令校验 (VRole.Login), 成功后记下当前用户。
    /// </summary>
    public class dlgLogin : dlgBase
    {
        /// <summary>
        /// 当前用户, 未登录或权限超时后为 "user"。
        /// </summary>
        public static string m_user = "user";

        private Label lblUser = new Label();
        private Label lblPwd = new Label();
        private TextBox tbUser = new TextBox();
        private TextBox tbPwd = new TextBox();
        private Button btnOK = new Button();
        private Button btnCancel = new Button();

        public dlgLogin()
        {
            this.Text = "用户登录";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(280, 130);
            this.lblUser.SetBounds(12, 15, 60, 20);
            this.lblUser.Text = "用户名:";
            this.tbUser.SetBounds(80, 12, 185, 21);
            this.tbUser.Name = "tbUser";
            this.lblPwd.SetBounds(12, 50, 60, 20);
            this.lblPwd.Text = "密码:";
            this.tbPwd.SetBounds(80, 47, 185, 21);
            this.tbPwd.Name = "tbPwd";
            this.tbPwd.PasswordChar = '*';
            // OK has no DialogResult of its own, so Enter or a click runs btnOK_Click, and the
            // dialog closes only when the check passes.
            this.btnOK.SetBounds(109, 90, 75, 26);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "登录";
            this.btnOK.Click += new EventHandler(btnOK_Click);
            this.btnCancel.SetBounds(190, 90, 75, 26);
            this.btnCancel.Text = "取消";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.Controls.AddRange(new Control[] { lblUser, tbUser, lblPwd, tbPwd, btnOK, btnCancel });
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string user = tbUser.Text.Trim();
            // The password is passed untrimmed, while the name is trimmed first, and that trimmed
            // name is what m_user receives.
            if (!VRole.Login(user, tbPwd.Text))
            {
                MessageBox.Show(this, "用户名或密码错误！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            m_user = user;
            VLog.AddLog("用户登录: " + user);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
