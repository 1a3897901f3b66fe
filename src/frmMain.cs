/*
 * A Windows Forms front end that collects a database connection string, a detail level, optional
 * raw XML and custom XSL paths and an output path, then hands them to SQLDBInfo.GetDBInfo to
 * produce a report. Unless a custom stylesheet is chosen, the XSL embedded in the assembly is
 * written to a temporary file for the run and deleted afterwards. Named sets of these field values
 * are stored as rows of a "Settings" table in SQLDBInfo.cfg beside the executable.
 * PopulateSettings reloads that file into the dsSettings field and the settings combo, and
 * btnLoadSettings reads back from that same cached DataSet. UpdateFieldsSettings keeps the path
 * boxes enabled only while their check boxes are ticked.
 */
using System;
using System.Drawing;
using System.Data;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace BELSATEC.Tools.SQLDBInfo
{
	public class frmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnExtractDBInfo;
		private System.Windows.Forms.Button btnOutputBrowse;
		private System.Windows.Forms.TextBox txtOutputFile;
		private System.Windows.Forms.Button btnXSLBrowse;
		private System.Windows.Forms.TextBox txtXSLFile;
		private System.Windows.Forms.CheckBox chkUseCustomXSL;
		private System.Windows.Forms.ComboBox cboOutputSettings;
		private System.Windows.Forms.CheckBox chkSaveRawXMLInfo;
		private System.Windows.Forms.Button btnRawInfoXMLBrowse;
		private System.Windows.Forms.TextBox txtRawInfoXMLFile;
		private System.Windows.Forms.TextBox txtSourceDBConn;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuHelp_About;
		private System.Windows.Forms.MenuItem mnuHelp_Instructions;
		private System.Windows.Forms.MenuItem mnuFile_ExtractDBInfo;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem mnuFile_Exit;
		private System.Windows.Forms.MenuItem mnuFile_SaveSetting;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.ComboBox cboSettings;
		private System.Windows.Forms.Button btnLoadSettings;
		private System.Windows.Forms.MenuItem menuItem1;

		/// <summary>
		/// Designer container for components; it stays null unless the designer adds non-control
		/// components, so Dispose checks for null.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			// Runs whether or not disposing is true, so the base form always releases its window
			// resources.
			base.Dispose( disposing );
		}

		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtSourceDBConn = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRawInfoXMLBrowse = new System.Windows.Forms.Button();
            this.txtRawInfoXMLFile = new System.Windows.Forms.TextBox();
            this.chkSaveRawXMLInfo = new System.Windows.Forms.CheckBox();
            this.btnOutputBrowse = new System.Windows.Forms.Button();
            this.txtOutputFile = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnXSLBrowse = new System.Windows.Forms.Button();
            this.txtXSLFile = new System.Windows.Forms.TextBox();
            this.chkUseCustomXSL = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cboOutputSettings = new System.Windows.Forms.ComboBox();
            this.btnExtractDBInfo = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFile_SaveSetting = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.mnuFile_ExtractDBInfo = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.mnuFile_Exit = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuHelp_About = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuHelp_Instructions = new System.Windows.Forms.MenuItem();
            this.cboSettings = new System.Windows.Forms.ComboBox();
            this.btnLoadSettings = new System.Windows.Forms.Button();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txtSourceDBConn);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.btnRawInfoXMLBrowse);
            this.groupBox2.Controls.Add(this.txtRawInfoXMLFile);
            this.groupBox2.Controls.Add(this.chkSaveRawXMLInfo);
            this.groupBox2.Controls.Add(this.btnOutputBrowse);
            this.groupBox2.Controls.Add(this.txtOutputFile);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.btnXSLBrowse);
            this.groupBox2.Controls.Add(this.txtXSLFile);
            this.groupBox2.Controls.Add(this.chkUseCustomXSL);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.cboOutputSettings);
            this.groupBox2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.ForeColor = System.Drawing.SystemColors.Highlight;
            this.groupBox2.Location = new System.Drawing.Point(8, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(800, 208);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // txtSourceDBConn
            // 
            this.txtSourceDBConn.Location = new System.Drawing.Point(16, 40);
            this.txtSourceDBConn.Name = "txtSourceDBConn";
            this.txtSourceDBConn.Size = new System.Drawing.Size(768, 21);
            this.txtSourceDBConn.TabIndex = 12;
            this.txtSourceDBConn.Text = "";
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 16);
            this.label1.TabIndex = 11;
            this.label1.Text = "DB Connection String:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnRawInfoXMLBrowse
            // 
            this.btnRawInfoXMLBrowse.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnRawInfoXMLBrowse.Location = new System.Drawing.Point(712, 112);
            this.btnRawInfoXMLBrowse.Name = "btnRawInfoXMLBrowse";
            this.btnRawInfoXMLBrowse.TabIndex = 10;
            this.btnRawInfoXMLBrowse.Text = "Browse...";
            this.btnRawInfoXMLBrowse.Click += new System.EventHandler(this.btnRawInfoXMLBrowse_Click);
            // 
            // txtRawInfoXMLFile
            // 
            this.txtRawInfoXMLFile.Location = new System.Drawing.Point(160, 112);
            this.txtRawInfoXMLFile.Name = "txtRawInfoXMLFile";
            this.txtRawInfoXMLFile.Size = new System.Drawing.Size(544, 21);
            this.txtRawInfoXMLFile.TabIndex = 9;
            this.txtRawInfoXMLFile.Text = "";
            // 
            // chkSaveRawXMLInfo
            // 
            this.chkSaveRawXMLInfo.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkSaveRawXMLInfo.Location = new System.Drawing.Point(16, 112);
            this.chkSaveRawXMLInfo.Name = "chkSaveRawXMLInfo";
            this.chkSaveRawXMLInfo.Size = new System.Drawing.Size(144, 16);
            this.chkSaveRawXMLInfo.TabIndex = 8;
            this.chkSaveRawXMLInfo.Text = "Save Raw Info (XML)";
            this.chkSaveRawXMLInfo.CheckedChanged += new System.EventHandler(this.chkSaveRawXMLInfo_CheckedChanged);
            // 
            // btnOutputBrowse
            // 
            this.btnOutputBrowse.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnOutputBrowse.Location = new System.Drawing.Point(712, 176);
            this.btnOutputBrowse.Name = "btnOutputBrowse";
            this.btnOutputBrowse.TabIndex = 7;
            this.btnOutputBrowse.Text = "Browse...";
            this.btnOutputBrowse.Click += new System.EventHandler(this.btnOutputBrowse_Click);
            // 
            // txtOutputFile
            // 
            this.txtOutputFile.Location = new System.Drawing.Point(160, 176);
            this.txtOutputFile.Name = "txtOutputFile";
            this.txtOutputFile.Size = new System.Drawing.Size(544, 21);
            this.txtOutputFile.TabIndex = 6;
            this.txtOutputFile.Text = "";
            // 
            // label3
            // 
            this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label3.Location = new System.Drawing.Point(48, 176);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(96, 16);
            this.label3.TabIndex = 5;
            this.label3.Text = "Output File :";
            this.label3.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // btnXSLBrowse
            // 
            this.btnXSLBrowse.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnXSLBrowse.Location = new System.Drawing.Point(712, 144);
            this.btnXSLBrowse.Name = "btnXSLBrowse";
            this.btnXSLBrowse.TabIndex = 4;
            this.btnXSLBrowse.Text = "Browse...";
            this.btnXSLBrowse.Click += new System.EventHandler(this.btnXSLBrowse_Click);
            // 
            // txtXSLFile
            // 
            this.txtXSLFile.Location = new System.Drawing.Point(160, 144);
            this.txtXSLFile.Name = "txtXSLFile";
            this.txtXSLFile.Size = new System.Drawing.Size(544, 21);
            this.txtXSLFile.TabIndex = 3;
            this.txtXSLFile.Text = "";
            // 
            // chkUseCustomXSL
            // 
            this.chkUseCustomXSL.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkUseCustomXSL.Location = new System.Drawing.Point(16, 144);
            this.chkUseCustomXSL.Name = "chkUseCustomXSL";
            this.chkUseCustomXSL.Size = new System.Drawing.Size(120, 16);
            this.chkUseCustomXSL.TabIndex = 2;
            this.chkUseCustomXSL.Text = "Use Custom XSL";
            this.chkUseCustomXSL.CheckedChanged += new System.EventHandler(this.chkUseCustomXSL_CheckedChanged);
            // 
            // label2
            // 
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(24, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "Output Settings :";
            this.label2.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // cboOutputSettings
            // 
            this.cboOutputSettings.Items.AddRange(new object[] {
            "(A) Basic DB Info",
            "(B) Detailed DB Info",
            "(C) Detailed DB Info + Routines (SPs, Functions, etc.)"});
            this.cboOutputSettings.Location = new System.Drawing.Point(160, 80);
            this.cboOutputSettings.Name = "cboOutputSettings";
            this.cboOutputSettings.Size = new System.Drawing.Size(352, 21);
            this.cboOutputSettings.TabIndex = 0;
            // 
            // btnExtractDBInfo
            // 
            this.btnExtractDBInfo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExtractDBInfo.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnExtractDBInfo.Location = new System.Drawing.Point(576, 216);
            this.btnExtractDBInfo.Name = "btnExtractDBInfo";
            this.btnExtractDBInfo.Size = new System.Drawing.Size(112, 23);
            this.btnExtractDBInfo.TabIndex = 9;
            this.btnExtractDBInfo.Text = "Extract DB Info";
            this.btnExtractDBInfo.Click += new System.EventHandler(this.btnExtractDBInfo_Click);
            // 
            // btnExit
            // 
            this.btnExit.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExit.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnExit.Location = new System.Drawing.Point(696, 216);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(112, 23);
            this.btnExit.TabIndex = 10;
            this.btnExit.Text = "E&xit";
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile,
            this.mnuHelp});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile_SaveSetting,
            this.menuItem3,
            this.mnuFile_ExtractDBInfo,
            this.menuItem6,
            this.mnuFile_Exit});
            this.mnuFile.Text = "&File";
            // 
            // mnuFile_SaveSetting
            // 
            this.mnuFile_SaveSetting.Index = 0;
            this.mnuFile_SaveSetting.Text = "Save Settings...";
            this.mnuFile_SaveSetting.Click += new System.EventHandler(this.mnuFile_SaveSetting_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 1;
            this.menuItem3.Text = "-";
            // 
            // mnuFile_ExtractDBInfo
            // 
            this.mnuFile_ExtractDBInfo.Index = 2;
            this.mnuFile_ExtractDBInfo.Text = "Extract DB Info";
            this.mnuFile_ExtractDBInfo.Click += new System.EventHandler(this.mnuFile_ExtractDBInfo_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 3;
            this.menuItem6.Text = "-";
            // 
            // mnuFile_Exit
            // 
            this.mnuFile_Exit.Index = 4;
            this.mnuFile_Exit.Text = "E&xit";
            this.mnuFile_Exit.Click += new System.EventHandler(this.mnuFile_Exit_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 1;
            this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuHelp_About,
            this.menuItem1,
            this.mnuHelp_Instructions});
            this.mnuHelp.Text = "&Help";
            // 
            // mnuHelp_About
            // 
            this.mnuHelp_About.Index = 0;
            this.mnuHelp_About.Text = "&About...";
            this.mnuHelp_About.Click += new System.EventHandler(this.mnuHelp_About_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // mnuHelp_Instructions
            // 
            this.mnuHelp_Instructions.Index = 2;
            this.mnuHelp_Instructions.Text = "Instructions...";
            this.mnuHelp_Instructions.Click += new System.EventHandler(this.mnuHelp_Instructions_Click);
            // 
            // cboSettings
            // 
            this.cboSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboSettings.Location = new System.Drawing.Point(8, 216);
            this.cboSettings.Name = "cboSettings";
            this.cboSettings.Size = new System.Drawing.Size(200, 21);
            this.cboSettings.TabIndex = 11;
            // 
            // btnLoadSettings
            // 
            this.btnLoadSettings.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLoadSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnLoadSettings.Location = new System.Drawing.Point(216, 216);
            this.btnLoadSettings.Name = "btnLoadSettings";
            this.btnLoadSettings.Size = new System.Drawing.Size(112, 23);
            this.btnLoadSettings.TabIndex = 12;
            this.btnLoadSettings.Text = "Load Settings";
            this.btnLoadSettings.Click += new System.EventHandler(this.btnLoadSettings_Click);
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(814, 247);
            this.Controls.Add(this.btnLoadSettings);
            this.Controls.Add(this.cboSettings);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnExtractDBInfo);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Menu = this.mnuMain;
            this.Name = "frmMain";
            this.Text = "SQL DB Information";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion
		/// <summary>
		/// Cache of the settings file, replaced on each PopulateSettings call and queried by
		/// btnLoadSettings; it starts as an empty DataSet until the form loads.
		/// </summary>
		private DataSet dsSettings = new DataSet("SQLDBInfoSettings");

		/// <summary>
		/// Windows Forms and its common file dialogs need a single-threaded apartment on the UI
		/// thread.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run( new frmMain() );
		}

		#region btnExtractDBInfo_Click
		private void btnExtractDBInfo_Click(object sender, System.EventArgs e)
		{
			try
			{
				bool bGetDetailed = false;
				bool bGetDBRoutines = false;
				string OutputSetting;
			
				// The detail level is taken from the three-character prefix of the chosen item,
				// not its index. For example, "(C) Detailed DB Info + Routines..." gives "(C)",
				// which sets both flags, "(B)" sets only bGetDetailed, and "(A)" or a shorter text
				// leaves both false. If nothing is selected, SelectedItem is null and the outer
				// catch shows the resulting error.
				if ( cboOutputSettings.SelectedItem.ToString().Trim().Length >= 3 )
				{
					OutputSetting = cboOutputSettings.SelectedItem.ToString().Trim().Substring(0, 3);

					bGetDetailed = OutputSetting == "(B)" || OutputSetting == "(C)";
					bGetDBRoutines = OutputSetting == "(C)";
				}
								
				string XSLFile;
				bool bDelXSLFile;
				if (chkUseCustomXSL.Checked) 
				{
					XSLFile = txtXSLFile.Text;
					bDelXSLFile = false;
				} 
				else 
				{
					// With no custom stylesheet, the embedded default is copied to a new temp
					// file, because GetDBInfo receives a path, not XSL text.
					string XSLStr = GetFromResources("BELSATEC.Tools.SQLDBInfo.DBInfoStyle.xsl");

					XSLFile = Path.GetTempFileName();
					Tools.WriteFile(XSLFile, XSLStr);
					bDelXSLFile = true;
				}

				// An empty raw-XML path is passed when the box is unchecked, even if the text box
				// still holds a name.
				try { SQLDBInfo.GetDBInfo(txtSourceDBConn.Text, (chkSaveRawXMLInfo.Checked ? txtRawInfoXMLFile.Text : ""), XSLFile, txtOutputFile.Text, bGetDetailed, bGetDBRoutines); }
				finally
				{
					// The temp stylesheet is deleted once GetDBInfo returns or throws.
					if (bDelXSLFile) 
					{
						// A failed delete of the temp stylesheet is ignored so it cannot hide the
						// result or the exception of GetDBInfo.
						try
						{
							File.Delete(XSLFile);
						}
						catch( System.Exception ) {}
					}
				}
				
				if (MessageBox.Show("Completed saving DB information to " + txtOutputFile.Text + "\n\nWould you like to open output on your browser?", "SQLDBInfo", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) 
				{
					// Opens the report through the shell as a file URI built from the output path,
					// so the default handler for its extension shows it.
					System.Diagnostics.Process.Start("file:\\\\\\" + txtOutputFile.Text);
				}
			}
			catch (System.Exception ex)
			{
				// Every failure in the run, including dialog-free errors from GetDBInfo, ends here
				// as a warning box instead of closing the form.
				MessageBox.Show(ex.Message, "SQLDBInfo - Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		#endregion

		#region btnOutputBrowse_Click
		private void btnOutputBrowse_Click(object sender, System.EventArgs e)
		{
			string res;
			
			res = GetFileName2Save("HTML files (*.htm)|*.htm|XML files (*.xml)|*.xml|Text files (*.txt)|*.txt|All files (*.*)|*.*", true);
			// An empty result means the dialog was cancelled, so the existing path is kept.
			if (res != "") txtOutputFile.Text = res;
		}
		#endregion

		#region btnRawInfoXMLBrowse_Click
		private void btnRawInfoXMLBrowse_Click(object sender, System.EventArgs e)
		{
			string res;
			
			res = GetFileName2Save("XML files (*.xml)|*.xml|Text files (*.txt)|*.txt|All files (*.*)|*.*", true);
			if (res != "") txtRawInfoXMLFile.Text = res;
		}
		#endregion

		#region btnXSLBrowse_Click
		private void btnXSLBrowse_Click(object sender, System.EventArgs e)
		{
			string res;
			
			res = GetFileName2Open("XSL files (*.xsl)|*.xsl|XML files (*.xml)|*.xml|All files (*.*)|*.*");
			if (res != "") txtXSLFile.Text = res;
		}
		#endregion

		#region GetFileName2Save
		/// <summary>
		/// Both file pickers start in the application folder and preselect the first filter entry.
		/// An empty filter string falls back to all files, and cancelling returns "", which every
		/// caller treats as "no change".
		/// </summary>
		private string GetFileName2Save(string aFilterStr, bool OverwritePrompt)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.InitialDirectory = Application.StartupPath;
			dlg.Filter = (aFilterStr == "" ? "All files (*.*)|*.*" : aFilterStr);
			dlg.FilterIndex = 1;
			dlg.OverwritePrompt = OverwritePrompt;
		
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				return dlg.FileName;
			}
			else
				return "";
		}

		private string GetFileName2Open(string aFilterStr)
		{
			var dlg = new OpenFileDialog();
			dlg.InitialDirectory = Application.StartupPath;
			dlg.Filter = (aFilterStr == "" ? "All files (*.*)|*.*" : aFilterStr);
			dlg.FilterIndex = 1;
		
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				return dlg.FileName;
			}
			else
				return "";
		}
		#endregion
		
		#region btnExit_Click
		private void btnExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion

		#region UpdateFieldsSettings
		/// <summary>
		/// Called on load and after loading a setting as well as from the check box events.
		/// Assigning Checked its current value raises no CheckedChanged, so the explicit call keeps
		/// the enabled state in step.
		/// </summary>
		private void UpdateFieldsSettings()
		{
			bool bFlag;

			bFlag = chkSaveRawXMLInfo.Checked;
			txtRawInfoXMLFile.Enabled = bFlag;
			btnRawInfoXMLBrowse.Enabled = bFlag;

			bFlag = chkUseCustomXSL.Checked;
			txtXSLFile.Enabled = bFlag;
			btnXSLBrowse.Enabled = bFlag;
		}
		#endregion

		#region chkSaveRawXMLInfo_CheckedChanged
		private void chkSaveRawXMLInfo_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateFieldsSettings();
		}
		#endregion

		#region chkUseCustomXSL_CheckedChanged
		private void chkUseCustomXSL_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateFieldsSettings();
		}
		#endregion
		
		#region chkLogActivities_CheckedChanged
		private void chkLogActivities_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateFieldsSettings();
		}
		#endregion

		#region mnuFile_ExtractDBInfo_Click
		private void mnuFile_ExtractDBInfo_Click(object sender, System.EventArgs e)
		{
			btnExtractDBInfo_Click(sender, e);
		}
		#endregion

		#region mnuFile_Exit_Click
		private void mnuFile_Exit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
		
		#region mnuFile_SaveSetting_Click
		/// <summary>
		/// Re-reads the file into a local DataSet that shadows the field. It removes any rows
		/// already under this name when the user agrees to overwrite, then appends the current
		/// values and rewrites the whole file. Declining the overwrite skips saving entirely.
		/// </summary>
		private void mnuFile_SaveSetting_Click(object sender, System.EventArgs e)
		{
			// get the setting name
			frmSettings frm = new frmSettings();
			frm.ShowDialog();
			string SettingsName = frm.GetSettingsName();
			frm.Dispose();
			
			// check whether this setting name already exists in the settings file
			// if so, then ask the user whether he wants to overwrite it.. if yes, get rid of old settings
			DataSet dsSettings = GetSettings();
			bool bOK = true;
			if (SettingExists(dsSettings, SettingsName)) 
			{
				bOK = (MessageBox.Show("'" + SettingsName + "' already exists. Overwrite Settings?", "SQLDBInfo - Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
				if (bOK) 
				{
					foreach( DataRow row in dsSettings.Tables["Settings"].Select("SettingsName = '" + EscapeFilterValue(SettingsName) + "'"))
					{
						try
						{
							// Rows.Remove detaches the row, so the next WriteXml leaves it out of
							// the file.
							dsSettings.Tables["Settings"].Rows.Remove( row );
						}
						catch( System.Exception ) {}
					}
				}
			}
			if (bOK) bOK = SaveSettings(dsSettings, SettingsName);
			dsSettings.Dispose();

			// everything's O.K. - pop-up a message and repopulate the cboSettings box
			if (bOK) 
			{
				MessageBox.Show("Saved settings as " + SettingsName, "SQLDBInfo - Save Settings", MessageBoxButtons.OK, MessageBoxIcon.Information);
				// Refreshes the dsSettings field and combo so Load Settings sees the new row.
				PopulateSettings();
			}
		}
		#endregion

		#region EscapeFilterValue
		/// <summary>
		/// Filter expressions for DataTable.Select delimit strings with single quotes, so each
		/// quote is doubled. For example, it's becomes it''s. A null name becomes an empty string.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return (value == null ? "" : value.Replace("'", "''"));
		}
		#endregion

		#region SettingExists
		private bool SettingExists(DataSet dsSettings, string SettingsName)
		{
			try
			{
				// If the file had no Settings table, Tables["Settings"] is null and the catch
				// reports the name as absent.
				return(dsSettings.Tables["Settings"].Select("SettingsName = '" + EscapeFilterValue(SettingsName) + "'").Length > 0);
			} 
			catch 
			{
				return false;
			}
		}
		#endregion
		
		#region SaveSettings
		private bool SaveSettings(DataSet dsSettings, string SettingsName)
		{
			DataTable tblSettings;
			DataRow tblRow;

			try
			{
				tblSettings = new DataTable();
		
				// The table and its eight text columns are created on the first save. Column order
				// must match the ItemArray below, and the column names must match those read in
				// btnLoadSettings.
				if (dsSettings.Tables.Contains("Settings"))
					tblSettings = dsSettings.Tables["Settings"];
				else 
				{
					tblSettings = dsSettings.Tables.Add("Settings");
					tblSettings.Columns.Add("SettingsName");
					tblSettings.Columns.Add("ConnectionString");
					tblSettings.Columns.Add("OutputSettings");
					tblSettings.Columns.Add("SaveRawInfo");
					tblSettings.Columns.Add("UseCustomXSL");
					tblSettings.Columns.Add("RawInfoXMLFilename");
					tblSettings.Columns.Add("CustomXSLFilename");
					tblSettings.Columns.Add("OutputFilename");
				}

				tblRow = tblSettings.NewRow();
				// Check boxes are stored as "Yes"/"No"; loading treats anything other than "Yes"
				// as unchecked.
				tblRow.ItemArray = new object[] {
										SettingsName,
										txtSourceDBConn.Text,
										cboOutputSettings.Text,
										(chkSaveRawXMLInfo.Checked ? "Yes" : "No"),
										(chkUseCustomXSL.Checked ? "Yes" : "No"),
										txtRawInfoXMLFile.Text,
										txtXSLFile.Text,
										txtOutputFile.Text
										};
				tblSettings.Rows.Add(tblRow);

				// Writes every row in the DataSet, so the file always holds all saved settings,
				// not only this one.
				dsSettings.WriteXml(Application.StartupPath + "\\SQLDBInfo.cfg");
			}
			catch (System.Exception)
			{
				MessageBox.Show("Unable to save settings - " + SettingsName, "SQLDBInfo - Settings", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			return true;
		}
		#endregion
		
		#region GetSettings
		private DataSet GetSettings()
		{
			DataSet dsSettings = new DataSet("SQLDBInfoSettings");
			string sFilename = Application.StartupPath + "\\SQLDBInfo.cfg";

			try 
			{
				// A missing file is not an error; an empty DataSet with no tables is returned
				// instead.
				if ( File.Exists(sFilename) ) 
				{
					dsSettings.ReadXml(sFilename);
				}
			}
			catch (System.Exception)
			{
				// Any read or parse failure of an existing file is rethrown with this message;
				// callers such as PopulateSettings let it propagate.
				throw new System.Exception("Unable to find settings file - " + sFilename);
			}
			return dsSettings;
	  }
		#endregion
		
		#region PopulateSettings
		private void PopulateSettings()
		{
			dsSettings = GetSettings();
			cboSettings.Items.Clear();
			
			try
			{	
				// With no Settings table this throws on null, and with an empty table
				// SelectedIndex = 0 throws out of range. Both cases land in the catch with an
				// empty list and show the placeholder.
				foreach( DataRow row in dsSettings.Tables["Settings"].Rows)
				{
					cboSettings.Items.Add( row["SettingsName"].ToString() );
				}
				cboSettings.SelectedIndex = 0;
				cboSettings.Enabled = true;
				btnLoadSettings.Enabled = true;
			}
			catch (System.Exception)
			{
				// The placeholder is added only when no names were listed, so a failure after some
				// names were added leaves the list usable.
				if (cboSettings.Items.Count == 0) 
				{
					cboSettings.Items.Add("No settings saved.");
					cboSettings.SelectedIndex = 0;
					cboSettings.Enabled = false;
					btnLoadSettings.Enabled = false;
				}
			}
		}
		#endregion

		#region btnLoadSettings_Click
		private void btnLoadSettings_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// Uses the first row whose name matches the combo text; duplicates cannot normally
				// arise because saving removes old rows under the same name.
				DataRow[] foundRows = dsSettings.Tables["Settings"].Select("SettingsName = '" + EscapeFilterValue(cboSettings.SelectedItem.ToString()) + "'");
				if (foundRows.Length > 0) 
				{
					txtSourceDBConn.Text = foundRows[0]["ConnectionString"].ToString();
					cboOutputSettings.Text = foundRows[0]["OutputSettings"].ToString();
					chkSaveRawXMLInfo.Checked = (foundRows[0]["SaveRawInfo"].ToString() == "Yes");
					chkUseCustomXSL.Checked = (foundRows[0]["UseCustomXSL"].ToString() == "Yes");
					txtRawInfoXMLFile.Text = foundRows[0]["RawInfoXMLFilename"].ToString();
					txtXSLFile.Text = foundRows[0]["CustomXSLFilename"].ToString();
					txtOutputFile.Text = foundRows[0]["OutputFilename"].ToString();
					// Refreshes enabled states, since the check box assignments above may not have
					// raised CheckedChanged.
					UpdateFieldsSettings();
				}
			}
			catch (System.Exception)
			{
				// Also shown when the cache has no Settings table or nothing is selected.
				MessageBox.Show("Unable to load settings.", "SQLDBInfo - Settings", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		#endregion
		
		#region mnuHelp_About_Click
		private void mnuHelp_About_Click(object sender, System.EventArgs e)
		{
			// The same dialog class serves both menu items; the Display call before ShowDialog
			// chooses its content, and the form is disposed once closed.
			frmAboutAndInstructions frmAbt = new frmAboutAndInstructions();
			frmAbt.DisplayAbout();
			frmAbt.ShowDialog();
			frmAbt.Dispose();
		}
		#endregion
		
		#region mnuHelp_Instructions_Click
		private void mnuHelp_Instructions_Click(object sender, System.EventArgs e)
		{
			frmAboutAndInstructions frmAbt = new frmAboutAndInstructions();
			frmAbt.DisplayInstructions();
			frmAbt.ShowDialog();
			frmAbt.Dispose();
		}
		#endregion

		#region GetFromResources
		// Read text information from an embedded resource
		public string GetFromResources(string resourceName)
		{
			Assembly assembly = this.GetType().Assembly;

			// GetManifestResourceStream returns null for an unknown name. StreamReader then throws
			// ArgumentNullException, which is wrapped below with the name that was tried.
			using(Stream stream = assembly.GetManifestResourceStream(resourceName))
				try
				{
					using (StreamReader reader = new StreamReader(stream)) 
					{
						return reader.ReadToEnd();
					}
				}
				catch (System.Exception e)
				{
					throw new System.Exception("Error retrieving from Resources. Tried '" + resourceName + "'\r\n" + e.ToString());
				}
		}
		#endregion

		#region frmMain_Load
		/// <summary>
		/// Rebuilds the detail-level list and selects "(A)" by default, so a SelectedItem exists
		/// before the first extract. It then applies the check box states and fills the saved
		/// settings list from disk.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// output settings
			cboOutputSettings.Items.Clear();
			cboOutputSettings.Items.Add("(A) Basic DB Info");
			cboOutputSettings.Items.Add("(B) Detailed DB Info");
			cboOutputSettings.Items.Add("(C) Detailed DB Info + Routines (SPs, Functions, etc.)");
			cboOutputSettings.SelectedIndex = 0;
			
			UpdateFieldsSettings();
			PopulateSettings();
		}
		#endregion
	}
}
