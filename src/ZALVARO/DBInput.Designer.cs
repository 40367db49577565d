namespace ZALVARO
{
    partial class DBInput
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
            this.lblTip = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblTip
            // 
            this.lblTip.Location = new System.Drawing.Point(0, 0);
            this.lblTip.Margin = new System.Windows.Forms.Padding(0);
            this.lblTip.Name = "lblTip";
            this.lblTip.Size = new System.Drawing.Size(100, 24);
            this.lblTip.TabIndex = 0;
            this.lblTip.Text = "字段名称:";
            this.lblTip.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // DBInput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblTip);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "DBInput";
            this.Size = new System.Drawing.Size(256, 24);
            this.Load += new System.EventHandler(this.DBInput_Load);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.DBInput_Layout);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblTip;
    }
}
