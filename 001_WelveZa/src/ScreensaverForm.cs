/*
 * Shows a screensaver either across the whole virtual desktop or inside a preview window given by
 * its handle. In full-screen mode with one monitor and the HTML page present on disk, it tries to
 * host that page in a WebView2 control. Once navigation succeeds, GDI+ drawing stops and a script
 * injected into the page posts "exit" messages back. Otherwise a 30 ms timer advances an
 * elapsed-seconds counter and repaints, and OnPaint draws each monitor's animated background, a
 * drifting logo and the panels that AssignContentToScreens spread across monitors. A one-minute
 * timer reloads the data payload, and a key, a click or mouse movement of more than 5 pixels ends
 * the application.
 */
namespace WelveZa
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.WinForms;

    public class ScreensaverForm : Form
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read or write the window style bits.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bit OR-ed into the existing style in SetPreviewMode so the form behaves as a child
        /// of the preview host window.
        /// </summary>
        private const long WS_CHILD = 0x40000000;
        /// <summary>
        /// Tick period in milliseconds, also used to advance _elapsed, so animation time counts
        /// ticks rather than wall-clock time and runs slow if ticks are delayed.
        /// </summary>
        private const int TimerInterval = 30;

        /// <summary>
        /// Local HTML page; ShouldUseWebView2 returns false when it does not exist, and
        /// InitializeWebView2 navigates to its file URI.
        /// </summary>
        private static readonly string ScreensaverHtmlPath = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "Mitaren", "Screensaver", "index.html");
        /// <summary>
        /// User data folder handed to CoreWebView2Environment.CreateAsync for the hosted browser's
        /// profile.
        /// </summary>
        private static readonly string WebView2UserDataFolder = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "Mitaren", "ScreensaverWebView2");

        /// <summary>
        /// Animation timer created in InitializeForm; it is stopped once the web page has loaded,
        /// because the form no longer paints then.
        /// </summary>
        private Timer _timer;
        private readonly Image _logo;
        /// <summary>
        /// Seconds of animation time, increased by each tick; every sine-based motion, the uptime
        /// text and the headline rotation are computed from it.
        /// </summary>
        private double _elapsed;

        /// <summary>
        /// Headlines rotated by DrawNewsPanel, three consecutive entries at a time, wrapping past
        /// the end.
        /// </summary>
        private static readonly string[] Headlines = new string[]
        {
            "Global tech leaders gather for annual summit in Geneva",
            "New study reveals benefits of remote work on productivity",
            "Space agency confirms successful Mars sample collection",
            "Renewable energy surpasses fossil fuels for first time",
            "Major breakthrough in quantum computing announced",
            "City council approves new public transit expansion plan"
        };

        private static readonly Color TextBright = Color.FromArgb(230, 235, 245);
        private static readonly Color TextMedium = Color.FromArgb(160, 170, 190);
        private static readonly Color TextDim = Color.FromArgb(90, 100, 120);
        private static readonly Color TextFaint = Color.FromArgb(50, 60, 80);
        private static readonly Color Divider = Color.FromArgb(30, 255, 255, 255);

        /// <summary>
        /// Colours for one monitor: a vertical background gradient, the first glow's centre colour,
        /// and two accents used by panel labels, dots and the second glow.
        /// </summary>
        private class ScreenPalette
        {
            public Color BgTop;
            public Color BgBottom;
            public Color GlowCenter;
            public Color Accent;
            public Color AccentAlt;
        }

        /// <summary>
        /// Chosen per monitor as Palettes[i % Palettes.Length], so a seventh monitor reuses the
        /// first palette; preview mode always uses the first.
        /// </summary>
        private static readonly ScreenPalette[] Palettes = new ScreenPalette[]
        {
            new ScreenPalette {
                BgTop = Color.FromArgb(6, 10, 22),
                BgBottom = Color.FromArgb(14, 22, 44),
                GlowCenter = Color.FromArgb(14, 30, 70, 140),
                Accent = Color.FromArgb(60, 140, 230),
                AccentAlt = Color.FromArgb(40, 180, 160)
            },
            new ScreenPalette {
                BgTop = Color.FromArgb(12, 6, 22),
                BgBottom = Color.FromArgb(26, 14, 46),
                GlowCenter = Color.FromArgb(14, 60, 30, 120),
                Accent = Color.FromArgb(140, 90, 220),
                AccentAlt = Color.FromArgb(180, 100, 200)
            },
            new ScreenPalette {
                BgTop = Color.FromArgb(4, 14, 16),
                BgBottom = Color.FromArgb(10, 30, 36),
                GlowCenter = Color.FromArgb(14, 20, 90, 100),
                Accent = Color.FromArgb(40, 190, 180),
                AccentAlt = Color.FromArgb(60, 160, 210)
            },
            new ScreenPalette {
                BgTop = Color.FromArgb(16, 6, 10),
                BgBottom = Color.FromArgb(36, 14, 22),
                GlowCenter = Color.FromArgb(14, 100, 30, 50),
                Accent = Color.FromArgb(200, 80, 100),
                AccentAlt = Color.FromArgb(220, 130, 90)
            },
            new ScreenPalette {
                BgTop = Color.FromArgb(4, 12, 8),
                BgBottom = Color.FromArgb(10, 28, 18),
                GlowCenter = Color.FromArgb(14, 30, 90, 50),
                Accent = Color.FromArgb(60, 200, 120),
                AccentAlt = Color.FromArgb(120, 200, 80)
            },
            new ScreenPalette {
                BgTop = Color.FromArgb(14, 10, 4),
                BgBottom = Color.FromArgb(32, 22, 10),
                GlowCenter = Color.FromArgb(14, 100, 70, 20),
                Accent = Color.FromArgb(220, 170, 60),
                AccentAlt = Color.FromArgb(200, 120, 50)
            }
        };

        /// <summary>
        /// Position of the first MouseMove after tracking starts, the reference point for the
        /// 5-pixel exit threshold.
        /// </summary>
        private Point _mouseStart;
        private bool _mouseTracking;
        private bool _isPreview;

        /// <summary>
        /// Panel names requested by the caller; only "time", "status", "news" and "weather" are
        /// acted on, and a null set is replaced by an empty one.
        /// </summary>
        private HashSet<string> _panels;
        private WebView2 _webView;
        /// <summary>
        /// Set only after a successful navigation; while true, OnPaint draws nothing so the web
        /// page shows alone.
        /// </summary>
        private bool _webView2Loaded;

        private SsDataPayload _dataPayload;
        private System.Windows.Forms.Timer _dataRefreshTimer;

        /// <summary>
        /// For each monitor, the keys of the panels it draws, filled in AssignContentToScreens and
        /// read by DrawScreen.
        /// </summary>
        private List<string>[] _screenContent;
        /// <summary>
        /// Palette in use; OnPaint reassigns it before drawing each monitor, and every draw helper
        /// reads it, so helpers must run only after that assignment.
        /// </summary>
        private ScreenPalette _palette;

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Layout matches the Win32 RECT that GetClientRect fills.
        /// </summary>
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// The order matters: the payload and panels must be set before AssignContentToScreens
        /// reads them, InitializeForm creates the animation timer that the WebView2 path later
        /// stops, and the WebView2 control is added last, over a form that is already sized.
        /// </summary>
        public ScreensaverForm(HashSet<string> panels)
        {
            _panels = panels ?? new HashSet<string>();
            _dataPayload = ScreensaverDataReader.ReadDataFile();
            _palette = Palettes[0];
            InitializeForm();
            SetFullScreen();
            _logo = LoadEmbeddedLogo();
            AssignContentToScreens();
            StartDataRefreshTimer();

            if (ShouldUseWebView2())
            {
                InitializeWebView2();
            }
        }

        /// <summary>
        /// Preview mode skips content assignment, the refresh timer and WebView2, leaving
        /// _screenContent null; OnPaint's preview branch draws only background and logo, so nothing
        /// needs them.
        /// </summary>
        public ScreensaverForm(IntPtr previewHwnd, HashSet<string> panels)
        {
            _panels = panels ?? new HashSet<string>();
            _dataPayload = ScreensaverDataReader.ReadDataFile();
            _palette = Palettes[0];
            _isPreview = true;
            InitializeForm();
            SetPreviewMode(previewHwnd);
            _logo = LoadEmbeddedLogo();
        }

        /// <summary>
        /// Reloads the payload every 60 000 ms and keeps the previous one when the reader returns
        /// null. The per-screen layout is not recomputed, so only list indices assigned at
        /// construction are drawn, and DrawSingleDataListOnScreen skips an index the newer payload
        /// no longer has.
        /// </summary>
        private void StartDataRefreshTimer()
        {
            _dataRefreshTimer = new System.Windows.Forms.Timer();
            _dataRefreshTimer.Interval = 60000;
            _dataRefreshTimer.Tick += (s, e) =>
            {
                var data = ScreensaverDataReader.ReadDataFile();
                if (data != null)
                {
                    _dataPayload = data;
                }
            };
            _dataRefreshTimer.Start();
        }

        /// <summary>
        /// Builds an ordered item list (time, status, one "datalist:N" key per payload list, news,
        /// weather) and deals it round-robin over the monitors. With two monitors, panels {time,
        /// news} and two lists, the items [time, datalist:0, datalist:1, news] give screen 0 time
        /// and datalist:1, and screen 1 datalist:0 and news.
        /// </summary>
        private void AssignContentToScreens()
        {
            var screens = Screen.AllScreens;
            // Math.Max keeps the modulo below from dividing by zero if no screens are reported.
            int numScreens = Math.Max(1, screens.Length);
            _screenContent = new List<string>[numScreens];
            for (int i = 0; i < numScreens; i++)
                _screenContent[i] = new List<string>();

            var allItems = new List<string>();
            if (_panels.Contains("time")) allItems.Add("time");
            if (_panels.Contains("status")) allItems.Add("status");

            if (_dataPayload?.Lists != null)
            {
                for (int i = 0; i < _dataPayload.Lists.Count; i++)
                    allItems.Add("datalist:" + i);
            }

            if (_panels.Contains("news")) allItems.Add("news");
            if (_panels.Contains("weather")) allItems.Add("weather");

            for (int i = 0; i < allItems.Count; i++)
            {
                _screenContent[i % numScreens].Add(allItems[i]);
            }
        }

        /// <summary>
        /// DoubleBuffered keeps the full repaint every 30 ms from flickering. Keys and clicks exit
        /// only outside preview mode, because the preview is embedded in another window.
        /// </summary>
        private void InitializeForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.Black;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            DoubleBuffered = true;

            _timer = new Timer { Interval = TimerInterval };
            _timer.Tick += (s, e) =>
            {
                // Each tick adds 0.03 seconds of animation time before requesting a repaint.
                _elapsed += TimerInterval / 1000.0;
                Invalidate();
            };
            _timer.Start();

            KeyDown += (s, e) => { if (!_isPreview) Application.Exit(); };
            MouseClick += (s, e) => { if (!_isPreview) Application.Exit(); };
            MouseMove += OnMouseMove;
        }

        /// <summary>
        /// The virtual screen spans all monitors and its origin can be negative when a monitor sits
        /// left of or above the primary one; TopMost and the hidden cursor keep the form over
        /// everything.
        /// </summary>
        private void SetFullScreen()
        {
            var bounds = SystemInformation.VirtualScreen;
            Location = bounds.Location;
            Size = bounds.Size;
            TopMost = true;
            Cursor.Hide();
        }

        /// <summary>
        /// Reparents the form into the host window and adds WS_CHILD to its style, then sizes it to
        /// the host's client area with the form at the host's origin.
        /// </summary>
        private void SetPreviewMode(IntPtr hwnd)
        {
            SetParent(Handle, hwnd);
            IntPtr style = GetWindowLong(Handle, GWL_STYLE);
            SetWindowLong(Handle, GWL_STYLE, new IntPtr(style.ToInt64() | WS_CHILD));

            RECT rect;
            GetClientRect(hwnd, out rect);
            Location = new Point(0, 0);
            Size = new Size(rect.Right - rect.Left, rect.Bottom - rect.Top);
        }

        /// <summary>
        /// Tries the exact resource name first, then any manifest name ending in "Splash.png"
        /// (case-insensitive), which also matches names prefixed with a namespace. Any exception
        /// gives null, and DrawLogoCentered then draws nothing. The stream is left open, which
        /// Image.FromStream needs for as long as the image is used.
        /// </summary>
        private Image LoadEmbeddedLogo()
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                var stream = asm.GetManifestResourceStream("Splash.png");
                if (stream == null)
                {
                    foreach (var n in asm.GetManifestResourceNames())
                    {
                        if (n.EndsWith("Splash.png", StringComparison.OrdinalIgnoreCase))
                        {
                            stream = asm.GetManifestResourceStream(n);
                            break;
                        }
                    }
                }
                if (stream != null)
                    return Image.FromStream(stream);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// WebView2 is used only with exactly one monitor, an existing HTML page, and a non-empty
        /// installed runtime version string; an exception while querying the runtime also yields
        /// false.
        /// </summary>
        private bool ShouldUseWebView2()
        {
            if (Screen.AllScreens.Length > 1)
                return false;
            if (!File.Exists(ScreensaverHtmlPath))
                return false;

            try
            {
                return !string.IsNullOrEmpty(
                    CoreWebView2Environment.GetAvailableBrowserVersionString(null, null));
            }
            catch { }
            return false;
        }

        /// <summary>
        /// async void, so failures surface only in this catch, which removes the control. The
        /// animation timer is still running then, so GDI+ painting simply continues. The control
        /// stays hidden until navigation succeeds, so the painted screensaver shows while the
        /// browser starts.
        /// </summary>
        private async void InitializeWebView2()
        {
            try
            {
                _webView = new WebView2();
                _webView.Dock = DockStyle.Fill;
                _webView.Visible = false;
                _webView.DefaultBackgroundColor = Color.Black;
                Controls.Add(_webView);

                var env = await CoreWebView2Environment.CreateAsync(null, WebView2UserDataFolder, null);
                await _webView.EnsureCoreWebView2Async(env);

                // Turns off context menus, dev tools, the status bar, zoom and browser accelerator
                // keys, so key presses and clicks reach the injected exit script.
                var settings = _webView.CoreWebView2.Settings;
                settings.AreDefaultContextMenusEnabled = false;
                settings.AreDevToolsEnabled = false;
                settings.IsStatusBarEnabled = false;
                settings.IsZoomControlEnabled = false;
                settings.AreBrowserAcceleratorKeysEnabled = false;

                _webView.CoreWebView2.NavigationCompleted += OnWebViewNavigationCompleted;
                _webView.CoreWebView2.WebMessageReceived += OnWebViewMessageReceived;

                var uri = new Uri(ScreensaverHtmlPath).AbsoluteUri;
                _webView.CoreWebView2.Navigate(uri);
            }
            catch
            {
                CleanupWebView();
            }
        }

        /// <summary>
        /// On success, the flag stops OnPaint, the control is shown and the animation timer stops.
        /// The injected script mirrors OnMouseMove in the page: the first mousemove records a start
        /// point, and movement of more than 5 pixels on either axis, any mouse button or any key
        /// posts "exit". On failure the control is removed and painting carries on.
        /// </summary>
        private void OnWebViewNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                _webView2Loaded = true;
                _webView.Visible = true;
                _timer?.Stop();

                _webView.CoreWebView2.ExecuteScriptAsync(@"
                    (function() {
                        let startX = -1, startY = -1;
                        document.addEventListener('mousemove', function(e) {
                            if (startX < 0) { startX = e.screenX; startY = e.screenY; return; }
                            let dx = Math.abs(e.screenX - startX);
                            let dy = Math.abs(e.screenY - startY);
                            if (dx > 5 || dy > 5) {
                                window.chrome.webview.postMessage('exit');
                            }
                        });
                        document.addEventListener('mousedown', function() {
                            window.chrome.webview.postMessage('exit');
                        });
                        document.addEventListener('keydown', function() {
                            window.chrome.webview.postMessage('exit');
                        });
                    })();
                ");
            }
            else
            {
                CleanupWebView();
            }
        }

        /// <summary>
        /// Only the exact string "exit" closes the application; other messages are ignored.
        /// </summary>
        private void OnWebViewMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var msg = e.TryGetWebMessageAsString();
            if (msg == "exit")
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Can run more than once: after the first call _webView is null and later calls only clear
        /// the loaded flag, which lets OnPaint draw again.
        /// </summary>
        private void CleanupWebView()
        {
            if (_webView != null)
            {
                Controls.Remove(_webView);
                _webView.Dispose();
                _webView = null;
            }
            _webView2Loaded = false;
        }

        /// <summary>
        /// Returns at once while the web page is showing. Each monitor's desktop bounds are shifted
        /// by the virtual-screen origin into form coordinates. With a left monitor at X = -1920 and
        /// the primary at 0, the origin is -1920, so the left monitor draws at r.X = 0 and the
        /// primary at r.X = 1920.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (_webView2Loaded) return;

            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            if (_isPreview)
            {
                _palette = Palettes[0];
                var r = new Rectangle(0, 0, Width, Height);
                DrawBackground(g, r, 0);
                DrawLogoCentered(g, r, 0.15f);
                return;
            }

            var screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                _palette = Palettes[i % Palettes.Length];
                var virtualOrigin = SystemInformation.VirtualScreen.Location;
                var r = new Rectangle(
                    screens[i].Bounds.X - virtualOrigin.X,
                    screens[i].Bounds.Y - virtualOrigin.Y,
                    screens[i].Bounds.Width,
                    screens[i].Bounds.Height);

                DrawBackground(g, r, i);
                DrawScreen(g, r, i);
            }
        }

        /// <summary>
        /// Paints a vertical gradient, two slowly drifting radial glows, and darker bands along the
        /// top and bottom edges. screenIndex shifts each sine phase, so monitors do not move in
        /// step.
        /// </summary>
        private void DrawBackground(Graphics g, Rectangle r, int screenIndex)
        {
            using (var bgBrush = new LinearGradientBrush(
                new Point(r.X, r.Y), new Point(r.X, r.Bottom),
                _palette.BgTop, _palette.BgBottom))
            {
                g.FillRectangle(bgBrush, r);
            }

            // The first glow's centre swings ±12% of the width and ±8% of the height around the
            // middle. At _elapsed 0 on screen 0, glowX is 0.5 and glowY is 0.58.
            float offsetFactor = (float)(_elapsed * 0.12 + screenIndex * 2.1);
            float glowX = 0.5f + 0.12f * (float)Math.Sin(offsetFactor);
            float glowY = 0.5f + 0.08f * (float)Math.Cos(offsetFactor * 0.7);
            // Alpha ranges from 0 to 16, and the clamp below keeps it a valid byte; the size is
            // 80% of the shorter side, e.g. 864 on a 1920×1080 monitor.
            int glowAlpha = (int)(8 + 8 * Math.Sin(_elapsed * 0.18 + screenIndex * 1.3));
            int glowSize = (int)(Math.Min(r.Width, r.Height) * 0.8);

            var glowRect = new Rectangle(
                r.X + (int)(r.Width * glowX) - glowSize / 2,
                r.Y + (int)(r.Height * glowY) - glowSize / 2,
                glowSize, glowSize);

            using (var gp = new GraphicsPath())
            {
                gp.AddEllipse(glowRect);
                using (var pgb = new PathGradientBrush(gp))
                {
                    pgb.CenterColor = Color.FromArgb(
                        Math.Min(255, Math.Max(0, glowAlpha)),
                        _palette.GlowCenter.R, _palette.GlowCenter.G, _palette.GlowCenter.B);
                    // A transparent edge colour makes the ellipse fade from its tinted centre to
                    // nothing.
                    pgb.SurroundColors = new Color[] { Color.FromArgb(0, 0, 0, 0) };
                    g.FillEllipse(pgb, glowRect);
                }
            }

            float drift2 = (float)(_elapsed * 0.08 + screenIndex * 3.7);
            float glow2X = 0.4f + 0.15f * (float)Math.Cos(drift2);
            float glow2Y = 0.6f + 0.1f * (float)Math.Sin(drift2 * 0.9);
            int glow2Size = (int)(Math.Min(r.Width, r.Height) * 0.5);
            var glow2Rect = new Rectangle(
                r.X + (int)(r.Width * glow2X) - glow2Size / 2,
                r.Y + (int)(r.Height * glow2Y) - glow2Size / 2,
                glow2Size, glow2Size);

            using (var gp = new GraphicsPath())
            {
                gp.AddEllipse(glow2Rect);
                using (var pgb = new PathGradientBrush(gp))
                {
                    // The second glow's alpha ranges from 1 to 9, and its colour is the accent
                    // divided by three, so it stays darker than the panel accents.
                    int alpha2 = (int)(5 + 4 * Math.Sin(_elapsed * 0.14 + screenIndex * 2.0));
                    pgb.CenterColor = Color.FromArgb(
                        Math.Min(255, Math.Max(0, alpha2)),
                        _palette.Accent.R / 3, _palette.Accent.G / 3, _palette.Accent.B / 3);
                    pgb.SurroundColors = new Color[] { Color.FromArgb(0, 0, 0, 0) };
                    g.FillEllipse(pgb, glow2Rect);
                }
            }

            // A 60-pixel band at the top fades from alpha 40 to clear, and one at the bottom fades
            // from clear to alpha 60.
            int vignetteWidth = 60;
            using (var vgBrush = new LinearGradientBrush(
                new Point(r.X, r.Y), new Point(r.X, r.Y + vignetteWidth),
                Color.FromArgb(40, 0, 0, 0), Color.FromArgb(0, 0, 0, 0)))
            {
                g.FillRectangle(vgBrush, r.X, r.Y, r.Width, vignetteWidth);
            }
            using (var vgBrush = new LinearGradientBrush(
                new Point(r.X, r.Bottom - vignetteWidth), new Point(r.X, r.Bottom),
                Color.FromArgb(0, 0, 0, 0), Color.FromArgb(60, 0, 0, 0)))
            {
                g.FillRectangle(vgBrush, r.X, r.Bottom - vignetteWidth, r.Width, vignetteWidth);
            }
        }

        /// <summary>
        /// Draws the large logo first so panels appear on top, then each assigned key; unknown keys
        /// are skipped. A thin accent line runs 40 pixels above the bottom edge, between the side
        /// margins.
        /// </summary>
        private void DrawScreen(Graphics g, Rectangle r, int screenIndex)
        {
            int margin = 50;
            int pad = 20;
            DrawLogoCentered(g, r, 0.45f);

            var assigned = _screenContent != null && screenIndex < _screenContent.Length
                ? _screenContent[screenIndex]
                : new List<string>();

            foreach (var item in assigned)
            {
                if (item == "time")
                {
                    DrawTimePanel(g, r, margin);
                }
                else if (item == "status")
                {
                    DrawStatusPanel(g, r, margin, pad);
                }
                else if (item == "news")
                {
                    DrawNewsPanel(g, r, margin, pad);
                }
                else if (item == "weather")
                {
                    DrawWeatherPanel(g, r, margin, pad);
                }
                else if (item.StartsWith("datalist:"))
                {
                    int idx;
                    // "datalist:" is nine characters long, so Substring(9) leaves just the list
                    // index; an index that does not parse is ignored.
                    if (int.TryParse(item.Substring(9), out idx))
                        DrawSingleDataListOnScreen(g, r, margin, idx);
                }
            }

            using (var dvPen = new Pen(Color.FromArgb(20, _palette.Accent), 1f))
            {
                g.DrawLine(dvPen,
                    r.X + margin, r.Bottom - margin + 10,
                    r.Right - margin, r.Bottom - margin + 10);
            }
        }

        /// <summary>
        /// Scales the logo, then shrinks it proportionally if it would be wider than 60% of the
        /// area. A 1000-pixel logo at 0.45 is 450 wide; on a 600-wide area the cap is 360, so the
        /// fit factor is 0.8. The logo bobs ±8 pixels vertically, and Matrix33 sets its opacity
        /// between 0.2 and 0.5.
        /// </summary>
        private void DrawLogoCentered(Graphics g, Rectangle r, float scale)
        {
            if (_logo == null) return;

            int lw = (int)(_logo.Width * scale);
            int lh = (int)(_logo.Height * scale);
            if (lw > r.Width * 0.6f)
            {
                float fit = (r.Width * 0.6f) / lw;
                lw = (int)(lw * fit);
                lh = (int)(lh * fit);
            }

            float driftY = (float)(8 * Math.Sin(_elapsed * 0.8));
            float glowAlphaF = (float)(0.35 + 0.15 * Math.Sin(_elapsed * 0.6));
            float lx = r.X + (r.Width - lw) / 2f;
            float ly = r.Y + (r.Height - lh) / 2f + driftY;

            var cm = new ColorMatrix();
            cm.Matrix33 = glowAlphaF;

            using (var ia = new ImageAttributes())
            {
                ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                g.DrawImage(_logo,
                    new Rectangle((int)lx, (int)ly, lw, lh),
                    0, 0, _logo.Width, _logo.Height, GraphicsUnit.Pixel, ia);
            }
        }

        /// <summary>
        /// Centres the hour and the am/pm suffix as one unit at the top margin, with the suffix
        /// raised near the bottom of the hour text. The date is centred just below, overlapping by
        /// 8 pixels, followed by a 200-pixel divider. The "tt" text depends on the current culture
        /// and can be empty.
        /// </summary>
        private void DrawTimePanel(Graphics g, Rectangle r, int margin)
        {
            DateTime now = DateTime.Now;
            string timeHour = now.ToString("h:mm");
            string amPm = now.ToString("tt").ToLower();
            string dateStr = now.ToString("dddd, MMMM d");

            using (var fontHuge = new Font("Segoe UI Light", 80, FontStyle.Regular))
            using (var fontSmall = new Font("Segoe UI", 20, FontStyle.Regular))
            using (var fontSub = new Font("Segoe UI", 15, FontStyle.Regular))
            using (var brushLight = new SolidBrush(TextBright))
            using (var brushDim = new SolidBrush(TextDim))
            using (var brushAccent = new SolidBrush(TextMedium))
            {
                var hourSize = g.MeasureString(timeHour, fontHuge);
                var amPmSize = g.MeasureString(amPm, fontSmall);
                float totalW = hourSize.Width + amPmSize.Width;
                float startX = r.X + r.Width / 2f;
                float cy = r.Y + margin;

                g.DrawString(timeHour, fontHuge, brushLight,
                    startX - totalW / 2f, cy);
                g.DrawString(amPm, fontSmall, brushDim,
                    startX - totalW / 2f + hourSize.Width + 2f,
                    cy + hourSize.Height - amPmSize.Height - 12f);

                var dateSize = g.MeasureString(dateStr, fontSub);
                g.DrawString(dateStr, fontSub, brushAccent,
                    startX - dateSize.Width / 2f, cy + hourSize.Height - 8f);

                float divY = cy + hourSize.Height + dateSize.Height - 2f;
                using (var divPen = new Pen(Divider, 1f))
                {
                    float divW = 200f;
                    g.DrawLine(divPen,
                        startX - divW / 2f, divY,
                        startX + divW / 2f, divY);
                }
            }
        }

        /// <summary>
        /// Anchored 280 pixels left of the right margin at the top, with lines stacked by fixed
        /// pixel steps rather than measured heights.
        /// </summary>
        private void DrawStatusPanel(Graphics g, Rectangle r, int margin, int pad)
        {
            float x = r.Right - margin - 280;
            float y = r.Y + margin;

            using (var fontLabel = new Font("Segoe UI", 9, FontStyle.Bold))
            using (var fontText = new Font("Segoe UI", 12, FontStyle.Regular))
            using (var fontSub = new Font("Segoe UI", 10, FontStyle.Regular))
            using (var brushAccent = new SolidBrush(_palette.AccentAlt))
            using (var brushText = new SolidBrush(TextMedium))
            using (var brushSub = new SolidBrush(TextDim))
            using (var brushStatus = new SolidBrush(Color.FromArgb(80, 220, 160)))
            {
                g.DrawString("STATUS", fontLabel, brushAccent, x, y);
                y += 28;

                g.FillEllipse(brushStatus, x, y + 4, 8, 8);
                g.DrawString("mitaren is running", fontText, brushText, x + 16, y);
                y += 26;

                g.DrawString("3 unread messages", fontSub, brushSub, x + 16, y);
                y += 22;
                g.DrawString("2 channel updates", fontSub, brushSub, x + 16, y);
                y += 22;

                string upStr = FormatUptime();
                using (var brushUp = new SolidBrush(TextFaint))
                    g.DrawString("up " + upStr, fontSub, brushUp, x + 16, y);
            }
        }

        /// <summary>
        /// Adds 147 minutes to elapsed whole minutes. After 600 seconds, totalMinutes is 157,
        /// giving "2h 37m"; under 60 minutes only "Nm" is shown.
        /// </summary>
        private string FormatUptime()
        {
            int totalMinutes = 147 + (int)(_elapsed / 60.0);
            int hours = totalMinutes / 60;
            int minutes = totalMinutes % 60;
            return hours > 0 ? $"{hours}h {minutes}m" : $"{minutes}m";
        }

        /// <summary>
        /// Placed 160 pixels above the bottom margin, with a text column half the area wide. The
        /// start index moves every 12 seconds: at 70 seconds it is 5, so headlines 5, 0 and 1 are
        /// shown. The meta line depends on the row, not on the headline.
        /// </summary>
        private void DrawNewsPanel(Graphics g, Rectangle r, int margin, int pad)
        {
            float x = r.X + margin;
            float y = r.Bottom - margin - 160;
            float colW = r.Width * 0.5f;

            using (var fontLabel = new Font("Segoe UI", 9, FontStyle.Bold))
            using (var fontHeadline = new Font("Segoe UI", 13, FontStyle.Regular))
            using (var fontMeta = new Font("Segoe UI", 9, FontStyle.Regular))
            using (var brushAccent = new SolidBrush(_palette.Accent))
            using (var brushWhite = new SolidBrush(TextMedium))
            using (var brushGray = new SolidBrush(TextFaint))
            using (var brushDot = new SolidBrush(Color.FromArgb(40, _palette.Accent)))
            {
                g.DrawString("HEADLINES", fontLabel, brushAccent, x, y);
                y += 26;

                int startIdx = (int)(_elapsed / 12.0) % Headlines.Length;
                for (int i = 0; i < 3; i++)
                {
                    int hIdx = (startIdx + i) % Headlines.Length;
                    g.FillEllipse(brushDot, x, y + 6, 6, 6);
                    var textRect = new RectangleF(x + 14, y, colW - 14, 24);
                    g.DrawString(Headlines[hIdx], fontHeadline, brushWhite, textRect, new StringFormat
                    {
                        Trimming = StringTrimming.EllipsisCharacter,
                        FormatFlags = StringFormatFlags.NoWrap
                    });
                    y += 22;
                    string meta = i == 0 ? "Reuters  -  12m ago" :
                                  i == 1 ? "AP News  -  34m ago" : "BBC  -  1h ago";
                    g.DrawString(meta, fontMeta, brushGray, x + 14, y);
                    y += 24;
                }
            }
        }

        /// <summary>
        /// Anchored 220 pixels left of the right margin near the bottom; the condition and high/low
        /// text are placed to the right of the measured temperature width.
        /// </summary>
        private void DrawWeatherPanel(Graphics g, Rectangle r, int margin, int pad)
        {
            float x = r.Right - margin - 220;
            float y = r.Bottom - margin - 140;

            using (var fontLabel = new Font("Segoe UI", 9, FontStyle.Bold))
            using (var fontTemp = new Font("Segoe UI Light", 48, FontStyle.Regular))
            using (var fontCond = new Font("Segoe UI", 13, FontStyle.Regular))
            using (var fontDetail = new Font("Segoe UI", 10, FontStyle.Regular))
            using (var brushAccent = new SolidBrush(_palette.Accent))
            using (var brushWhite = new SolidBrush(TextBright))
            using (var brushText = new SolidBrush(TextMedium))
            using (var brushDim = new SolidBrush(TextDim))
            {
                g.DrawString("WEATHER", fontLabel, brushAccent, x, y);
                y += 26;

                g.DrawString("64°", fontTemp, brushWhite, x, y);
                var tempSize = g.MeasureString("64°", fontTemp);
                g.DrawString("Partly Cloudy", fontCond, brushText,
                    x + tempSize.Width + 6, y + 14);
                g.DrawString("H: 68°   L: 52°", fontDetail, brushDim,
                    x + tempSize.Width + 6, y + 38);
                y += tempSize.Height + 4;
                g.DrawString("Sunset 7:42 PM", fontDetail, brushDim, x, y);
            }
        }

        /// <summary>
        /// Skips a missing payload, an index past the current lists, or a list without items;
        /// otherwise draws at the left margin, 32% down the area, 40% of its width.
        /// </summary>
        private void DrawSingleDataListOnScreen(Graphics g, Rectangle r, int margin, int listIndex)
        {
            if (_dataPayload?.Lists == null || listIndex >= _dataPayload.Lists.Count) return;
            var list = _dataPayload.Lists[listIndex];
            if (list?.Items == null) return;

            float x = r.X + margin;
            float y = r.Y + r.Height * 0.32f;
            float maxW = r.Width * 0.4f;

            DrawSingleDataList(g, list, x, y, maxW);
        }

        /// <summary>
        /// Returns the vertical space used. The header is the label, else the upper-cased id, else
        /// "DATA", with the total appended when positive. At most five items are drawn: a title row
        /// of 18 pixels, 16 more for a non-empty subtitle and a 4-pixel gap. Two items, one with a
        /// subtitle, take 24 + 38 + 22 = 84 pixels.
        /// </summary>
        private float DrawSingleDataList(Graphics g, SsDataList list, float x, float y, float maxW)
        {
            float startY = y;

            using (var fontLabel = new Font("Segoe UI", 9, FontStyle.Bold))
            using (var fontItem = new Font("Segoe UI", 11, FontStyle.Regular))
            using (var fontSub = new Font("Segoe UI", 9, FontStyle.Regular))
            using (var brushAccent = new SolidBrush(_palette.AccentAlt))
            using (var brushWhite = new SolidBrush(TextMedium))
            using (var brushGray = new SolidBrush(TextDim))
            using (var brushDot = new SolidBrush(Color.FromArgb(40, _palette.AccentAlt)))
            using (var brushFaint = new SolidBrush(TextFaint))
            {
                string header = list.Label ?? list.Id?.ToUpperInvariant() ?? "DATA";
                if (list.TotalCount > 0)
                    header += $"  ({list.TotalCount})";
                g.DrawString(header, fontLabel, brushAccent, x, y);
                y += 24;

                var items = list.Items.Take(5).ToList();
                if (items.Count == 0)
                {
                    g.DrawString("no items", fontSub, brushGray, x + 14, y);
                    y += 20;
                }
                else
                {
                    var sf = new StringFormat
                    {
                        Trimming = StringTrimming.EllipsisCharacter,
                        FormatFlags = StringFormatFlags.NoWrap
                    };
                    foreach (var item in items)
                    {
                        g.FillEllipse(brushDot, x, y + 5, 5, 5);
                        var titleRect = new RectangleF(x + 14, y, maxW - 14, 20);
                        g.DrawString(item.Title ?? "", fontItem, brushWhite, titleRect, sf);
                        y += 18;
                        if (!string.IsNullOrEmpty(item.Subtitle))
                        {
                            var subRect = new RectangleF(x + 14, y, maxW - 14, 16);
                            g.DrawString(item.Subtitle, fontSub, brushGray, subRect, sf);
                            y += 16;
                        }
                        y += 4;
                    }
                }
            }
            return y - startY;
        }

        /// <summary>
        /// The first move after the form appears only records the start point, so that initial
        /// event does not end the screensaver. Later moves exit once the pointer is more than 5
        /// pixels from it on either axis.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_isPreview) return;
            if (!_mouseTracking)
            {
                _mouseStart = e.Location;
                _mouseTracking = true;
                return;
            }
            int dx = Math.Abs(e.X - _mouseStart.X);
            int dy = Math.Abs(e.Y - _mouseStart.Y);
            if (dx > 5 || dy > 5)
                Application.Exit();
        }

        /// <summary>
        /// Stops both timers before disposing them so no tick runs against released resources, then
        /// frees the logo and removes the browser control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer?.Stop();
                _timer?.Dispose();
                _dataRefreshTimer?.Stop();
                _dataRefreshTimer?.Dispose();
                _logo?.Dispose();
                CleanupWebView();
            }
            base.Dispose(disposing);
        }
    }
}
