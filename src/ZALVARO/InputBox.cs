/*
 * Modal one-line text prompt. ShowInput fills a fresh dialog with caption, prompt and current
 * value and shows it. Enter and Esc work through AcceptButton and CancelButton, and both buttons
 * close the dialog through their DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZALVARO
{
    /// <summary>
    /// 模态输入框: 确定时把输入的文本写回 value, 取消时 value 不变。
    /// </summary>
    public class InputBox : dlgBase
    {
        private Label lblPrompt = new Label();
        private TextBox tbValue = new TextBox();
        private Button btnOK = new Button();
        private Button btnCancel = new Button();

        /// <summary>
        /// The constructor is private, so the dialog is only reached through ShowInput.
        /// </summary>
        private InputBox()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(320, 110);
            this.lblPrompt.SetBounds(12, 10, 296, 20);
            this.tbValue.SetBounds(12, 36, 296, 21);
            this.btnOK.SetBounds(152, 72, 75, 26);
            this.btnOK.Text = "确定";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnCancel.SetBounds(233, 72, 75, 26);
            this.btnCancel.Text = "取消";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.Controls.AddRange(new Control[] { lblPrompt, tbValue, btnOK, btnCancel });
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        public static DialogResult ShowInput(string prompt, string caption, ref string value)
        {
            // The dialog is disposed on return, so the text box is read inside the using block.
            using (InputBox dlg = new InputBox())
            {
                dlg.Text = caption;
                dlg.lblPrompt.Text = prompt;
                dlg.tbValue.Text = value;
                DialogResult ret = dlg.ShowDialog();
                // Only OK copies the text back; after Cancel or closing by the window frame, the
                // caller's value is unchanged.
                if (ret == DialogResult.OK)
                {
                    value = dlg.tbValue.Text;
                }
                return ret;
            }
        }
    }
}
