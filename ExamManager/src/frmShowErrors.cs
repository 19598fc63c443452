using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExamManager
{
	/// <summary>
	/// Lists the pages that were not read (CGlobal.testAry) and the students the server refused
	/// or did not answer for (CGlobal.pupilAry). OK chooses files or scans again, Cancel closes.
	/// </summary>
	public partial class frmShowErrors : frmDialog
	{
		public frmShowErrors()
		{
			this.InitializeComponent();
		}

		protected virtual string DescribeTest(TEST test)
		{
			switch (test.testResult)
			{
				case 3:
					return "没有识别到有效的二维码";
				case 4:
					return "没有识别到有效的学号";
				default:
					return "识别失败，错误代码 " + test.testResult;
			}
		}

		public static string DescribeResponse(int nResponse)
		{
			switch (nResponse)
			{
				case 300:
					return "服务器没有响应";
				case 400:
					return "服务器返回了无法识别的结果";
				default:
					return "服务器拒绝，代码 NO" + nResponse;
			}
		}

		private void frmShowErrors_Load(object sender, EventArgs e)
		{
			this.btnOK.Text = CGlobal.bScanModePDF > 0 ? "重新选择文件" : "重新扫描";
			foreach (TEST test in CGlobal.testAry)
			{
				this.lstResults.Items.Add("第" + test.pageNumber + "页 " + test.imgpath + "：" + this.DescribeTest(test));
			}
			string info = CGlobal.returnInfo == null ? "" : "（" + string.Join(" ", CGlobal.returnInfo) + "）";
			foreach (PUPIL pupil in CGlobal.pupilAry)
			{
				this.lstResults.Items.Add("学号 " + pupil.pupilno + " 第" + pupil.pagenum + "页 " + string.Join(",", pupil.fileNameAry) + "：" + DescribeResponse(pupil.nResponse) + info);
			}
		}
	}

	/// <summary>
	/// The errors dialog for old-format sheets, with their codes.
	/// </summary>
	public class frmShowErrors_old : frmShowErrors
	{
		public static string DescribeOldCode(int testResult)
		{
			switch (testResult)
			{
				case 0:
					return "识别成功";
				case 1:
					return "没有识别到答题卡内容";
				case 2:
					return "空白页或无法识别的答题卡";
				case 3:
					return "缺少首页的续页";
				default:
					return "错误代码 " + testResult;
			}
		}

		protected override string DescribeTest(TEST test)
		{
			return DescribeOldCode(test.testResult);
		}
	}
}
