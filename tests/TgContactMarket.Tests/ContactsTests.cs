/*
 * Drives the Contacts page of the shared main window through AppFixture and checks what the send
 * and phone-import buttons do. Results are read from the fixture's Dump of sent messages and
 * contacts, from the result text box and from the notes recorded as shown to the user. Before each
 * test the constructor opens the page and clicks kryptonButton2, so every test starts from that
 * state. The tests share one AppFixture through the "App" collection, so anything a test changes
 * on the form or the bot stays for later tests unless the test puts it back.
 */
using Db;
using ScraperCore;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TgContactMarket.Tests
{
    [Collection("App")]
    public class ContactsTests
    {
        /// <summary>
        /// The note a demo send shows once it stops at three contacts. The send test waits on it as
        /// the end of the run, and the stop test waits for it to appear after its mark.
        /// </summary>
        private const string Demo = "DEMO Version allow to send to max 3 Contacts! Go in ABOUT tab to request the license.";
        private readonly AppFixture _app;

        public ContactsTests(AppFixture app)
        {
            _app = app;
            _app.Page("kryptonPageContact");
            _app.Click("kryptonButton2");
        }

        /// <summary>
        /// Reads the Column3 cell of every grid row on the UI thread. The send test compares these
        /// values with the chat ids in the message dump.
        /// </summary>
        private string[] Contacts() => _app.Ui(() => AppFixture.Get<DataGridView>(_app.Main, "kryptonDataGridView1").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Column3"].Value).ToArray());

        [Fact]
        public void SendGoesToTheFirstThreeCheckedContactsWithTheFormatAndTheFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "offer.txt");
            File.WriteAllText(file, "price list");
            // The stored message sets what the assertions below expect: Bold wraps Hello as
            // **Hello**, the title Offer becomes the caption, and only the file's name, offer.txt,
            // reaches the bot.
            AppFixture.UseMessage(new Messages { Title = "Offer", Content = "Hello", Format = "Bold", File = file });
            var ids = Contacts();
            // With at least five rows, skipping the first row and taking three still leaves
            // another checked row, so only the demo cap can explain a count of three.
            Assert.True(ids.Length >= 5);
            _app.Click("button1");
            // The expected recipients are rows 1 to 3, so button1 followed by the click on row 0's
            // cell must leave the first contact out.
            _app.ClickCell("kryptonDataGridView1", 0);
            // A minimum above the maximum still sends.
            _app.Ui(() => { AppFixture.Get<NumericUpDown>(_app.Main, "numContactMin").Value = 1; AppFixture.Get<NumericUpDown>(_app.Main, "numContactMax").Value = 0; });
            // The message count is read before the send, so Skip(before) picks out only the
            // messages this send adds.
            int before = AppFixture.Dump().messages.Count;

            var log = _app.Run("btnSend", "txtContactResult", Demo);
            var sent = AppFixture.Dump().messages.Skip(before).ToList();
            Assert.Equal(ids.Skip(1).Take(3), sent.Select(m => m.chat.ToString()));
            Assert.All(sent, m => Assert.Equal(("**Hello**", "offer.txt", "Offer"), (m.text, m.file, m.caption)));
            // Three success lines match the three messages, because the demo cap stops the run
            // before the fourth checked contact.
            Assert.Equal(3, log.Count(l => l.StartsWith("Message-Successfully-Sent-to--")));
        }

        [Fact]
        public void SendWarnsWithoutAMessageOrAContact()
        {
            // With no message chosen, the send warns about the message first. Once a message is
            // set and button2 is clicked, the send warns that no contact is selected.
            AppFixture.UseMessage(null);
            Assert.Contains("Plese Add a Message first!", _app.Shown(() => _app.Click("btnSend")));
            AppFixture.UseMessage(new Messages { Title = "t", Content = "c", Format = "Normal" });
            _app.Click("button2");
            Assert.Contains("Please select a Contact!", _app.Shown(() => _app.Click("btnSend")));
        }

        [Fact]
        public void StopEndsTheSendBeforeTheNextContact()
        {
            AppFixture.UseMessage(new Messages { Title = "t", Content = "slow", Format = "Normal" });
            _app.Click("button1");
            _app.Ui(() => { AppFixture.Get<NumericUpDown>(_app.Main, "numContactMin").Value = 3; AppFixture.Get<NumericUpDown>(_app.Main, "numContactMax").Value = 4; });
            // The text length, the message count and the shown-note mark are all taken before the
            // click, so the waits and asserts below see only this run.
            int lines = _app.Text("txtContactResult").Length, before = AppFixture.Dump().messages.Count, mark = _app.Mark;
            _app.Click("btnSend");
            // Growth of the result box shows that the send has begun, and Stop is clicked only
            // after that.
            AppFixture.WaitFor(() => _app.Text("txtContactResult").Length > lines);
            _app.Click("btnStop");
            // The demo note appears after the cancel, so waiting for it after the mark means the
            // run has ended before the minimum goes back to 0 and the log is read.
            AppFixture.WaitFor(() => _app.ShownSince(mark).Contains(Demo));
            _app.Ui(() => AppFixture.Get<NumericUpDown>(_app.Main, "numContactMin").Value = 0);
            Assert.EndsWith("Process Cancelled", _app.Text("txtContactResult").TrimEnd());
            // Exactly one message went out, the one sent before Stop took effect.
            Assert.Single(AppFixture.Dump().messages.Skip(before));
        }

        [Fact]
        public void PhoneImportAddsKnownNumbersLogsRefusalsAndStops()
        {
            string file = Path.Combine(Path.GetTempPath(), "phones.txt");
            // The empty middle line yields no log line, since log[1] is already the second number.
            File.WriteAllLines(file, new[] { "+10000000007", "", "+19999999999" });
            _app.Answers.Enqueue(file);
            var log = _app.Run("kryptonButton7", "txtContactResult", "Process completed!");
            Assert.StartsWith("+10000000007--Added: Gus Gray--", log[0]);
            Assert.StartsWith("+19999999999--No user has this phone number--", log[1]);
            Assert.Contains(7, AppFixture.Dump().Contacts);
            // Both numbers, the added one and the refused one, end up in the grid's Column2.
            Assert.Equal(new[] { "+10000000007", "+19999999999" }, _app.Ui(() => AppFixture.Get<DataGridView>(_app.Main, "kryptonDataGridView1").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Column2"].Value).ToArray()));

            File.WriteAllLines(file, new[] { "+10000000002", "+10000000003", "+10000000008" });
            _app.Answers.Enqueue(file);
            int lines = _app.Text("txtContactResult").Length, mark = _app.Mark;
            _app.Click("kryptonButton7");
            AppFixture.WaitFor(() => _app.Text("txtContactResult").Length > lines);
            // kryptonButton8 stops the second import after its first log line. "Process
            // completed!" is still shown, the new text holds the cancel, +10000000002 is reported
            // as already known, and contact 8 is never added.
            _app.Click("kryptonButton8");
            AppFixture.WaitFor(() => _app.ShownSince(mark).Contains("Process completed!"));
            Assert.Contains("Process Cancelled", _app.Text("txtContactResult").Substring(lines));
            Assert.Contains("+10000000002--Already in your contacts", _app.Text("txtContactResult"));
            Assert.DoesNotContain(8, AppFixture.Dump().Contacts);

            // Without a browser the import tells why instead of reporting completion.
            var bot = typeof(FrmMain).GetField("_tgBot", BindingFlags.NonPublic | BindingFlags.Instance);
            var started = bot.GetValue(_app.Main);
            // The main form's private _tgBot is swapped by reflection for a TgMarketBot built with
            // "none". After that the only note shown since the mark is that the browser is not
            // started.
            bot.SetValue(_app.Main, new TgMarketBot("none"));
            _app.Answers.Enqueue(file);
            try
            {
                mark = _app.Mark;
                _app.Click("kryptonButton7");
                AppFixture.WaitFor(() => _app.ShownSince(mark).Any());
                Assert.Equal(new[] { "The browser is not started." }, _app.ShownSince(mark));
            }
            finally
            {
                // The started bot is put back in finally, so a failed assert can't leave later
                // tests on the shared form without it.
                bot.SetValue(_app.Main, started);
            }
        }
    }
}
