/*
 * The start window. Its picture buttons pass the user's choice to frmRecog or frmStartTest through
 * static fields of CGlobal, and they hide this window while those dialogs run. Opening files sets
 * bScanModePDF to 1 for a PDF or 2 for images, and scanning sets 0. The window has no border and
 * is dragged by its head bar.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ExamManager
{
	/// <summary>
	/// The main window: scan or open files for recognition and upload, or go to test mode.
	/// </summary>
	public partial class frmStart : Form
	{
		/// <summary>
		/// The point where the left button went down, in head-bar coordinates; MouseMove shifts the
		/// window by the distance from it.
		/// </summary>
		private Point ptTitleBar;

		public frmStart()
		{
			this.InitializeComponent();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}

		private void btnMinimize_Click(object sender, EventArgs e)
		{
			base.WindowState = FormWindowState.Minimized;
		}

		private void panelHeadBar_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.ptTitleBar = e.Location;
			}
		}

		private void panelHeadBar_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Point p = base.Location;
				p.X += e.Location.X - this.ptTitleBar.X;
				p.Y += e.Location.Y - this.ptTitleBar.Y;
				base.Location = p;
			}
		}

		private void btnOpenPDF_Click(object sender, EventArgs e)
		{
			if (this.openDialog.ShowDialog() == DialogResult.OK)
			{
				CGlobal.PDFName = this.openDialog.FileName;
				// Only the first selected name decides the mode. A .pdf extension, in any case,
				// means that one file is used; otherwise every selected file is taken, sorted by
				// name.
				if (Path.GetExtension(CGlobal.PDFName).ToLower() == ".pdf")
				{
					CGlobal.bScanModePDF = 1;
				}
				else
				{
					CGlobal.bScanModePDF = 2;
					CGlobal.ImageNames = this.openDialog.FileNames;
					Array.Sort<string>(CGlobal.ImageNames);
				}
				base.Hide();
				using (frmRecog frm = new frmRecog())
					frm.ShowDialog();
				base.Show();
			}
		}

		private void btnScanExam_Click(object sender, EventArgs e)
		{
			CGlobal.bScanModePDF = 0;
			base.Hide();
			using (frmRecog frm = new frmRecog())
				frm.ShowDialog();
			base.Show();
			base.BringToFront();
		}

		/// <summary>
		/// Test mode lasts while frmStartTest is open; back here, runs upload again.
		/// </summary>
		private void btnStartTest_Click(object sender, EventArgs e)
		{
			base.Hide();
			new frmStartTest().ShowDialog();
			CGlobal.bTestMode = false;
			base.Show();
		}

		private void frmStart_Load(object sender, EventArgs e)
		{
			CGlobal.bTestMode = false;
			if (Directory.Exists(CGlobal.TempPathCompleted))
			{
				foreach (string fileName in Directory.GetFiles(CGlobal.TempPathCompleted))
				{
					try
					{
						File.Delete(fileName);
					}
					catch (Exception)
					{
					}
				}
				// If the folder exists, its files are deleted, each failed delete is skipped and
				// the folder is kept; only a missing folder is created.
				return;
			}
			Directory.CreateDirectory(CGlobal.TempPathCompleted);
		}
	}
}
