/*
 * Lets the user start a recognition run, either by scanning or by picking files, and records the
 * choice in CGlobal.bScanModePDF: 0 for scanning, 1 for a .pdf file, 2 for anything else. It then
 * hides itself, shows frmRecog modally, and shows itself again once that dialog closes. On load it
 * sets test mode and clears the completed temp folder. The borderless window is dragged by its
 * header panel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ExamManager
{
	public partial class frmStartTest : Form
	{
		/// <summary>
		/// Cursor point inside the header at left-button down; grabbing at (10,5) and moving to
		/// (30,5) shifts the form 20 pixels right.
		/// </summary>
		private Point ptTitleBar;

		public frmStartTest()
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
				// Only the first selected file's extension decides the mode; for images every
				// selected name is kept and sorted.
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
				try
				{
					base.Show();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.ToString());
				}
			}
		}

		private void btnScanExam_Click(object sender, EventArgs e)
		{
			CGlobal.bScanModePDF = 0;
			base.Hide();
			using (frmRecog frm = new frmRecog())
				frm.ShowDialog();
			try
			{
				base.Show();
				base.BringToFront();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		private void frmStartTest_Load(object sender, EventArgs e)
		{
			CGlobal.bTestMode = true;
			// Files that fail to delete are skipped; a missing folder is created instead.
			if (Directory.Exists(CGlobal.TempPathCompleted))
			{
				foreach (string fileName in Directory.GetFiles(CGlobal.TempPathCompleted))
				{
					if (File.Exists(fileName))
					{
						try
						{
							File.Delete(fileName);
						}
						catch (Exception)
						{
						}
					}
				}
				return;
			}
			Directory.CreateDirectory(CGlobal.TempPathCompleted);
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			base.Close();
		}
	}
}
