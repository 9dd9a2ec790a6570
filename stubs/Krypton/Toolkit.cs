/*
 * Stand-in for the Krypton toolkit (Krypton.Toolkit), which the registry does not serve: plain
 * Windows Forms controls with only the members that the program uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Krypton.Toolkit
{
    /// <summary>
    /// Plain Windows Forms controls stand in for Krypton ones, so none of them takes on a Krypton
    /// look. The message and input boxes are built on KryptonDialogForm, whose AcceptButton is the
    /// first answer (OK or Yes); the test fixture presses that button.
    /// </summary>
    public class KryptonForm : Form { }

    public class KryptonPanel : Panel, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// Text and picture of a button or label; setting them shows them on the control.
    /// </summary>
    public class ContentValues
    {
        private readonly Control _owner;
        private Image _image;
        public ContentValues(Control owner) { _owner = owner; }
        public string Text { get => _owner.Text; set => _owner.Text = value; }
        public Image Image
        {
            get => _image;
            set { _image = value; if (_owner is ButtonBase button) { button.Image = value; button.TextImageRelation = TextImageRelation.ImageBeforeText; } }
        }
    }

    public class KryptonButton : Button
    {
        public KryptonButton() { Values = new ContentValues(this); }
        public ContentValues Values { get; }
    }

    public class KryptonLabel : Label
    {
        public KryptonLabel() { Values = new ContentValues(this); AutoSize = true; }
        public ContentValues Values { get; }
    }

    public class KryptonWrapLabel : Label { }
    public class KryptonTextBox : TextBox { }
    public class KryptonRichTextBox : RichTextBox { }
    public class KryptonComboBox : ComboBox { }
    public class KryptonNumericUpDown : NumericUpDown { }
    public class KryptonGroupBox : GroupBox { }
    public class KryptonSplitContainer : SplitContainer { }
    public class KryptonPalette : Component { }
    public class KryptonDataGridViewCheckBoxColumn : DataGridViewCheckBoxColumn { }

    public enum PaletteMode { Global, Microsoft365Blue }

    public class KryptonDataGridView : DataGridView
    {
        /// <summary>
        /// The value is only stored and changes nothing, unlike Krypton, where the palette mode
        /// sets the grid's look.
        /// </summary>
        public PaletteMode PaletteMode { get; set; }

        /// <summary>
        /// Shown on a right click over the grid.
        /// </summary>
        public KryptonContextMenu KryptonContextMenu { get; set; }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && KryptonContextMenu != null)
                KryptonContextMenu.Show(this, e.Location);
        }
    }

    public abstract class KryptonContextMenuItemBase { }

    public class KryptonContextMenu : Component
    {
        public List<KryptonContextMenuItemBase> Items { get; } = new List<KryptonContextMenuItemBase>();

        /// <summary>
        /// Opens a menu of every item in every group, groups parted by a separator.
        /// </summary>
        public void Show(Control control, Point location)
        {
            var strip = new ContextMenuStrip();
            foreach (var group in Items.OfType<KryptonContextMenuItems>())
            {
                if (strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
                foreach (var item in group.Items.OfType<KryptonContextMenuItem>())
                {
                    var menuItem = item;
                    strip.Items.Add(menuItem.Text, null, (s, e) => menuItem.PerformClick());
                }
            }
            strip.Show(control, location);
        }
    }

    public class KryptonContextMenuItems : KryptonContextMenuItemBase
    {
        public List<KryptonContextMenuItemBase> Items { get; } = new List<KryptonContextMenuItemBase>();
    }

    public class KryptonContextMenuItem : KryptonContextMenuItemBase
    {
        public string Text { get; set; }
        public event EventHandler Click;
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public enum KryptonMessageBoxIcon { None, Asterisk, Warning, WARNING, INFORMATION, INFORMATION_OUTLINE }

    /// <summary>
    /// A modal box with the text and the buttons asked for; returns the button chosen.
    /// </summary>
    public static class KryptonMessageBox
    {
        /// <summary>
        /// The icon is ignored and none is shown, unlike Krypton's message box, which shows it.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, KryptonMessageBoxIcon icon)
        {
            return ShowBox(text, caption, buttons);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowBox(text, caption, buttons);
        }

        private static DialogResult ShowBox(string text, string caption, MessageBoxButtons buttons)
        {
            var answers = buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No }
                : buttons == MessageBoxButtons.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel }
                : new[] { DialogResult.OK };
            using (var form = new KryptonDialogForm(caption))
            {
                form.AddText(text);
                form.AddButtons(answers);
                return form.ShowDialog();
            }
        }
    }

    /// <summary>
    /// Asks for one line of text; gives an empty string when cancelled.
    /// </summary>
    public static class KryptonInputBox
    {
        public static string Show(string prompt, string caption)
        {
            using (var form = new KryptonDialogForm(caption))
            {
                form.AddText(prompt);
                var input = new TextBox { Dock = DockStyle.Top, Name = "input" };
                form.Controls.Add(input);
                input.BringToFront();
                form.AddButtons(new[] { DialogResult.OK, DialogResult.Cancel });
                return form.ShowDialog() == DialogResult.OK ? input.Text : string.Empty;
            }
        }
    }

    /// <summary>
    /// The window behind KryptonMessageBox and KryptonInputBox.
    /// </summary>
    public class KryptonDialogForm : Form
    {
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };

        public KryptonDialogForm(string caption)
        {
            Text = caption;
            ClientSize = new Size(380, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            Controls.Add(_buttons);
        }

        public string Message { get; private set; }

        public void AddText(string text)
        {
            Message = text;
            Controls.Add(new Label { Text = text, Dock = DockStyle.Top, Height = 60, Padding = new Padding(8) });
        }

        public void AddButtons(DialogResult[] answers)
        {
            for (int i = answers.Length - 1; i >= 0; i--)
            {
                var button = new Button { Text = answers[i].ToString(), DialogResult = answers[i] };
                _buttons.Controls.Add(button);
            }
            AcceptButton = (IButtonControl)_buttons.Controls[_buttons.Controls.Count - 1];
        }
    }
}
