using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	/// <summary>
	/// Test mode's result: each page of CGlobal.testAry with what recognition gave.
	/// </summary>
	public partial class frmTestCompleted : Form
	{
		private Point ptTitleBar;

		public frmTestCompleted()
		{
			this.InitializeComponent();
		}

		private void frmTestCompleted_Load(object sender, EventArgs e)
		{
			foreach (TEST test in CGlobal.testAry)
			{
				this.lstResults.Items.Add(test.imgpath + "：" + frmShowErrors_old.DescribeOldCode(test.testResult));
			}
		}

		private void panelHeadBar_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.ptTitleBar = e.Location;
			}
		}

		private void panelHeadBar_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Point p = base.Location;
				p.X += e.Location.X - this.ptTitleBar.X;
				p.Y += e.Location.Y - this.ptTitleBar.Y;
				base.Location = p;
			}
		}
	}
}
