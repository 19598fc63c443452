using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace ExamManager
{
	/// <summary>
	/// Downloads the new version into the temp folder, starts it and ends the program. A failed
	/// download is reported and the form closes, so the program goes on.
	/// </summary>
	public partial class frmUpdate : frmDialog
	{
		private readonly string appURL;

		private string fileName;

		public frmUpdate(string appURL)
		{
			this.appURL = appURL;
			this.InitializeComponent();
		}

		private void frmUpdate_Load(object sender, EventArgs e)
		{
			string name = Path.GetFileName(new Uri(this.appURL).LocalPath);
			this.fileName = Path.Combine(Path.GetTempPath(), name.Length > 0 ? name : "update.exe");
			WebClient client = new WebClient();
			client.DownloadProgressChanged += (s, args) => this.prgDownload.Value = args.ProgressPercentage;
			client.DownloadFileCompleted += this.client_DownloadFileCompleted;
			client.DownloadFileAsync(new Uri(this.appURL), this.fileName);
		}

		private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				MessageBox.Show("下载新版本失败：" + e.Error.Message, "升级");
				base.Close();
				return;
			}
			this.prgDownload.Value = 100;
			Process.Start(this.fileName);
			Environment.Exit(0);
		}
	}
}
