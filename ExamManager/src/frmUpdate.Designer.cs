using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmUpdate
	{
		private Label lblMessage;

		private ProgressBar prgDownload;

		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.SetTitle("升级", new Size(420, 200));
			this.lblMessage = this.MakeMessage("正在下载新版本…");
			this.prgDownload = new ProgressBar();
			this.prgDownload.Location = new Point(40, 150);
			this.prgDownload.Name = "prgDownload";
			this.prgDownload.Size = new Size(340, 16);
			base.Controls.Add(this.lblMessage);
			base.Controls.Add(this.prgDownload);
			base.Load += this.frmUpdate_Load;
			base.Name = "frmUpdate";
			base.ResumeLayout(false);
		}
	}
}
