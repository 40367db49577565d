/*
 * Shows the curves of the test points in a separate window. The constructor collects the
 * VMonitorItem of each part of the given module, and a 500 ms timer redraws the chart whenever the
 * monitor's Stamp has changed. The chart is read from the static mChat field, which nothing in
 * this class assigns, so every open window draws that one chart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZALVARO;

namespace Sytarix.Common
{
    /// <summary>
    /// 测温曲线窗口: 显示测温点的曲线 (mChat 由 VMonitor 创建)。
    /// </summary>
    public class dlgTestWatch : Form
    {
        public static UChat mChat;

        private VMonitor mMonitor;
        private VMonitorItem[] mItems;
        private UWindow uwnd = new UWindow();
        private Timer tmrUpdate = new Timer();
        private uint mStamp;

        public dlgTestWatch(VMonitor monitor, VModule test)
        {
            mMonitor = monitor;
            mItems = new VMonitorItem[test.parts.Count];
            for (int i = 0; i < mItems.Length; i++)
            {
                mItems[i] = test.parts[i].mi;
            }
            this.Text = "测温曲线";
            this.ClientSize = new Size(900, 600);
            this.StartPosition = FormStartPosition.CenterParent;
            uwnd.Dock = DockStyle.Fill;
            this.Controls.Add(uwnd);
            ULayoutH layout = new ULayoutH();
            layout.AddElement(mChat, 900, 600);
            uwnd.BindContainer(layout);
            layout.Relayout(0, 0, uwnd.Width, uwnd.Height);
            tmrUpdate.Interval = 500;
            tmrUpdate.Tick += new EventHandler(tmrUpdate_Tick);
            this.Load += (o, e) => { tmrUpdate.Start(); tmrUpdate_Tick(null, null); };
            this.FormClosed += (o, e) => tmrUpdate.Stop();
        }

        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            // A null sender marks the direct call from Load, which forces a draw even when the
            // stamp is unchanged.
            if (mMonitor.Stamp == mStamp && sender != null)
            {
                return;
            }
            mStamp = mMonitor.Stamp;
            mChat.UpdateMonitorItem(mItems);
            mChat.Reset();
            uwnd.Invalidate();
        }
    }
}
