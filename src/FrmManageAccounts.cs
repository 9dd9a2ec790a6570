/*
 * Lets the user view, add, delete and choose accounts held in Program.AppSettings.Accounts. Each
 * account has a profile folder under the per-user application data Texsender folder. OutAccounts
 * copies the list into the grid in list order, and the delete handler depends on that order
 * because it uses a grid row index as a list index. Adding an account creates its folder and saves
 * settings, then starts a TgMarketBot on a background task for sign-in; a continuation later sets
 * DialogResult. Every change is saved at once to Program.SettingsFileName.
 */
using Krypton.Toolkit;
using ScraperCore;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TgContactMarket
{
	public class FrmManageAccounts : KryptonForm
	{
		/// <summary>
		/// Assigned inside the add handler's background task and read by that task's continuation;
		/// null when the browser didn't start.
		/// </summary>
		public TgMarketBot TgBot;
        private IContainer components;
		private Panel topPanel;
		private Label label1;
		private Panel bottomPanel;
		private KryptonButton kryptonButton3;
		private KryptonButton kryptonButton2;
		private KryptonButton kryptonButton1;
		private DataGridView dgvAccounts;
		private DataGridViewTextBoxColumn name;
		private DataGridViewTextBoxColumn path;
		private KryptonButton kryptonButton4;
		public FrmManageAccounts()
		{
			InitializeComponent();
			OutAccounts();
		}

		/// <summary>
		/// Clears the grid and rebuilds it. The row whose path equals CurrentAccountPath gets its
		/// first cell selected, and full-row selection turns that into a selected row, so Select
		/// and Delete start on the current account.
		/// </summary>
		private void OutAccounts()
		{
			dgvAccounts.Rows.Clear();
			foreach (var item in Program.AppSettings.Accounts)
			{
                dgvAccounts.Rows.Add(item.Name, item.Path);
				if (item.Path == Program.AppSettings.CurrentAccountPath)
				{
					dgvAccounts.ClearSelection();
					dgvAccounts.Rows[dgvAccounts.Rows.Count - 1].Cells[0].Selected = true;
				}
			}
		}

		private void kryptonButton1_Click(object sender, EventArgs e)
		{
			// Slashes are removed so the name is a single folder under Texsender; for example
			// "a/b" becomes "ab". If the result is empty, or only dots and spaces that would name
			// Texsender or its parent, nothing happens.
			string NewAccountName = KryptonInputBox.Show("Please enter new account name", "New account name").Replace("\\", "").Replace("/", "");
			if (!string.IsNullOrEmpty(NewAccountName.Trim('.', ' ')))
			{
				var path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Texsender"), NewAccountName);
				try
				{
					// CreateDirectory succeeds when the folder already exists, so a repeated name
					// reuses its folder and adds another list entry.
					Directory.CreateDirectory(path);
				}
				catch (Exception ex)
				{
					// After this message the account is still added and saved.
					MessageBox.Show(ex.Message);
				}
				Program.AppSettings.Accounts.Add(new Account { Name = NewAccountName, Path = path });
				Program.AppSettings.Save(Program.SettingsFileName);
				OutAccounts();
                // Runs off the UI thread, so the form stays responsive while the browser is open
                // for sign-in.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        MessageBox.Show("Please close browser window after login!");
                        TgBot = new TgMarketBot(NewAccountName);
                        TgBot.Start(Program._url, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        // The user is told why the browser didn't start, and the task ends early
                        // with no bot.
                        TgBot = null;
                        if (ex.Message.Contains("user data directory is already in use"))
                        {
                            KryptonMessageBox.Show("Only launch one browser!", "Info",
                                MessageBoxButtons.OK, KryptonMessageBoxIcon.Asterisk);
                            return;
                        }
                        MessageBox.Show(ex.Message);
                        return;
                    }
                    // The condition is never true, so this always waits the full 2000 ms.
                    SpinWait.SpinUntil(() => false, 2000);
                })
                .ContinueWith(t =>
                {
                    // IsCompleted is also true for a faulted task, so this branch runs whenever
                    // the task ends with a bot. A signed-in bot is quit; otherwise the code waits
                    // 3000 ms, calls LoginByPhone and waits 2000 ms. Both paths then set OK.
                    if (t.IsCompleted && TgBot != null)
                    {
                        if (TgBot.IsLogin())
                        {
                            TgBot.Quit();
                            DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            SpinWait.SpinUntil(() => false, 3000);
                            TgBot.LoginByPhone();
                            SpinWait.SpinUntil(() => false, 2000);
                            DialogResult = DialogResult.OK;
                        }
                    }
                });
            }
		}

		private void kryptonButton2_Click(object sender, EventArgs e)
		{
			if (dgvAccounts.SelectedRows.Count == 0)
			{
				MessageBox.Show("Please choose the account");
				return;
			}
			if (MessageBox.Show($"Do you really want to delete {dgvAccounts.SelectedRows[0].Cells[0].Value}?", "Delete", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
                // Relies on the grid rows matching the Accounts list order, as OutAccounts fills
                // them.
                string accountPath = Program.AppSettings.Accounts[dgvAccounts.SelectedRows[0].Index].Path;
				try
				{
					// The folder and its contents, when there, are deleted first. If that throws,
					// the list entry and the saved settings stay unchanged.
					if (Directory.Exists(accountPath))
						Directory.Delete(accountPath, true);

					Program.AppSettings.Accounts.RemoveAt(dgvAccounts.SelectedRows[0].Index);
					Program.AppSettings.Save(Program.SettingsFileName);
					OutAccounts();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		}

		private void kryptonButton3_Click(object sender, EventArgs e)
		{
			if (dgvAccounts.SelectedRows.Count == 0)
			{
				MessageBox.Show("Please choose the account");
				return;
			}
			// Columns 0 and 1 hold the name and the path, in the order OutAccounts adds them.
			Program.AppSettings.CurrentAccountName = dgvAccounts.SelectedRows[0].Cells[0].Value.ToString();
			Program.AppSettings.CurrentAccountPath = dgvAccounts.SelectedRows[0].Cells[1].Value.ToString();
			Program.AppSettings.Save(Program.SettingsFileName);
			// Closes without setting a DialogResult.
			Close();
		}

		private void kryptonButton4_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The grid is read-only, users cannot add rows, and only one full row can be selected, so
		/// SelectedRows holds zero or one row.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmManageAccounts));
            topPanel = new Panel();
            label1 = new Label();
            bottomPanel = new Panel();
            dgvAccounts = new DataGridView();
            name = new DataGridViewTextBoxColumn();
            path = new DataGridViewTextBoxColumn();
            kryptonButton1 = new KryptonButton();
            kryptonButton2 = new KryptonButton();
            kryptonButton3 = new KryptonButton();
            kryptonButton4 = new KryptonButton();
            topPanel.SuspendLayout();
            bottomPanel.SuspendLayout();
            ((ISupportInitialize)dgvAccounts).BeginInit();
            SuspendLayout();
            topPanel.Controls.Add(label1);
            topPanel.Dock = DockStyle.Top;
            topPanel.Location = new Point(0, 0);
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(484, 30);
            topPanel.TabIndex = 0;
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 204);
            label1.Location = new Point(17, 9);
            label1.Name = "label1";
            label1.Size = new Size(60, 13);
            label1.TabIndex = 0;
            label1.Text = "Accounts";
            bottomPanel.Controls.Add(kryptonButton4);
            bottomPanel.Controls.Add(kryptonButton3);
            bottomPanel.Controls.Add(kryptonButton2);
            bottomPanel.Controls.Add(kryptonButton1);
            bottomPanel.Dock = DockStyle.Bottom;
            bottomPanel.Location = new Point(0, 219);
            bottomPanel.Name = "bottomPanel";
            bottomPanel.Size = new Size(484, 42);
            bottomPanel.TabIndex = 1;
            dgvAccounts.AllowUserToAddRows = false;
            dgvAccounts.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvAccounts.Columns.AddRange(new DataGridViewColumn[] { name, path });
            dgvAccounts.Dock = DockStyle.Fill;
            dgvAccounts.Location = new Point(0, 30);
            dgvAccounts.MultiSelect = false;
            dgvAccounts.Name = "dgvAccounts";
            dgvAccounts.ReadOnly = true;
            dgvAccounts.RowHeadersWidth = 11;
            dgvAccounts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvAccounts.Size = new Size(484, 189);
            dgvAccounts.TabIndex = 2;
            name.HeaderText = "Account Name";
            name.Name = "name";
            name.ReadOnly = true;
            name.Width = 105;
            path.HeaderText = "Path";
            path.Name = "path";
            path.ReadOnly = true;
            path.Width = 350;
            kryptonButton1.Location = new Point(12, 3);
            kryptonButton1.Name = "kryptonButton1";
            kryptonButton1.Size = new Size(126, 36);
            kryptonButton1.TabIndex = 0;
            kryptonButton1.Values.Image = (Image)resources.GetObject("kryptonButton1.Values.Image");
            kryptonButton1.Values.Text = "Add account";
            kryptonButton1.Click += kryptonButton1_Click;
            kryptonButton2.Location = new Point(144, 3);
            kryptonButton2.Name = "kryptonButton2";
            kryptonButton2.Size = new Size(134, 36);
            kryptonButton2.TabIndex = 1;
            kryptonButton2.Values.Image = (Image)resources.GetObject("kryptonButton2.Values.Image");
            kryptonButton2.Values.Text = "Delete account";
            kryptonButton2.Click += kryptonButton2_Click;
            kryptonButton3.Location = new Point(286, 3);
            kryptonButton3.Name = "kryptonButton3";
            kryptonButton3.Size = new Size(90, 36);
            kryptonButton3.TabIndex = 2;
            kryptonButton3.Values.Text = "Select";
            kryptonButton3.Click += kryptonButton3_Click;
            kryptonButton4.Location = new Point(382, 3);
            kryptonButton4.Name = "kryptonButton4";
            kryptonButton4.Size = new Size(90, 36);
            kryptonButton4.TabIndex = 3;
            kryptonButton4.Values.Text = "Cancel";
            kryptonButton4.Click += kryptonButton4_Click;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(484, 261);
            Controls.Add(dgvAccounts);
            Controls.Add(bottomPanel);
            Controls.Add(topPanel);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FrmManageAccounts";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Manage Accounts";
            topPanel.ResumeLayout(false);
            topPanel.PerformLayout();
            bottomPanel.ResumeLayout(false);
            ((ISupportInitialize)dgvAccounts).EndInit();
            ResumeLayout(false);
        }
	}
}
