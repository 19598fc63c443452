using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmTestCompleted
	{
		private ListBox lstResults;

		private Button btnOK;

		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.SetTitle("测试完成", new Size(675, 524));
			this.lstResults = this.MakeList();
			this.btnOK = this.MakeButton("btnOK", "确定", 540, DialogResult.OK, Color.FromArgb(66, 161, 219));
			base.Controls.Add(this.lstResults);
			base.Controls.Add(this.btnOK);
			this.AcceptButton = this.btnOK;
			base.Load += this.frmTestCompleted_Load;
			base.Name = "frmTestCompleted";
			base.ResumeLayout(false);
		}
	}
}
