/*
 * Checks that start-up created the Cache account with an existing folder and saved it as current
 * in the app folder's settings.cfg. It also checks that the main window is visible, with a title
 * ending in [DEMO VERSION].
 */
using ScraperCore;
using System.IO;
using Xunit;

namespace TgContactMarket.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void StartMakesTheCacheAccountAndOpensTheMainWindowInDemoAfterSignIn()
        {
            var settings = Settings.Load(Path.Combine(_app.AppFolder, "settings.cfg"));
            Assert.Equal("Cache", settings.CurrentAccountName);
            Assert.True(Directory.Exists(settings.CurrentAccountPath));
            Assert.EndsWith("[DEMO VERSION]", _app.Ui(() => _app.Main.Text));
            Assert.True(_app.Ui(() => _app.Main.Visible));
        }
    }
}
