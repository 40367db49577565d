namespace ZALVARO
{
    partial class VTextInput
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components =  null;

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
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            ZALVARO.NumberStyle numberStyle1 = new ZALVARO.NumberStyle();
            this.LabelTip = new System.Windows.Forms.Label();
            this.LabelUnit = new System.Windows.Forms.Label();
            this.TextBox = new ZALVARO.PlcTextBox();
            this.SuspendLayout();
            // 
            // LabelTip
            // 
            this.LabelTip.Dock = System.Windows.Forms.DockStyle.Left;
            this.LabelTip.Location = new System.Drawing.Point(0, 0);
            this.LabelTip.Name = "LabelTip";
            this.LabelTip.Size = new System.Drawing.Size(146, 21);
            this.LabelTip.TabIndex = 0;
            this.LabelTip.Text = "提示信息：";
            this.LabelTip.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelUnit
            // 
            this.LabelUnit.Dock = System.Windows.Forms.DockStyle.Right;
            this.LabelUnit.Location = new System.Drawing.Point(308, 0);
            this.LabelUnit.Name = "LabelUnit";
            this.LabelUnit.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.LabelUnit.Size = new System.Drawing.Size(23, 21);
            this.LabelUnit.TabIndex = 2;
            this.LabelUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TextBox
            // 
            this.TextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextBox.Location = new System.Drawing.Point(146, 0);
            this.TextBox.Name = "TextBox";
            this.TextBox.PlcNumberStyle = numberStyle1;
            this.TextBox.PlcReadOnly = false;
            this.TextBox.Size = new System.Drawing.Size(162, 21);
            this.TextBox.TabIndex = 1;
            // 
            // VTextInput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TextBox);
            this.Controls.Add(this.LabelUnit);
            this.Controls.Add(this.LabelTip);
            this.Name = "VTextInput";
            this.Size = new System.Drawing.Size(331, 21);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public PlcTextBox TextBox;
        public System.Windows.Forms.Label LabelTip;
        public System.Windows.Forms.Label LabelUnit;


    }
}
