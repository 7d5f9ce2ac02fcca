/*
 * Runs a dialog that collects one video file name and a starting frame number, with both checked
 * against a fixed video directory. The constructor stores that directory and loads localized
 * captions. Browse accepts only files lying directly in the directory and keeps just their bare
 * names. OK runs the checks in order: a name is present, the file exists, its first four bytes
 * match the expected header, and the start frame is an integer from 0 to 60000. Only when every
 * check passes are FileName and StartFrame set and DialogResult set to OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Resources;
using System.Reflection;

namespace framefile_wizard
{
	/// <summary>
	/// Dialog for adding or editing a video file entry.
	/// </summary>
	public class addedit : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtFileName;
		private System.Windows.Forms.TextBox txtStartFrame;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ErrorProvider errProv;
		private System.Windows.Forms.LinkLabel lkbLearnMore;
		private System.Windows.Forms.Label lblVideoFileName;
		private System.Windows.Forms.Label lblStartFrame;

		/// <summary>
		/// Base directory for every entry; file names are stored without a path and resolved
		/// against it.
		/// </summary>
		private string m_strVideoDirectory = "";
		/// <summary>
		/// Stays "" (and the start frame stays 0) unless OK succeeds, so a cancelled dialog exposes
		/// these defaults.
		/// </summary>
		private string m_strFileName = "";
		private int m_iStartFrame = 0;
		private ResourceManager m_ResourceManager = new ResourceManager("framefile_wizard.Localization", Assembly.GetExecutingAssembly());

		public string FileName
		{
			get {return m_strFileName;}
		}

		public int StartFrame
		{
			get {return m_iStartFrame;}
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public addedit(string strVideoDirectory)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_strVideoDirectory = strVideoDirectory;
			// Must follow InitializeComponent, because the controls exist only after it; the
			// localized strings replace the designer's placeholder captions.
			UpdateUI();
		}

		private void UpdateUI()
		{
			btnBrowse.Text = m_ResourceManager.GetString("btnBrowse");
			lblStartFrame.Text = m_ResourceManager.GetString("StartFrame");
			lblVideoFileName.Text = m_ResourceManager.GetString("VideoFileName");
			btnOk.Text = m_ResourceManager.GetString("btnOK");
			btnCancel.Text = m_ResourceManager.GetString("btnCancel");
			lkbLearnMore.Text = m_ResourceManager.GetString("LearnMore");
			this.Text = m_ResourceManager.GetString("btnAddVideoFile");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblVideoFileName = new System.Windows.Forms.Label();
			this.txtFileName = new System.Windows.Forms.TextBox();
			this.lblStartFrame = new System.Windows.Forms.Label();
			this.txtStartFrame = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.errProv = new System.Windows.Forms.ErrorProvider();
			this.lkbLearnMore = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// lblVideoFileName
			// 
			this.lblVideoFileName.Location = new System.Drawing.Point(0, 8);
			this.lblVideoFileName.Name = "lblVideoFileName";
			this.lblVideoFileName.Size = new System.Drawing.Size(112, 16);
			this.lblVideoFileName.TabIndex = 0;
			this.lblVideoFileName.Text = "Nome del File Video";
			this.lblVideoFileName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtFileName
			// 
			this.txtFileName.Location = new System.Drawing.Point(112, 8);
			this.txtFileName.Name = "txtFileName";
			this.txtFileName.Size = new System.Drawing.Size(368, 20);
			this.txtFileName.TabIndex = 1;
			this.txtFileName.Text = "";
			// 
			// lblStartFrame
			// 
			this.lblStartFrame.Location = new System.Drawing.Point(0, 40);
			this.lblStartFrame.Name = "lblStartFrame";
			this.lblStartFrame.Size = new System.Drawing.Size(112, 16);
			this.lblStartFrame.TabIndex = 3;
			this.lblStartFrame.Text = "Fotogramma dinizio";
			this.lblStartFrame.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtStartFrame
			// 
			this.txtStartFrame.Location = new System.Drawing.Point(112, 40);
			this.txtStartFrame.Name = "txtStartFrame";
			this.txtStartFrame.TabIndex = 4;
			this.txtStartFrame.Text = "";
			// 
			// btnBrowse
			// 
			this.btnBrowse.CausesValidation = false;
			this.btnBrowse.Location = new System.Drawing.Point(496, 8);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "(Browse)";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(104, 72);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 5;
			this.btnOk.Text = "(Ok)";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.CausesValidation = false;
			this.btnCancel.Location = new System.Drawing.Point(184, 72);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "(Cancel)";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// errProv
			// 
			this.errProv.ContainerControl = this;
			// 
			// lkbLearnMore
			// 
			this.lkbLearnMore.Location = new System.Drawing.Point(224, 40);
			this.lkbLearnMore.Name = "lkbLearnMore";
			this.lkbLearnMore.Size = new System.Drawing.Size(256, 23);
			this.lkbLearnMore.TabIndex = 7;
			this.lkbLearnMore.TabStop = true;
			this.lkbLearnMore.Text = "(Learn More)";
			this.lkbLearnMore.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lkbLearnMore_LinkClicked);
			// 
			// addedit
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 110);
			this.Controls.Add(this.lkbLearnMore);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.txtStartFrame);
			this.Controls.Add(this.lblStartFrame);
			this.Controls.Add(this.txtFileName);
			this.Controls.Add(this.lblVideoFileName);
			this.Name = "addedit";
			this.Text = "(Add/Edit)";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			//Establish opendialog box to get user entry from directory
			OpenFileDialog dlgBrowse = new OpenFileDialog();
			dlgBrowse.Filter = ".m2v files|*.m2v|.m1v files|*.m1v";
			dlgBrowse.InitialDirectory = m_strVideoDirectory;
			if(dlgBrowse.ShowDialog() == DialogResult.OK)
			{
				// make sure the file they selected comes from the m_strVideoDirectory
				string strSelectedFile = dlgBrowse.FileName;
				// Example: the directory "C:\videos\" becomes "C:\videos" after the trim below,
				// matching the parent directory of "C:\videos\a.m2v". A file in a subfolder fails
				// the case-insensitive comparison.
				string strSelectedFileDirectory = Path.GetDirectoryName(strSelectedFile);
				string strFixedVideoDirectory = Path.GetFullPath(m_strVideoDirectory);
				if(strFixedVideoDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
					strFixedVideoDirectory = Path.GetDirectoryName(strFixedVideoDirectory);

				// check if paths are equal
				if(string.Compare(strSelectedFileDirectory, strFixedVideoDirectory, true) == 0)
				{ // Yes.. paths are the same
					// only store file name, since path is not needed
					txtFileName.Text = Path.GetFileName(strSelectedFile);
				}
				else
				{
					// No.. paths are not the same, display error msg
					do_error(string.Format(m_ResourceManager.GetString("errFileNotInDirectory"),m_strVideoDirectory));
				}
			}
		}

		private string MakeFullPath(string strFileName)
		{
			// The name has already had any directory part stripped, so the result is always a file
			// directly inside the video directory.
			return Path.Combine(m_strVideoDirectory, strFileName);
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Setup some variables
			bool blUserEntryOK = true;
			int iStartFrame = 0;
			string strError = "";

			// transform the user selection into a filename
			txtFileName.Text = Path.GetFileName(txtFileName.Text);

			// Verify the file name is not empty
			if(txtFileName.Text.Length == 0)
			{ // File name is empty
				blUserEntryOK = false;
				strError = string.Format(m_ResourceManager.GetString("errRequired"), m_ResourceManager.GetString("VideoFileName"));
				errProv.SetError(txtFileName, strError);
				do_error(strError);
			}

			// Verify the file exists
			string strFullPath = MakeFullPath(txtFileName.Text);
			// Skipped when the name was empty, so an empty name reports a single error instead of
			// also a missing-file error.
			if(blUserEntryOK)
			{
				if(!File.Exists(strFullPath))
				{ // File does not exist
					blUserEntryOK = false;
					strError = string.Format(m_ResourceManager.GetString("errFileNotFound"),strFullPath);
					errProv.SetError(txtFileName, strError);
					do_error(strError);
				}
				else
				{ // File exists.. verify MPEG Header
					// The streams are closed only at the end of this branch, after the header
					// check.
					FileStream fs = File.OpenRead(strFullPath);
					BinaryReader br = new BinaryReader(fs);
					byte[] asHeader = br.ReadBytes(4);
					// The length test comes first so that files shorter than four bytes, for which
					// ReadBytes returns a shorter array, are rejected without indexing past the
					// end.
					if((asHeader.Length < 4) || (asHeader[0] != 0x00) || (asHeader[1] != 0x00) || (asHeader[2] != 0x01) || (asHeader[3] != 0xB3))
					{ // MPEG header is invalid
						blUserEntryOK = false;
						strError = string.Format(m_ResourceManager.GetString("errInvalidFormat"),strFullPath);
						errProv.SetError(txtFileName, strError);
						do_error(strError);
					}
					else
					{ // MPEG Header is OK
						// An empty string clears any earlier error mark left on the file name box.
						errProv.SetError(txtFileName, "");
					}
					br.Close();
					fs.Close();
				}
			}

			// Verify the starting frame
			if(blUserEntryOK)
			{
				try
				{
					// Parse throws on empty, non-numeric or out-of-Int32 text; the catch below
					// reports all of these as the integer error. For example, "abc" gives the
					// integer error and "60001" gives the range error.
					iStartFrame = Int32.Parse(txtStartFrame.Text);
					// Frames count from 0; both 0 and 60000 are accepted.
					if((iStartFrame < 0) || (iStartFrame > 60000))
					{ // outside 0 to 60000
						blUserEntryOK = false;
						strError = m_ResourceManager.GetString("errRange");
						errProv.SetError(txtStartFrame, strError);
						do_error(strError);
					}
					else
					{ // within 0 to 60000
						errProv.SetError(txtStartFrame, "");
					}
				}
				catch
				{ // Not an integer
					blUserEntryOK = false;
					strError = m_ResourceManager.GetString("errInteger");
					errProv.SetError(txtStartFrame, strError);
					do_error(strError);
				}
			}
			
			// Return the entered valued
			if(blUserEntryOK)
			{
				// This is the only place FileName and StartFrame receive new values, so callers
				// should read them only after an OK result.
				m_strFileName = txtFileName.Text;
				m_iStartFrame = iStartFrame;
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				// Setting None leaves a modally shown form open, so the user can correct the
				// marked fields and press OK again.
				this.DialogResult = DialogResult.None;
			}
		}

		private void do_error(string strErrMsg)
		{
			// Routes messages to the shared reporting method, so this dialog reports errors the
			// same way as the rest of the wizard.
			FramefileWizard.do_error(strErrMsg);
		}

		private void lkbLearnMore_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Shows the localized explanation of the start frame, titled with the same caption as
			// its label.
			MessageBox.Show(m_ResourceManager.GetString("StartFrameHelp"), m_ResourceManager.GetString("StartFrame"));
		}
	}
}
