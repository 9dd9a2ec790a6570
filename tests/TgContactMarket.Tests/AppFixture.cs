/*
 * Runs the program as a user does: the stand-ins from stubs/, then Program.Main on its own UI
 * thread, signed in by confirming the QR token that the web client stand-in prints. Message boxes,
 * input boxes and file dialogs are answered as they open, and their texts are kept.
 */
using Db;
using Krypton.Toolkit;
using ScraperCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using TgContactMarket;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TgContactMarket.Tests
{
    /// <summary>
    /// Both python servers start before the UI thread, so the program's first requests find them,
    /// and Main is taken only once the login window has gone. xUnit builds one fixture for the App
    /// collection, and parallel runs are off, so every test shares this running program, its dialog
    /// answers and its log of shown texts. Tests act through Ui, which invokes on Main's thread,
    /// and through reflection on field names. They read the boxes a step showed by taking Mark
    /// before the step and ShownSince after it.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    public class AppFixture : IDisposable
    {
        public const string WebClient = "http://127.0.0.1:18765/";
        public readonly string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Texsender");
        /// <summary>
        /// Lines from both python servers are collected here, not only from the web client.
        /// </summary>
        public readonly List<string> WebClientOutput = new List<string>();
        /// <summary>
        /// Texts of the message boxes answered so far.
        /// </summary>
        private readonly List<string> _shown = new List<string>();
        /// <summary>
        /// What the next file dialogs and input boxes are answered with.
        /// </summary>
        public readonly Queue<string> Answers = new Queue<string>();
        public FrmMain Main;
        /// <summary>
        /// A form is added once it has been answered and is never removed, so no dialog is answered
        /// twice.
        /// </summary>
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        private readonly Process _webClient, _licence;

        public AppFixture()
        {
            // Goes five levels up from the test assembly's folder to reach the stubs folder.
            string stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(AppFixture).Assembly.Location), "../../../../../stubs"));
            _webClient = Python(Path.Combine(stubs, "webclient/server.py"), "18765 " + Path.Combine(stubs, "webclient/seed.json"));
            _licence = Python(Path.Combine(stubs, "licence/server.py"), "18766");
            // Passes once any line starts with "listening", whichever of the two servers printed
            // it.
            WaitFor(() => Lines().Any(l => l.StartsWith("listening")));
            var ui = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
                // Main is private, static and takes no arguments; the call blocks this thread for
                // the program's whole life. Its message loop is what makes the timer created above
                // tick.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            });
            // Windows Forms needs an STA thread. As a background thread, it does not keep the test
            // process alive.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Substring(9) drops the nine characters of "qr token ", so "qr token ab12" gives
            // "ab12".
            string token = WaitFor(() => Lines().FirstOrDefault(l => l.StartsWith("qr token "))).Substring(9);
            Post("api/qr/confirm", "{\"token\":\"" + token + "\"}");
            // Gives null while a FrmLogin is still open, so the wait goes on until the login
            // window has closed and FrmMain is open.
            Main = WaitFor(() => OpenForms().OfType<FrmLogin>().Any() ? null : OpenForms().OfType<FrmMain>().FirstOrDefault());
        }

        private Process Python(string script, string args)
        {
            // The -u flag makes python write unbuffered, so each line arrives as it is printed.
            var process = Process.Start(new ProcessStartInfo("python3", $"-u {script} {args}") { UseShellExecute = false, RedirectStandardOutput = true });
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (WebClientOutput) WebClientOutput.Add(e.Data); };
            process.BeginOutputReadLine();
            return process;
        }

        public string[] Lines()
        {
            lock (WebClientOutput) return WebClientOutput.ToArray();
        }

        public static string Post(string path, string json)
        {
            using (var client = new WebClient())
            {
                return client.UploadString(WebClient + path, json);
            }
        }

        public class StandIn
        {
            /// <summary>
            /// Contacts of the user with id 1; First throws when the dump has no such user.
            /// </summary>
            public int[] Contacts => users.First(u => u.id == 1).contacts;
            public List<Sent> messages { get; set; }
            public List<StandInUser> users { get; set; }
            public List<StandInGroup> groups { get; set; }
        }

        public class Sent
        {
            public int chat { get; set; }
            public string text { get; set; }
            public string file { get; set; }
            public string caption { get; set; }
        }

        public class StandInUser
        {
            public int id { get; set; }
            public int[] contacts { get; set; }
        }

        public class StandInGroup
        {
            public int id { get; set; }
            public int[] members { get; set; }
        }

        /// <summary>
        /// The web client stand-in's whole state.
        /// </summary>
        public static StandIn Dump()
        {
            using (var client = new WebClient())
            {
                return new JavaScriptSerializer().Deserialize<StandIn>(client.DownloadString(WebClient + "api/dump"));
            }
        }

        /// <summary>
        /// Makes message the only stored one, so every send picks it.
        /// </summary>
        public static void UseMessage(Messages message)
        {
            var db = new DbService();
            foreach (var stored in db.GetList<Messages>())
                db.DelById<Messages>(stored.Id);
            if (message != null)
                db.AddModel(message, true);
        }

        public string Text(string box) => Ui(() => Get<Control>(Main, box).Text);

        /// <summary>
        /// Waits for a finished run's message box, then gives the lines the run added to the log.
        /// </summary>
        public string[] Run(string button, string log, string done)
        {
            // The mark and the log length are taken before the click, so only this run's boxes and
            // log lines count.
            int mark = Mark, lines = Text(log).Length;
            Click(button);
            WaitFor(() => ShownSince(mark).Contains(done));
            // If the log held 120 characters before and 180 now, only the last 60 are split into
            // lines, and blank ones are dropped.
            return Text(log).Substring(lines).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static Form[] OpenForms()
        {
            try
            {
                // Enumerating Application.OpenForms throws when the collection changes meanwhile;
                // an empty array is returned then, and the next poll tries again.
                return Application.OpenForms.Cast<Form>().ToArray();
            }
            catch (InvalidOperationException)
            {
                return new Form[0];
            }
        }

        /// <summary>
        /// The count of texts recorded so far, to pass to ShownSince later.
        /// </summary>
        public int Mark => ShownSince(0).Length;

        public string[] ShownSince(int mark)
        {
            lock (_shown) return _shown.Skip(mark).ToArray();
        }

        /// <summary>
        /// The message boxes that action showed.
        /// </summary>
        public string[] Shown(Action action)
        {
            int mark = Mark;
            action();
            return ShownSince(mark);
        }

        /// <summary>
        /// Answers each message box with its first button (OK or Yes), each input box and file
        /// dialog with the next of Answers.
        /// </summary>
        private void AnswerDialogs()
        {
            // Runs on the UI thread from the timer, every 200 ms.
            foreach (var form in OpenForms().Where(f => f.Visible && !_answered.Contains(f)))
            {
                string type = form.GetType().Name;
                if (form is KryptonDialogForm dialog)
                {
                    lock (_shown) _shown.Add(dialog.Message);
                    var input = form.Controls.OfType<TextBox>().FirstOrDefault();
                    if (input != null)
                        input.Text = Answers.Dequeue();
                    // The stub's AcceptButton is the first answer, OK or Yes, so that is the
                    // button pressed.
                    form.BeginInvoke(new Action(() => ((IButtonControl)form.AcceptButton).PerformClick()));
                }
                else if (type == "MessageBoxForm")
                {
                    lock (_shown) _shown.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    // A box with the caption "Delete" gets Yes; every other box gets OK.
                    form.BeginInvoke(new Action(() => form.DialogResult = form.Text == "Delete" ? DialogResult.Yes : DialogResult.OK));
                }
                else if (type == "DialogForm")
                {
                    var controls = form.Controls.Cast<Control>().ToList();
                    // The file name goes into the last ComboBox of the file dialog, and then its
                    // Open or Save button is pressed.
                    controls.Last(c => c.GetType() == typeof(ComboBox)).Text = Answers.Dequeue();
                    controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                }
                else
                    continue;
                // Forms of any other type are skipped and looked at again on the next tick.
                _answered.Add(form);
            }
        }

        /// <summary>
        /// Control.Invoke runs func on Main's thread and waits for its result.
        /// </summary>
        public T Ui<T>(Func<T> func) => (T)Main.Invoke(func);

        public void Ui(Action action) => Main.Invoke(action);

        /// <summary>
        /// A control or other member of form, by its field name.
        /// </summary>
        public static T Get<T>(object form, string name)
        {
            // The field is looked up on the runtime type; a wrong name makes GetField give null,
            // so GetValue throws.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Shows the main window's page as a click on its tab does.
        /// </summary>
        public void Page(string name)
        {
            // Setting SelectedTab raises the selection events, as a click on the tab does.
            Ui(() => Get<TabControl>(Main, "kryptonNavigator1").SelectedTab = Get<TabPage>(Main, name));
        }

        public void Click(Form form, string button)
        {
            form.Invoke(new Action(() => Get<IButtonControl>(form, button).PerformClick()));
        }

        public void Click(string button) => Click(Main, button);

        /// <summary>
        /// Clicks a cell of grid, as the mouse does.
        /// </summary>
        public void ClickCell(string grid, int row)
        {
            // Calls the protected OnCellClick by reflection, always for column 1 of the given row.
            Ui(() => typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Get<DataGridView>(Main, grid), new object[] { new DataGridViewCellEventArgs(1, row) }));
        }

        public static T WaitFor<T>(Func<T> func, int seconds = 60)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                T value = func();
                // Both null and false mean "not yet": true, a form or a non-null string ends the
                // wait, and so does 0, because an int is never null.
                if (value != null && !Equals(value, false))
                    return value;
                if (DateTime.Now > end)
                    throw new TimeoutException("Waited " + seconds + " s in vain.");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // The list of open browsers is static, so a throwaway bot reaches every bot the
            // program started; the constructor only builds a path.
            new TgMarketBot("").StopAllBrowsers();
            _webClient.Kill();
            _licence.Kill();
        }
    }
}
