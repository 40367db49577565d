namespace ZALVARO
{
    partial class dlgMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dlgMain));
            this.cmsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuShow = new System.Windows.Forms.ToolStripMenuItem();
            this.mnustart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnustop = new System.Windows.Forms.ToolStripMenuItem();
            this.mnurestart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.tblog = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmsMenu.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmsMenu
            // 
            this.cmsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuShow,
            this.mnustart,
            this.mnustop,
            this.mnurestart,
            this.mnuExit});
            this.cmsMenu.Name = "cmsMenu";
            this.cmsMenu.Size = new System.Drawing.Size(125, 114);
            // 
            // mnuShow
            // 
            this.mnuShow.Name = "mnuShow";
            this.mnuShow.Size = new System.Drawing.Size(124, 22);
            this.mnuShow.Text = "显示窗口";
            this.mnuShow.Click += new System.EventHandler(this.mnuShow_Click);
            // 
            // mnustart
            // 
            this.mnustart.Name = "mnustart";
            this.mnustart.Size = new System.Drawing.Size(124, 22);
            this.mnustart.Text = "启动";
            this.mnustart.Click += new System.EventHandler(this.mnustart_Click);
            // 
            // mnustop
            // 
            this.mnustop.Name = "mnustop";
            this.mnustop.Size = new System.Drawing.Size(124, 22);
            this.mnustop.Text = "停止";
            this.mnustop.Click += new System.EventHandler(this.mnustop_Click);
            // 
            // mnurestart
            // 
            this.mnurestart.Name = "mnurestart";
            this.mnurestart.Size = new System.Drawing.Size(124, 22);
            this.mnurestart.Text = "重新采集";
            this.mnurestart.Click += new System.EventHandler(this.mnurestart_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(124, 22);
            this.mnuExit.Text = "退出";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // trayIcon
            // 
            this.trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("trayIcon.Icon")));
            this.trayIcon.Text = "Sytarix.garletor.gather.app";
            this.trayIcon.Visible = true;
            this.trayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.trayIcon_MouseDoubleClick);
            // 
            // tblog
            // 
            this.tblog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblog.Location = new System.Drawing.Point(0, 0);
            this.tblog.Multiline = true;
            this.tblog.Name = "tblog";
            this.tblog.ReadOnly = true;
            this.tblog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tblog.Size = new System.Drawing.Size(897, 457);
            this.tblog.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tblog);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(897, 457);
            this.panel1.TabIndex = 2;
            // 
            // dlgMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(897, 457);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "dlgMain";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sytarix.garletor.gather.app";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.dlgMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.dlgMain_FormClosing);
            this.Resize += new System.EventHandler(this.dlgMain_Resize);
            this.cmsMenu.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ContextMenuStrip cmsMenu;
        private System.Windows.Forms.ToolStripMenuItem mnuShow;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private System.Windows.Forms.TextBox tblog;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripMenuItem mnustart;
        private System.Windows.Forms.ToolStripMenuItem mnustop;
        private System.Windows.Forms.ToolStripMenuItem mnurestart;
    }
}
