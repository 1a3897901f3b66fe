/*
 * Drives the main window through its private controls and handlers with the Ui helpers, answering
 * each modal dialog or message box in the order it appears. Every test starts from a freshly shown
 * frmMain with no settings file and deletes that file again afterwards, so saved settings never
 * leak between tests. The tests run one at a time because they share that file and the in-process
 * server. They cover the initial state, saving and loading settings, the browse buttons, an
 * extraction with the built-in stylesheet, both exit paths and both help modes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BELSATEC.Tools.SQLDBInfo.Tests
{
	public class frmMainTests : IDisposable
	{
		readonly string CfgFile = Path.Combine(Application.StartupPath, "SQLDBInfo.cfg");
		readonly frmMain Main;

		public frmMainTests()
		{
			File.Delete(CfgFile);
			Main = new frmMain();
			// Showing the form raises Load, so the first test checks the state the window has once
			// loaded.
			Main.Show();
		}

		public void Dispose()
		{
			Main.Dispose();
			File.Delete(CfgFile);
		}

		[Fact]
		public void Load_ListsOutputSettingsAndDisablesFileFieldsUntilTicked()
		{
			ComboBox cboOutputSettings = Ui.Get<ComboBox>(Main, "cboOutputSettings");
			Assert.Equal(3, cboOutputSettings.Items.Count);
			Assert.StartsWith("(A)", cboOutputSettings.SelectedItem.ToString());
			Assert.StartsWith("(B)", cboOutputSettings.Items[1].ToString());
			Assert.StartsWith("(C)", cboOutputSettings.Items[2].ToString());
			Assert.False(Ui.Get<TextBox>(Main, "txtRawInfoXMLFile").Enabled);
			Assert.False(Ui.Get<Button>(Main, "btnXSLBrowse").Enabled);
			Assert.Equal("No settings saved.", Ui.Get<ComboBox>(Main, "cboSettings").Text);
			Assert.False(Ui.Get<Button>(Main, "btnLoadSettings").Enabled);

			// Ticking these two boxes must enable the raw XML and stylesheet fields along with
			// their browse buttons.
			Ui.Get<CheckBox>(Main, "chkSaveRawXMLInfo").Checked = true;
			Ui.Get<CheckBox>(Main, "chkUseCustomXSL").Checked = true;
			Assert.True(Ui.Get<Button>(Main, "btnRawInfoXMLBrowse").Enabled);
			Assert.True(Ui.Get<TextBox>(Main, "txtXSLFile").Enabled);
		}

		[Fact]
		public void SaveSettings_RefusesAnEmptyNameAsksBeforeOverwritingAndLoadBringsEveryFieldBack()
		{
			// The apostrophes check that a quoted name survives being saved and listed again.
			string Name = "O'Brien's DB";
			Ui.Get<TextBox>(Main, "txtSourceDBConn").Text = "Data Source=127.0.0.1,1433;Initial Catalog=Sales";
			Ui.Get<ComboBox>(Main, "cboOutputSettings").SelectedIndex = 2;
			Ui.Get<CheckBox>(Main, "chkSaveRawXMLInfo").Checked = true;
			Ui.Get<TextBox>(Main, "txtRawInfoXMLFile").Text = "raw.xml";
			Ui.Get<TextBox>(Main, "txtXSLFile").Text = "my.xsl";
			Ui.Get<TextBox>(Main, "txtOutputFile").Text = "out.htm";
			string Saved = null;
			bool StayedOpen = false;
			// Answers go to the settings dialog, then the empty-name box, then the box confirming
			// the save. The first Save, with an empty name, must leave the dialog open. StayedOpen
			// is read after PerformClick returns, by which time the empty-name box has been
			// answered.
			Ui.Answer(() => Ui.Click(Main, "mnuFile_SaveSetting_Click"),
				Dialog =>
				{
					Ui.Get<Button>(Dialog, "btnSave").PerformClick();
					StayedOpen = Dialog.Visible;
					Ui.Get<TextBox>(Dialog, "txtSettingsName").Text = Name;
					Ui.Get<Button>(Dialog, "btnSave").PerformClick();
				},
				EmptyNameBox => EmptyNameBox.DialogResult = DialogResult.OK,
				SavedBox => { Saved = SavedBox.Text; SavedBox.DialogResult = DialogResult.OK; });
			Assert.True(StayedOpen);
			Assert.Equal("SQLDBInfo - Save Settings", Saved);

			// A changed field and a second save under the same name must ask before overwriting.
			// The save must then replace the entry rather than add one, as the single saved item
			// below shows.
			Ui.Get<TextBox>(Main, "txtOutputFile").Text = "again.htm";
			string Asked = null;
			Ui.Answer(() => Ui.Click(Main, "mnuFile_SaveSetting_Click"),
				Dialog => { Ui.Get<TextBox>(Dialog, "txtSettingsName").Text = Name; Ui.Get<Button>(Dialog, "btnSave").PerformClick(); },
				OverwriteBox => { Asked = OverwriteBox.Text; OverwriteBox.DialogResult = DialogResult.Yes; },
				SavedBox => SavedBox.DialogResult = DialogResult.OK);
			Assert.Equal("SQLDBInfo - Settings", Asked);

			// A new window reads the settings file when shown, so it sees only what was saved.
			using (frmMain Loaded = new frmMain())
			{
				Loaded.Show();
				ComboBox cboSettings = Ui.Get<ComboBox>(Loaded, "cboSettings");
				Assert.Single(cboSettings.Items);
				Assert.Equal(Name, cboSettings.Text);
				Ui.Click(Loaded, "btnLoadSettings_Click");
				Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=Sales", Ui.Get<TextBox>(Loaded, "txtSourceDBConn").Text);
				Assert.StartsWith("(C)", Ui.Get<ComboBox>(Loaded, "cboOutputSettings").Text);
				Assert.True(Ui.Get<CheckBox>(Loaded, "chkSaveRawXMLInfo").Checked);
				// The custom stylesheet box was never ticked, so it loads unticked even though its
				// file name is restored.
				Assert.False(Ui.Get<CheckBox>(Loaded, "chkUseCustomXSL").Checked);
				Assert.True(Ui.Get<TextBox>(Loaded, "txtRawInfoXMLFile").Enabled);
				Assert.Equal("raw.xml", Ui.Get<TextBox>(Loaded, "txtRawInfoXMLFile").Text);
				Assert.Equal("my.xsl", Ui.Get<TextBox>(Loaded, "txtXSLFile").Text);
				Assert.Equal("again.htm", Ui.Get<TextBox>(Loaded, "txtOutputFile").Text);
			}
		}

		/// <summary>Types a name into a file dialog and presses its Save or Open button.</summary>
		static Action<Form> Choose(string FileName)
		{
			// The file dialog is treated as a form whose file-name box is its one empty combo box.
			return Dialog =>
			{
				Dialog.Controls.OfType<ComboBox>().First(Box => Box.Text == "").Text = FileName;
				Dialog.Controls.OfType<Button>().First(Pressed => Pressed.Text == "Save" || Pressed.Text == "Open").PerformClick();
			};
		}

		[Fact]
		public void BrowseButtons_FillTheirFieldsFromTheFileDialogUnlessCancelled()
		{
			string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			Ui.Answer(() => Ui.Click(Main, "btnOutputBrowse_Click"), Choose(Path.Combine(Folder, "report.htm")));
			Ui.Answer(() => Ui.Click(Main, "btnRawInfoXMLBrowse_Click"), Choose(Path.Combine(Folder, "raw.xml")));
			string XSLFile = Path.Combine(Folder, "my.xsl");
			// The stylesheet file is written first so that it exists when chosen.
			File.WriteAllText(XSLFile, "");
			Ui.Answer(() => Ui.Click(Main, "btnXSLBrowse_Click"), Choose(XSLFile));
			// The folder is deleted before the cancelled browse, which must leave the output field
			// as it was.
			Directory.Delete(Folder, true);
			Ui.Answer(() => Ui.Click(Main, "btnOutputBrowse_Click"), Dialog => Dialog.DialogResult = DialogResult.Cancel);
			Assert.Equal(Path.Combine(Folder, "report.htm"), Ui.Get<TextBox>(Main, "txtOutputFile").Text);
			Assert.Equal(Path.Combine(Folder, "raw.xml"), Ui.Get<TextBox>(Main, "txtRawInfoXMLFile").Text);
			Assert.Equal(XSLFile, Ui.Get<TextBox>(Main, "txtXSLFile").Text);
		}

		[Fact]
		public void ExtractDBInfo_WithTheBuiltInStylesheetWritesTheHtmlReport()
		{
			string Output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".htm");
			Ui.Get<TextBox>(Main, "txtSourceDBConn").Text = StandIn.ConnectionString("Sales");
			// Index 1 is level (B), so indexes are reported but routines are not.
			Ui.Get<ComboBox>(Main, "cboOutputSettings").SelectedIndex = 1;
			Ui.Get<TextBox>(Main, "txtOutputFile").Text = Output;
			string Said = null;
			// The finishing box is answered No, which declines the offer to open the report in the
			// browser.
			Ui.Answer(() => Ui.Click(Main, "btnExtractDBInfo_Click"),
				DoneBox => { Said = DoneBox.Text; DoneBox.DialogResult = DialogResult.No; });
			Assert.Equal("SQLDBInfo", Said);
			string Html = File.ReadAllText(Output);
			File.Delete(Output);
			Assert.Contains("<h1>Database Sales</h1>", Html);
			Assert.Contains("<h3>Orders</h3>", Html);
			Assert.Contains("<td>CustomerName</td><td>varchar (50)</td>", Html);
			Assert.Contains("<td>PK_Orders</td><td>clustered, unique, primary key located on PRIMARY</td>", Html);
			Assert.DoesNotContain("<h2>Routines</h2>", Html);
		}

		[Fact]
		public void ExitButtonAndMenu_CloseTheWindow()
		{
			// Closing a shown, non-modal form disposes it, so IsDisposed shows that the handler
			// closed the window.
			Ui.Click(Main, "btnExit_Click");
			Assert.True(Main.IsDisposed);
			using (frmMain Other = new frmMain())
			{
				Other.Show();
				Ui.Click(Other, "mnuFile_Exit_Click");
				Assert.True(Other.IsDisposed);
			}
		}

		[Fact]
		public void HelpMenu_OpensOneFormInAboutAndInInstructionsMode()
		{
			string About = null, Instructions = null;
			// One help mode is closed by Close and the other by the Close button, so both ways out
			// are exercised.
			Ui.Answer(() => Ui.Click(Main, "mnuHelp_About_Click"),
				Help => { About = Help.Text + ": " + Ui.Get<TextBox>(Help, "txtInfo").Text; Help.Close(); });
			Ui.Answer(() => Ui.Click(Main, "mnuHelp_Instructions_Click"),
				Help => { Instructions = Help.Text + ": " + Ui.Get<TextBox>(Help, "txtInfo").Text; Ui.Get<Button>(Help, "btnClose").PerformClick(); });
			Assert.StartsWith("SQLDBInfo - About", About);
			Assert.Contains("Version 1.0.0.0", About);
			Assert.StartsWith("SQLDBInfo - Instructions", Instructions);
			Assert.Contains("Extract DB Info", Instructions);
		}
	}
}
