using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmUploadFail
	{
		private Label lblMessage;

		private Button btnOK;

		private Button btnCancel;

		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.SetTitle("上传失败", new Size(420, 240));
			this.lblMessage = this.MakeMessage("服务器连续三次没有响应，答题卡没有全部上传。\r\n请检查网络后重新上传。");
			this.btnOK = this.MakeButton("btnOK", "重新上传", 277, DialogResult.OK, Color.FromArgb(66, 161, 219));
			this.btnCancel = this.MakeButton("btnCancel", "取消", 143, DialogResult.Cancel, Color.FromArgb(117, 117, 117));
			base.Controls.Add(this.lblMessage);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.btnCancel);
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			base.Name = "frmUploadFail";
			base.ResumeLayout(false);
		}
	}
}
