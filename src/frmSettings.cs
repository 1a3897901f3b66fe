/*
 * A fixed-size dialog that asks for a settings name. Save closes it only when the text box is
 * non-empty and otherwise shows a message and stays open. Cancel always closes it. Callers read
 * the entered text through GetSettingsName after the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BELSATEC.Tools.SQLDBInfo
{
	//=============================  S u b s   &   F u n c t i o n s  ==================================

	public class frmSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtSettingsName;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSave;
		private System.ComponentModel.Container components = null;

		public frmSettings() { InitializeComponent(); }
		protected override void Dispose( bool disposing ) { if ( disposing ) { if (components != null) components.Dispose(); } base.Dispose( disposing ); }

		private void InitializeComponent() 
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtSettingsName = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnSave);
			this.groupBox1.Controls.Add(this.btnCancel);
			this.groupBox1.Controls.Add(this.txtSettingsName);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(312, 104);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Settings Name:";
			// 
			// txtSettingsName
			// 
			this.txtSettingsName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtSettingsName.Location = new System.Drawing.Point(8, 40);
			this.txtSettingsName.Name = "txtSettingsName";
			this.txtSettingsName.Size = new System.Drawing.Size(288, 20);
			this.txtSettingsName.TabIndex = 1;
			this.txtSettingsName.Text = "";
			// 
			// btnCancel
			// 
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCancel.Location = new System.Drawing.Point(224, 72);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnSave
			// 
			this.btnSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnSave.Location = new System.Drawing.Point(136, 72);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 3;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// frmSettings
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(328, 117);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "frmSettings";
			this.Text = "SQLDBInfo - Settings";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void btnCancel_Click(object sender, System.EventArgs e) { this.Close(); }

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// Whitespace-only text counts as a name, since only length is checked.
			if ( txtSettingsName.Text.Length == 0 ) 
			{ 
				System.Windows.Forms.MessageBox.Show("Settings name is empty."); 
				return;
			} 

			this.Close(); 
		}

		/// <summary>
		/// Returns whatever is in the box, including text left there after Cancel.
		/// </summary>
		public string GetSettingsName()
		{
			return txtSettingsName.Text;
		}
	}
}
