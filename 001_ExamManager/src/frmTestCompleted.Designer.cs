using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmTestCompleted : Form
	{
		private IContainer components;

		private Panel panelHeadBar;

		private Label lblTitle;

		private ListBox lstResults;

		private Button btnOK;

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
			this.ClientSize = new Size(675, 524);
			this.ForeColor = Color.FromArgb(117, 117, 117);
			this.Font = new Font("Microsoft Sans Serif", 9.5f);
			this.lblTitle.BackColor = Color.Transparent;
			this.lblTitle.ForeColor = Color.White;
			this.lblTitle.Location = new Point(12, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new Size(300, 44);
			this.lblTitle.Text = "测试完成";
			this.lblTitle.TextAlign = ContentAlignment.MiddleLeft;
			this.lblTitle.MouseDown += this.panelHeadBar_MouseDown;
			this.lblTitle.MouseMove += this.panelHeadBar_MouseMove;
			this.panelHeadBar.BackColor = Color.FromArgb(66, 161, 219);
			this.panelHeadBar.Controls.Add(this.lblTitle);
			this.panelHeadBar.Location = new Point(0, 0);
			this.panelHeadBar.Name = "panelHeadBar";
			this.panelHeadBar.Size = new Size(675, 44);
			this.panelHeadBar.MouseDown += this.panelHeadBar_MouseDown;
			this.panelHeadBar.MouseMove += this.panelHeadBar_MouseMove;
			this.lstResults = new ListBox();
			this.lstResults.Font = new Font("Microsoft Sans Serif", 9.5f);
			this.lstResults.ForeColor = Color.FromArgb(117, 117, 117);
			this.lstResults.HorizontalScrollbar = true;
			this.lstResults.IntegralHeight = false;
			this.lstResults.Location = new Point(32, 64);
			this.lstResults.Name = "lstResults";
			this.lstResults.Size = new Size(611, 396);
			this.btnOK = this.MakeButton("btnOK", "确定", 540, DialogResult.OK, Color.FromArgb(66, 161, 219));
			base.Load += this.frmTestCompleted_Load;
			base.Controls.Add(this.panelHeadBar);
			base.Controls.Add(this.lstResults);
			base.Controls.Add(this.btnOK);
			this.AcceptButton = this.btnOK;
			this.FormBorderStyle = FormBorderStyle.None;
			base.Name = "frmTestCompleted";
			this.Text = "测试完成";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.panelHeadBar.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
