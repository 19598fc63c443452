using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmUploadSuccess
	{
		private Label lblMessage;

		private Button btnOK;

		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.SetTitle("上传完成", new Size(420, 240));
			this.lblMessage = this.MakeMessage("所有答题卡都已上传成功。");
			this.btnOK = this.MakeButton("btnOK", "确定", 277, DialogResult.OK, Color.FromArgb(66, 161, 219));
			base.Controls.Add(this.lblMessage);
			base.Controls.Add(this.btnOK);
			this.AcceptButton = this.btnOK;
			base.Name = "frmUploadSuccess";
			base.ResumeLayout(false);
		}
	}
}
