/*
 * Covers the Groups, Users, Group Scraper and Invite pages of the shared main window. Each test
 * opens its page and sets grids, boxes and numeric limits on the UI thread. It then starts a run
 * and compares the result text, labels and grids with the fixture's Dump of sent messages and
 * group members. Runs that report no end note are waited out by polling until their start button
 * is enabled again.
 */
using Db;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TgContactMarket.Tests
{
    [Collection("App")]
    public class PagesTests
    {
        private readonly AppFixture _app;

        public PagesTests(AppFixture app)
        {
            _app = app;
        }

        private T Get<T>(string name) => AppFixture.Get<T>(_app.Main, name);

        [Fact]
        public void GroupsSendGoesToTheCheckedGroup()
        {
            AppFixture.UseMessage(new Messages { Title = "t", Content = "Meet at 6", Format = "Italic" });
            _app.Page("kryptonPageGroup");
            // After button4 and the click on row 1, only one group gets the message: Runners, with
            // chat id -102.
            _app.Click("button4");
            _app.ClickCell("dgvGroup", 1);
            // As on the contacts page, a minimum above the maximum still lets the send go.
            _app.Ui(() => { Get<NumericUpDown>("nudGroupMin").Value = 1; Get<NumericUpDown>("numGroupMax").Value = 0; });
            int before = AppFixture.Dump().messages.Count;
            var log = _app.Run("btnGroupSend", "txtGroupResult", "DEMO Version allow to send to max 3 Groups! Go in ABOUT tab to request the license");
            Assert.StartsWith("Message-Successfully-Sent-to--Runners--", Assert.Single(log));
            var sent = Assert.Single(AppFixture.Dump().messages.Skip(before));
            // Italic wraps the content in double underscores.
            Assert.Equal((-102, "__Meet at 6__"), (sent.chat, sent.text));
        }

        [Fact]
        public void UsersStartSendsToAddedAndImportedUsersAndLogsFailures()
        {
            AppFixture.UseMessage(new Messages { Title = "t", Content = "Hi user", Format = "Normal" });
            _app.Page("kryptonPageUser");
            var shown = _app.Shown(() =>
            {
                // Four names go in one by one. The demo refuses the fourth, eve, and that single
                // note is the only one shown.
                foreach (var name in new[] { "@bob", "nobody", "dee", "eve" })
                {
                    _app.Ui(() => Get<TextBox>("textBox2").Text = name);
                    _app.Click("button14");
                }
            });
            Assert.Equal(new[] { "Demo version allows to add max 3 contacts per time" }, shown);
            _app.Ui(() => { Get<NumericUpDown>("nudMin").Value = 1; Get<NumericUpDown>("nudMax").Value = 0; });
            int before = AppFixture.Dump().messages.Count;
            var log = _app.Run("btnUserStart", "txtContactResult", "Process completed!");
            // The log drops the leading @ of @bob, and nobody is logged as not found. The dump
            // shows chats 2 and 4, for bob and dee.
            Assert.StartsWith("Message-Successfully-Sent-to--bob--", log[0]);
            Assert.StartsWith("Failed-Message-Sent-to--nobody--Chat @nobody not found--", log[1]);
            Assert.Equal(new[] { 2, 4 }, AppFixture.Dump().messages.Skip(before).Select(m => m.chat));

            string file = Path.Combine(Path.GetTempPath(), "users.txt");
            // After this import, the next run sends only to chats 3, 6 and 7 (for +10000000003,
            // @fay and gus). It no longer sends to bob or dee, and hal gets nothing.
            File.WriteAllLines(file, new[] { "+10000000003", "@fay", "gus", "hal" });
            _app.Answers.Enqueue(file);
            _app.Click("kryptonButton9");
            before = AppFixture.Dump().messages.Count;
            _app.Run("btnUserStart", "txtContactResult", "Process completed!");
            Assert.Equal(new[] { 3, 6, 7 }, AppFixture.Dump().messages.Skip(before).Select(m => m.chat));
            // After kryptonButton6, no rows remain apart from the new-row placeholder.
            _app.Click("kryptonButton6");
            Assert.Equal(0, _app.Ui(() => Get<DataGridView>("dgvUser").Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow)));
            // A name added to the grid that Clear or the import filled is kept.
            _app.Ui(() => Get<TextBox>("textBox2").Text = "bob");
            _app.Click("button14");
            Assert.Equal(new[] { "bob" }, _app.Ui(() => Get<DataGridView>("dgvUser").Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells["Column15"].Value).ToArray()));
        }

        [Fact]
        public void ScraperTakesAtMostMaxMembersAndExportNeedsRegistration()
        {
            _app.Page("kryptonPageGroupScraper");
            // The first group row is chosen, and at most 3 members are to be taken.
            _app.Ui(() => { var grid = Get<DataGridView>("dgvGroup2"); grid.CurrentCell = grid.Rows[0].Cells[1]; Get<NumericUpDown>("knupMax").Value = 3; });
            _app.Click("btnScraperStart");
            // The run has ended once btnScraperStart is enabled again.
            AppFixture.WaitFor(() => _app.Ui(() => Get<Control>("btnScraperStart").Enabled));
            Assert.Equal("3", _app.Text("labTotal"));
            // Members are compared in the order shown, each as Column8/Column9.
            Assert.Equal(new[] { "Ann Owner/ann", "Bob Brown/bob", "Cid Clark/cid" }, _app.Ui(() => Get<DataGridView>("dgvMembers").Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells["Column8"].Value + "/" + r.Cells["Column9"].Value).ToArray()));

            // Export opens the registration window, which is then closed by Invoke on the thread
            // that owns it.
            _app.Click("btnExport");
            var form = AppFixture.WaitFor(() => Application.OpenForms.OfType<RegistrationForm>().FirstOrDefault());
            form.Invoke(new System.Action(form.Close));
            _app.Click("btnClearScraper");
            Assert.Equal(0, _app.Ui(() => Get<DataGridView>("dgvMembers").Rows.Count));
        }

        [Fact]
        public void InviteAddsKnownUsersToTheChosenGroupAndLogsRefusals()
        {
            _app.Page("kryptonPageInvite");
            string file = Path.Combine(Path.GetTempPath(), "invite.txt");
            File.WriteAllLines(file, new[] { "@bob", "ghost", "fay" });
            _app.Answers.Enqueue(file);
            _app.Click("kryptonButton1");
            _app.Ui(() => Get<ComboBox>("comGroup").SelectedIndex = 1);
            // Only the text added after this length belongs to this run, and that part is split on
            // newlines below.
            int lines = _app.Text("txtInviteResult").Length;
            _app.Click("btnInvite");
            AppFixture.WaitFor(() => _app.Ui(() => Get<Control>("btnInvite").Enabled));
            var log = _app.Text("txtInviteResult").Substring(lines).Split('\n');
            Assert.StartsWith("bob--Added: Bob Brown--", log[0]);
            Assert.StartsWith("ghost--No user has this user name--", log[1]);
            Assert.StartsWith("fay--Already a member--", log[2]);
            // Group -102 ends as 1, 6, 2: bob, id 2, is appended, ghost is unknown, and fay, id 6,
            // was already a member.
            Assert.Equal(new[] { 1, 6, 2 }, AppFixture.Dump().groups.First(g => g.id == -102).members);
        }
    }
}
