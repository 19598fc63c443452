namespace ExamManager
{
	/// <summary>
	/// Shown when the server gave no answer three times: OK retries the upload, Cancel gives up.
	/// </summary>
	public partial class frmUploadFail : frmDialog
	{
		public frmUploadFail()
		{
			this.InitializeComponent();
		}
	}

	/// <summary>
	/// The same dialog for old-format sheets.
	/// </summary>
	public class frmUploadFail_old : frmUploadFail
	{
	}
}
