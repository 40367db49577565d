/*
 * Base dialog form: derived dialogs open centred on their owner and stay out of the taskbar.
 */
using System.Windows.Forms;

namespace ZALVARO
{
    /// <summary>
    /// 对话框基类: 设置窗口、记录对话框、自定义查询和解锁窗口都从此派生。
    /// </summary>
    public class dlgBase : Form
    {
        public dlgBase()
        {
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
        }
    }
}
