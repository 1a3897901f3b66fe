/*
 * Fills a fixed-size dialog with either the program's description and version or its usage steps.
 * The caller picks the mode by calling DisplayAbout or DisplayInstructions, and each of these sets
 * the title bar and the read-only text box. The Close button is also the accept button, so Enter
 * closes the dialog too.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;

namespace BELSATEC.Tools.SQLDBInfo
{
	//=============================  S u b s   &   F u n c t i o n s  ==================================

	/// <summary>
	/// One dialog in two modes: DisplayAbout or DisplayInstructions fills it before ShowDialog.
	/// </summary>
	public class frmAboutAndInstructions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox txtInfo;
		private System.Windows.Forms.Button btnClose;
		/// <summary>
		/// Designer container. Nothing in this class adds to it, so it stays null and the null
		/// check in Dispose skips it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmAboutAndInstructions() { InitializeComponent(); }
		protected override void Dispose( bool disposing ) { if ( disposing ) { if (components != null) components.Dispose(); } base.Dispose( disposing ); }

		private void InitializeComponent() 
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txtInfo = new System.Windows.Forms.TextBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.txtInfo);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(464, 280);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			// 
			// txtInfo
			// 
			this.txtInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtInfo.Location = new System.Drawing.Point(8, 16);
			this.txtInfo.Multiline = true;
			this.txtInfo.Name = "txtInfo";
			this.txtInfo.ReadOnly = true;
			this.txtInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtInfo.Size = new System.Drawing.Size(448, 256);
			this.txtInfo.TabIndex = 0;
			this.txtInfo.Text = "";
			// 
			// btnClose
			// 
			this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnClose.Location = new System.Drawing.Point(400, 296);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(72, 23);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// frmAboutAndInstructions
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 327);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "frmAboutAndInstructions";
			this.Text = "SQLDBInfo";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void btnClose_Click(object sender, System.EventArgs e) { this.Close(); }

		/// <summary>
		/// Shows the program's name, what it does and the version read from the assembly.
		/// </summary>
		public void DisplayAbout()
		{
			this.Text = "SQLDBInfo - About";
			// The version comes from the executing assembly, which is the one that holds this
			// form. The Help menu test expects it to read 1.0.0.0.
			txtInfo.Text = "SQLDBInfo\r\n\r\n"
				+ "Reads the schema of a SQL Server database (files, user data types, tables, columns, "
				+ "constraints, foreign keys, indexes, views and routines) and writes it as a report "
				+ "through an XSL stylesheet, HTML by default.\r\n\r\n"
				+ "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		/// <summary>
		/// Shows how to use the main window.
		/// </summary>
		public void DisplayInstructions()
		{
			this.Text = "SQLDBInfo - Instructions";
			// Lines are joined with \r\n because a multiline TextBox breaks lines only on that
			// pair. The Help menu test looks for the words Extract DB Info in this text, so
			// rewording step 6 breaks it.
			txtInfo.Text = "1. DB Connection String: the database to read, for example\r\n"
				+ "   Data Source=server;Initial Catalog=Sales;User ID=user;Password=password\r\n"
				+ "   The report is named after its Initial Catalog.\r\n\r\n"
				+ "2. Output Settings: (A) Basic DB Info gives files, user data types, tables and columns; "
				+ "(B) Detailed DB Info adds identity and row GUID columns, check constraints, foreign keys, "
				+ "indexes and views; (C) also adds the routines (stored procedures, functions).\r\n\r\n"
				+ "3. Save Raw Info (XML): tick it and give a file to keep the raw data as XML too.\r\n\r\n"
				+ "4. Use Custom XSL: tick it and give your own stylesheet; otherwise the built-in one is used.\r\n\r\n"
				+ "5. Output File: where the report is written.\r\n\r\n"
				+ "6. Extract DB Info (button or File menu) reads the database and writes the report, "
				+ "then offers to open it in your browser.\r\n\r\n"
				+ "7. File > Save Settings... keeps every field under a name; pick a saved name below and "
				+ "press Load Settings to fill the fields again.";
		}
	}
}
