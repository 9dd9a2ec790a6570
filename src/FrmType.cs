/*
 * Dialog that asks the user to pick first plus last name or user name. Browse only warns when
 * neither option is checked and does nothing else. Close sets DialogResult to Cancel, which closes
 * the dialog when it is shown modally.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Krypton.Toolkit;


namespace TgContactMarket
{
	public class FrmType : KryptonForm
	{
		private IContainer components;
		private KryptonPanel kryptonPanel1;
		private RadioButton rbFirst;
		private RadioButton rbUserName;
		private KryptonButton btnBrowser;
		private KryptonButton btnClose;

		/// <summary>
		/// Starts at 0.
		/// </summary>
		public int Type { get; set; } = 0;
		public FrmType()
		{
			InitializeComponent();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void btnBrowser_Click(object sender, EventArgs e)
		{
			// With neither radio button checked, the warning is shown and the handler returns.
			if (!rbFirst.Checked && !rbUserName.Checked)
			{
				KryptonMessageBox.Show("Please choose the type！", "Info",
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.kryptonPanel1 = new Krypton.Toolkit.KryptonPanel();
			this.rbFirst = new System.Windows.Forms.RadioButton();
			this.rbUserName = new System.Windows.Forms.RadioButton();
			this.btnBrowser = new Krypton.Toolkit.KryptonButton();
			this.btnClose = new Krypton.Toolkit.KryptonButton();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
			this.kryptonPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// kryptonPanel1
			// 
			this.kryptonPanel1.Controls.Add(this.btnClose);
			this.kryptonPanel1.Controls.Add(this.btnBrowser);
			this.kryptonPanel1.Controls.Add(this.rbUserName);
			this.kryptonPanel1.Controls.Add(this.rbFirst);
			this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
			this.kryptonPanel1.Name = "kryptonPanel1";
			this.kryptonPanel1.Size = new System.Drawing.Size(800, 424);
			this.kryptonPanel1.TabIndex = 0;
			// 
			// rbFirst
			// 
			this.rbFirst.AutoSize = true;
			this.rbFirst.BackColor = System.Drawing.Color.Transparent;
			this.rbFirst.Location = new System.Drawing.Point(278, 84);
			this.rbFirst.Name = "rbFirst";
			this.rbFirst.Size = new System.Drawing.Size(269, 28);
			this.rbFirst.TabIndex = 0;
			this.rbFirst.TabStop = true;
			this.rbFirst.Text = "FirstName+ LastName";
			this.rbFirst.UseVisualStyleBackColor = false;
			// 
			// rbUserName
			// 
			this.rbUserName.AutoSize = true;
			this.rbUserName.BackColor = System.Drawing.Color.Transparent;
			this.rbUserName.Location = new System.Drawing.Point(278, 138);
			this.rbUserName.Name = "rbUserName";
			this.rbUserName.Size = new System.Drawing.Size(137, 28);
			this.rbUserName.TabIndex = 1;
			this.rbUserName.TabStop = true;
			this.rbUserName.Text = "UserName";
			this.rbUserName.UseVisualStyleBackColor = false;
			// 
			// btnBrowser
			// 
			this.btnBrowser.Location = new System.Drawing.Point(209, 268);
			this.btnBrowser.Name = "btnBrowser";
			this.btnBrowser.Size = new System.Drawing.Size(154, 71);
			this.btnBrowser.TabIndex = 2;
			this.btnBrowser.Values.Text = "Browse";
			this.btnBrowser.Click += new System.EventHandler(this.btnBrowser_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(453, 268);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(154, 71);
			this.btnClose.TabIndex = 3;
			this.btnClose.Values.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// FrmType
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 424);
			this.Controls.Add(this.kryptonPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FrmType";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FrmType";
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
			this.kryptonPanel1.ResumeLayout(false);
			this.kryptonPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
