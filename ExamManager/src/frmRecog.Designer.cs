namespace ExamManager
{
    partial class frmRecog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRecog));
            this.btnMinimize = new System.Windows.Forms.ImageButton();
            this.btnClose = new System.Windows.Forms.ImageButton();
            this.panelHeadBar = new System.Windows.Forms.Panel();
            this.pctProgressBack = new System.Windows.Forms.PictureBox();
            this.pctProgressBar = new System.Windows.Forms.PictureBox();
            this.pctProgressPoint = new System.Windows.Forms.PictureBox();
            this.lblProgress = new System.Windows.Forms.Label();
            this.lblSelectScanner = new System.Windows.Forms.Label();
            this.lstSource = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.openDialog = new System.Windows.Forms.OpenFileDialog();
            this.Twain = new Saraff.Twain.Twain32(this.components);
            this.saveDialog = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.btnMinimize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnClose)).BeginInit();
            this.panelHeadBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctProgressBack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctProgressBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctProgressPoint)).BeginInit();
            this.SuspendLayout();
            // 
            // btnMinimize
            // 
            this.btnMinimize.BackColor = System.Drawing.Color.Transparent;
            this.btnMinimize.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnMinimize.DownImage = global::ExamManager.Properties.Resources.minimize_on;
            this.btnMinimize.HoverImage = global::ExamManager.Properties.Resources.minimize_on;
            this.btnMinimize.Location = new System.Drawing.Point(560, 0);
            this.btnMinimize.Name = "btnMinimize";
            this.btnMinimize.NormalImage = global::ExamManager.Properties.Resources.minimize;
            this.btnMinimize.Size = new System.Drawing.Size(56, 44);
            this.btnMinimize.TabIndex = 0;
            this.btnMinimize.TabStop = false;
            this.btnMinimize.Click += new System.EventHandler(this.btnMinimize_Click);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnClose.DownImage = global::ExamManager.Properties.Resources.close_on;
            this.btnClose.HoverImage = global::ExamManager.Properties.Resources.close_on;
            this.btnClose.Location = new System.Drawing.Point(616, 0);
            this.btnClose.Name = "btnClose";
            this.btnClose.NormalImage = global::ExamManager.Properties.Resources.close;
            this.btnClose.Size = new System.Drawing.Size(56, 44);
            this.btnClose.TabIndex = 1;
            this.btnClose.TabStop = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // panelHeadBar
            // 
            this.panelHeadBar.BackColor = System.Drawing.Color.Transparent;
            this.panelHeadBar.Controls.Add(this.btnMinimize);
            this.panelHeadBar.Controls.Add(this.btnClose);
            this.panelHeadBar.Location = new System.Drawing.Point(1, 0);
            this.panelHeadBar.Name = "panelHeadBar";
            this.panelHeadBar.Size = new System.Drawing.Size(672, 44);
            this.panelHeadBar.TabIndex = 4;
            this.panelHeadBar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelHeadBar_MouseDown);
            this.panelHeadBar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelHeadBar_MouseMove);
            // 
            // pctProgressBack
            // 
            this.pctProgressBack.BackColor = System.Drawing.Color.Transparent;
            this.pctProgressBack.BackgroundImage = global::ExamManager.Properties.Resources.progress;
            this.pctProgressBack.Location = new System.Drawing.Point(207, 241);
            this.pctProgressBack.Name = "pctProgressBack";
            this.pctProgressBack.Size = new System.Drawing.Size(260, 27);
            this.pctProgressBack.TabIndex = 6;
            this.pctProgressBack.TabStop = false;
            // 
            // pctProgressBar
            // 
            this.pctProgressBar.BackColor = System.Drawing.Color.Transparent;
            this.pctProgressBar.Image = global::ExamManager.Properties.Resources.progress1;
            this.pctProgressBar.Location = new System.Drawing.Point(219, 254);
            this.pctProgressBar.Name = "pctProgressBar";
            this.pctProgressBar.Size = new System.Drawing.Size(98, 2);
            this.pctProgressBar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctProgressBar.TabIndex = 7;
            this.pctProgressBar.TabStop = false;
            // 
            // pctProgressPoint
            // 
            this.pctProgressPoint.BackColor = System.Drawing.Color.FromArgb(62, 157, 223);
            this.pctProgressPoint.BackgroundImage = global::ExamManager.Properties.Resources.progress2;
            this.pctProgressPoint.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pctProgressPoint.Location = new System.Drawing.Point(311, 249);
            this.pctProgressPoint.Name = "pctProgressPoint";
            this.pctProgressPoint.Size = new System.Drawing.Size(11, 11);
            this.pctProgressPoint.TabIndex = 8;
            this.pctProgressPoint.TabStop = false;
            // 
            // lblProgress
            // 
            this.lblProgress.BackColor = System.Drawing.Color.Transparent;
            this.lblProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F);
            this.lblProgress.ForeColor = System.Drawing.Color.FromArgb(117, 117, 117);
            this.lblProgress.Location = new System.Drawing.Point(207, 292);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(260, 25);
            this.lblProgress.TabIndex = 9;
            this.lblProgress.Text = "正在上传中，已上传0%";
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblSelectScanner
            // 
            this.lblSelectScanner.AutoSize = true;
            this.lblSelectScanner.BackColor = System.Drawing.Color.Transparent;
            this.lblSelectScanner.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F);
            this.lblSelectScanner.ForeColor = System.Drawing.Color.FromArgb(117, 117, 117);
            this.lblSelectScanner.Location = new System.Drawing.Point(32, 96);
            this.lblSelectScanner.Name = "lblSelectScanner";
            this.lblSelectScanner.Size = new System.Drawing.Size(143, 16);
            this.lblSelectScanner.TabIndex = 11;
            this.lblSelectScanner.Text = "请选择使用的扫描仪";
            // 
            // lstSource
            // 
            this.lstSource.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F);
            this.lstSource.ForeColor = System.Drawing.Color.FromArgb(117, 117, 117);
            this.lstSource.FormattingEnabled = true;
            this.lstSource.ItemHeight = 16;
            this.lstSource.Location = new System.Drawing.Point(32, 137);
            this.lstSource.Name = "lstSource";
            this.lstSource.Size = new System.Drawing.Size(611, 292);
            this.lstSource.TabIndex = 10;
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.White;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F);
            this.btnOK.ForeColor = System.Drawing.Color.FromArgb(66, 161, 219);
            this.btnOK.Location = new System.Drawing.Point(540, 480);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(123, 32);
            this.btnOK.TabIndex = 13;
            this.btnOK.TabStop = false;
            this.btnOK.Text = "确认";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F);
            this.btnCancel.ForeColor = System.Drawing.Color.FromArgb(117, 117, 117);
            this.btnCancel.Location = new System.Drawing.Point(406, 480);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(123, 32);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.TabStop = false;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // openDialog
            // 
            this.openDialog.Filter = "PDF文件|*.pdf|JPG文件|*.jpg|tif文件|*.tif|所有文件|*.*";
            this.openDialog.Multiselect = true;
            // 
            // Twain
            // 
            this.Twain.AppProductName = "Saraff.Twain, Version=1.0.0.0";
            this.Twain.Parent = this;
            this.Twain.AcquireCompleted += new System.EventHandler(this._twain_AcquireCompleted);
            this.Twain.AcquireError += new System.EventHandler<Saraff.Twain.Twain32.AcquireErrorEventArgs>(this._twain_AcquireError);
            this.Twain.TwainStateChanged += new System.EventHandler<Saraff.Twain.Twain32.TwainStateEventArgs>(this._twain_TwainStateChanged);
            // 
            // saveDialog
            // 
            this.saveDialog.Filter = "PDF文件|*.pdf";
            // 
            // frmRecog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = global::ExamManager.Properties.Resources.back_2;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(675, 524);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblSelectScanner);
            this.Controls.Add(this.lstSource);
            this.Controls.Add(this.pctProgressBar);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.pctProgressPoint);
            this.Controls.Add(this.pctProgressBack);
            this.Controls.Add(this.panelHeadBar);
            this.ForeColor = System.Drawing.Color.FromArgb(117, 117, 117);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmRecog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.frmRecog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.btnMinimize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnClose)).EndInit();
            this.panelHeadBar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pctProgressBack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctProgressBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctProgressPoint)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Saraff.Twain.Twain32 Twain;
        private System.Windows.Forms.ImageButton btnMinimize;
        private System.Windows.Forms.ImageButton btnClose;
        private System.Windows.Forms.Panel panelHeadBar;
        private System.Windows.Forms.PictureBox pctProgressBack;
        private System.Windows.Forms.PictureBox pctProgressBar;
        private System.Windows.Forms.PictureBox pctProgressPoint;
        private System.Windows.Forms.Label lblSelectScanner;
        private System.Windows.Forms.ListBox lstSource;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.OpenFileDialog openDialog;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.SaveFileDialog saveDialog;
    }
}
