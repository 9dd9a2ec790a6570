/*
 * Registration dialog. The email and code are checked by the licence server whose address is the
 * LicenceServerUrl setting; an accepted pair is saved as RegData and makes the program PRO after a
 * restart.
 */
using Krypton.Toolkit;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace TgContactMarket
{
    /// <summary>
    /// The Register button is the only way through this dialog: btnRegister_Click refuses an empty
    /// field, then calls IsValidRegData on the UI thread, so the window waits while the web request
    /// runs. An answer of 1 or 2 writes the record and closes the dialog. Any other answer leaves
    /// the dialog open for another try.
    /// </summary>
    public class RegistrationForm : KryptonForm
    {
        private IContainer components;
        private KryptonLabel kryptonLabel1;
        private KryptonLabel kryptonLabel2;
        private KryptonTextBox txtEmail;
        private KryptonTextBox txtCode;
        private KryptonButton btnRegister;

        public RegistrationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks the licence server about email and code and gives its answer: 1 or 2 for a valid
        /// registration, 0 when it is refused or the server can't be reached.
        /// </summary>
        public static int IsValidRegData(string email, string code)
        {
            // Only WebException is turned into 0; any other exception from the request reaches the
            // caller.
            try
            {
                using (var client = new WebClient())
                {
                    client.QueryString.Add("email", email);
                    client.QueryString.Add("code", code);
                    // The machine name goes to the server, and the same value is saved as
                    // RegPCName once the server accepts.
                    client.QueryString.Add("pc", Environment.MachineName);
                    // The trimmed body is parsed as a number: "2\n" gives 2, and "OK" gives 0. Any
                    // other number, such as 3 or -1, is returned as it is.
                    return int.TryParse(client.DownloadString(ConfigurationManager.AppSettings["LicenceServerUrl"]).Trim(), out int ret) ? ret : 0;
                }
            }
            catch (WebException)
            {
                return 0;
            }
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            // Only empty text is refused; a field of spaces passes and is sent.
            if (txtEmail.Text == "" || txtCode.Text == "")
            {
                KryptonMessageBox.Show("Please enter the email and the code!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Warning);
                return;
            }
            int ret = IsValidRegData(txtEmail.Text, txtCode.Text);
            // The answers 1 and 2 are treated the same here.
            if (ret == 1 || ret == 2)
            {
                new RegData { RegEmail = txtEmail.Text, RegCode = txtCode.Text, RegPCName = Environment.MachineName }.Save(Program.RegDataFileName);
                KryptonMessageBox.Show("Registration successful! Please restart the program.", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.INFORMATION);
                Close();
            }
            else
            {
                KryptonMessageBox.Show("The code is not valid!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Warning);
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
            kryptonLabel1 = new KryptonLabel();
            kryptonLabel2 = new KryptonLabel();
            txtEmail = new KryptonTextBox();
            txtCode = new KryptonTextBox();
            btnRegister = new KryptonButton();
            SuspendLayout();
            kryptonLabel1.Location = new Point(12, 15);
            kryptonLabel1.Name = "kryptonLabel1";
            kryptonLabel1.Values.Text = "Email:";
            kryptonLabel2.Location = new Point(12, 48);
            kryptonLabel2.Name = "kryptonLabel2";
            kryptonLabel2.Values.Text = "Code:";
            txtEmail.Location = new Point(70, 12);
            txtEmail.Name = "txtEmail";
            txtEmail.Size = new Size(250, 23);
            txtEmail.TabIndex = 0;
            txtCode.Location = new Point(70, 45);
            txtCode.Name = "txtCode";
            txtCode.Size = new Size(250, 23);
            txtCode.TabIndex = 1;
            btnRegister.Location = new Point(200, 80);
            btnRegister.Name = "btnRegister";
            btnRegister.Size = new Size(120, 32);
            btnRegister.TabIndex = 2;
            btnRegister.Values.Text = "Register";
            btnRegister.Click += btnRegister_Click;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(340, 125);
            Controls.Add(kryptonLabel1);
            Controls.Add(kryptonLabel2);
            Controls.Add(txtEmail);
            Controls.Add(txtCode);
            Controls.Add(btnRegister);
            Name = "RegistrationForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Registration";
            ResumeLayout(false);
        }
    }
}
