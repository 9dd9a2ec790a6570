/*
 * Stand-in for the Krypton toolkit's navigator (Krypton.Navigator), which the registry does not
 * serve: a tab control whose pages are KryptonPage.
 */
using System;
using System.Windows.Forms;

namespace Krypton.Navigator
{
    public class KryptonPage : TabPage { }

    public class KryptonNavigator : TabControl
    {
        public TabPageCollection Pages => TabPages;

        public KryptonPage SelectedPage => SelectedTab as KryptonPage;

        public event EventHandler SelectedPageChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedPageChanged?.Invoke(this, e);
        }
    }
}
