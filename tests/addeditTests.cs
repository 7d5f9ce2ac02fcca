/*
 * Tests the add/edit dialog by setting its controls, pressing its buttons and reading back its
 * properties, error provider and any message boxes. The constructor builds a fresh temporary video
 * folder with three files, and Dispose removes it together with every timer the test started.
 * Forms opened modally by a click or ShowDialog are handled by Answer, whose timer fires inside
 * their modal loops. Answer must therefore be called before the action that opens the form.
 * ReadBox collects box texts into m_lstBoxes, and GetError and ReadBox use reflection to read
 * non-public fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Xunit;

namespace framefile_wizard
{
	/// <summary>
	/// Drives the add/edit dialog as a user does; each box it opens is answered from a timer.
	/// </summary>
	public class addeditTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own random folder.
		/// </summary>
		private string m_strVideoDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// Expected strings are built from the resource keys in the dialog's assembly rather than
		/// written out, so they follow whatever those resources contain.
		/// </summary>
		private ResourceManager m_ResourceManager = new ResourceManager("framefile_wizard.Localization", typeof(addedit).Assembly);
		/// <summary>
		/// Texts of the boxes ReadBox closed, in order; tests clear it before each check.
		/// </summary>
		private List<string> m_lstBoxes = new List<string>();
		private string m_strBoxCaption = "";
		/// <summary>
		/// Kept so Dispose can release timers still running, for example when an expected form
		/// never appeared.
		/// </summary>
		private List<Timer> m_lstTimers = new List<Timer>();

		public addeditTests()
		{
			Directory.CreateDirectory(m_strVideoDirectory);
			// The tests expect clip.m2v to be accepted and bad.m2v to be rejected as an invalid
			// format. short.m2v holds only three bytes and is also expected to be rejected as an
			// invalid format.
			File.WriteAllBytes(Path.Combine(m_strVideoDirectory, "clip.m2v"), new byte[] {0x00, 0x00, 0x01, 0xB3, 0x16});
			File.WriteAllBytes(Path.Combine(m_strVideoDirectory, "bad.m2v"), new byte[] {0x00, 0x00, 0x01, 0xBA, 0x16});
			File.WriteAllBytes(Path.Combine(m_strVideoDirectory, "short.m2v"), new byte[] {0x00, 0x00, 0x01});
		}

		public void Dispose()
		{
			foreach(Timer tmr in m_lstTimers)
				tmr.Dispose();
			// Recursive, so the "other" subfolder made by the browse test goes too.
			Directory.Delete(m_strVideoDirectory, true);
		}

		/// <summary>
		/// Hands each form that opens from now on to the next answer, in order.
		/// </summary>
		private void Answer(params Action<Form>[] aAnswers)
		{
			Queue<Action<Form>> qAnswers = new Queue<Action<Form>>(aAnswers);
			// Forms open now, including the dialog under test, are never treated as new.
			List<Form> lstSeen = new List<Form>();
			foreach(Form frm in Application.OpenForms)
				lstSeen.Add(frm);
			Timer tmr = new Timer();
			m_lstTimers.Add(tmr);
			// Ticks are processed by the message loop that ShowDialog and message boxes run, so
			// answers act while the opening call is still blocked.
			tmr.Interval = 100;
			tmr.Tick += delegate
			{
				Form frmNew = null;
				// Only visible forms count; one new form is handled per tick.
				foreach(Form frm in Application.OpenForms)
					if(frm.Visible && !lstSeen.Contains(frm))
						frmNew = frm;
				if(frmNew == null)
					return;
				lstSeen.Add(frmNew);
				// Stops before running the last answer, because that answer may open its own modal
				// loop in which further ticks would dequeue from an empty queue. With two answers,
				// the first runs at count 2 and the second at count 1.
				if(qAnswers.Count == 1)
					tmr.Stop();
				qAnswers.Dequeue()(frmNew);
			};
			tmr.Start();
		}

		/// <summary>
		/// Notes a message box's text and caption, then closes it.
		/// </summary>
		private void ReadBox(Form frmBox)
		{
			m_strBoxCaption = frmBox.Text;
			// The message box text has no public property here, so it is read from the form's
			// non-public msgbox_text field.
			m_lstBoxes.Add((string)frmBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frmBox));
			frmBox.Close();
		}

		/// <summary>
		/// Types a path into the file dialog's file name box and presses its Open button.
		/// </summary>
		private static Action<Form> Choose(string strFile)
		{
			return delegate(Form frmDialog)
			{
				// The file name box is taken to be the top-level combo box with DropDown style;
				// the Open button is found by its text.
				foreach(Control ctl in frmDialog.Controls)
					if(ctl is ComboBox && ((ComboBox)ctl).DropDownStyle == ComboBoxStyle.DropDown)
						ctl.Text = strFile;
				foreach(Control ctl in frmDialog.Controls)
					if(ctl is Button && ctl.Text == "Open")
						((Button)ctl).PerformClick();
			};
		}

		private static void Click(Form frm, string strButton)
		{
			((Button)frm.Controls[strButton]).PerformClick();
		}

		private static string GetError(addedit dlg, string strField)
		{
			// Returns the message the dialog's private errProv set on the named control, or an
			// empty string if none.
			ErrorProvider errProv = (ErrorProvider)typeof(addedit).GetField("errProv", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
			return errProv.GetError(dlg.Controls[strField]);
		}

		[Fact]
		public void MainPrintsAcceptedEntry()
		{
			StringWriter swOut = new StringWriter();
			TextWriter twOld = Console.Out;
			// Captures Main's output line; the finally block restores Console.Out even if Main
			// throws.
			Console.SetOut(swOut);
			List<string> lstTexts = new List<string>();
			Answer(delegate(Form frm)
			{
				lstTexts.Add(frm.Text);
				// The title and six control texts are collected in the same order as the resource
				// keys at 163.
				foreach(string strControl in new string[] {"btnBrowse", "lblStartFrame", "lblVideoFileName", "btnOk", "btnCancel", "lkbLearnMore"})
					lstTexts.Add(frm.Controls[strControl].Text);
				frm.Controls["txtFileName"].Text = "clip.m2v";
				frm.Controls["txtStartFrame"].Text = "25";
				Click(frm, "btnOk");
			});
			try
			{
				FramefileWizard.Main(new string[] {m_strVideoDirectory});
			}
			finally
			{
				Console.SetOut(twOld);
			}
			Assert.Equal("clip.m2v\t25" + Environment.NewLine, swOut.ToString());
			List<string> lstExpected = new List<string>();
			foreach(string strKey in new string[] {"btnAddVideoFile", "btnBrowse", "StartFrame", "VideoFileName", "btnOK", "btnCancel", "LearnMore"})
				lstExpected.Add(m_ResourceManager.GetString(strKey));
			Assert.Equal(lstExpected, lstTexts);
			Assert.Equal("Add Video File", lstTexts[0]);
		}

		[Fact]
		public void OkChecksTheEntry()
		{
			using(addedit dlg = new addedit(m_strVideoDirectory))
			{
				dlg.Show();
				dlg.Controls["txtFileName"].Text = "clip.m2v";
				// Together with the 60001 and -1 cases and the final 0, this pins the accepted
				// range at 0 to 60000 inclusive.
				dlg.Controls["txtStartFrame"].Text = "60000";
				Click(dlg, "btnOk");
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
				Assert.Equal("clip.m2v", dlg.FileName);
				Assert.Equal(60000, dlg.StartFrame);

				string strRequired = string.Format(m_ResourceManager.GetString("errRequired"), m_ResourceManager.GetString("VideoFileName"));
				// Columns: file name, start frame, control expected to carry the error, expected
				// message.
				string[,] astrCases =
				{
					{"", "1", "txtFileName", strRequired},
					{"missing.m2v", "1", "txtFileName", string.Format(m_ResourceManager.GetString("errFileNotFound"), Path.Combine(m_strVideoDirectory, "missing.m2v"))},
					{"bad.m2v", "1", "txtFileName", string.Format(m_ResourceManager.GetString("errInvalidFormat"), Path.Combine(m_strVideoDirectory, "bad.m2v"))},
					{"short.m2v", "1", "txtFileName", string.Format(m_ResourceManager.GetString("errInvalidFormat"), Path.Combine(m_strVideoDirectory, "short.m2v"))},
					{"clip.m2v", "", "txtStartFrame", m_ResourceManager.GetString("errInteger")},
					{"clip.m2v", "60001", "txtStartFrame", m_ResourceManager.GetString("errRange")},
					{"clip.m2v", "-1", "txtStartFrame", m_ResourceManager.GetString("errRange")},
				};
				// Each rejected OK leaves the dialog open and shows exactly one box whose text
				// matches the error provider. It also keeps FileName and StartFrame from the last
				// accepted entry.
				for(int i = 0; i < astrCases.GetLength(0); i++)
				{
					m_lstBoxes.Clear();
					dlg.Controls["txtFileName"].Text = astrCases[i, 0];
					dlg.Controls["txtStartFrame"].Text = astrCases[i, 1];
					Answer(ReadBox);
					Click(dlg, "btnOk");
					Assert.Equal(DialogResult.None, dlg.DialogResult);
					Assert.Equal(astrCases[i, 3], GetError(dlg, astrCases[i, 2]));
					Assert.Equal(new string[] {astrCases[i, 3]}, m_lstBoxes);
					Assert.Equal("clip.m2v", dlg.FileName);
					Assert.Equal(60000, dlg.StartFrame);
				}

				// The file name is still clip.m2v from the last case.
				dlg.Controls["txtStartFrame"].Text = "0";
				Click(dlg, "btnOk");
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
				Assert.Equal(0, dlg.StartFrame);
			}
		}

		[Fact]
		public void BrowseTakesFilesOfTheVideoFolderOnly()
		{
			string strOtherDirectory = Path.Combine(m_strVideoDirectory, "other");
			Directory.CreateDirectory(strOtherDirectory);
			// Same name as the valid file, so only the folder differs.
			File.WriteAllBytes(Path.Combine(strOtherDirectory, "clip.m2v"), new byte[] {0x00, 0x00, 0x01, 0xB3});
			using(addedit dlg = new addedit(m_strVideoDirectory))
			{
				dlg.Show();
				Answer(Choose(Path.Combine(m_strVideoDirectory, "clip.m2v")));
				Click(dlg, "btnBrowse");
				Assert.Equal("clip.m2v", dlg.Controls["txtFileName"].Text);

				dlg.Controls["txtFileName"].Text = "typed.m2v";
				// A file outside the video folder raises an errFileNotInDirectory box and leaves
				// the typed text untouched.
				Answer(Choose(Path.Combine(strOtherDirectory, "clip.m2v")), ReadBox);
				Click(dlg, "btnBrowse");
				Assert.Equal("typed.m2v", dlg.Controls["txtFileName"].Text);
				Assert.Equal(new string[] {string.Format(m_ResourceManager.GetString("errFileNotInDirectory"), m_strVideoDirectory)}, m_lstBoxes);
			}
		}

		[Fact]
		public void CancelCloses()
		{
			using(addedit dlg = new addedit(m_strVideoDirectory))
			{
				Answer(delegate(Form frm) {Click(frm, "btnCancel");});
				Assert.Equal(DialogResult.Cancel, dlg.ShowDialog());
			}
		}

		[Fact]
		public void LearnMoreShowsHelp()
		{
			using(addedit dlg = new addedit(m_strVideoDirectory))
			{
				dlg.Show();
				LinkLabel lkbLearnMore = (LinkLabel)dlg.Controls["lkbLearnMore"];
				Answer(ReadBox);
				// Raises LinkClicked as a real click on the first link would.
				typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lkbLearnMore, new object[] {new LinkLabelLinkClickedEventArgs(lkbLearnMore.Links[0])});
				Assert.Equal(new string[] {m_ResourceManager.GetString("StartFrameHelp")}, m_lstBoxes);
				Assert.Equal(m_ResourceManager.GetString("StartFrame"), m_strBoxCaption);
			}
		}
	}
}
