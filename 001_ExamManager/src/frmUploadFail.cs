using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	/// <summary>
	/// Shown when the server gave no answer three times: OK retries the upload, Cancel gives up.
	/// </summary>
	public partial class frmUploadFail : Form
	{
		private Point ptTitleBar;

		public frmUploadFail()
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

	/// <summary>
	/// The same dialog for old-format sheets.
	/// </summary>
	public class frmUploadFail_old : frmUploadFail
	{
	}
}
