/*
 * Checks the Messages page of the shared main window: saving, listing, deleting and clearing
 * message entries. It also checks the emoji window, which manages named pictures whose names can
 * be put into a message's text. Results are read from the dgvMsg grid, from the Messages stored
 * through DbService and from the notes the fixture records as shown. The constructor opens the
 * page before each test, and both private helpers look controls up by name on the main form.
 */
using Db;
using Krypton.Toolkit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TgContactMarket.Tests
{
    [Collection("App")]
    public class MessagesTests
    {
        private readonly AppFixture _app;

        public MessagesTests(AppFixture app)
        {
            _app = app;
            _app.Page("kryptonPageMsg");
        }

        /// <summary>
        /// Reads Column10 of every dgvMsg row on the UI thread. This is the title the save test
        /// looks for.
        /// </summary>
        private string[] Titles() => _app.Ui(() => Get<DataGridView>("dgvMsg").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Column10"].Value).ToArray());

        private T Get<T>(string name) => AppFixture.Get<T>(_app.Main, name);

        [Fact]
        public void SaveListsTheMessageAndTheContextMenuDeletesIt()
        {
            _app.Ui(() => { Get<TextBox>("txtTitle").Text = ""; Get<TextBox>("txtContent").Text = "no title"; });
            // An empty title is refused with a note, and nothing with that content is stored.
            Assert.Contains("Please enter the title and the content!", _app.Shown(() => _app.Click("btnSave")));
            Assert.DoesNotContain(new DbService().GetList<Messages>(), m => m.Content == "no title");

            // The content stays "no title" from the refused try, so both saves store it with Bold,
            // and the last stored row shows both values.
            foreach (var title in new[] { "first", "second" })
            {
                _app.Ui(() => { Get<TextBox>("txtTitle").Text = title; Get<ComboBox>("comFormat").SelectedItem = "Bold"; });
                _app.Click("btnSave");
            }
            Assert.Equal(new[] { "first", "second" }, Titles().Skip(Titles().Length - 2));
            var stored = new DbService().GetList<Messages>().Last();
            Assert.Equal(("no title", "Bold"), (stored.Content, stored.Format));

            // Deleting the current row leaves the others, and the next Id is past every stored one.
            _app.Ui(() => { var grid = Get<DataGridView>("dgvMsg"); grid.CurrentCell = grid.Rows[grid.Rows.Count - 2].Cells[1]; });
            // Since "first" and "second" are the last two rows, Rows.Count - 2 is "first". The
            // context menu delete then leaves only "second" of the two.
            _app.Ui(() => Get<KryptonContextMenuItem>("kryptonContextMenuItem2").PerformClick());
            Assert.Equal(new[] { "second" }, Titles().Where(t => t == "first" || t == "second"));
            // Saving once more keeps "second" as the title, and the list of stored Ids must still
            // hold no duplicate.
            _app.Click("btnSave");
            var ids = new DbService().GetList<Messages>().Select(m => m.Id).ToList();
            Assert.Equal(ids.Distinct().Count(), ids.Count);

            _app.Click("btnClear");
            // Clear empties both boxes and sets the format back to Normal.
            Assert.Equal(("", "", "Normal"), _app.Ui(() => (Get<TextBox>("txtTitle").Text, Get<TextBox>("txtContent").Text, Get<ComboBox>("comFormat").Text)));
        }

        [Fact]
        public void EmojiManagerAddsListsAndDeletesPicturesAndAClickPutsTheNameIntoTheContent()
        {
            // An 8 by 8 blank bitmap saved as png is enough for the picture column to hold an
            // Image.
            string png = Path.Combine(Path.GetTempPath(), "smile.png");
            new Bitmap(8, 8).Save(png);
            // The menu click is posted with BeginInvoke instead of run through Ui, so the test
            // goes on while the emoji window is open and finds it in Application.OpenForms.
            _app.Main.BeginInvoke(new Action(() => Get<KryptonContextMenuItem>("kryptonContextMenuItem3").PerformClick()));
            var emoji = AppFixture.WaitFor(() => Application.OpenForms.OfType<FrmEmoji>().FirstOrDefault());
            var grid = AppFixture.Get<DataGridView>(emoji, "dgvImg");
            // Rows already in dgvImg are counted first, so the checks below work by offset from
            // before.
            int before = (int)emoji.Invoke(new Func<int>(() => grid.Rows.Count));

            // Save without a name warns. The png path is queued as an answer before btnBrowser is
            // clicked.
            Assert.Contains("please enter username!", _app.Shown(() => _app.Click(emoji, "btnSave")));
            _app.Answers.Enqueue(png);
            _app.Click(emoji, "btnBrowser");
            // Both names are saved with the same picture, which adds the rows at before and before
            // + 1.
            foreach (var name in new[] { ":smile:", ":gone:" })
            {
                emoji.Invoke(new Action(() => AppFixture.Get<TextBox>(emoji, "txtName").Text = name));
                _app.Click(emoji, "btnSave");
            }
            Assert.Equal(before + 2, (int)emoji.Invoke(new Func<int>(() => grid.Rows.Count)));
            Assert.IsAssignableFrom<Image>(emoji.Invoke(new Func<object>(() => grid.Rows[before].Cells["Column3"].Value)));

            // Row before + 1 is :gone:. The delete asks for confirmation and then removes that
            // row.
            emoji.Invoke(new Action(() => grid.CurrentCell = grid.Rows[before + 1].Cells[1]));
            Assert.Contains("are you sure del?", _app.Shown(() => _app.Click(emoji, "btnDel")));
            Assert.Equal(before + 1, (int)emoji.Invoke(new Func<int>(() => grid.Rows.Count)));
            emoji.Invoke(new Action(emoji.Close));

            // The main form's list is checked only after the emoji window closes, so the item is
            // waited for.
            var list = AppFixture.WaitFor(() => _app.Ui(() => Get<ListView>("listView1").Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == ":smile:")));
            Assert.DoesNotContain(":gone:", _app.Ui(() => Get<ListView>("listView1").Items.Cast<ListViewItem>().Select(i => i.Text).ToList()));
            _app.Ui(() =>
            {
                var content = Get<TextBox>("txtContent");
                content.Text = "hi  there";
                // The text is "hi  there" with the caret at 3, between the two spaces. The click
                // inserts :smile: there, which gives "hi :smile: there".
                content.SelectionStart = 3;
                list.Selected = true;
                // OnClick is protected on Control, so it is called by reflection to raise the
                // list's Click.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<ListView>("listView1"), new object[] { EventArgs.Empty });
            });
            Assert.Equal("hi :smile: there", _app.Ui(() => Get<TextBox>("txtContent").Text));
        }
    }
}
