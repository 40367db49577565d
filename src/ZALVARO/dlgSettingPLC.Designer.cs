namespace ZALVARO {
    partial class dlgSettingPLC {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.dgvOther = new System.Windows.Forms.DataGridView();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dgvPart = new System.Windows.Forms.DataGridView();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.dgvDiff = new System.Windows.Forms.DataGridView();
            this.btnRead = new System.Windows.Forms.Button();
            this.btnWrite = new System.Windows.Forms.Button();
            this.btnUpdateCol = new System.Windows.Forms.Button();
            this.btnSaveSln = new System.Windows.Forms.Button();
            this.btnLoadSln = new System.Windows.Forms.Button();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOther)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPart)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDiff)).BeginInit();
            this.SuspendLayout();
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dgvOther);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(980, 583);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "通用设置";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // dgvOther
            // 
            this.dgvOther.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvOther.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvOther.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvOther.Location = new System.Drawing.Point(3, 3);
            this.dgvOther.Margin = new System.Windows.Forms.Padding(2);
            this.dgvOther.Name = "dgvOther";
            this.dgvOther.RowTemplate.Height = 23;
            this.dgvOther.Size = new System.Drawing.Size(974, 577);
            this.dgvOther.TabIndex = 0;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.dgvPart);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(2);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(980, 583);
            this.tabPage2.TabIndex = 3;
            this.tabPage2.Text = "温区设置";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // dgvPart
            // 
            this.dgvPart.AllowUserToAddRows = false;
            this.dgvPart.AllowUserToDeleteRows = false;
            this.dgvPart.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvPart.Location = new System.Drawing.Point(0, 0);
            this.dgvPart.Margin = new System.Windows.Forms.Padding(2);
            this.dgvPart.Name = "dgvPart";
            this.dgvPart.RowTemplate.Height = 23;
            this.dgvPart.Size = new System.Drawing.Size(980, 583);
            this.dgvPart.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(2, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(988, 609);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.dgvDiff);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(980, 583);
            this.tabPage3.TabIndex = 4;
            this.tabPage3.Text = "分模块设置";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // dgvDiff
            // 
            this.dgvDiff.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDiff.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDiff.Location = new System.Drawing.Point(0, 0);
            this.dgvDiff.Margin = new System.Windows.Forms.Padding(2);
            this.dgvDiff.Name = "dgvDiff";
            this.dgvDiff.RowTemplate.Height = 23;
            this.dgvDiff.Size = new System.Drawing.Size(980, 583);
            this.dgvDiff.TabIndex = 1;
            // 
            // btnRead
            // 
            this.btnRead.Location = new System.Drawing.Point(796, 627);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(82, 32);
            this.btnRead.TabIndex = 1;
            this.btnRead.Text = "读取PLC(&R)";
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // btnWrite
            // 
            this.btnWrite.Location = new System.Drawing.Point(904, 627);
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.Size = new System.Drawing.Size(82, 32);
            this.btnWrite.TabIndex = 1;
            this.btnWrite.Text = "写入PLC(&W)";
            this.btnWrite.UseVisualStyleBackColor = true;
            this.btnWrite.Click += new System.EventHandler(this.btnWrite_Click);
            // 
            // btnUpdateCol
            // 
            this.btnUpdateCol.Location = new System.Drawing.Point(6, 627);
            this.btnUpdateCol.Name = "btnUpdateCol";
            this.btnUpdateCol.Size = new System.Drawing.Size(114, 32);
            this.btnUpdateCol.TabIndex = 1;
            this.btnUpdateCol.Text = "更新列(&U)";
            this.btnUpdateCol.UseVisualStyleBackColor = true;
            this.btnUpdateCol.Click += new System.EventHandler(this.btnUpdateCol_Click);
            // 
            // btnSaveSln
            // 
            this.btnSaveSln.Location = new System.Drawing.Point(533, 627);
            this.btnSaveSln.Name = "btnSaveSln";
            this.btnSaveSln.Size = new System.Drawing.Size(110, 32);
            this.btnSaveSln.TabIndex = 1;
            this.btnSaveSln.Text = "保存烘烤方案";
            this.btnSaveSln.UseVisualStyleBackColor = true;
            this.btnSaveSln.Click += new System.EventHandler(this.btnSaveSln_Click);
            // 
            // btnLoadSln
            // 
            this.btnLoadSln.Location = new System.Drawing.Point(659, 627);
            this.btnLoadSln.Name = "btnLoadSln";
            this.btnLoadSln.Size = new System.Drawing.Size(110, 32);
            this.btnLoadSln.TabIndex = 1;
            this.btnLoadSln.Text = "加载烘烤方案";
            this.btnLoadSln.UseVisualStyleBackColor = true;
            this.btnLoadSln.Click += new System.EventHandler(this.btnLoadSln_Click);
            // 
            // dlgSettingPLC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(994, 671);
            this.Controls.Add(this.btnWrite);
            this.Controls.Add(this.btnUpdateCol);
            this.Controls.Add(this.btnLoadSln);
            this.Controls.Add(this.btnSaveSln);
            this.Controls.Add(this.btnRead);
            this.Controls.Add(this.tabControl1);
            this.MinimizeBox = false;
            this.Name = "dlgSettingPLC";
            this.Text = "PLC设置";
            this.Load += new System.EventHandler(this.dlgSettingPLC_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.dlgSettingPLC_FormClosed);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvOther)).EndInit();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvPart)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDiff)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.DataGridView dgvOther;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.DataGridView dgvPart;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.DataGridView dgvDiff;
        private System.Windows.Forms.Button btnRead;
        private System.Windows.Forms.Button btnWrite;
        private System.Windows.Forms.Button btnUpdateCol;
        private System.Windows.Forms.Button btnSaveSln;
        private System.Windows.Forms.Button btnLoadSln;
    }
}
