/*
 * Derives a full HTML colour palette from three hex colours and renders it as CSS.
 * CreateFromColors builds each derived tone with Mix, a per-channel linear blend between two
 * parsed colours. GetCssVariables turns the palette into CSS custom properties, some of them rgba
 * tints of the accent. GetDataSheetCss puts those variables in front of a fixed stylesheet that
 * refers to them. All colours are passed around as strings, and any string ParseHex cannot read
 * counts as black.
 */
using System;
using System.Globalization;
using System.Text;

namespace TelmeTo
{
    /// <summary>
    /// The colours generated HTML (mail bodies, players, data sheets, browser pages) is drawn in.
    /// Built from the app theme's background, text and accent colours; the other tones are mixed
    /// from those three. Current is the theme in use, replaced when the user changes theme.
    /// </summary>
    public class HtmlThemeInfo
    {
        /// <summary>
        /// This is a plain static field, so assigning a new instance changes the colours for every
        /// later call. HTML that was already generated keeps its old colours.
        /// </summary>
        public static HtmlThemeInfo Current = CreateFromColors(true, "#0a0a14", "#e0e0e8", "#0000FF");

        public bool IsDarkMode { get; private set; }
        public string BackgroundColor { get; private set; }
        public string TextColor { get; private set; }
        public string AccentColor { get; private set; }
        public string AccentTextColor { get; private set; }
        public string MutedTextColor { get; private set; }
        public string HeadingColor { get; private set; }
        public string LinkColor { get; private set; }
        public string IconColor { get; private set; }
        public string BorderSubtle { get; private set; }
        public string ButtonPrimaryBg { get; private set; }
        public string ButtonPrimaryHover { get; private set; }
        public string ButtonSecondaryBg { get; private set; }
        public string ButtonSecondaryHover { get; private set; }
        public string ButtonSecondaryText { get; private set; }

        public static HtmlThemeInfo CreateFromColors(bool bIsDarkMode, string strBackground, string strText, string strAccent)
        {
            // The extreme colour lies opposite a dark or light background, so mixing toward it
            // raises contrast: accents get lighter on dark themes and darker on light ones.
            string strExtreme = bIsDarkMode ? "#ffffff" : "#000000";
            return new HtmlThemeInfo
            {
                IsDarkMode = bIsDarkMode,
                BackgroundColor = strBackground,
                TextColor = strText,
                AccentColor = strAccent,
                AccentTextColor = Mix(strAccent, strExtreme, bIsDarkMode ? 0.35 : 0.2),
                MutedTextColor = Mix(strText, strBackground, 0.4),
                HeadingColor = Mix(strText, strExtreme, 0.3),
                LinkColor = Mix(strAccent, strExtreme, bIsDarkMode ? 0.45 : 0.1),
                IconColor = strText,
                BorderSubtle = Mix(strBackground, strText, 0.15),
                ButtonPrimaryBg = strAccent,
                ButtonPrimaryHover = Mix(strAccent, strExtreme, 0.15),
                ButtonSecondaryBg = Mix(strBackground, strText, 0.08),
                ButtonSecondaryHover = Mix(strBackground, strText, 0.15),
                ButtonSecondaryText = strText,
            };
        }

        public static string ColorToHex(byte r, byte g, byte b)
        {
            // "x2" gives two lowercase hex digits for each channel, so (255, 0, 16) becomes
            // "#ff0010".
            return "#" + r.ToString("x2") + g.ToString("x2") + b.ToString("x2");
        }

        /// <summary>Reads #rgb or #rrggbb; anything else is black.</summary>
        private static byte[] ParseHex(string strColor)
        {
            // Surrounding spaces and any leading '#' characters are removed, and three-digit
            // shorthand is doubled, so "#abc" becomes "aabbcc".
            string s = (strColor ?? "").Trim().TrimStart('#');
            if (s.Length == 3) s = new string(new[] { s[0], s[0], s[1], s[1], s[2], s[2] });
            int n;
            if (s.Length != 6 || !int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out n)) return new byte[3];
            // Each cast to byte keeps only the low eight bits of the shifted value, which splits
            // 0xRRGGBB into its red, green and blue channels.
            return new[] { (byte)(n >> 16), (byte)(n >> 8), (byte)n };
        }

        /// <summary>The colour a fraction of the way from one colour to another.</summary>
        public static string Mix(string strFrom, string strTo, double fraction)
        {
            byte[] a = ParseHex(strFrom), b = ParseHex(strTo);
            // A fraction of 0 gives the first colour and 1 gives the second. Math.Round rounds
            // exact halves to the even number, so 88.5 becomes 88 and 89.5 becomes 90.
            Func<int, byte> c = i => (byte)Math.Round(a[i] + (b[i] - a[i]) * fraction);
            return ColorToHex(c(0), c(1), c(2));
        }

        private static string Rgba(string strColor, double alpha)
        {
            byte[] c = ParseHex(strColor);
            // The invariant culture keeps a dot as the decimal separator, giving for example
            // "rgba(0,0,255,0.35)" in every culture, as CSS needs.
            return "rgba(" + c[0] + "," + c[1] + "," + c[2] + "," + alpha.ToString(CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>Inline style for a body tag; ends with ';' so callers can append their own.</summary>
        public string GetBodyStyle()
        {
            return "background:" + BackgroundColor + ";color:" + TextColor + ";font-family:'Segoe UI',Tahoma,Geneva,Verdana,sans-serif;";
        }

        /// <summary>A :root rule with the CSS variables the generated pages use.</summary>
        public string GetCssVariables()
        {
            StringBuilder sb = new StringBuilder(":root {\n");
            // Each call appends one line of the form "  --name: value;" inside the :root block.
            Action<string, string> v = (name, value) => sb.Append("  --" + name + ": " + value + ";\n");
            v("bg-primary", BackgroundColor);
            // The header and card backgrounds are moved only 5% and 6% toward the text colour, so
            // they differ just slightly from the page background.
            v("bg-header", Mix(BackgroundColor, TextColor, 0.05));
            v("bg-card", Mix(BackgroundColor, TextColor, 0.06));
            v("text-primary", TextColor);
            v("text-heading", HeadingColor);
            v("text-muted", MutedTextColor);
            v("text-accent", AccentTextColor);
            v("link-color", LinkColor);
            v("border-subtle", BorderSubtle);
            v("border-accent", Rgba(AccentColor, 0.5));
            v("accent-glow", Rgba(AccentColor, 0.35));
            v("accent-glow-strong", Rgba(AccentColor, 0.6));
            v("accent-subtle", Rgba(AccentColor, 0.12));
            v("accent-tint", Rgba(AccentColor, 0.06));
            v("accent-border", Rgba(AccentColor, 0.3));
            v("accent-border-strong", Rgba(AccentColor, 0.6));
            v("accent-1", AccentColor);
            // accent-2 to accent-4 move the accent 0.2 further toward the text colour at each
            // step, which gives a graded series of accent shades.
            v("accent-2", Mix(AccentColor, TextColor, 0.2));
            v("accent-3", Mix(AccentColor, TextColor, 0.4));
            v("accent-4", Mix(AccentColor, TextColor, 0.6));
            v("info-btn-bg", ButtonSecondaryBg);
            v("info-btn-hover", ButtonSecondaryHover);
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>The whole stylesheet of the veam.html data sheet.</summary>
        public string GetDataSheetCss()
        {
            // The :root variables come first so that every var(...) in the rules below has a
            // definition. The body rule relies on GetBodyStyle ending in ';' so that line-height
            // can follow it.
            return GetCssVariables() + @"
* { box-sizing: border-box; margin: 0; padding: 0; }
body { " + GetBodyStyle() + @" line-height: 1.5; }
.header { background: var(--bg-header); border-bottom: 1px solid var(--border-subtle); padding: 16px 20px; }
.header h1 { font-size: 20px; color: var(--text-heading); }
.sheet { max-width: 860px; margin: 0 auto; padding: 16px; }
.section { background: var(--bg-card); border: 1px solid var(--border-subtle); border-radius: 10px; margin-bottom: 16px; overflow: hidden; }
.section-title { padding: 10px 16px; font-weight: 600; color: var(--text-accent); border-bottom: 1px solid var(--border-subtle); }
.section-body { padding: 12px 16px; }
.field { display: flex; flex-wrap: wrap; gap: 8px; padding: 4px 0; }
.field-label { min-width: 140px; color: var(--text-muted); }
.field-value { flex: 1; word-break: break-word; }
.field-value.mono { font-family: Consolas, monospace; font-size: 13px; }
.recipient-list { display: flex; flex-wrap: wrap; gap: 6px; }
.recipient-chip, .badge { display: inline-block; padding: 2px 10px; border-radius: 12px; background: var(--accent-subtle); border: 1px solid var(--accent-border); }
.item-card { padding: 8px 0; border-bottom: 1px solid var(--border-subtle); }
.item-card:last-child { border-bottom: none; }
.item-name { font-weight: 600; }
.item-detail { color: var(--text-muted); font-size: 13px; }
a { color: var(--link-color); }
@media (max-width: 600px) { .field-label { min-width: 100%; } }
";
        }
    }
}
