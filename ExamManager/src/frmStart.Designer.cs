using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ExamManager.Properties;

namespace ExamManager
{
	public partial class frmStart : Form
	{
		private IContainer components;

		private ImageButton btnScanExam;

		private ImageButton btnOpenPDF;

		private ImageButton btnStartTest;

		private ImageButton btnMinimize;

		private ImageButton btnClose;

		private Panel panelHeadBar;

		private Label lblScanExam;

		private Label lblOpenPDF;

		private Label lblStartTest;

		private OpenFileDialog openDialog;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private Label MakeLabel(string name, string text, int x)
		{
			Label label = new Label();
			label.BackColor = Color.Transparent;
			label.Font = new Font("Microsoft Sans Serif", 9.5f);
			label.ForeColor = Color.FromArgb(117, 117, 117);
			label.Location = new Point(x, 295);
			label.Name = name;
			label.Size = new Size(120, 25);
			label.Text = text;
			label.TextAlign = ContentAlignment.MiddleCenter;
			return label;
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(frmStart));
			this.btnScanExam = new ImageButton();
			this.btnOpenPDF = new ImageButton();
			this.btnStartTest = new ImageButton();
			this.btnMinimize = new ImageButton();
			this.btnClose = new ImageButton();
			this.panelHeadBar = new Panel();
			this.openDialog = new OpenFileDialog();
			this.lblScanExam = this.MakeLabel("lblScanExam", "扫描答题卡", 138);
			this.lblOpenPDF = this.MakeLabel("lblOpenPDF", "打开文件", 277);
			this.lblStartTest = this.MakeLabel("lblStartTest", "测试模式", 417);
			((ISupportInitialize)this.btnScanExam).BeginInit();
			((ISupportInitialize)this.btnOpenPDF).BeginInit();
			((ISupportInitialize)this.btnStartTest).BeginInit();
			((ISupportInitialize)this.btnMinimize).BeginInit();
			((ISupportInitialize)this.btnClose).BeginInit();
			this.panelHeadBar.SuspendLayout();
			base.SuspendLayout();
			this.btnScanExam.BackColor = Color.Transparent;
			this.btnScanExam.DialogResult = DialogResult.None;
			this.btnScanExam.DownImage = Resources.scan;
			this.btnScanExam.HoverImage = Resources.scan;
			this.btnScanExam.Location = new Point(159, 215);
			this.btnScanExam.Name = "btnScanExam";
			this.btnScanExam.NormalImage = Resources.scan;
			this.btnScanExam.Size = new Size(78, 68);
			this.btnScanExam.TabStop = false;
			this.btnScanExam.Click += this.btnScanExam_Click;
			this.btnOpenPDF.BackColor = Color.Transparent;
			this.btnOpenPDF.DialogResult = DialogResult.None;
			this.btnOpenPDF.DownImage = Resources.upload;
			this.btnOpenPDF.HoverImage = Resources.upload;
			this.btnOpenPDF.Location = new Point(304, 217);
			this.btnOpenPDF.Name = "btnOpenPDF";
			this.btnOpenPDF.NormalImage = Resources.upload;
			this.btnOpenPDF.Size = new Size(66, 64);
			this.btnOpenPDF.TabStop = false;
			this.btnOpenPDF.Click += this.btnOpenPDF_Click;
			this.btnStartTest.BackColor = Color.Transparent;
			this.btnStartTest.DialogResult = DialogResult.None;
			this.btnStartTest.DownImage = Resources.starttest;
			this.btnStartTest.HoverImage = Resources.starttest;
			this.btnStartTest.Location = new Point(444, 217);
			this.btnStartTest.Name = "btnStartTest";
			this.btnStartTest.NormalImage = Resources.starttest;
			this.btnStartTest.Size = new Size(66, 64);
			this.btnStartTest.TabStop = false;
			this.btnStartTest.Click += this.btnStartTest_Click;
			this.btnMinimize.BackColor = Color.Transparent;
			this.btnMinimize.DialogResult = DialogResult.None;
			this.btnMinimize.DownImage = Resources.minimize_on;
			this.btnMinimize.HoverImage = Resources.minimize_on;
			this.btnMinimize.Location = new Point(560, 0);
			this.btnMinimize.Name = "btnMinimize";
			this.btnMinimize.NormalImage = Resources.minimize;
			this.btnMinimize.Size = new Size(56, 44);
			this.btnMinimize.TabStop = false;
			this.btnMinimize.Click += this.btnMinimize_Click;
			this.btnClose.BackColor = Color.Transparent;
			this.btnClose.DialogResult = DialogResult.None;
			this.btnClose.DownImage = Resources.close_on;
			this.btnClose.HoverImage = Resources.close_on;
			this.btnClose.Location = new Point(616, 0);
			this.btnClose.Name = "btnClose";
			this.btnClose.NormalImage = Resources.close;
			this.btnClose.Size = new Size(56, 44);
			this.btnClose.TabStop = false;
			this.btnClose.Click += this.btnClose_Click;
			this.panelHeadBar.BackColor = Color.Transparent;
			this.panelHeadBar.Controls.Add(this.btnMinimize);
			this.panelHeadBar.Controls.Add(this.btnClose);
			this.panelHeadBar.Location = new Point(1, 0);
			this.panelHeadBar.Name = "panelHeadBar";
			this.panelHeadBar.Size = new Size(672, 44);
			this.panelHeadBar.MouseDown += this.panelHeadBar_MouseDown;
			this.panelHeadBar.MouseMove += this.panelHeadBar_MouseMove;
			this.openDialog.Filter = "PDF文件|*.pdf|JPG文件|*.jpg|tif文件|*.tif|所有文件|*.*";
			this.openDialog.Multiselect = true;
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackgroundImage = Resources.start_back;
			this.BackgroundImageLayout = ImageLayout.None;
			this.ClientSize = new Size(675, 524);
			base.Controls.Add(this.panelHeadBar);
			base.Controls.Add(this.btnScanExam);
			base.Controls.Add(this.btnOpenPDF);
			base.Controls.Add(this.btnStartTest);
			base.Controls.Add(this.lblScanExam);
			base.Controls.Add(this.lblOpenPDF);
			base.Controls.Add(this.lblStartTest);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			base.Name = "frmStart";
			this.Text = "ExamManager";
			this.StartPosition = FormStartPosition.CenterScreen;
			base.Load += this.frmStart_Load;
			((ISupportInitialize)this.btnScanExam).EndInit();
			((ISupportInitialize)this.btnOpenPDF).EndInit();
			((ISupportInitialize)this.btnStartTest).EndInit();
			((ISupportInitialize)this.btnMinimize).EndInit();
			((ISupportInitialize)this.btnClose).EndInit();
			this.panelHeadBar.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
