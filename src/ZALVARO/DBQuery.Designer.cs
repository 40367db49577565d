namespace ZALVARO
{
    partial class DBQuery
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.cbTip = new System.Windows.Forms.CheckBox();
            this.tbValue = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cbTip
            // 
            this.cbTip.Dock = System.Windows.Forms.DockStyle.Left;
            this.cbTip.Location = new System.Drawing.Point(0, 0);
            this.cbTip.Margin = new System.Windows.Forms.Padding(0);
            this.cbTip.Name = "cbTip";
            this.cbTip.Size = new System.Drawing.Size(120, 24);
            this.cbTip.TabIndex = 0;
            this.cbTip.Text = "字段名称：";
            this.cbTip.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbTip.UseVisualStyleBackColor = true;
            // 
            // tbValue
            // 
            this.tbValue.Location = new System.Drawing.Point(234, 0);
            this.tbValue.Margin = new System.Windows.Forms.Padding(0);
            this.tbValue.Name = "tbValue";
            this.tbValue.Size = new System.Drawing.Size(100, 21);
            this.tbValue.TabIndex = 1;
            // 
            // DBQuery
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbValue);
            this.Controls.Add(this.cbTip);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "DBQuery";
            this.Size = new System.Drawing.Size(334, 24);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox cbTip;
        private System.Windows.Forms.TextBox tbValue;
    }
}
