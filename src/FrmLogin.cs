/*
 * Sign-in window. It starts TgBot's browser at Program._url and closes with OK once the web client
 * shows it is signed in. Made without a bot, it makes one for the current account and quits that
 * browser when it closes. Cancel ends the sign-in with Cancel.
 */
using Krypton.Toolkit;
using ScraperCore;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TgContactMarket
{
    public class FrmLogin : KryptonForm
    {
        public TgMarketBot TgBot { get; set; }

        /// <summary>
        /// True only when Load built TgBot itself, so FormClosed quits that browser but leaves a
        /// bot handed in by the caller running.
        /// </summary>
        private bool _ownBot;
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        private IContainer components;
        private KryptonLabel labStatus;
        private KryptonButton btnPhone;
        private KryptonButton btnCancel;
        private System.Windows.Forms.Timer timer1;

        public FrmLogin()
        {
            InitializeComponent();
        }

        private void FrmLogin_Load(object sender, EventArgs e)
        {
            if (TgBot == null)
            {
                TgBot = new TgMarketBot(Program.AppSettings.CurrentAccountName);
                _ownBot = true;
            }
            // The same token goes to TgBot.Start and to StartNew, so cancelling before the task is
            // scheduled cancels the task and Start never runs.
            var token = _cancellation.Token;
            Task.Factory.StartNew(() => TgBot.Start(Program._url, token), token).ContinueWith(t =>
            {
                // The continuation runs on a pool thread, so the label and the timer are reached
                // through Invoke.
                if (!t.IsCanceled)
                {
                    this.Invoke(new Action(() =>
                    {
                        // Task wraps the error in an AggregateException, so the inner message is
                        // shown; the timer stays off and the form waits for Cancel.
                        if (t.IsFaulted)
                            labStatus.Values.Text = t.Exception.InnerException.Message;
                        else
                            timer1.Start();
                    }));
                }
            });
        }

        /// <summary>
        /// Closes with OK once the page shows the signed-in client.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Runs every 1000 ms, the Interval set in InitializeComponent, and only after Start
            // has returned without error.
            if (TgBot.IsLogin())
            {
                // Stopping first keeps a queued tick from setting the result and closing a second
                // time.
                timer1.Stop();
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnPhone_Click(object sender, EventArgs e)
        {
            try
            {
                TgBot.LoginByPhone();
            }
            catch (Exception ex)
            {
                // A failed phone sign-in only updates the label, so the user can retry or wait for
                // the browser sign-in.
                labStatus.Values.Text = ex.Message;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _cancellation.Cancel();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void FrmLogin_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stopped on every kind of close, so no tick polls a bot that is about to quit.
            timer1.Stop();
            if (_ownBot)
                TgBot.Quit();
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
            components = new Container();
            labStatus = new KryptonLabel();
            btnPhone = new KryptonButton();
            btnCancel = new KryptonButton();
            timer1 = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            labStatus.Location = new Point(12, 15);
            labStatus.MaximumSize = new Size(400, 0);
            labStatus.Name = "labStatus";
            labStatus.Values.Text = "Please sign in in the browser window.";
            btnPhone.Location = new Point(12, 70);
            btnPhone.Name = "btnPhone";
            btnPhone.Size = new Size(200, 32);
            btnPhone.TabIndex = 0;
            btnPhone.Values.Text = "Log in by phone number";
            btnPhone.Click += btnPhone_Click;
            btnCancel.Location = new Point(300, 70);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(110, 32);
            btnCancel.TabIndex = 1;
            btnCancel.Values.Text = "Cancel";
            btnCancel.Click += btnCancel_Click;
            timer1.Interval = 1000;
            timer1.Tick += timer1_Tick;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(424, 115);
            Controls.Add(labStatus);
            Controls.Add(btnPhone);
            Controls.Add(btnCancel);
            Name = "FrmLogin";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Login";
            Load += FrmLogin_Load;
            FormClosed += FrmLogin_FormClosed;
            ResumeLayout(false);
        }
    }
}
