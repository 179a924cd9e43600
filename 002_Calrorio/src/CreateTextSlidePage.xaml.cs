/*
 * Builds and edits one text or HTML slide for a playlist, with a background, an optional
 * interactive poll script, a live preview and a PNG thumbnail. Control changes feed UpdatePreview
 * or RefreshInteractionPreview, which redraw the preview from the current control values; the HTML
 * tab instead renders through a WebView2 with a 400 ms debounce. LoadFromInfo fills the controls
 * from a saved JSON description and holds _updatingPreview true meanwhile, so the constructors
 * call UpdatePreview afterwards to redraw once. AddSlide_Click reads the same controls back into
 * JSON, renders a thumbnail from the preview state, and hands both to the compose page either as a
 * new slide or as an update of _editingItem.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelmeTo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using File = System.IO.File;

namespace Calrorio
{
    public partial class CreateTextSlidePage : Page
    {
        /// <summary>
        /// Host page that receives the finished slide through AddTextSlideToPlaylist or
        /// UpdateTextSlideInPlaylist, and whose sliding frame window Cancel_Click closes.
        /// </summary>
        private ComposePackagePage _composePage;
        private string _packageDirectory;
        /// <summary>
        /// Full path of the image the preview and the saved copy are built from; set by
        /// PickImage_Click or by a still-existing sourcePath on load, and null when neither
        /// applies.
        /// </summary>
        private string _selectedImagePath;
        /// <summary>
        /// File name kept from the loaded item when its sourcePath copy no longer exists, so that
        /// saving again still writes that fileName even though no image can be previewed.
        /// </summary>
        private string _storedImageFileName;
        /// <summary>
        /// Re-entrancy and load guard: while true, UpdatePreview and RefreshInteractionPreview
        /// return at once, so the cascade of change events from LoadFromInfo or from UpdatePreview
        /// itself does not redraw part-way.
        /// </summary>
        private bool _updatingPreview;
        /// <summary>
        /// Also decides in AddSlide_Click whether the result replaces this item in the playlist or
        /// is appended as a new slide.
        /// </summary>
        private SSPlayListItem _editingItem;   // non-null => editing an existing text slide
        /// <summary>
        /// True while the second content tab is selected; it switches the save format to
        /// "htmlslide" and hides the text and interaction preview.
        /// </summary>
        private bool _isHtmlMode;
        /// <summary>
        /// Set once EnsureCoreWebView2Async has completed, so initialisation runs only once and
        /// UpdateHtmlPreview knows CoreWebView2 can be used.
        /// </summary>
        private bool _webViewInitialized;
        /// <summary>
        /// Created lazily by the first HTML edit and reused for the debounce in
        /// HtmlContent_TextChanged.
        /// </summary>
        private DispatcherTimer _htmlPreviewTimer;
        /// <summary>
        /// Poll id carried over from a loaded item or generated on first save, so repeated saves
        /// from this page keep the same id.
        /// </summary>
        private string _currentPollId;

        /// <summary>
        /// New-slide constructor: the controls keep their XAML defaults and the preview is drawn
        /// once from them.
        /// </summary>
        public CreateTextSlidePage(ComposePackagePage composePage, string packageDirectory)
        {
            InitializeComponent();
            _composePage = composePage;
            _packageDirectory = packageDirectory;
            UpdatePreview();
        }

        public CreateTextSlidePage(ComposePackagePage composePage, string packageDirectory, SSPlayListItem existingItem)
        {
            InitializeComponent();
            _composePage = composePage;
            _packageDirectory = packageDirectory;
            _editingItem = existingItem;

            // Must run before UpdatePreview: LoadFromInfo suppresses redraws while it sets
            // controls, so the redraw that follows is the first to show the loaded values.
            LoadFromInfo(existingItem.Info);
            btnAddSlide.Content = "Update Text Slide";
            UpdatePreview();
        }

        private void LoadFromInfo(string infoJson)
        {
            // Null or empty info leaves every control at its default.
            if (string.IsNullOrEmpty(infoJson)) return;
            try
            {
                // Suppresses redraws for each control set below; the finally block clears the flag
                // even when parsing fails.
                _updatingPreview = true;
                var info = JObject.Parse(infoJson);

                // HTML slides store only htmlContent, so the text, colour, size and alignment
                // controls keep their defaults in that case.
                if (info["type"]?.ToString() == "htmlslide")
                {
                    txtHtmlContent.Text = info["htmlContent"]?.ToString() ?? "";
                    // Selecting the second tab is what puts the page into HTML mode; _isHtmlMode
                    // itself is only set by ContentTab_SelectionChanged.
                    ContentTabs.SelectedIndex = 1;
                }
                else
                {
                txtSlideText.Text = info["text"]?.ToString() ?? "";
                txtTextColor.Text = info["textColor"]?.ToString() ?? "#ffffff";
                // Value<int> throws if fontSize is not numeric; the catch then logs it and every
                // later field keeps its default.
                sliderFontSize.Value = info["fontSize"]?.Value<int>() ?? 36;

                // Exactly one radio button ends up checked for "left", "right" or "center"; any
                // other stored value clears all three, and GetTextAlign then falls back to
                // "center".
                var align = info["textAlign"]?.ToString() ?? "center";
                rbAlignLeft.IsChecked = align == "left";
                rbAlignRight.IsChecked = align == "right";
                rbAlignCenter.IsChecked = align == "center";
                }

                var bg = info["background"] as JObject;
                if (bg != null)
                {
                    // A missing or unknown mode is treated as a plain colour background by the
                    // default branch.
                    string mode = bg["mode"]?.ToString() ?? "color";
                    switch (mode)
                    {
                        case "gradient":
                            rbGradient.IsChecked = true;
                            var grad = bg["gradient"] as JObject;
                            if (grad != null)
                            {
                                txtGradStart.Text = grad["startColor"]?.ToString() ?? "#667eea";
                                txtGradEnd.Text = grad["endColor"]?.ToString() ?? "#764ba2";
                                // The angle is stored in CSS degrees, for example 135 for a
                                // top-left to bottom-right diagonal.
                                sliderAngle.Value = grad["angle"]?.Value<int>() ?? 135;
                            }
                            break;
                        case "image":
                            rbImage.IsChecked = true;
                            var img = bg["image"] as JObject;
                            if (img != null)
                            {
                                // Prefer the source path recorded with the item;
                                // otherwise only show the stored file name.
                                string srcPath = img["sourcePath"]?.ToString();
                                // The recorded path is a copy in the temp folder made when saving.
                                // If it has been deleted, _selectedImagePath stays null, and
                                // saving again keeps only the stored fileName.
                                if (!string.IsNullOrEmpty(srcPath) && File.Exists(srcPath))
                                {
                                    _selectedImagePath = srcPath;
                                    txtImagePath.Text = Path.GetFileName(srcPath);
                                }
                                else
                                {
                                    // _storedImageFileName is only set here, so it lets
                                    // AddSlide_Click write back the old fileName when no image
                                    // file is available.
                                    string fileName = img["fileName"]?.ToString();
                                    _storedImageFileName = fileName;
                                    txtImagePath.Text = fileName ?? "Image not found";
                                }
                                // Stored display values are lowercase, such as "cover" or "tile",
                                // and are matched against each combo item's lowercased text; with
                                // no match the current selection stays.
                                string display = img["display"]?.ToString() ?? "cover";
                                for (int i = 0; i < cmbImageDisplay.Items.Count; i++)
                                {
                                    if ((cmbImageDisplay.Items[i] as ComboBoxItem)?.Content?.ToString()?.ToLower() == display)
                                    { cmbImageDisplay.SelectedIndex = i; break; }
                                }
                                // Tint is an opacity between 0 and 1 for the dark overlay drawn
                                // over image backgrounds.
                                sliderTint.Value = img["tint"]?.Value<double>() ?? 0.3;
                            }
                            break;
                        default:
                            rbColor.IsChecked = true;
                            txtBgColor.Text = bg["color"]?.ToString() ?? "#1a1a2e";
                            break;
                    }
                }

                // Brings the three background panels in line with whichever radio button is
                // checked, including the XAML default when no background object was stored.
                ColorPanel.Visibility = rbColor.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                GradientPanel.Visibility = rbGradient.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                ImagePanel.Visibility = rbImage.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

                // Without a script object the script controls keep their defaults, and
                // _currentPollId stays null so the first save creates a new id.
                var script = info["script"] as JObject;
                if (script != null)
                {
                    // The id is kept as loaded so saving the edited slide keeps the same poll.
                    _currentPollId = script["pollId"]?.ToString();
                    chkShowResults.IsChecked = script["showResults"]?.Value<bool>() ?? false;
                    // lockVote and autoAdvance default to true when absent; the other flags
                    // default to false.
                    chkLockVote.IsChecked = script["lockVote"]?.Value<bool>() ?? true;
                    chkAllowAnonymous.IsChecked = script["allowAnonymous"]?.Value<bool>() ?? false;
                    chkShowPublicResults.IsChecked = script["showPublicResults"]?.Value<bool>() ?? false;
                    chkShowPublicParticipants.IsChecked = script["showPublicParticipants"]?.Value<bool>() ?? false;
                    string type = script["type"]?.ToString() ?? "none";
                    switch (type)
                    {
                        case "yesno":
                            rbScriptYesNo.IsChecked = true;
                            txtYesLabel.Text = script["yesLabel"]?.ToString() ?? "Yes";
                            txtNoLabel.Text = script["noLabel"]?.ToString() ?? "No";
                            break;
                        case "choice":
                            rbScriptChoice.IsChecked = true;
                            // Options are stored as a JSON array and shown one per line; for
                            // example ["Red","Blue"] becomes "Red\nBlue".
                            var opts = script["options"] as JArray;
                            if (opts != null)
                            {
                                var sb = new StringBuilder();
                                foreach (var o in opts)
                                {
                                    if (sb.Length > 0) sb.Append("\n");
                                    sb.Append(o.ToString());
                                }
                                txtChoiceOptions.Text = sb.ToString();
                            }
                            break;
                        case "rating":
                            rbScriptRating.IsChecked = true;
                            {
                                // ratingMax is compared as text with each combo item, so a stored
                                // 5 selects the item whose content is "5"; with no match the
                                // selection is unchanged.
                                string data = script["ratingMax"]?.ToString();
                                for (int i = 0; i < cmbRatingMax.Items.Count; i++)
                                    if ((cmbRatingMax.Items[i] as ComboBoxItem)?.Content?.ToString() == data)
                                    { cmbRatingMax.SelectedIndex = i; break; }
                            }
                            break;
                        case "textinput":
                            rbScriptTextInput.IsChecked = true;
                            txtInputPlaceholder.Text = script["placeholder"]?.ToString() ?? "";
                            chkMultiline.IsChecked = script["multiline"]?.Value<bool>() ?? false;
                            break;
                        case "timer":
                            rbScriptTimer.IsChecked = true;
                            // Stored as a number but shown as text; TryParse in GetTimerSeconds
                            // and BuildScriptInfo converts it back.
                            txtTimerSeconds.Text = script["timerSeconds"]?.ToString() ?? "30";
                            chkAutoAdvance.IsChecked = script["autoAdvance"]?.Value<bool>() ?? true;
                            break;
                        default:
                            rbScriptNone.IsChecked = true;
                            break;
                    }
                    // Called directly so the per-type panels match the checked radio button; its
                    // RefreshInteractionPreview returns early here because _updatingPreview is
                    // still true.
                    ScriptType_Changed(null, null);
                }
            }
            catch (Exception ex)
            {
                // Fields set before the failure keep their loaded values and the rest keep
                // defaults; the page still opens.
                App.LogEvent("[CreateTextSlidePage] LoadFromInfo error: " + ex.Message);
            }
            finally
            {
                _updatingPreview = false;
            }
        }

        private void BackgroundMode_Changed(object sender, RoutedEventArgs e)
        {
            // Radio button events can fire during InitializeComponent, before the panels exist, so
            // this handler does nothing until they do.
            if (ColorPanel == null) return;
            ColorPanel.Visibility = rbColor.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            GradientPanel.Visibility = rbGradient.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            ImagePanel.Visibility = rbImage.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            UpdatePreview();
        }

        /// <summary>
        /// Setting txtBgColor raises BgColor_TextChanged, which redraws the preview, so no explicit
        /// redraw is needed here.
        /// </summary>
        private void ColorSwatch_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn?.Tag == null) return;
            txtBgColor.Text = btn.Tag.ToString();
        }

        private void BgColor_TextChanged(object sender, TextChangedEventArgs e) { UpdatePreview(); }

        private void GradientSwatch_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn?.Tag == null) return;
            // A gradient swatch's Tag holds "start|end"; any other number of parts leaves both
            // colour boxes unchanged.
            string[] parts = btn.Tag.ToString().Split('|');
            if (parts.Length == 2)
            {
                txtGradStart.Text = parts[0];
                txtGradEnd.Text = parts[1];
            }
        }

        private void Gradient_TextChanged(object sender, TextChangedEventArgs e) { UpdatePreview(); }

        private void Angle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // txtAngle can still be null when the slider's initial value raises this event during
            // InitializeComponent.
            if (txtAngle != null) txtAngle.Text = ((int)sliderAngle.Value) + "°";
            UpdatePreview();
        }

        private void PickImage_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All Files|*.*",
                Title = "Select Background Image"
            };

            if (dlg.ShowDialog() == true)
            {
                // Choosing a new file replaces any loaded image; _storedImageFileName is left as
                // is but is only used when this path is missing.
                _selectedImagePath = dlg.FileName;
                txtImagePath.Text = Path.GetFileName(_selectedImagePath);
                UpdatePreview();
            }
        }

        private void ImageDisplay_Changed(object sender, SelectionChangedEventArgs e) { UpdatePreview(); }
        private void Tint_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) { UpdatePreview(); }
        private void SlideText_TextChanged(object sender, TextChangedEventArgs e) { UpdatePreview(); }
        private void TextColor_TextChanged(object sender, TextChangedEventArgs e) { UpdatePreview(); }

        private void FontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Null during InitializeComponent, when the slider's initial value raises this event.
            if (txtFontSize != null) txtFontSize.Text = ((int)sliderFontSize.Value).ToString();
            UpdatePreview();
        }

        private void TextAlign_Changed(object sender, RoutedEventArgs e) { UpdatePreview(); }

        private void ContentTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events can arrive during InitializeComponent before these elements exist.
            if (ContentTabs == null || PreviewText == null || PreviewWebView == null) return;
            // SelectionChanged is a routed event that bubbles, so changes in combo boxes inside
            // the tabs also reach this handler; only the tab control's own changes are handled.
            if (e.Source != ContentTabs) return;
            // Selecting the third tab leaves _isHtmlMode and the preview layout as they were.
            if (ContentTabs.SelectedIndex == 2) return;
            // Index 1 is the HTML tab; any other handled index returns to the text preview.
            _isHtmlMode = ContentTabs.SelectedIndex == 1;
            if (_isHtmlMode)
            {
                PreviewContentStack.Visibility = Visibility.Collapsed;
                PreviewOptionsBar.Visibility = Visibility.Collapsed;
                PreviewTintOverlay.Visibility = Visibility.Collapsed;
                PreviewWebView.Visibility = Visibility.Visible;
                InitWebViewAndPreview();
            }
            else
            {
                PreviewWebView.Visibility = Visibility.Collapsed;
                PreviewContentStack.Visibility = Visibility.Visible;
                UpdatePreview();
            }
        }

        /// <summary>
        /// async void, so failures cannot reach the caller; they are caught and logged instead.
        /// </summary>
        private async void InitWebViewAndPreview()
        {
            try
            {
                if (!_webViewInitialized)
                {
                    // Passing nulls uses the default WebView2 environment and options; the flag is
                    // set only after this succeeds, so a failed attempt is retried on the next
                    // switch to HTML.
                    await PreviewWebView.EnsureCoreWebView2Async(null, null);
                    _webViewInitialized = true;
                }
                UpdateHtmlPreview();
            }
            catch (Exception ex)
            {
                App.LogEvent("[CreateTextSlidePage] WebView2 init error: " + ex.Message);
            }
        }

        /// <summary>
        /// Keystrokes outside HTML mode are ignored; switching to HTML mode renders the current
        /// text through InitWebViewAndPreview anyway.
        /// </summary>
        private void HtmlContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isHtmlMode) return;
            if (_htmlPreviewTimer == null)
            {
                _htmlPreviewTimer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromMilliseconds(400)
                };
                // The tick stops the timer first so each pause in typing produces exactly one
                // render.
                _htmlPreviewTimer.Tick += (s, _) =>
                {
                    _htmlPreviewTimer.Stop();
                    UpdateHtmlPreview();
                };
            }
            // Stop then Start restarts the 400 ms countdown, so the preview only renders after
            // typing pauses for that long.
            _htmlPreviewTimer.Stop();
            _htmlPreviewTimer.Start();
        }

        /// <summary>
        /// Does nothing until WebView2 is ready; InitWebViewAndPreview calls it again once
        /// initialisation finishes.
        /// </summary>
        private void UpdateHtmlPreview()
        {
            if (!_webViewInitialized || PreviewWebView?.CoreWebView2 == null) return;
            try
            {
                string html = txtHtmlContent?.Text ?? "";
                string bgCss = GetBackgroundCss();
                // Wraps the user's HTML in a full document with a margin and padding reset, and
                // applies the chosen background to html and body so it fills the view.
                string full = "<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\">\r\n" +
                    "<style>\r\n*{margin:0;padding:0;box-sizing:border-box}\r\nhtml,body{width:100%;height:100%;overflow:auto;" + bgCss + "}\r\n</style></head>\r\n" +
                    "<body>" + html + "</body></html>";
                PreviewWebView.CoreWebView2.NavigateToString(full);
            }
            catch (Exception ex)
            {
                App.LogEvent("[CreateTextSlidePage] UpdateHtmlPreview error: " + ex.Message);
            }
        }

        /// <summary>
        /// Produces one CSS declaration for the HTML preview from the same controls UpdatePreview
        /// uses, so both previews show the same background.
        /// </summary>
        private string GetBackgroundCss()
        {
            if (rbGradient?.IsChecked == true)
            {
                string start = txtGradStart?.Text ?? "#667eea";
                string end = txtGradEnd?.Text ?? "#764ba2";
                // Used unchanged as the CSS angle; UpdatePreview converts the same value for WPF.
                int angle = (int)(sliderAngle?.Value ?? 135);
                return $"background:linear-gradient({angle}deg,{start},{end})";
            }
            else if (rbImage?.IsChecked == true && !string.IsNullOrEmpty(_selectedImagePath) && File.Exists(_selectedImagePath))
            {
                string mode = GetImageDisplayMode();
                // Maps display modes to background-size: tile and center keep the natural size,
                // stretch fills both axes, and anything else, including cover, uses "cover".
                string size = mode == "tile" ? "auto" : mode == "stretch" ? "100% 100%" : mode == "center" ? "auto" : "cover";
                string repeat = mode == "tile" ? "repeat" : "no-repeat";
                string uri = new Uri(_selectedImagePath).AbsoluteUri;
                double tint = sliderTint?.Value ?? 0;
                string css = $"background:url('{uri}') {repeat} center/{size}";
                // No tint layer is drawn in the HTML preview; a positive tint only adds
                // position:relative to the declaration.
                if (tint > 0)
                    css += ";position:relative";
                return css;
            }
            else
            {
                // Colour mode and an image mode without a usable file both end here, using the
                // colour box text as is.
                return "background-color:" + (txtBgColor?.Text ?? "#1a1a2e");
            }
        }

        private void UpdatePreview()
        {
            // The null checks cover calls made during InitializeComponent, before the preview
            // elements are created.
            if (_updatingPreview || PreviewPanel == null || PreviewText == null) return;
            _updatingPreview = true;
            try
            {
                if (rbColor?.IsChecked == true)
                {
                    var brush = TryParseBrush(txtBgColor?.Text);
                    // Text that is not a valid colour shows a dark slate blue placeholder instead
                    // of leaving the previous brush.
                    PreviewPanel.Background = brush ?? Brushes.DarkSlateBlue;
                }
                else if (rbGradient?.IsChecked == true)
                {
                    var start = TryParseColor(txtGradStart?.Text);
                    var end = TryParseColor(txtGradEnd?.Text);
                    // If either gradient colour fails to parse, the previous background is left in
                    // place rather than replaced.
                    if (start.HasValue && end.HasValue)
                    {
                        double angle = sliderAngle?.Value ?? 135;
                        // WPF measures gradient angles clockwise from pointing right, while CSS
                        // measures from pointing up; subtracting 90 makes both previews match, so
                        // CSS 135 becomes 45 here.
                        var gradBrush = new LinearGradientBrush(start.Value, end.Value, angle - 90);
                        PreviewPanel.Background = gradBrush;
                    }
                }
                else if (rbImage?.IsChecked == true && !string.IsNullOrEmpty(_selectedImagePath) && File.Exists(_selectedImagePath))
                {
                    // Image mode without an existing file leaves the previous background in place.
                    var imgBrush = new ImageBrush(new BitmapImage(new Uri(_selectedImagePath)));
                    string display = GetImageDisplayMode();
                    switch (display)
                    {
                        case "tile":
                            imgBrush.TileMode = TileMode.Tile;
                            // Tile mode repeats the image in fixed 100 by 100 unit cells rather
                            // than at its natural size.
                            imgBrush.Viewport = new Rect(0, 0, 100, 100);
                            imgBrush.ViewportUnits = BrushMappingMode.Absolute;
                            imgBrush.Stretch = Stretch.None;
                            break;
                        case "stretch":
                            imgBrush.Stretch = Stretch.Fill;
                            break;
                        case "center":
                            imgBrush.Stretch = Stretch.None;
                            imgBrush.AlignmentX = AlignmentX.Center;
                            imgBrush.AlignmentY = AlignmentY.Center;
                            break;
                        default:
                            // Any unrecognised display value is drawn like cover, matching
                            // GetBackgroundCss.
                            imgBrush.Stretch = Stretch.UniformToFill;
                            break;
                    }
                    PreviewPanel.Background = imgBrush;
                }

                if (PreviewTintOverlay != null)
                {
                    if (rbImage?.IsChecked == true)
                    {
                        double tint = sliderTint?.Value ?? 0;
                        PreviewTintOverlay.Opacity = tint;
                        // A tint of zero collapses the overlay so it costs nothing to draw;
                        // outside image mode it is hidden whatever the slider says.
                        PreviewTintOverlay.Visibility = tint > 0 ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        PreviewTintOverlay.Visibility = Visibility.Collapsed;
                    }
                }

                PreviewText.Text = txtSlideText?.Text ?? "";
                var textColor = TryParseColor(txtTextColor?.Text);
                // An invalid text colour keeps the previous foreground instead of resetting it.
                if (textColor.HasValue) PreviewText.Foreground = new SolidColorBrush(textColor.Value);
                if (sliderFontSize != null) PreviewText.FontSize = sliderFontSize.Value;

                if (rbAlignLeft?.IsChecked == true) PreviewText.TextAlignment = TextAlignment.Left;
                else if (rbAlignRight?.IsChecked == true) PreviewText.TextAlignment = TextAlignment.Right;
                else PreviewText.TextAlignment = TextAlignment.Center;
            }
            catch { }
            finally { _updatingPreview = false; }
            // Called after the finally block on purpose: RefreshInteractionPreview returns early
            // while _updatingPreview is true.
            RefreshInteractionPreview();
        }

        /// <summary>
        /// Validates the input, builds the slide JSON (content, background, script), renders a
        /// thumbnail from the current preview, then passes all three plus a short caption to the
        /// compose page.
        /// </summary>
        private void AddSlide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                JObject content;
                string text;
                if (_isHtmlMode)
                {
                    // HTML mode ignores the text controls and checks only that the HTML is not
                    // blank after trimming.
                    string html = txtHtmlContent?.Text?.Trim();
                    if (string.IsNullOrEmpty(html))
                    {
                        MessageWindow.ShowMessageWindow("Please enter some HTML content for the slide.");
                        return;
                    }
                    content = new JObject();
                    content["type"] = "htmlslide";
                    content["version"] = 1;
                    content["htmlContent"] = html;
                    // The caption is a plain-text summary: tags become spaces and runs of
                    // whitespace collapse, so "<h1>Hello</h1><p>World</p>" becomes "Hello World".
                    string t = System.Text.RegularExpressions.Regex.Replace(html, @"<[^>]+>", " ").Trim();
                    t = System.Text.RegularExpressions.Regex.Replace(t, @"\s+", " ");
                    // Captions longer than 60 characters are cut to 60 and get "..." appended.
                    text = t.Length > 60 ? t.Substring(0, 60) + "..." : t;
                    // HTML made only of tags leaves an empty summary, so a fixed caption is used.
                    if (string.IsNullOrWhiteSpace(text)) text = "HTML Slide";
                }
                else
                {
                    text = txtSlideText?.Text?.Trim();
                    if (string.IsNullOrEmpty(text))
                    {
                        MessageWindow.ShowMessageWindow("Please enter some text for the slide.");
                        return;
                    }

                    content = new JObject();
                    content["type"] = "textslide";
                    content["version"] = 1;
                    content["text"] = text;
                    content["textColor"] = txtTextColor?.Text ?? "#ffffff";
                    content["textAlign"] = GetTextAlign();
                    // The font size is saved as a whole number; a slider value of 36.7 is stored
                    // as 36.
                    content["fontSize"] = (int)(sliderFontSize?.Value ?? 36);
                }

                // The background block is written for both text and HTML slides and is read back
                // by LoadFromInfo.
                var bg = new JObject();
                if (rbColor?.IsChecked == true)
                {
                    bg["mode"] = "color";
                    bg["color"] = txtBgColor?.Text ?? "#1a1a2e";
                }
                else if (rbGradient?.IsChecked == true)
                {
                    bg["mode"] = "gradient";
                    var grad = new JObject();
                    grad["startColor"] = txtGradStart?.Text ?? "#667eea";
                    grad["endColor"] = txtGradEnd?.Text ?? "#764ba2";
                    grad["angle"] = (int)(sliderAngle?.Value ?? 135);
                    bg["gradient"] = grad;
                }
                else if (rbImage?.IsChecked == true)
                {
                    bg["mode"] = "image";
                    var img = new JObject();
                    img["display"] = GetImageDisplayMode();
                    // Tint is rounded to two decimals, so 0.3456 is stored as 0.35.
                    img["tint"] = Math.Round(sliderTint?.Value ?? 0.3, 2);

                    // The chosen image is copied into a folder under the user's temp path, and
                    // both the copy's name and its full path are saved so a later edit can show it
                    // again.
                    if (!string.IsNullOrEmpty(_selectedImagePath) && File.Exists(_selectedImagePath))
                    {
                        // The prefix plus the original file name means two images with the same
                        // name share one copy; Copy with overwrite replaces the earlier one.
                        string bgName = "textslide_bg_" + Path.GetFileName(_selectedImagePath);
                        string tempDir = Path.Combine(Path.GetTempPath(), "Mitaren");
                        if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
                        string destPath = Path.Combine(tempDir, bgName);
                        File.Copy(_selectedImagePath, destPath, true);
                        img["fileName"] = bgName;
                        img["sourcePath"] = destPath;
                    }
                    else if (!string.IsNullOrEmpty(_storedImageFileName))
                    {
                        img["fileName"] = _storedImageFileName;
                    }

                    bg["image"] = img;
                }

                content["background"] = bg;

                // BuildScriptInfo also fixes _currentPollId on the first save, so later saves from
                // this page reuse it.
                content["script"] = BuildScriptInfo();

                // Must run after the preview reflects the final state, because the thumbnail
                // copies the preview's brushes and text; a null path is passed on when rendering
                // fails.
                string thumbnailPath = GenerateThumbnail();

                if (_editingItem != null)
                {
                    _composePage.UpdateTextSlideInPlaylist(_editingItem, content.ToString(Formatting.None), thumbnailPath, text);
                }
                else
                {
                    _composePage.AddTextSlideToPlaylist(content.ToString(Formatting.None), thumbnailPath, text);
                }
            }
            catch (Exception ex)
            {
                App.LogEvent("[CreateTextSlidePage] AddSlide error: " + ex.Message);
                MessageWindow.ShowMessageWindow("Error adding text slide: " + ex.Message);
            }
        }

        /// <summary>
        /// Renders an off-screen 640 by 360 copy of the preview (background, tint, text or HTML
        /// marker, interaction widget and options bar) to a PNG in the temp folder and returns its
        /// path, or null on any failure.
        /// </summary>
        private string GenerateThumbnail()
        {
            try
            {
                string tempDir = Path.Combine(Path.GetTempPath(), "Mitaren");
                if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);

                // The preview's own brush object is reused, so the thumbnail background is exactly
                // what the preview shows, including a stale brush left by a failed parse.
                var grid = new Grid
                {
                    Background = PreviewPanel.Background
                };

                // The tint layer is only copied when the preview shows it, that is in image mode
                // with a tint above zero.
                if (PreviewTintOverlay != null && PreviewTintOverlay.Visibility == Visibility.Visible)
                {
                    var tintRect = new Border
                    {
                        Background = PreviewTintOverlay.Background,
                        Opacity = PreviewTintOverlay.Opacity,
                        IsHitTestVisible = false
                    };
                    grid.Children.Add(tintRect);
                }

                // The HTML itself is not rendered into the thumbnail; a fixed marker stands in for
                // it.
                if (_isHtmlMode)
                {
                    var htmlIcon = new TextBlock
                    {
                        Text = "❮ HTML ❯",
                        Foreground = System.Windows.Media.Brushes.White,
                        FontSize = 48,
                        FontWeight = System.Windows.FontWeights.Light,
                        TextAlignment = TextAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Opacity = 0.6
                    };
                    grid.Children.Add(htmlIcon);
                }
                else
                {
                    // Render the poll question *and* the interaction widgets so the playlist
                    // thumbnail reads as an interactive slide, not a plain text slide.
                    var content = new StackPanel
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Margin = new Thickness(28)
                    };
                    // Copies the preview text's content and formatting so the thumbnail matches
                    // what the user sees.
                    var textBlock = new TextBlock
                    {
                        Text = PreviewText.Text,
                        Foreground = PreviewText.Foreground,
                        FontSize = PreviewText.FontSize,
                        FontFamily = PreviewText.FontFamily,
                        FontWeight = PreviewText.FontWeight,
                        FontStyle = PreviewText.FontStyle,
                        TextWrapping = PreviewText.TextWrapping,
                        TextAlignment = PreviewText.TextAlignment,
                        HorizontalAlignment = PreviewText.HorizontalAlignment
                    };
                    content.Children.Add(textBlock);
                    // Built non-interactive at 1.05 scale, so it is slightly larger and has no
                    // click handlers.
                    var interaction = BuildInteractionElement(false, 1.05);
                    if (interaction != null)
                    {
                        interaction.Margin = new Thickness(0, 16, 0, 0);
                        content.Children.Add(interaction);
                    }
                    grid.Children.Add(content);
                }

                // Reflect the configured poll options on the thumbnail
                string optionsLine = BuildOptionsSummary();
                if (!string.IsNullOrEmpty(optionsLine))
                {
                    var optionsBar = new Border
                    {
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0)),
                        Padding = new Thickness(14, 7, 14, 7),
                        Child = new TextBlock
                        {
                            Text = optionsLine,
                            Foreground = new SolidColorBrush(Color.FromArgb(0xDD, 0xFF, 0xFF, 0xFF)),
                            FontSize = 13,
                            TextAlignment = TextAlignment.Center,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            TextWrapping = TextWrapping.Wrap
                        }
                    };
                    grid.Children.Add(optionsBar);
                }

                // An element that is never shown needs explicit Measure and Arrange before
                // rendering, otherwise it has no size and renders blank.
                grid.Measure(new Size(640, 360));
                grid.Arrange(new Rect(0, 0, 640, 360));
                grid.UpdateLayout();

                // 96 DPI makes one device-independent unit one pixel, so the PNG is exactly 640 by
                // 360.
                var rendered = new RenderTargetBitmap(640, 360, 96, 96, PixelFormats.Pbgra32);
                rendered.Render(grid);

                // Using the tick count in the name gives each save its own thumbnail file rather
                // than overwriting the previous one.
                string thumbName = "textslide_thumb_" + DateTime.Now.Ticks + ".png";
                string thumbPath = Path.Combine(tempDir, thumbName);

                using (var fs = new FileStream(thumbPath, FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rendered));
                    encoder.Save(fs);
                }

                return thumbPath;
            }
            catch (Exception ex)
            {
                App.LogEvent("[CreateTextSlidePage] GenerateThumbnail error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Maps the alignment radio buttons to the lowercase strings stored in the JSON, with
        /// "center" when neither left nor right is checked.
        /// </summary>
        private string GetTextAlign()
        {
            if (rbAlignLeft?.IsChecked == true) return "left";
            if (rbAlignRight?.IsChecked == true) return "right";
            return "center";
        }

        private string GetImageDisplayMode()
        {
            if (cmbImageDisplay == null) return "cover";
            // Lowercases the selected item's text, so an item reading "Stretch" yields "stretch";
            // no selection yields "cover".
            return (cmbImageDisplay.SelectedItem as ComboBoxItem)?.Content?.ToString()?.ToLower() ?? "cover";
        }

        private void Microphone_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TextColorSwatch_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn?.Tag == null) return;
            txtTextColor.Text = btn.Tag.ToString();
        }

        /// <summary>
        /// Closes the window hosting the compose page's frame, when there is one; nothing is saved.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (_composePage?.m_SlidingFrameWindow != null)
                _composePage.m_SlidingFrameWindow.Close();
        }

        // ==========================================================
        // Interactive script — live preview + serialization
        // ==========================================================

        private void ScriptType_Changed(object sender, RoutedEventArgs e)
        {
            if (ScriptYesNoPanel == null) return;   // called during InitializeComponent
            ScriptYesNoPanel.Visibility = rbScriptYesNo.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            ScriptChoicePanel.Visibility = rbScriptChoice.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            ScriptRatingPanel.Visibility = rbScriptRating.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            ScriptTextInputPanel.Visibility = rbScriptTextInput.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            ScriptTimerPanel.Visibility = rbScriptTimer.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            // Redraws the widget for the newly chosen script type.
            RefreshInteractionPreview();
        }

        private void Interaction_TextChanged(object sender, TextChangedEventArgs e) { RefreshInteractionPreview(); }
        private void Interaction_SelectionChanged(object sender, SelectionChangedEventArgs e) { RefreshInteractionPreview(); }
        private void Interaction_Changed(object sender, RoutedEventArgs e) { RefreshInteractionPreview(); }

        /// <summary>
        /// Rebuilds the interactive widget and the options bar under the preview text from the
        /// script controls; it also replaces any placeholder result view shown after a click, which
        /// is how the reset pill restores the widget.
        /// </summary>
        private void RefreshInteractionPreview()
        {
            // Returns while LoadFromInfo or UpdatePreview holds the guard; UpdatePreview calls it
            // again once the guard is released.
            if (_updatingPreview || PreviewInteraction == null) return;
            if (_isHtmlMode)
            {
                PreviewInteraction.Children.Clear();
                if (PreviewOptionsBar != null) PreviewOptionsBar.Visibility = Visibility.Collapsed;
                return;
            }
            // The old widget is removed before the new one is built so only one widget is shown.
            PreviewInteraction.Children.Clear();
            var widget = BuildInteractionElement(interactive: true, scale: 1.0);
            if (widget != null) PreviewInteraction.Children.Add(widget);

            string options = BuildOptionsSummary();
            if (PreviewOptionsBar != null && PreviewOptionsText != null)
            {
                if (string.IsNullOrEmpty(options))
                {
                    PreviewOptionsBar.Visibility = Visibility.Collapsed;
                }
                else
                {
                    PreviewOptionsText.Text = options;
                    PreviewOptionsBar.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order, so if more than one radio button were checked the first
        /// in this list wins.
        /// </summary>
        private string CurrentScriptType()
        {
            if (rbScriptYesNo?.IsChecked == true) return "yesno";
            if (rbScriptChoice?.IsChecked == true) return "choice";
            if (rbScriptRating?.IsChecked == true) return "rating";
            if (rbScriptTextInput?.IsChecked == true) return "textinput";
            if (rbScriptTimer?.IsChecked == true) return "timer";
            return "none";
        }

        /// <summary>
        /// Splitting on both CR and LF with empty entries removed handles Windows and Unix line
        /// endings, and trimming drops lines of only spaces.
        /// </summary>
        private List<string> GetChoiceOptions()
        {
            var result = new List<string>();
            var lines = (txtChoiceOptions?.Text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var l in lines)
            {
                var t = l.Trim();
                if (t.Length > 0) result.Add(t);
            }
            // The preview shows at most the first six options; BuildScriptInfo writes every
            // non-blank line.
            if (result.Count > 6) result = result.GetRange(0, 6);
            return result;
        }

        /// <summary>
        /// Reads the selected rating item as a number; no selection, non-numeric text or a value of
        /// zero or less gives 5.
        /// </summary>
        private int GetRatingMax()
        {
            int n;
            if (!int.TryParse((cmbRatingMax?.SelectedItem as ComboBoxItem)?.Content?.ToString(), out n) || n <= 0) n = 5;
            return n;
        }

        /// <summary>
        /// Non-numeric, zero or negative text gives 30 seconds.
        /// </summary>
        private int GetTimerSeconds()
        {
            int n;
            if (!int.TryParse(txtTimerSeconds?.Text, out n) || n <= 0) n = 30;
            return n;
        }

        /// <summary>
        /// Builds the interactive widget shown beneath the slide text in the preview.
        /// When <paramref name="interactive"/> is set, tapping a widget shows placeholder
        /// results; nothing is recorded. <paramref name="scale"/> lets the same widget
        /// render larger for the thumbnail.
        /// </summary>
        private FrameworkElement BuildInteractionElement(bool interactive, double scale)
        {
            // Returns null for "none" so the callers add nothing under the text.
            string type = CurrentScriptType();
            if (type == "none") return null;

            switch (type)
            {
                case "yesno":
                {
                    // Blank labels fall back to "Yes" and "No", the same defaults BuildScriptInfo
                    // writes.
                    string yes = string.IsNullOrWhiteSpace(txtYesLabel?.Text) ? "Yes" : txtYesLabel.Text.Trim();
                    string no = string.IsNullOrWhiteSpace(txtNoLabel?.Text) ? "No" : txtNoLabel.Text.Trim();
                    var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                    string[] labels = new[] { yes, no };
                    for (int i = 0; i < labels.Length; i++)
                        row.Children.Add(MakeOptionPill(labels[i], i, labels, interactive, scale, false));
                    return row;
                }
                case "choice":
                {
                    var options = GetChoiceOptions();
                    // An empty option list still shows one sample pill so the layout can be
                    // judged.
                    if (options.Count == 0) options.Add("Option A");
                    var col = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                    string[] labels = options.ToArray();
                    for (int i = 0; i < labels.Length; i++)
                        col.Children.Add(MakeOptionPill(labels[i], i, labels, interactive, scale, true));
                    return col;
                }
                case "rating":
                    // Starts with no stars filled; a click in the preview fills up to the clicked
                    // star.
                    return BuildStarRow(GetRatingMax(), 0, interactive, scale);

                case "textinput":
                {
                    var box = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                    string ph = string.IsNullOrWhiteSpace(txtInputPlaceholder?.Text) ? "Type your answer..." : txtInputPlaceholder.Text.Trim();
                    box.Children.Add(new Border
                    {
                        Background = new SolidColorBrush(Color.FromArgb(0x22, 0xFF, 0xFF, 0xFF)),
                        BorderBrush = new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF)),
                        BorderThickness = new Thickness(Math.Max(1, 1.2 * scale)),
                        CornerRadius = new CornerRadius(6 * scale),
                        Padding = new Thickness(12 * scale, 8 * scale, 12 * scale, 8 * scale),
                        MinWidth = 220 * scale,
                        Margin = new Thickness(0, 0, 0, 8 * scale),
                        Child = new TextBlock
                        {
                            Text = ph,
                            Foreground = new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF)),
                            FontSize = 14 * scale,
                            FontStyle = FontStyles.Italic
                        }
                    });
                    // Clicking Submit in the interactive preview only swaps in a placeholder
                    // confirmation.
                    var submit = MakePill("Submit", scale);
                    submit.HorizontalAlignment = HorizontalAlignment.Center;
                    if (interactive)
                    {
                        submit.Cursor = System.Windows.Input.Cursors.Hand;
                        submit.MouseLeftButtonUp += (s, e) => ShowInputThanks();
                    }
                    box.Children.Add(submit);
                    return box;
                }
                case "timer":
                {
                    int secs = GetTimerSeconds();
                    // Shown as minutes and zero-padded seconds, so 95 seconds reads "⏱ 1:35" and
                    // 30 reads "⏱ 0:30".
                    var pill = MakePill("⏱ " + (secs / 60) + ":" + (secs % 60).ToString("00"), scale);
                    pill.HorizontalAlignment = HorizontalAlignment.Center;
                    return pill;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws max stars with the first filled ones in gold and the rest faint; when interactive,
        /// clicking star i shows a placeholder result for rating i + 1.
        /// </summary>
        private FrameworkElement BuildStarRow(int max, int filled, bool interactive, double scale)
        {
            var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            for (int i = 0; i < max; i++)
            {
                bool full = i < filled;
                var star = new TextBlock
                {
                    Text = "★",
                    FontSize = 30 * scale,
                    Foreground = full ? new SolidColorBrush(Color.FromRgb(0xFF, 0xD5, 0x4F)) : new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF)),
                    Margin = new Thickness(3 * scale, 0, 3 * scale, 0)
                };
                if (interactive)
                {
                    // A copy of the loop variable is captured because a C# for loop shares one
                    // variable, so every handler would otherwise see the final value max.
                    int idx = i;
                    star.Cursor = System.Windows.Input.Cursors.Hand;
                    star.MouseLeftButtonUp += (s, e) => ShowRatingResult(idx + 1, max);
                }
                row.Children.Add(star);
            }
            return row;
        }

        /// <summary>
        /// Shared rounded button look; every size, padding and font scales with scale, while the
        /// border stays at least one unit thick.
        /// </summary>
        private Border MakePill(string text, double scale)
        {
            return new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x33, 0xFF, 0xFF, 0xFF)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF)),
                BorderThickness = new Thickness(Math.Max(1, 1.4 * scale)),
                CornerRadius = new CornerRadius(8 * scale),
                Padding = new Thickness(16 * scale, 9 * scale, 16 * scale, 9 * scale),
                Margin = new Thickness(5 * scale),
                Child = new TextBlock
                {
                    Text = text,
                    Foreground = System.Windows.Media.Brushes.White,
                    FontSize = 15 * scale,
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                }
            };
        }

        /// <summary>
        /// Wraps MakePill with optional stretching for vertical choice lists; the click handler
        /// captures the whole label array so the result view can list every option.
        /// </summary>
        private Border MakeOptionPill(string label, int index, string[] labels, bool interactive, double scale, bool stretch)
        {
            var pill = MakePill(label, scale);
            if (stretch)
            {
                pill.HorizontalAlignment = HorizontalAlignment.Stretch;
                pill.MinWidth = 180 * scale;
            }
            if (interactive)
            {
                pill.Cursor = System.Windows.Input.Cursors.Hand;
                pill.MouseLeftButtonUp += (s, e) => ShowPlaceholderResults(labels, index);
            }
            return pill;
        }

        /// <summary>
        /// Drawn at 85% of the given scale; clicking it calls RefreshInteractionPreview, which
        /// rebuilds the original widget.
        /// </summary>
        private Border MakeResetPill(double scale)
        {
            var pill = MakePill("↺ Test again", scale * 0.85);
            pill.HorizontalAlignment = HorizontalAlignment.Center;
            pill.Cursor = System.Windows.Input.Cursors.Hand;
            pill.MouseLeftButtonUp += (s, e) => RefreshInteractionPreview();
            return pill;
        }

        private TextBlock MakeNote(string text, double scale)
        {
            return new TextBlock
            {
                Text = text,
                Foreground = new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF)),
                FontSize = 11 * scale,
                FontStyle = FontStyles.Italic,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 8 * scale, 0, 0)
            };
        }

        /// <summary>
        /// Replaces the widget with placeholder percentage bars for the clicked option plus a reset
        /// pill; nothing is recorded.
        /// </summary>
        private void ShowPlaceholderResults(string[] labels, int selected)
        {
            if (PreviewInteraction == null) return;
            PreviewInteraction.Children.Clear();
            var col = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            col.Children.Add(BuildResultsElement(labels, selected, 1.0));
            col.Children.Add(MakeResetPill(1.0));
            PreviewInteraction.Children.Add(col);
        }

        private void ShowRatingResult(int chosen, int max)
        {
            if (PreviewInteraction == null) return;
            PreviewInteraction.Children.Clear();
            var col = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            col.Children.Add(BuildStarRow(max, chosen, false, 1.0));
            // The average and count are fixed placeholder text; only the chosen value and the
            // maximum come from the click.
            col.Children.Add(MakeNote("You rated " + chosen + "/" + max + "  ·  avg 4.2  ·  128 ratings  ·  placeholder", 1.0));
            col.Children.Add(MakeResetPill(1.0));
            PreviewInteraction.Children.Add(col);
        }

        /// <summary>
        /// Replaces the text input widget with a placeholder confirmation and a reset pill.
        /// </summary>
        private void ShowInputThanks()
        {
            if (PreviewInteraction == null) return;
            PreviewInteraction.Children.Clear();
            var col = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            col.Children.Add(MakeNote("✓ Response recorded  ·  placeholder", 1.0));
            col.Children.Add(MakeResetPill(1.0));
            PreviewInteraction.Children.Add(col);
        }

        /// <summary>
        /// Draws one row per option with its label, a percentage and a bar; the selected option's
        /// bar uses the accent colour.
        /// </summary>
        private FrameworkElement BuildResultsElement(string[] labels, int selected, double scale)
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch, MinWidth = 240 * scale };
            int[] percents = PlaceholderPercents(labels.Length, selected);
            var accent = new SolidColorBrush(Color.FromRgb(0x4F, 0xC3, 0xF7));
            var barBg = new SolidColorBrush(Color.FromArgb(0x22, 0xFF, 0xFF, 0xFF));
            var barFg = new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF));

            for (int i = 0; i < labels.Length; i++)
            {
                var rowGrid = new Grid { Margin = new Thickness(0, 0, 0, 3 * scale) };
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var label = new TextBlock { Text = labels[i], Foreground = System.Windows.Media.Brushes.White, FontSize = 13 * scale, TextTrimming = TextTrimming.CharacterEllipsis };
                var pct = new TextBlock { Text = percents[i] + "%", Foreground = System.Windows.Media.Brushes.White, FontSize = 13 * scale, FontWeight = System.Windows.FontWeights.SemiBold };
                Grid.SetColumn(pct, 1);
                rowGrid.Children.Add(label);
                rowGrid.Children.Add(pct);

                var barGrid = new Grid();
                // The bar is two star-sized columns weighted pct and 100 - pct, so 57% gives 57*
                // and 43*; the filled part has a minimum weight of 1 so a 0% option still shows a
                // sliver.
                barGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(percents[i], 1), GridUnitType.Star) });
                barGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(100 - percents[i], 0), GridUnitType.Star) });

                var filled = new Border
                {
                    Height = 9 * scale,
                    CornerRadius = new CornerRadius(5 * scale),
                    Background = i == selected ? accent : barFg
                };
                Grid.SetColumn(filled, 0);
                barGrid.Children.Add(filled);

                var track = new Border
                {
                    CornerRadius = new CornerRadius(5 * scale),
                    Background = barBg,
                    Child = barGrid
                };

                var fullRow = new StackPanel { Margin = new Thickness(0, 4 * scale, 0, 4 * scale) };
                fullRow.Children.Add(rowGrid);
                fullRow.Children.Add(track);
                panel.Children.Add(fullRow);
            }
            panel.Children.Add(MakeNote("📊 Placeholder results", scale));
            return panel;
        }

        /// <summary>
        /// Returns made-up but repeatable percentages that add up to 100, with the selected option
        /// clearly ahead.
        /// </summary>
        private int[] PlaceholderPercents(int n, int selected)
        {
            if (n <= 0) return new int[0];
            var raw = new int[n];
            int total = 0;
            // Base weights come from a fixed formula between 8 and 18: for three options they are
            // 11, 18 and 14, total 43.
            for (int i = 0; i < n; i++) { raw[i] = 8 + ((i * 7 + 3) % 11); total += raw[i]; }
            // The selected option gains 45% of the base total, truncated; with selected 1 that is
            // (int)19.35 = 19, giving 11, 37 and 14.
            if (selected >= 0 && selected < n) raw[selected] += (int)(total * 0.45);
            total = 0;
            for (int i = 0; i < n; i++) total += raw[i];
            if (total <= 0) total = 1;
            var pct = new int[n];
            int sum = 0;
            // Each weight is rounded separately, so the sum can differ from 100: 11, 37 and 14 out
            // of 62 round to 18, 60 and 23, which sum to 101.
            for (int i = 0; i < n; i++) { pct[i] = (int)Math.Round(raw[i] * 100.0 / total); sum += pct[i]; }
            int fix = selected >= 0 && selected < n ? selected : 0;
            // The rounding difference goes to the selected option, or to the first when none is
            // selected: 60 becomes 59 so the total is exactly 100.
            pct[fix] += 100 - sum;
            return pct;
        }

        /// <summary>
        /// Builds the caption shown under the preview and on the thumbnail, for example "Yes / No
        /// ·  Sign-in required  ·  Vote locked"; null when no script type is chosen.
        /// </summary>
        private string BuildOptionsSummary()
        {
            string type = CurrentScriptType();
            if (type == "none") return null;
            var parts = new List<string> { ScriptTypeLabel(type) };
            // One of the two access phrases is added whatever the checkbox says, while the other
            // flags appear only when checked.
            parts.Add(chkAllowAnonymous?.IsChecked == true ? "Anonymous OK" : "Sign-in required");
            if (chkLockVote?.IsChecked == true) parts.Add("Vote locked");
            if (chkShowResults?.IsChecked == true) parts.Add("Results after voting");
            if (chkShowPublicResults?.IsChecked == true) parts.Add("Public results");
            if (chkShowPublicParticipants?.IsChecked == true) parts.Add("Voters shown");
            if (type == "timer" && chkAutoAdvance?.IsChecked == true) parts.Add("Auto-advance");
            return string.Join("  ·  ", parts);
        }

        /// <summary>
        /// Display names for the type strings; an unknown type gives an empty label.
        /// </summary>
        private string ScriptTypeLabel(string type)
        {
            switch (type)
            {
                case "yesno": return "Yes / No";
                case "choice": return "Multiple choice";
                case "rating": return "Rating";
                case "textinput": return "Text input";
                case "timer": return "Timer";
            }
            return "";
        }

        /// <summary>
        /// The interactive-script object embedded in the slide's content. A poll id is
        /// created once and kept for later edits; only the settings of the chosen type are written.
        /// </summary>
        private JObject BuildScriptInfo()
        {
            string type = "none";
            if (rbScriptYesNo?.IsChecked == true) type = "yesno";
            else if (rbScriptChoice?.IsChecked == true) type = "choice";
            else if (rbScriptRating?.IsChecked == true) type = "rating";
            else if (rbScriptTextInput?.IsChecked == true) type = "textinput";
            else if (rbScriptTimer?.IsChecked == true) type = "timer";

            // Guid format "N" gives 32 hex digits without dashes.
            if (string.IsNullOrEmpty(_currentPollId)) _currentPollId = Guid.NewGuid().ToString("N");
            var script = new JObject
            {
                ["type"] = type,
                ["pollId"] = _currentPollId,
                ["showResults"] = chkShowResults?.IsChecked == true,
                ["lockVote"] = chkLockVote?.IsChecked == true,
                ["allowAnonymous"] = chkAllowAnonymous?.IsChecked == true,
                ["showPublicResults"] = chkShowPublicResults?.IsChecked == true,
                ["showPublicParticipants"] = chkShowPublicParticipants?.IsChecked == true
            };
            // The five flags are written for every type, "none" included; only the chosen type's
            // own settings are added after them.
            switch (type)
            {
                case "yesno":
                    script["yesLabel"] = string.IsNullOrWhiteSpace(txtYesLabel?.Text) ? "Yes" : txtYesLabel.Text.Trim();
                    script["noLabel"] = string.IsNullOrWhiteSpace(txtNoLabel?.Text) ? "No" : txtNoLabel.Text.Trim();
                    break;
                case "choice":
                {
                    var arr = new JArray();
                    // Unlike GetChoiceOptions, every non-blank line is saved, with no limit on how
                    // many.
                    foreach (var line in (txtChoiceOptions?.Text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var t = line.Trim();
                        if (t.Length > 0) arr.Add(t);
                    }
                    script["options"] = arr;
                    break;
                }
                case "rating":
                {
                    int max;
                    // Uses the same rules as GetRatingMax, so a missing or invalid choice is saved
                    // as 5.
                    if (!int.TryParse((cmbRatingMax?.SelectedItem as ComboBoxItem)?.Content?.ToString(), out max) || max <= 0) max = 5;
                    script["ratingMax"] = max;
                    break;
                }
                case "textinput":
                    script["placeholder"] = txtInputPlaceholder?.Text ?? "";
                    script["multiline"] = chkMultiline?.IsChecked == true;
                    break;
                case "timer":
                    int secs;
                    if (!int.TryParse(txtTimerSeconds?.Text, out secs) || secs <= 0) secs = 30;
                    script["timerSeconds"] = secs;
                    script["autoAdvance"] = chkAutoAdvance?.IsChecked == true;
                    break;
            }

            return script;
        }

        // Parses hex to brush (returns null on failure)
        private static SolidColorBrush TryParseBrush(string hex)
        {
            // Null input or text that is not a colour gives null, which UpdatePreview replaces
            // with its placeholder brush.
            var c = TryParseColor(hex);
            return c == null ? null : new SolidColorBrush(c.Value);
        }

        // Parses hex to color (returns null on failure)
        private static Color? TryParseColor(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return null;
            // ColorConverter accepts hex forms such as "#RGB", "#RRGGBB" and "#AARRGGBB" as well
            // as named colours; anything else throws and is turned into null.
            try { return (Color)ColorConverter.ConvertFromString(hex); }
            catch { return null; }
        }
    }
}
