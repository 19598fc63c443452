namespace ExamManager
{
	/// <summary>
	/// Shown when every sheet was uploaded.
	/// </summary>
	public partial class frmUploadSuccess : frmDialog
	{
		public frmUploadSuccess()
		{
			this.InitializeComponent();
		}
	}

	/// <summary>
	/// The same dialog for old-format sheets.
	/// </summary>
	public class frmUploadSuccess_old : frmUploadSuccess
	{
	}
}
