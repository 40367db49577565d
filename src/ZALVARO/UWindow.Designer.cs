namespace ZALVARO
{
    partial class UWindow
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
            this.SuspendLayout();
            // 
            // UWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "UWindow";
            this.Load += new System.EventHandler(this.UWindow_Load);
            this.MouseLeave += new System.EventHandler(this.UWindow_MouseLeave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.UWindow_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.UWindow_MouseMove);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.UWindow_MouseDoubleClick);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.UWindow_MouseClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UWindow_MouseDown);
            this.Resize += new System.EventHandler(this.UWindow_Resize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.UWindow_MouseUp);
            this.ResumeLayout(false);
        }
    }
}
