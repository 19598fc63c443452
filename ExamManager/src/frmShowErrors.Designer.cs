using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmShowErrors
	{
		private ListBox lstResults;

		private Button btnOK;

		private Button btnCancel;

		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.SetTitle("以下答题卡没有上传成功", new Size(675, 524));
			this.lstResults = this.MakeList();
			this.btnOK = this.MakeButton("btnOK", "重新选择文件", 540, DialogResult.OK, Color.FromArgb(66, 161, 219));
			this.btnCancel = this.MakeButton("btnCancel", "关闭", 406, DialogResult.Cancel, Color.FromArgb(117, 117, 117));
			base.Controls.Add(this.lstResults);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.btnCancel);
			this.CancelButton = this.btnCancel;
			base.Load += this.frmShowErrors_Load;
			base.Name = "frmShowErrors";
			base.ResumeLayout(false);
		}
	}
}
