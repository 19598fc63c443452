using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ExamManager.Properties;

namespace ExamManager
{
	public partial class frmStartTest : Form
	{
		private IContainer components;

		private ImageButton btnScanExam;

		private ImageButton btnOpenPDF;

		private Panel panelHeadBar;

		private OpenFileDialog openDialog;

		private Button btnCancel;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(frmStartTest));
			this.btnScanExam = new ImageButton();
			this.btnOpenPDF = new ImageButton();
			this.panelHeadBar = new Panel();
			this.openDialog = new OpenFileDialog();
			this.btnCancel = new Button();
			((ISupportInitialize)this.btnScanExam).BeginInit();
			((ISupportInitialize)this.btnOpenPDF).BeginInit();
			base.SuspendLayout();
			this.btnScanExam.BackColor = Color.Transparent;
			this.btnScanExam.DialogResult = DialogResult.None;
			this.btnScanExam.DownImage = Resources.scan;
			this.btnScanExam.HoverImage = Resources.scan;
			this.btnScanExam.Location = new Point(159, 213);
			this.btnScanExam.Name = "btnScanExam";
			this.btnScanExam.NormalImage = Resources.scan;
			this.btnScanExam.Size = new Size(78, 68);
			this.btnScanExam.TabIndex = 3;
			this.btnScanExam.TabStop = false;
			this.btnScanExam.Click += this.btnScanExam_Click;
			this.btnOpenPDF.BackColor = Color.Transparent;
			this.btnOpenPDF.DialogResult = DialogResult.None;
			this.btnOpenPDF.DownImage = Resources.upload;
			this.btnOpenPDF.HoverImage = Resources.upload;
			this.btnOpenPDF.Location = new Point(431, 215);
			this.btnOpenPDF.Name = "btnOpenPDF";
			this.btnOpenPDF.NormalImage = Resources.upload;
			this.btnOpenPDF.Size = new Size(66, 64);
			this.btnOpenPDF.TabIndex = 3;
			this.btnOpenPDF.TabStop = false;
			this.btnOpenPDF.Click += this.btnOpenPDF_Click;
			this.panelHeadBar.BackColor = Color.Transparent;
			this.panelHeadBar.Location = new Point(1, 0);
			this.panelHeadBar.Name = "panelHeadBar";
			this.panelHeadBar.Size = new Size(672, 44);
			this.panelHeadBar.TabIndex = 4;
			this.panelHeadBar.MouseDown += this.panelHeadBar_MouseDown;
			this.panelHeadBar.MouseMove += this.panelHeadBar_MouseMove;
			this.openDialog.Filter = "PDF文件|*.pdf|JPG文件|*.jpg|tif文件|*.tif|所有文件|*.*";
			this.openDialog.Multiselect = true;
			this.btnCancel.BackColor = Color.White;
			this.btnCancel.FlatStyle = FlatStyle.Flat;
			this.btnCancel.Font = new Font("Microsoft Sans Serif", 9.5f);
			this.btnCancel.ForeColor = Color.FromArgb(66, 161, 219);
			this.btnCancel.Location = new Point(270, 480);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(123, 32);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.TabStop = false;
			this.btnCancel.Text = "返回主界面";
			this.btnCancel.UseVisualStyleBackColor = false;
			this.btnCancel.Click += this.btnCancel_Click;
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackgroundImage = Resources.starttest_back;
			this.BackgroundImageLayout = ImageLayout.None;
			this.ClientSize = new Size(675, 524);
			base.Controls.Add(this.btnCancel);
			base.Controls.Add(this.panelHeadBar);
			base.Controls.Add(this.btnOpenPDF);
			base.Controls.Add(this.btnScanExam);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			base.Name = "frmStartTest";
			this.StartPosition = FormStartPosition.CenterScreen;
			base.Load += this.frmStartTest_Load;
			((ISupportInitialize)this.btnScanExam).EndInit();
			((ISupportInitialize)this.btnOpenPDF).EndInit();
			base.ResumeLayout(false);
		}
	}
}
