/*
 * Builds the oven monitoring window from the app configuration. The sdl section yields the
 * settings and one VPlcXinje per module, held in the static VMonitor.PLC array, which is also
 * passed to the settings dialog and closed on exit. Every zone of every module goes to
 * VMonitor.SetMonitor, and the returned items feed the curve chart. A 500 ms timer polls the
 * monitor's change stamps and redraws only when they move. When xl.EnableXL is set, a read-only
 * grid is bound to the MES helper. Closing stops the timer, the MES helper, the monitor and each
 * PLC, in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sytarix.Common;
using ZALVARO;

namespace SDL2.Dependency.Common
{
    /// <summary>
    /// 隧道炉监控主窗口: 按配置建立设置和 PLC, 启动监控线程, 显示各温区曲线、PLC 状态和报警状态;
    /// 启用下料 (xl.EnableXL) 时启动 MES 通讯并显示请求记录。
    /// </summary>
    public class MainFormSL : Form
    {
        private VPlcSetting mSetting;
        private VMonitor mMonitor;
        private VMonitorItem[] mItems;
        private UWindow uwnd = new UWindow();
        private UChat mChat = new UChat();
        private MyDataGridView dgvMes;
        private ToolStrip tsMain = new ToolStrip();
        private StatusStrip ssMain = new StatusStrip();
        private ToolStripStatusLabel lblPlc = new ToolStripStatusLabel();
        private ToolStripStatusLabel lblAlarm = new ToolStripStatusLabel();
        private ToolStripStatusLabel lblState = new ToolStripStatusLabel();
        private ToolStripStatusLabel lblUser = new ToolStripStatusLabel();
        private Timer tmrUpdate = new Timer();
        /// <summary>
        /// These hold the last seen values of mMonitor.Stamp and StampAlarm, so the timer refreshes
        /// labels and chart only after the monitor reports a change.
        /// </summary>
        private uint mStamp;
        private uint mStampAlarm;

        public MainFormSL()
        {
            this.Text = "隧道炉监控";
            this.ClientSize = new Size(1024, 700);
            this.StartPosition = FormStartPosition.CenterScreen;

            VJsonElement conf = VPath.GetAppConf();
            // VPlcSetting walks the same sdl.Modules list and stores each module's index in
            // VModule.mod, which must line up with the index of that module's PLC in the array
            // built below.
            mSetting = new VPlcSetting(conf["sdl"]);
            VJsonElement mods = conf["sdl"]["Modules"];
            // The array length equals the number of sdl.Modules entries, and each PLC is created
            // with its entry's IP on port 502.
            VMonitor.PLC = new VPlcXinje[mods.Length];
            for (int i = 0; i < mods.Length; i++)
            {
                VMonitor.PLC[i] = new VPlcXinje(mods[i]["IP"].asString(), 502);
            }
            mMonitor = new VMonitor(mSetting);
            List<WQPart> parts = new List<WQPart>();
            // Zones of all modules are joined in module order; the test points in mSetting.mTest
            // are not added here.
            foreach (VModule mod in mSetting.mModules)
            {
                parts.AddRange(mod.parts);
            }
            mItems = mMonitor.SetMonitor(parts);

            tsMain.Items.Add("参数设置", null, btnSetting_Click).Name = "btnSetting";
            tsMain.Items.Add("测温曲线", null, btnTestWatch_Click).Name = "btnTestWatch";
            tsMain.Items.Add("登录", null, btnLogin_Click).Name = "btnLogin";
            ssMain.Items.AddRange(new ToolStripItem[] { lblPlc, lblAlarm, lblState, lblUser });

            // The Fill control is added first because WinForms docks controls from the last added
            // backwards, so the status strip, tool strip and MES grid claim their edges before
            // uwnd fills the rest.
            uwnd.Dock = DockStyle.Fill;
            this.Controls.Add(uwnd);
            // Whether dgvMes exists is the only record of this flag; later code tests dgvMes !=
            // null to decide on the MES work.
            if (conf["xl"]["EnableXL"].asBoolean())
            {
                dgvMes = new MyDataGridView();
                dgvMes.Dock = DockStyle.Bottom;
                dgvMes.Height = 180;
                dgvMes.ReadOnly = true;
                foreach (string col in new string[] { "时间", "条码", "URL", "耗时(ms)", "方法", "数据", "响应" })
                {
                    dgvMes.Columns.Add(col, col);
                }
                this.Controls.Add(dgvMes);
                // Rows reach the grid's own list; they become visible when the timer sees RowCount
                // differ from GetDataCount and calls RefreshData.
                VMesHelperXL.Instance.Bind(dgvMes);
            }
            this.Controls.Add(tsMain);
            this.Controls.Add(ssMain);

            ULayoutH layout = new ULayoutH();
            layout.AddElement(mChat, uwnd.Width, uwnd.Height);
            uwnd.BindContainer(layout);
            layout.Relayout(0, 0, uwnd.Width, uwnd.Height);

            tmrUpdate.Interval = 500;
            tmrUpdate.Tick += new EventHandler(tmrUpdate_Tick);
            this.Load += new EventHandler(MainFormSL_Load);
            this.FormClosed += new FormClosedEventHandler(MainFormSL_FormClosed);
        }

        private void MainFormSL_Load(object sender, EventArgs e)
        {
            // The monitor starts before the timer, and the direct call fills the labels at once
            // instead of 500 ms later.
            mMonitor.Start();
            if (dgvMes != null)
            {
                VMesHelperXL.Instance.Start();
            }
            tmrUpdate.Start();
            tmrUpdate_Tick(null, null);
        }

        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            lblPlc.Text = VMonitor.GetPlcStatus();
            lblUser.Text = "用户: " + dlgLogin.m_user;
            // Reposition wins over AutoResetting; when neither is set the label is empty.
            lblState.Text = mMonitor.Reposition ? "复位中" : (mMonitor.AutoResetting ? "自动复位" : "");
            // mStampAlarm starts at 0, so while the monitor's StampAlarm is still 0 the alarm
            // label stays blank.
            if (mMonitor.StampAlarm != mStampAlarm)
            {
                mStampAlarm = mMonitor.StampAlarm;
                lblAlarm.Text = mMonitor.HasAlarm ? "设备报警" : "无报警";
                lblAlarm.ForeColor = mMonitor.HasAlarm ? Color.Red : Color.Green;
            }
            // On a new stamp the chart takes the current item values, is reset and uwnd is
            // repainted.
            if (mMonitor.Stamp != mStamp)
            {
                mStamp = mMonitor.Stamp;
                mChat.UpdateMonitorItem(mItems);
                mChat.Reset();
                uwnd.Invalidate();
            }
            // The count check is cheap, and RefreshData then resizes the grid to the data.
            if (dgvMes != null && dgvMes.RowCount != dgvMes.GetDataCount())
            {
                dgvMes.RefreshData();
            }
        }

        private void btnSetting_Click(object sender, EventArgs e)
        {
            dlgSettingPLC dlg = new dlgSettingPLC();
            // The dialog gets the shared PLC array and this same VPlcSetting instance, so its
            // edits are seen here.
            dlg.MB = VMonitor.PLC;
            dlg.mSetting = mSetting;
            dlg.ShowDialog(this);
        }

        private void btnTestWatch_Click(object sender, EventArgs e)
        {
            // Shown modeless, so several test-curve windows can be open at once.
            new dlgTestWatch(mMonitor, mSetting.mTest).Show(this);
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            new dlgLogin().ShowDialog(this);
        }

        private void MainFormSL_FormClosed(object sender, FormClosedEventArgs e)
        {
            tmrUpdate.Stop();
            // This is called whether or not EnableXL created the grid.
            VMesHelperXL.Instance.Stop();
            mMonitor.Stop();
            foreach (VPlcXinje plc in VMonitor.PLC)
            {
                plc.Close();
            }
        }
    }
}
