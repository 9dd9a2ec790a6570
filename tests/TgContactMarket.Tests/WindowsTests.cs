/*
 * Exercises the dialogs reached from kryptonPage1 of the shared main window: registration, account
 * management, login, the About links and the type chooser. Each dialog is found in
 * Application.OpenForms after its button is clicked, and its controls are set or read through
 * Invoke on the thread that owns them. Tests that change shared state, such as the current account
 * or DISPLAY, set it back before they end.
 */
using ScraperCore;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TgContactMarket.Tests
{
    [Collection("App")]
    public class WindowsTests
    {
        private readonly AppFixture _app;

        public WindowsTests(AppFixture app)
        {
            _app = app;
            _app.Page("kryptonPage1");
        }

        private static void Type(Form form, string box, string text)
        {
            // Sets the named text box on the thread that owns the form.
            form.Invoke(new Action(() => AppFixture.Get<TextBox>(form, box).Text = text));
        }

        [Fact]
        public void RegistrationRefusedByTheLicenceServerSavesNothingAndStaysDemo()
        {
            _app.Click("button7");
            var form = AppFixture.WaitFor(() => Application.OpenForms.OfType<RegistrationForm>().FirstOrDefault());
            Assert.Contains("Please enter the email and the code!", _app.Shown(() => _app.Click(form, "btnRegister")));
            Type(form, "txtEmail", "user@example.com");
            Type(form, "txtCode", "ABCD-1234");
            // A filled form is still refused by the licence server. Afterwards no registration
            // file exists, the app stays in demo, and button6 is still visible.
            Assert.Contains("The code is not valid!", _app.Shown(() => _app.Click(form, "btnRegister")));
            form.Invoke(new Action(form.Close));

            Assert.False(File.Exists(Program.RegDataFileName));
            Assert.True(Program.IsDemoVersion);
            Assert.EndsWith("[DEMO VERSION]", _app.Ui(() => _app.Main.Text));
            Assert.True(_app.Ui(() => AppFixture.Get<Button>(_app.Main, "button6").Visible));
        }

        [Fact]
        public void AccountsAddSelectAndDelete()
        {
            _app.Click("button12");
            var form = AppFixture.WaitFor(() => Application.OpenForms.OfType<FrmManageAccounts>().FirstOrDefault());
            // A name of dots alone would be Texsender or its parent: nothing is added.
            _app.Answers.Enqueue("..");
            // Each kryptonButton1 click takes its account name from the next queued answer, so the
            // answer is queued before the click.
            _app.Click(form, "kryptonButton1");
            Assert.DoesNotContain(Settings.Load(Program.SettingsFileName).Accounts, a => a.Name == "..");
            int mark = _app.Mark;
            // The slash is dropped: "Sec/ond" creates the folder and the account Second under the
            // app folder.
            _app.Answers.Enqueue("Sec/ond");
            _app.Click(form, "kryptonButton1");
            string path = Path.Combine(_app.AppFolder, "Second");
            Assert.True(Directory.Exists(path));
            Assert.Contains(Settings.Load(Program.SettingsFileName).Accounts, a => a.Name == "Second" && a.Path == path);
            // The new account's browser opens on its own profile and is switched to sign-in by phone.
            AppFixture.WaitFor(() => _app.ShownSince(mark).Contains("Please close browser window after login!"));
            // The form closes with OK. The new bot is not signed in, and Quit closes its browser.
            AppFixture.WaitFor(() => form.DialogResult == DialogResult.OK);
            Assert.False(form.TgBot.IsLogin());
            form.TgBot.Quit();

            var grid = AppFixture.Get<DataGridView>(form, "dgvAccounts");
            form.Invoke(new Action(() => grid.Rows[1].Selected = true));
            // Row 1 is Second. kryptonButton3 makes it current both in memory and in the saved
            // settings.
            _app.Click(form, "kryptonButton3");
            Assert.Equal(("Second", path), (Program.AppSettings.CurrentAccountName, Program.AppSettings.CurrentAccountPath));
            Assert.Equal("Second", Settings.Load(Program.SettingsFileName).CurrentAccountName);

            _app.Click("button12");
            // The Visible filter picks the newly shown window rather than any earlier instance
            // still listed.
            form = AppFixture.WaitFor(() => Application.OpenForms.OfType<FrmManageAccounts>().FirstOrDefault(f => f.Visible));
            grid = AppFixture.Get<DataGridView>(form, "dgvAccounts");
            form.Invoke(new Action(() => grid.Rows[1].Selected = true));
            // Deleting Second removes both its folder and its settings entry.
            _app.Click(form, "kryptonButton2");
            Assert.False(Directory.Exists(path));
            Assert.DoesNotContain(Settings.Load(Program.SettingsFileName).Accounts, a => a.Name == "Second");
            // A file's name: the folder can't be made nor the browser start. After the input box and the
            // sign-in note, each error is told, and the entry still deletes.
            mark = _app.Mark;
            _app.Answers.Enqueue("settings.cfg");
            _app.Click(form, "kryptonButton1");
            AppFixture.WaitFor(() => _app.ShownSince(mark).Length == 4);
            form.Invoke(new Action(() => grid.Rows[1].Selected = true));
            _app.Click(form, "kryptonButton2");
            Assert.DoesNotContain(Settings.Load(Program.SettingsFileName).Accounts, a => a.Name == "settings.cfg");
            // Row 0 is Cache. Switching back to it leaves the current account as start-up set it.
            form.Invoke(new Action(() => grid.Rows[0].Selected = true));
            _app.Click(form, "kryptonButton3");
            Assert.Equal("Cache", Settings.Load(Program.SettingsFileName).CurrentAccountName);
        }

        [Fact]
        public void LoginForTheCurrentAccountTellsThatItsBrowserIsOpenAndCancelCloses()
        {
            _app.Click("button13");
            var login = AppFixture.WaitFor(() => Application.OpenForms.OfType<FrmLogin>().FirstOrDefault());
            // The status is polled through Invoke until it reports that the profile folder is in
            // use, since the current account's browser is already running.
            AppFixture.WaitFor(() => ((string)login.Invoke(new Func<string>(() => AppFixture.Get<Control>(login, "labStatus").Text))).Contains("user data directory is already in use"));
            _app.Click(login, "btnCancel");
            // Cancel closes the dialog with DialogResult.Cancel, and the main window stays shown.
            Assert.Equal(DialogResult.Cancel, login.DialogResult);
            Assert.True(_app.Ui(() => _app.Main.Visible));
        }

        [Fact]
        public void AboutLinksOpenInTheDefaultBrowser()
        {
            string opened = Path.Combine(Path.GetTempPath(), "opened.txt"), browser = opened + ".sh";
            File.Delete(opened);
            // The script appends its first argument, the opened address, as one line of
            // opened.txt. The file is deleted first, so the line count starts at zero.
            File.WriteAllText(browser, "echo \"$1\" >> " + opened);
            // Without a display, xdg-open opens web addresses with $BROWSER.
            string display = Environment.GetEnvironmentVariable("DISPLAY");
            Environment.SetEnvironmentVariable("BROWSER", "sh " + browser);
            // DISPLAY is cleared only around the clicks and is restored right after them.
            Environment.SetEnvironmentVariable("DISPLAY", null);
            foreach (var link in new[] { "button5", "button8", "button10", "button6", "button9" })
                _app.Click(link);
            Environment.SetEnvironmentVariable("DISPLAY", display);
            // Each of the five buttons must add exactly one line before the purchase address is
            // checked.
            AppFixture.WaitFor(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 5);
            Assert.Contains("https://product-site.example/purchase/", File.ReadAllLines(opened));
        }

        [Fact]
        public void TypeDialogWarnsWithoutAChoiceAndCloseCancels()
        {
            var type = _app.Ui(() => new FrmType());
            // ShowDialog is posted with BeginInvoke so the test thread isn't blocked. EndInvoke at
            // the end returns the DialogResult it gave.
            var result = _app.Main.BeginInvoke(new Func<DialogResult>(() => type.ShowDialog()));
            AppFixture.WaitFor(() => type.Visible);
            // Mono checks the first radio button when it takes the focus; neither is chosen here.
            type.Invoke(new Action(() => AppFixture.Get<RadioButton>(type, "rbFirst").Checked = false));
            // With no type chosen, btnBrowser warns and the dialog stays open.
            Assert.Contains("Please choose the type！", _app.Shown(() => _app.Click(type, "btnBrowser")));
            Assert.True(type.Visible);
            _app.Click(type, "btnClose");
            Assert.Equal(DialogResult.Cancel, _app.Main.EndInvoke(result));
        }
    }
}
