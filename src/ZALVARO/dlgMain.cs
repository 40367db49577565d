/*
 * Tray-resident window that starts the gatherer on load and lets the tray menu show the log window
 * or start, stop, restart the gatherer, or exit. Minimizing hides the window, and a user close is
 * turned into a minimize; only the exit item, which stops the gatherer and sets a flag before
 * closing, lets a user close go through.
 */
using System;
using System.Windows.Forms;

namespace ZALVARO
{
    public partial class dlgMain : Form
    {
        VGather m_gather = new VGather();

        public dlgMain()
        {
            InitializeComponent();

        }

        private void dlgMain_Load(object sender, EventArgs e)
        {
            trayIcon.ContextMenuStrip = cmsMenu;
            VLog.UpdateTextBox(this.tblog);
            // Start does nothing while a worker thread already exists.
            m_gather.Start();
        }

        private void dlgMain_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                this.Visible = false;
            }
        }

        /// <summary>
        /// The user closing only hides to tray; the process ends after mnuExit sets m_bExitApp,
        /// or when Windows ends the session, which stops the worker as mnuExit does.
        /// </summary>
        private void dlgMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bExitApp == false && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
            }
            else if (m_bExitApp == false)
            {
                m_gather.Stop();
            }
  
        }

        private void trayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {

            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            this.ShowInTaskbar = true;
            this.Visible = true;
        }

        private bool m_bExitApp = false;
        private void mnuExit_Click(object sender, EventArgs e)
        {
            // Stop joins the worker thread, so the UI waits until the loop and its shutdown
            // finish. The flag must be set before Close so FormClosing lets the close through.
            m_gather.Stop();
            m_bExitApp = true;
            trayIcon.Visible = false;

            this.Close();
        }

        private void mnushowlog_Click(object sender, EventArgs e)
        {
            VLog.UpdateTextBox(this.tblog);
        }

        private void mnuShow_Click(object sender, EventArgs e)
        {
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            this.ShowInTaskbar = true;
            this.Visible = true;
        }

        private void mnustart_Click(object sender, EventArgs e)
        {
            m_gather.Start();
        }

        private void mnustop_Click(object sender, EventArgs e)
        {
            m_gather.Stop();
        }

        private void mnurestart_Click(object sender, EventArgs e)
        {
            // Stop must come first, because Start is a no-op while the thread field is set. The
            // new thread's ThreadProc then reads the configuration again.
            m_gather.Stop();
            VLog.AddLog("重新加载配置成功");
            m_gather.Start();
        }
    }
}
