using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmUploadFail : Form
	{
		private IContainer components;

		private Panel panelHeadBar;

		private Label lblTitle;

		private Label lblMessage;

		private Button btnOK;

		private Button btnCancel;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private Button MakeButton(string name, string text, int x, DialogResult result, Color foreColor)
		{
			Button button = new Button();
			button.BackColor = Color.White;
			button.FlatStyle = FlatStyle.Flat;
			button.Font = new Font("Microsoft Sans Serif", 9.5f);
			button.ForeColor = foreColor;
			button.Location = new Point(x, this.ClientSize.Height - 44);
			button.Name = name;
			button.Size = new Size(123, 32);
			button.TabStop = false;
			button.Text = text;
			button.DialogResult = result;
			button.UseVisualStyleBackColor = false;
			return button;
		}

		private void InitializeComponent()
		{
			this.panelHeadBar = new Panel();
			this.lblTitle = new Label();
			this.panelHeadBar.SuspendLayout();
			base.SuspendLayout();
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.FromArgb(242, 246, 250);
			this.ClientSize = new Size(420, 240);
			this.ForeColor = Color.FromArgb(117, 117, 117);
			this.Font = new Font("Microsoft Sans Serif", 9.5f);
			this.lblTitle.BackColor = Color.Transparent;
			this.lblTitle.ForeColor = Color.White;
			this.lblTitle.Location = new Point(12, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new Size(300, 44);
			this.lblTitle.Text = "上传失败";
			this.lblTitle.TextAlign = ContentAlignment.MiddleLeft;
			this.lblTitle.MouseDown += this.panelHeadBar_MouseDown;
			this.lblTitle.MouseMove += this.panelHeadBar_MouseMove;
			this.panelHeadBar.BackColor = Color.FromArgb(66, 161, 219);
			this.panelHeadBar.Controls.Add(this.lblTitle);
			this.panelHeadBar.Location = new Point(0, 0);
			this.panelHeadBar.Name = "panelHeadBar";
			this.panelHeadBar.Size = new Size(420, 44);
			this.panelHeadBar.MouseDown += this.panelHeadBar_MouseDown;
			this.panelHeadBar.MouseMove += this.panelHeadBar_MouseMove;
			this.lblMessage = new Label();
			this.lblMessage.BackColor = Color.Transparent;
			this.lblMessage.Location = new Point(20, 64);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new Size(380, 100);
			this.lblMessage.Text = "服务器连续三次没有响应，答题卡没有全部上传。\\r\\n请检查网络后重新上传。";
			this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
			this.btnOK = this.MakeButton("btnOK", "重新上传", 277, DialogResult.OK, Color.FromArgb(66, 161, 219));
			this.btnCancel = this.MakeButton("btnCancel", "取消", 143, DialogResult.Cancel, Color.FromArgb(117, 117, 117));
			base.Controls.Add(this.panelHeadBar);
			base.Controls.Add(this.lblMessage);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.btnCancel);
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.FormBorderStyle = FormBorderStyle.None;
			base.Name = "frmUploadFail";
			this.Text = "上传失败";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.panelHeadBar.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
