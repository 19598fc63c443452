using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	/// <summary>
	/// Test mode's result: each page of CGlobal.testAry with what recognition gave.
	/// </summary>
	public partial class frmTestCompleted : frmDialog
	{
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
	}
}
