using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmDialog : Form
	{
		private IContainer components;

		protected Panel panelHeadBar;

		protected Label lblTitle;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected void SetTitle(string title, Size clientSize)
		{
			this.ClientSize = clientSize;
			this.lblTitle.Text = title;
			this.Text = title;
		}

		protected Button MakeButton(string name, string text, int x, DialogResult result, Color foreColor)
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

		protected Label MakeMessage(string text)
		{
			Label label = new Label();
			label.BackColor = Color.Transparent;
			label.Location = new Point(20, 64);
			label.Name = "lblMessage";
			label.Size = new Size(this.ClientSize.Width - 40, 100);
			label.Text = text;
			label.TextAlign = ContentAlignment.MiddleCenter;
			return label;
		}

		protected ListBox MakeList()
		{
			ListBox list = new ListBox();
			list.Font = new Font("Microsoft Sans Serif", 9.5f);
			list.ForeColor = Color.FromArgb(117, 117, 117);
			list.HorizontalScrollbar = true;
			list.IntegralHeight = false;
			list.Location = new Point(32, 64);
			list.Name = "lstResults";
			list.Size = new Size(this.ClientSize.Width - 64, this.ClientSize.Height - 128);
			return list;
		}

		private void InitializeComponent()
		{
			this.panelHeadBar = new Panel();
			this.lblTitle = new Label();
			this.panelHeadBar.SuspendLayout();
			base.SuspendLayout();
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.FromArgb(242, 246, 250);
			this.ForeColor = Color.FromArgb(117, 117, 117);
			this.Font = new Font("Microsoft Sans Serif", 9.5f);
			this.lblTitle.BackColor = Color.Transparent;
			this.lblTitle.ForeColor = Color.White;
			this.lblTitle.Location = new Point(12, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new Size(300, 44);
			this.lblTitle.TextAlign = ContentAlignment.MiddleLeft;
			this.lblTitle.MouseDown += this.panelHeadBar_MouseDown;
			this.lblTitle.MouseMove += this.panelHeadBar_MouseMove;
			this.panelHeadBar.BackColor = Color.FromArgb(66, 161, 219);
			this.panelHeadBar.Controls.Add(this.lblTitle);
			this.panelHeadBar.Dock = DockStyle.Top;
			this.panelHeadBar.Name = "panelHeadBar";
			this.panelHeadBar.Size = new Size(420, 44);
			this.panelHeadBar.MouseDown += this.panelHeadBar_MouseDown;
			this.panelHeadBar.MouseMove += this.panelHeadBar_MouseMove;
			base.Controls.Add(this.panelHeadBar);
			this.FormBorderStyle = FormBorderStyle.None;
			base.Name = "frmDialog";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.panelHeadBar.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
