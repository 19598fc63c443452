using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	/// <summary>
	/// The look the result and update windows share: borderless, a blue header to drag them by,
	/// and the buttons and texts of frmRecog.
	/// </summary>
	public partial class frmDialog : Form
	{
		private Point ptTitleBar;

		public frmDialog()
		{
			this.InitializeComponent();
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
