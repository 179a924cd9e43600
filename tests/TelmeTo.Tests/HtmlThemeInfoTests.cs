/*
 * Checks the HTML theming of the generated player page and the building of themes from app colors.
 * The player test generates a page for a playlist set to light mode with a red accent. It checks
 * the theme color and accent, that every CSS variable the page reads is defined in it, and that
 * HtmlThemeInfo.Current is the same object afterwards. The color test builds a dark theme from
 * black, white and a blue accent and checks the body style and the derived tones.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The theme, the settings and the service address are process-wide statics: the classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelmeTo.Tests
{
    public class HtmlThemeInfoTests
    {
        [Fact]
        public void PlayerIsDrawnInPlaylistThemeAndCurrentThemeIsRestored()
        {
            using (var dir = new TempDir())
            {
                var before = HtmlThemeInfo.Current;
                var pl = new SSPlayList("p1", dir.Path, "u1", null, s => { });
                pl.ThemeMode = "light";
                pl.ThemeAccentColor = "#ff0000";

                string error;
                // With a null second argument, the call returns the page path and leaves error
                // null on success.
                string path = VeamPlayerGenerator.GeneratePlayerFiles(pl, null, out error);

                Assert.Null(error);
                string html = File.ReadAllText(path);
                Assert.Contains("<meta name=\"theme-color\" content=\"#f0f1f6\">", html);
                Assert.Contains("--accent-1: #ff0000;", html);
                // every variable the page uses is defined by the theme
                var used = Regex.Matches(html, @"var\((--[a-z0-9-]+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct();
                Assert.All(used, v => Assert.Contains(v + ":", html));
                Assert.Same(before, HtmlThemeInfo.Current);
            }
        }

        [Fact]
        public void ThemeFromAppColorsGivesBodyStyleAndMixedTones()
        {
            var theme = HtmlThemeInfo.CreateFromColors(true, HtmlThemeInfo.ColorToHex(0, 0, 0), HtmlThemeInfo.ColorToHex(255, 255, 255), "#3366FF");

            Assert.StartsWith("background:#000000;color:#ffffff;", theme.GetBodyStyle());
            Assert.EndsWith(";", theme.GetBodyStyle());
            // Both tones lie between background and text: 0x99 is 153, 60% of 255, and 0x26 is 38,
            // 15% of 255 rounded down.
            Assert.Equal("#999999", theme.MutedTextColor);
            Assert.Equal("#262626", theme.BorderSubtle);
            Assert.Equal("#3366FF", theme.ButtonPrimaryBg);
        }
    }
}
