using System;
using System.IO;
using System.Windows.Forms;

namespace framefile_wizard
{
	/// <summary>
	/// Starts the add/edit dialog and reports its errors to the user.
	/// </summary>
	public class FramefileWizard
	{
		/// <summary>
		/// Shows an error message box over the active dialog, which stays open.
		/// </summary>
		public static void do_error(string strErrMsg)
		{
			MessageBox.Show(Form.ActiveForm, strErrMsg, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Shows the add/edit dialog on the video folder given as the first argument, or the
		/// current folder, and prints the file name and start frame when it closes with OK.
		/// </summary>
		[STAThread]
		public static void Main(string[] astrArgs)
		{
			string strVideoDirectory = astrArgs.Length > 0 ? astrArgs[0] : Directory.GetCurrentDirectory();
			addedit dlgAddEdit = new addedit(strVideoDirectory);
			if(dlgAddEdit.ShowDialog() == DialogResult.OK)
				Console.WriteLine(dlgAddEdit.FileName + "\t" + dlgAddEdit.StartFrame);
		}
	}
}
