/*
 * Handles the main window's buttons. It loads contacts and groups from _tgBot into grids, ticks or
 * clears checkbox columns, and loads phone-number or username lists from text files. It also
 * exports member names to a text file and opens the registration, account and login forms or web
 * pages. The phone import reads a file on the UI thread, then passes the list to _tgBot.AddPhones
 * on a background task, which sends progress lines back through Invoke and stops when
 * cancellationImport is cancelled. Program.IsDemoVersion blocks export in demo mode and caps
 * manual and file imports at three entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Db;
using Krypton.Toolkit;
using ScraperCore;
using ScraperCore.Model;
using TgContactMarket.model;

namespace TgContactMarket
{
    public partial class FrmMain : KryptonForm
    {
        /// <summary>
        /// Writes one value per member row to a text file the user picks; an empty grid or demo
        /// mode ends the handler before any dialog opens.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            if (dgvMembers.Rows.Count == 0)
            {
                KryptonMessageBox.Show("No Data!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.INFORMATION);
                return;
            }
            if (Program.IsDemoVersion)
            {
                RegistrationForm frm = new RegistrationForm();
                frm.Show();
                return;
            }
            // The radio button picks one field for every row, FirstLastName when checked and
            // UserName otherwise; the values come from the bound list, not from grid cells.
            bool isFirstName = this.rbFirstName.Checked;
            var data = (dgvMembers.DataSource as List<UserModel>).Select(item => isFirstName ? item.FirstLastName : item.UserName).ToArray();
            // Environment.TickCount is milliseconds since system start, so each export is offered
            // a different default name.
            var sfd = new SaveFileDialog() { Filter = "File Text|*.txt", FileName = Environment.TickCount.ToString() };
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // WriteAllLines replaces any existing file at that path.
                File.WriteAllLines(sfd.FileName, data);
            }
        }
        private void btnClearScraper_Click(object sender, EventArgs e)
        {
            // Binding an empty list clears the grid without touching the rows any earlier list
            // held.
            dgvMembers.DataSource = new List<Contact>();
        }
        private void kryptonButton2_Click(object sender, EventArgs e)
        {
            try
            {
                // If the call throws, the message is shown and the grid keeps whatever it was
                // showing.
                kryptonDataGridView1.DataSource = _tgBot.GetContactList();
            }
            catch (Exception ex)
            {
                KryptonMessageBox.Show(ex.Message, "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.INFORMATION);
            }
        }
        private void button1_Click(object sender, EventArgs e)
        {
            SetSelection("ColumnCheckBox", true);
        }
        /// <summary>
        /// Writes the same value into the named column of every row of kryptonDataGridView1; the
        /// DataGridView cell indexer throws if no column has that name.
        /// </summary>
        public void SetSelection(string colName, bool sel)
        {
            foreach (DataGridViewRow row in kryptonDataGridView1.Rows)
            {
                row.Cells[colName].Value = sel;
            }
        }

        /// <summary>
        /// Same as SetSelection but for dgvGroup, whose checkbox column is named ColumnCheck rather
        /// than ColumnCheckBox.
        /// </summary>
        public void SetGroupSelection(string colName, bool sel)
        {
            foreach (DataGridViewRow row in dgvGroup.Rows)
            {
                row.Cells[colName].Value = sel;
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            SetSelection("ColumnCheckBox", false);
        }

        private void kryptonButton3_Click(object sender, EventArgs e)
        {
            try
            {
                dgvGroup.DataSource = _tgBot.GetGroupList();
            }
            catch (Exception ex)
            {
                KryptonMessageBox.Show(ex.Message, "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.INFORMATION);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            SetGroupSelection("ColumnCheck", true);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            SetGroupSelection("ColumnCheck", false);
        }

        private void btnScraperStop_Click(object sender, EventArgs e)
        {
            // Only signals the token; work stops only where code watches cancellationGroup's token.
            cancellationGroup.Cancel();
        }

        private void kryptonButton4_Click(object sender, EventArgs e)
        {
            dgvMembers.DataSource = new List<Contact>();

        }

        /// <summary>
        /// Opens url in the default browser: Mono's shell execute opens no web address, and
        /// xdg-open does.
        /// </summary>
        private static void OpenUrl(string url)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                System.Diagnostics.Process.Start(url);
            else
                System.Diagnostics.Process.Start("xdg-open", url);
        }

        private void button5_Click(object sender, EventArgs e)
        {
            OpenUrl("https://www.product-site.example");
        }

        private void button8_Click(object sender, EventArgs e)
        {
            OpenUrl("https://product-site.example/contact-us/");
        }

        private void button10_Click(object sender, EventArgs e)
        {
            OpenUrl("https://api-site.example");
        }

        private void button7_Click(object sender, EventArgs e)
        {
            RegistrationForm frm = new RegistrationForm();
            frm.Show();
        }

        private void button6_Click(object sender, EventArgs e)
        {
            OpenUrl("https://product-site.example/purchase/");

        }

        private void button9_Click(object sender, EventArgs e)
        {
            OpenUrl("https://www.product-site.example/video.php");
        }

        private void kryptonButton5_Click(object sender, EventArgs e)
        {
            try
            {
                dgvGroup2.DataSource = _tgBot.GetGroupList();
            }
            catch (Exception ex)
            {
                KryptonMessageBox.Show(ex.Message, "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.INFORMATION);
            }
        }

        private void button14_Click(object sender, EventArgs e)
        {
            // Only an exactly empty box is refused; a box holding only spaces is added.
            if (textBox2.Text != "")
            {
                // A grid that Clear or the import bound takes no added rows, so its names become rows.
                if (dgvUser.DataSource != null)
                {
                    var names = dgvUser.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells["Column15"].Value).ToList();
                    dgvUser.DataSource = null;
                    names.ForEach(n => dgvUser.Rows.Add(n));
                }
                if (Program.IsDemoVersion)
                {
                    if (dgvUser.RowCount < 4)
                    {
                        // Stripping every "@" makes "@name" and "name" produce the same row.
                        dgvUser.Rows.Add(new object[]
                                {
                            textBox2.Text.Replace("@","")

                                });
                    }
                    else
                    {
                        MessageBox.Show("Demo version allows to add max 3 contacts per time");
                    }
                }
                else
                {
                    dgvUser.Rows.Add(new object[]
                                 {
                            textBox2.Text.Replace("@","")

                                    });
                }
            }
            else
            {
                MessageBox.Show("Please enter a username and click ADD");
            }
        }

        private void kryptonButton6_Click(object sender, EventArgs e)
        {
            dgvUser.DataSource = new List<Contact>();
        }

        private void kryptonLabel9_Paint(object sender, PaintEventArgs e)
        {

        }

        private void kryptonButton7_Click(object sender, EventArgs e)
        {
            // The old list is cleared first; if the dialog is cancelled nothing is imported.
            phoneList.Clear();
            btnInvite.Enabled = false;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Text File|*.txt";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Blank and whitespace-only lines are dropped, but the kept lines are not trimmed,
                // so surrounding spaces reach AddPhones.
                this.phoneList = File.ReadAllLines(openFileDialog.FileName)
                        .Where(n => !string.IsNullOrEmpty(n.Trim()))
                        .ToList();
                // A projection with one Name property makes the grid show a single Name column for
                // the loaded numbers.
                var res = phoneList.Select(phone => (new
                {
                    Name = phone.Replace("@", "")
                }))
                           .ToList();
                kryptonDataGridView1.DataSource = res;
            }
            else
            {
                return;
            }
            // Only the stop button is enabled while the task runs; the completion handler swaps
            // them back.
            kryptonButton8.Enabled = true;
            kryptonButton7.Enabled = false;
            // The token is taken here so that replacing cancellationImport after this run cannot
            // change the token this run observes.
            var token = cancellationImport.Token;
            Task.Factory.StartNew(() =>
            {
                _tgBot.AddPhones(phoneList, (s) =>
                {
                    // The progress callback runs off the UI thread, so the text box is updated
                    // through Invoke, which waits until the line is appended.
                    this.Invoke(new Action(() =>
                    {
                        txtContactResult.AppendText(s + Environment.NewLine);
                    }));
                }, token);
            }, token).ContinueWith(t =>
            {

                // A finished task reports IsCompleted whether it ran to the end, was cancelled or
                // threw, so this block runs after any ending; a throw is told instead of completion.
                if (t.IsCompleted)
                {
                    this.Invoke(new Action(() =>
                    {
                        kryptonButton8.Enabled = false;
                        kryptonButton7.Enabled = true;
                        KryptonMessageBox.Show(t.IsFaulted ? t.Exception.InnerException.Message : "Process completed!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.INFORMATION_OUTLINE);
                    }));
                    // A cancelled CancellationTokenSource stays cancelled, so a new one is needed
                    // or the next import would start already cancelled.
                    this.cancellationImport = new CancellationTokenSource();
                }
            });
        }

        private void kryptonButton8_Click(object sender, EventArgs e)
        {
            cancellationImport.Cancel();
        }

        /// <summary>
        /// Loads a text file of phone numbers into dgvUser as SendModel rows, with "@" removed from
        /// each line.
        /// </summary>
        private void kryptonButton9_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Text File|*.txt";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (Program.IsDemoVersion)
                {
                    // Take(3) keeps at most the first three lines, and unlike the phone import
                    // above, blank lines are not removed.
                    List<string> lines = File.ReadAllLines(openFileDialog.FileName).Take(3).ToList();

                    if (lines.IndexOf("+") >= -1)
                    {
                        List<SendModel> res = lines.Select(phone => (new SendModel()
                        {
                            Name = phone.Replace("@", "")
                        })).ToList();
                        dgvUser.DataSource = res;
                        MessageBox.Show("With DEMO version you can import up to 3 contacts at a time. Please upgrade to PRO Version!");
                    }
                    else
                    {
                        MessageBox.Show("Please import phone numbers with + and COUNTRY CODE (e.g. +440213435587)");
                    }
                }
                else
                {
                    // Outside demo mode every line of the file is loaded with no count limit.
                    List<string> lines = File.ReadAllLines(openFileDialog.FileName).ToList();
                    if (lines.IndexOf("+") >= -1)
                    {
                        List<SendModel> res = lines.Select(phone => (new SendModel()
                        {
                            Name = phone.Replace("@", "")
                        })).ToList();
                        dgvUser.DataSource = res;
                    }
                    else
                    {
                        MessageBox.Show("Please import phone numbers with + and COUNTRY CODE (e.g. +440213435587)");
                        return;
                    }
                }
            }
        }

        private void button11_Click(object sender, EventArgs e)
        {
            // The browsers are stopped before Restart shuts this instance down and starts a new
            // one.
            _tgBot.StopAllBrowsers();

            Application.Restart();
        }

        private void button12_Click(object sender, EventArgs e)
        {
            FrmManageAccounts frm = new FrmManageAccounts();
            frm.Show();
        }

        private void button13_Click(object sender, EventArgs e)
        {
            FrmLogin frm = new FrmLogin();
            frm.Show();
        }

        private void kryptonButton10_Click(object sender, EventArgs e)
        {
            try
            {
                dgvGroup2.DataSource = _tgBot.GetGroupList();
            }
            catch (Exception ex)
            {
                KryptonMessageBox.Show(ex.Message, "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.INFORMATION);
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            cancellationContact.Cancel();
        }

        private void btnGroupStop_Click(object sender, EventArgs e)
        {
            cancellationGroup.Cancel();
        }

        /// <summary>
        /// Stores the message; the title and the content are required.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtTitle.Text) || string.IsNullOrEmpty(txtContent.Text))
            {
                KryptonMessageBox.Show("Please enter the title and the content!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Warning);
                return;
            }
            _dbService.AddModel(new Messages { Title = txtTitle.Text, Content = txtContent.Text, Format = comFormat.Text, File = txtFile.Text }, true);
            Bind();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            txtTitle.Text = txtContent.Text = txtFile.Text = string.Empty;
            comFormat.SelectedIndex = 0;
        }

        private void btnFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtFile.Text = openFileDialog.FileName;
            }
        }

        private void btnFileClear_Click(object sender, EventArgs e)
        {
            txtFile.Text = string.Empty;
        }

        /// <summary>
        /// Deletes the message of the grid's current row.
        /// </summary>
        private void kryptonContextMenuItem2_Click(object sender, EventArgs e)
        {
            if (dgvMsg.CurrentRow?.DataBoundItem is Messages messages)
            {
                _dbService.DelById<Messages>(messages.Id);
                Bind();
            }
        }

        private void kryptonContextMenuItem3_Click(object sender, EventArgs e)
        {
            new FrmEmoji().ShowDialog();
            GetEmojiList();
        }

        /// <summary>
        /// Puts the clicked emoji's Name into the content at the caret.
        /// </summary>
        private void listView1_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                txtContent.SelectedText = listView1.SelectedItems[0].Text;
            }
        }

        /// <summary>
        /// Sends the stored messages to every user listed in dgvUser, typed in or imported.
        /// </summary>
        private void btnUserStart_Click(object sender, EventArgs e)
        {
            List<Messages> msgList = _dbService.GetList<Messages>();
            if (msgList.Count == 0)
            {
                KryptonMessageBox.Show("Please add a message first!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Warning);
                return;
            }
            var list = dgvUser.Rows.Cast<DataGridViewRow>()
                .Where(row => !row.IsNewRow && !string.IsNullOrEmpty(row.Cells["Column15"].Value?.ToString()))
                .Select(row => new SendModel { Name = row.Cells["Column15"].Value.ToString() }).ToList();
            if (list.Count == 0)
            {
                KryptonMessageBox.Show("Please add a user first!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Warning);
                return;
            }
            var waitTime = new Random().Next((int)Math.Min(nudMin.Value, nudMax.Value), (int)Math.Max(nudMin.Value, nudMax.Value)) * 1000;
            btnUserStop.Enabled = true;
            btnUserStart.Enabled = false;
            var token = cancellationUser.Token;
            Task.Factory.StartNew(() =>
            {
                SendMsg(false, list, msgList, false, txtContactResult, waitTime, token);
            }, token).ContinueWith(t =>
            {
                this.Invoke(new Action(() =>
                {
                    btnUserStop.Enabled = false;
                    btnUserStart.Enabled = true;
                    KryptonMessageBox.Show("Process completed!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Asterisk);
                }));
                cancellationUser = new CancellationTokenSource();
            });
        }

        private void btnUserStop_Click(object sender, EventArgs e)
        {
            cancellationUser.Cancel();
        }

        /// <summary>
        /// Takes the members of the group in dgvGroup2's current row, at most knupMax, into
        /// scrperList and shows them with their count.
        /// </summary>
        private void btnScraperStart_Click(object sender, EventArgs e)
        {
            if (!(dgvGroup2.CurrentRow?.DataBoundItem is Group group))
            {
                KryptonMessageBox.Show("Please select a group first!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Warning);
                return;
            }
            var max = (int)knupMax.Value;
            btnScraperStop.Enabled = true;
            btnScraperStart.Enabled = false;
            var token = cancellationGroup.Token;
            Task.Factory.StartNew(() => _tgBot.GetGroupMembers(group.Id, max, token), token).ContinueWith(t =>
            {
                this.Invoke(new Action(() =>
                {
                    btnScraperStop.Enabled = false;
                    btnScraperStart.Enabled = true;
                    if (t.IsFaulted)
                    {
                        KryptonMessageBox.Show(t.Exception.InnerException.Message, "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Warning);
                    }
                    else if (!t.IsCanceled)
                    {
                        scrperList = t.Result;
                        dgvMembers.DataSource = scrperList;
                        labTotal.Values.Text = scrperList.Count.ToString();
                    }
                }));
                cancellationGroup = new CancellationTokenSource();
            });
        }

        /// <summary>
        /// Loads a text file of user names, one a line, into dgvInvite.
        /// </summary>
        private void kryptonButton1_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Text File|*.txt";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                dgvInvite.DataSource = File.ReadAllLines(openFileDialog.FileName)
                    .Where(n => !string.IsNullOrEmpty(n.Trim()))
                    .Select(n => new SendModel { Name = n.Replace("@", "").Trim() }).ToList();
                btnInvite.Enabled = true;
            }
        }

        /// <summary>
        /// Adds each imported user to the group chosen in comGroup, a log line for each.
        /// </summary>
        private void btnInvite_Click(object sender, EventArgs e)
        {
            var users = dgvInvite.DataSource as List<SendModel>;
            if (!(comGroup.SelectedItem is Group group) || users == null || users.Count == 0)
            {
                KryptonMessageBox.Show("Please choose a group and import the users first!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.Warning);
                return;
            }
            btnInvite.Enabled = false;
            Task.Factory.StartNew(() =>
            {
                foreach (var user in users)
                {
                    string result;
                    try
                    {
                        result = _tgBot.InviteUser(group.Id, user.Name);
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                    }
                    this.Invoke(new Action(() =>
                    {
                        txtInviteResult.AppendText($"{user.Name}--{result}--{DateTime.Now}" + Environment.NewLine);
                    }));
                }
            }).ContinueWith(t =>
            {
                this.Invoke(new Action(() => btnInvite.Enabled = true));
            });
        }

        /// <summary>
        /// Frees the designer's component container before the base form releases its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
