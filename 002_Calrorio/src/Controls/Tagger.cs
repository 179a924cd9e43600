/*
 * A WPF user control that turns a one-line text box into a tall lined-notepad editor while it has
 * focus, and writes recognized speech from a shared Listener into it. Listener events are
 * marshalled onto the UI thread. Final results are shown in a preview panel and inserted into the
 * text box after a short delay, then added to TextElementsCollection. The preview then fades out.
 * Two fields tie these steps together: _pendingInsertGeneration lets a focus loss cancel a pending
 * insert, and _textPreviewHideTimer lets new partial results cancel a scheduled fade-out. Loaded
 * subscribes to the Listener and Unloaded unsubscribes; focus loss commits any in-flight speech
 * text and collapses the box. Buttons and the side editor go through RunCommand using string
 * command names.
 */
using SpeechLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Calrorio.Controls
{
    /// <summary>
    /// Interaction logic for Tagger.xaml
    /// </summary>
    public partial class Tagger : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Non-null only while a fade-out of the preview panel is scheduled; stopping it and
        /// setting it to null cancels that fade, and both the tick handler and the partial-result
        /// handler rely on the null check.
        /// </summary>
        private DispatcherTimer _textPreviewHideTimer;
        /// <summary>
        /// Incremented on every focus loss; a delayed speech insert captures the value when it is
        /// scheduled and runs only if it is unchanged, so text dictated just before leaving the box
        /// is not inserted afterwards.
        /// </summary>
        private int _pendingInsertGeneration;
        /// <summary>
        /// Pixel height of one ruled line, used both for the overlay tile and for the text box's
        /// line height so that typed lines sit on the drawn rules.
        /// </summary>
        private double _lineSpacing = 46;
        private Brush _originalBackground;
        public double unexpandedHeight = 66;
        /// <summary>
        /// Zero means no fixed expanded height, in which case ExpandedHeight falls back to the text
        /// box's current ActualHeight.
        /// </summary>
        public double expandedHeight = 0;
        /// <summary>
        /// Captured only on the first focus, together with _originalBackground, so that LostFocus
        /// can undo the notepad styling.
        /// </summary>
        private FontFamily _originalFontFamily;
        private Brush _legalPadCaretBrush;
        private string m_strDefaultTag;
        public double DefaultHeight;
        /// <summary>
        /// Collapsed height of the side editor; ShowEditor animates between this and
        /// ExpandedHeight.
        /// </summary>
        private double EditorHeight = 134;
        private string intermediateText;
        private string currentText;
        /// <summary>
        /// True while a speech fragment is being edited in TextElementEditor; it redirects new
        /// final speech results into the editor instead of the text box, and any assignment to
        /// CurrentText resets it.
        /// </summary>
        public bool Editing = false;
        /// <summary>
        /// Set by StartListening and read only in Tagger_Loaded, so it takes effect only if set
        /// before the control loads.
        /// </summary>
        private bool startListeningOnStartup;
        /// <summary>
        /// Listener
        /// </summary>
        public static SpeechLibrary.Listener Listener
        {
            get
            {
                // Every Tagger returns the same static instance, so subscriptions and Start/Stop
                // calls affect all instances.
                return SpeechRecogntionPage.Listener;
            }
        }
        private void Tagger_LostFocus(object sender, RoutedEventArgs e)
        {
            // Also raises SubcomponentLostFocus so that a host can react when any part of the
            // control loses focus.
            Editing = false;
            SubcomponentLostFocus?.Invoke(this, e);
        }
        public Tagger()
        {
            InitializeComponent();
            // The height set here is later overridden by the height animations in the focus
            // handlers, which start from UnexpandedHeight.
            txtTag.Height = UnexpandedHeight;
            txtTag.TextWrapping = TextWrapping.Wrap;
            txtTag.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            txtTag.AcceptsReturn = true;
            txtTag.TextChanged += TxtTag_TextChanged;
            // SetDefaults reads UnexpandedHeight, and SetupLinedPaperOverlay builds the brushes
            // that the focus handler later uses, so both must run before the control can get
            // focus.
            SetDefaults();
            SetupLinedPaperOverlay();
            Loaded += Tagger_Loaded;
            Unloaded += Tagger_Unloaded;
            LostFocus += Tagger_LostFocus;
        }

        private void TxtTag_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the placeholder in step with edits made by typing, undo or direct txtTag
            // changes, which bypass the Text setter.
            if (string.IsNullOrEmpty(Text))
            {
                txtPlaceholder.Visibility = Visibility.Visible;
            }
            else
            {
                txtPlaceholder.Visibility = Visibility.Collapsed;
            }
            UpdateButtonStates();
        }

        private void UpdateButtonStates()
        {
            // Text equal to DefaultTag counts as empty, so Copy, Edit and Clear stay disabled
            // while only the default tag is shown.
            bool hasText = !string.IsNullOrWhiteSpace(Text) && Text != DefaultTag;

            // Undo button: enabled only if the TextBox has undo history
            UndoButton.IsEnabled = txtTag.CanUndo;
            // Disabled buttons are dimmed to 35% opacity as well as disabled.
            UndoButton.Opacity = txtTag.CanUndo ? 1.0 : 0.35;

            // Copy, Edit, Clear: enabled only when there is meaningful text
            CopyButton.IsEnabled = hasText;
            CopyButton.Opacity = hasText ? 1.0 : 0.35;

            EditorButton.IsEnabled = hasText;
            EditorButton.Opacity = hasText ? 1.0 : 0.35;

            ClearButton.IsEnabled = hasText;
            ClearButton.Opacity = hasText ? 1.0 : 0.35;
        }


        private void Tagger_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the shared Listener can throw; the exception is logged so that the
            // unsubscriptions below still run.
            try
            {
                Listener.Stop();
            }
            catch (Exception exc)
            {
                App.LogException(exc, null);
            }
            Listener.OnLogEvent -= Listener_LogEvent;
            Listener.ModeChanged -= Listener_ModeChanged;
            Listener.CurrentTextChanged -= Listener_CurrentTextChanged;
            Listener.IntermediateTextChanged -= Listener_IntermediateTextChanged;
        }
        private void Tagger_Loaded(object sender, RoutedEventArgs e)
        {
            // Each handler is removed before being added, so repeated Loaded events do not leave
            // duplicate subscriptions on the shared Listener.
            Listener.CurrentText = "";
            Listener.OnLogEvent -= Listener_LogEvent;
            Listener.OnLogEvent += Listener_LogEvent;
            Listener.ModeChanged -= Listener_ModeChanged;
            Listener.ModeChanged += Listener_ModeChanged;
            Listener.CurrentTextChanged -= Listener_CurrentTextChanged;
            Listener.CurrentTextChanged += Listener_CurrentTextChanged;
            Listener.IntermediateTextChanged -= Listener_IntermediateTextChanged;
            Listener.IntermediateTextChanged += Listener_IntermediateTextChanged;
            // Bindings in the XAML resolve against the shared Listener, not against this control.
            DataContext = Listener;
            if (startListeningOnStartup)
                Listener.Start();

            UpdateButtonStates();
        }

        private void Listener_IntermediateTextChanged(string strText)
        {
            // The Listener is shared by every Tagger, so speech events are ignored unless this
            // instance's speech panel is showing. The panel is visible only while the control
            // holds focus.
            // Listener events may arrive off the UI thread, so all UI work is marshalled through
            // the Dispatcher.
            Dispatcher.Invoke(() =>
            {
                if (SpeechPanel.Visibility != Visibility.Visible)
                {
                    return;
                }
                // A new partial result cancels any scheduled fade-out, so the preview stays
                // visible while the user keeps speaking.
                if (_textPreviewHideTimer != null)
                {
                    _textPreviewHideTimer.Stop();
                    _textPreviewHideTimer = null;
                }
                if (!string.IsNullOrEmpty(strText))
                {
                    TextPreviewPanel.Visibility = Visibility.Visible;
                    // The animation starts from the current opacity, so a preview that is partly
                    // faded returns smoothly to fully visible in 100 ms.
                    var showAnimation = new DoubleAnimation(
                        TextPreviewPanel.Opacity,
                        1,
                        new Duration(TimeSpan.FromMilliseconds(100))
                    );
                    TextPreviewPanel.BeginAnimation(OpacityProperty, showAnimation);
                }
                SetFocus();
            });
        }

        private void Listener_CurrentTextChanged(string strText)
        {
            Dispatcher.Invoke(() =>
            {
                if (SpeechPanel.Visibility != Visibility.Visible)
                {
                    return;
                }
                if (!String.IsNullOrEmpty(strText))
                {
                    // While a fragment is being edited, final results are appended to the editor's
                    // text with a separating space and never reach the text box.
                    if (Editing)
                    {
                        TextElementEditor.EditText += " " + strText;
                        CurrentTextFragment.Text = TextElementEditor.EditText;
                    }
                    else
                    {
                        TextPreviewPanel.Visibility = Visibility.Visible;
                        var showAnimation = new DoubleAnimation(
                            TextPreviewPanel.Opacity,
                            1,
                            new Duration(TimeSpan.FromMilliseconds(100))
                        );

                        TextPreviewPanel.BeginAnimation(OpacityProperty, showAnimation);
                        // Assigning CurrentTextFragment also sets CurrentText, which resets
                        // Editing and binds the fragment to TextElementEditor.
                        CurrentTextFragment = new TextFragment()
                        {
                            Text = strText,
                            Mode = TextFragment.Modes.Display
                        };
                        // The editor is dimmed to 0.34 opacity while the result waits to be
                        // inserted; selecting an element animates it back to full opacity.
                        var da = new DoubleAnimation(1, 0.34, new Duration(TimeSpan.FromMilliseconds(500)));
                        TextElementEditor.BeginAnimation(OpacityProperty, da);
                        
                        // The insert below runs 500 ms later and is skipped if focus was lost in
                        // the meantime, because txtTag_LostFocus increments the counter.
                        int generation = _pendingInsertGeneration;
                        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                        timer.Tick += (s, e) =>
                        {                            
                            if (!String.IsNullOrEmpty(strText) && generation == _pendingInsertGeneration)
                            {
                                // While the default tag is shown, the result replaces it outright
                                // with no padding spaces.
                                if (Text == DefaultTag)
                                {
                                    Text = strText;
                                }
                                else
                                {
                                    int selectStart = txtTag.SelectionStart;
                                    int selectLength = txtTag.SelectionLength;
                                    int caretIndex = txtTag.CaretIndex;
                                    // The result is padded with a space on each side. For example,
                                    // with text "hello world", caret at 5 and result "big", the
                                    // text becomes "hello big  world" (length 16) and the caret
                                    // moves to 16.
                                    strText = " " + strText + " ";
                                    // A selection is replaced by the padded result and the caret
                                    // returns to where it was before the insert, not to the end of
                                    // the insert.
                                    if (selectLength > 0) // Text is selected
                                    {
                                        string replaced = txtTag.Text.Remove(selectStart, selectLength).Insert(selectStart, strText);
                                        txtTag.Text = replaced;
                                        txtTag.CaretIndex = caretIndex;
                                    }
                                    else // No text is selected
                                    {
                                        txtTag.Text = txtTag.Text.Insert(caretIndex, strText);

                                        txtTag.CaretIndex = txtTag.Text.Length; // Move to end of string.
                                    }
                                }

                                // The padded form (or the bare form when the default tag was
                                // replaced) is recorded as an element, so the side editor's list
                                // matches what went into the box.
                                TextElementsCollection.AddTextElement(strText);
                                txtTag.ScrollToEnd();
                                // The preview stays up for 1 s, then the hide timer waits another
                                // 500 ms before an 800 ms fade. A partial result arriving before
                                // the fade starts cancels it.
                                var delayTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                                delayTimer.Tick += (s3, e3) =>
                                {
                                    _textPreviewHideTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                                    _textPreviewHideTimer.Tick += (s2, e2) =>
                                    {
                                        // A partial result may have cancelled this timer after its
                                        // tick was already queued, so a null field means the fade
                                        // must not run.
                                        if (_textPreviewHideTimer == null)
                                        {
                                            return;
                                        }
                                        var hideAnimation = new DoubleAnimation(
                                            1, // from opacity 1
                                            0, // to opacity 0
                                            new Duration(TimeSpan.FromMilliseconds(800))
                                        );

                                        // The panel is collapsed only after the fade finishes, so
                                        // it does not vanish abruptly.
                                        hideAnimation.Completed += (s4, e4) =>
                                        {
                                            TextPreviewPanel.Visibility = Visibility.Collapsed;
                                        };

                                        TextPreviewPanel.BeginAnimation(OpacityProperty, hideAnimation);

                                        _textPreviewHideTimer.Stop();
                                        _textPreviewHideTimer = null;
                                    };
                                    _textPreviewHideTimer.Start();
                                    delayTimer.Stop();
                                };
                                delayTimer.Start();
                            }
                            // This runs even when the insert was skipped, so the pending fragment
                            // is always cleared and the one-shot timer stopped.
                            CurrentTextFragment = new TextFragment() { Text = "" };
                            timer.Stop();
                        };
                        timer.Start();

                        SetFocus();
                    }
                }
            });
        }

        private void Listener_ModeChanged(Listener.Mode mode)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Each mode sets the status text, the animated indicator, the label on the
                // start/stop button and a semi-transparent (alpha 188) microphone background.
                // Modes not listed leave the display unchanged.
                switch (mode)
                {
                    case Listener.Mode.NotListening:
                        txtMode.Text = "not listening";
                        txtModeAnimation.Visibility = Visibility.Collapsed;
                        txtSpeechCommand.Text = "start";
                        MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 0, 88, 0));
                        break;
                    case Listener.Mode.Listening:
                        txtMode.Text = "listening...";
                        txtModeAnimation.Visibility = Visibility.Visible;
                        txtSpeechCommand.Text = "stop";
                        MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 134, 0, 0));
                        // Once listening starts, the prompt placeholder is cleared so it does not
                        // cover dictated text.
                        txtPlaceholder.Text = string.Empty;
                        break;
                    case Listener.Mode.Connecting:
                        txtMode.Text = "connecting...";
                        txtModeAnimation.Visibility = Visibility.Visible;
                        txtSpeechCommand.Text = "cancel";
                        MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 134, 0, 188));
                        break;
                    case Listener.Mode.Disconnecting:
                        txtMode.Text = "disconnecting...";
                        txtModeAnimation.Visibility = Visibility.Visible;
                        txtSpeechCommand.Text = "cancel";
                        MicrophoneBorder.Background = new SolidColorBrush(Color.FromArgb(188, 188, 0, 134));
                        break;
                    default:
                        break;
                }
            });
        }

        private void Listener_LogEvent(string strEvent)
        {
            // The log entry is written on the caller's thread; only the on-screen log line is
            // marshalled to the UI thread.
            App.LogEntry("speech", strEvent);
            this.Dispatcher.Invoke(() =>
            {
                txtLog.Text = strEvent;
            });
        }

        /// <summary>
        /// KeyUp
        /// </summary>
        public event KeyUpEventHandler KeyUp;

        public delegate void KeyUpEventHandler();

        /// <summary>
        /// KeyDown
        /// </summary>
        public event KeyDownEventHandler KeyDown;
        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public delegate void KeyDownEventHandler();


        /// <summary>
        /// Forwards the text box key press as a parameterless KeyDown event; the key arguments are
        /// not passed on.
        /// </summary>
        private void txtTag_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyDown != null)
            {
                KeyDown();
            }
        }
        private void txtTag_KeyUp(object sender, KeyEventArgs e)
        {
            // Grey text marks an empty box and black marks content. txtTag_GotFocus applies the
            // same colours, but tests for the default tag instead.
            if (Text.Length == 0)
            {
                txtTag.Foreground = System.Windows.Media.Brushes.Silver;
            }
            else
            {
                txtTag.Foreground = System.Windows.Media.Brushes.Black;
            }
            if (KeyUp != null)
            {
                KeyUp();
            }
        }
        /// <summary>
        /// Focuses the control, moves focus into the text box if needed, applies the focused
        /// notepad styling and raises SubcomponentGotFocus with null arguments. The speech handlers
        /// call this after every result.
        /// </summary>
        public void SetFocus()
        {

            this.Focus();
            var focused = FocusManager.GetFocusedElement(this) as UIElement;
            // If nothing in this control's focus scope is focused, the method stops here without
            // styling or raising SubcomponentGotFocus.
            if (focused == null)
            {
                return;
            }
            if (focused != txtTag)
            {
                txtTag.Focus();
            }
            // The focused styling is applied directly because GotFocus does not fire when txtTag
            // already had focus.
            txtTag_GotFocus(null, null);
            SubcomponentGotFocus?.Invoke(this, null);
        }

        public double UnexpandedHeight
        {
            get
            {
                return unexpandedHeight;
            }

            set
            {
                unexpandedHeight = value;
            }
        }

        public double ExpandedHeight
        {
            get
            {
                // An unset expanded height of 0 means the box animates to whatever height it
                // currently has.
                if (expandedHeight == 0)
                    return txtTag.ActualHeight;
                else
                    return expandedHeight;
            }

            set
            {
                expandedHeight = value;
            }
        }

        private void txtTag_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Text == DefaultTag)
            {
                txtTag.Foreground = Brushes.Silver;
            }
            else
            {
                txtTag.Foreground = System.Windows.Media.Brushes.Black;
            }

            // Only the first values are kept; later focus events would otherwise capture the
            // transparent background and the serif font set below.
            if (_originalBackground == null)
                _originalBackground = txtTag.Background;

            if (_originalFontFamily == null)
                _originalFontFamily = txtTag.FontFamily;

            txtTag.Background = System.Windows.Media.Brushes.Transparent;
            txtTag.FontFamily = new FontFamily("Georgia");
            txtTag.CaretBrush = _legalPadCaretBrush;
            txtTag.FontSize = 34;
            // The line height equals _lineSpacing (46) and the stacking strategy forces every line
            // to exactly that height, so text lines match the 46-pixel rules drawn by the overlay.
            txtTag.SetValue(Block.LineHeightProperty, _lineSpacing);
            txtTag.SetValue(Block.LineStackingStrategyProperty, LineStackingStrategy.BlockLineHeight);
            // Right and bottom padding keep text clear of overlaid controls and the bottom edge of
            // the expanded box.
            txtTag.Padding = new Thickness(0, 0, 88, 34);
            // The height grows from UnexpandedHeight to ExpandedHeight over 500 ms while the ruled
            // overlay fades in with an ease-out curve.
            var da = new DoubleAnimation(UnexpandedHeight, ExpandedHeight, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
            txtTag.BeginAnimation(HeightProperty, da);
            txtTag.ScrollToEnd();

            var fadeIn = new DoubleAnimation(
                fromValue: 0.0,
                toValue: 1.0,
                duration: new Duration(TimeSpan.FromMilliseconds(500))
            )
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            LinedPaperOverlay.BeginAnimation(OpacityProperty, fadeIn);


        }



        /// <summary>
        /// Commits speech text in progress, restores the compact look and cancels every pending
        /// preview step. Commit and LoseFocus call it directly with null arguments.
        /// </summary>
        private void txtTag_LostFocus(object sender, RoutedEventArgs e)
        {
            Text = Text + CurrentText;
            // This invalidates any delayed insert still queued in Listener_CurrentTextChanged, so
            // text already committed here is not added a second time.
            _pendingInsertGeneration++;
            // An unfinished partial result is kept by appending it after a space, and the Listener
            // is then cleared so it is not reused.
            if (!string.IsNullOrEmpty(Listener.IntermediateText))
            {
                Text += " " + Listener.IntermediateText;
            }
            Listener.Clear();
            // An empty box falls back to the default tag, shown in grey.
            if (Text == "")
            {
                Text = DefaultTag;
                txtTag.Foreground = Brushes.Silver;
            }
            else
            {
                txtTag.Foreground = Brushes.Black;
            }
            if (Editing)
            {
                ShowEditor(false);
            }
            if (_originalBackground != null)
                txtTag.Background = _originalBackground;

            if (_originalFontFamily != null)
                txtTag.FontFamily = _originalFontFamily;

            // Undoes every notepad change made in txtTag_GotFocus: caret brush, size 22, line
            // settings and padding are reset, and the height animates back to UnexpandedHeight.
            txtTag.CaretBrush = null;
            txtTag.FontSize = 22;
            txtTag.ClearValue(Block.LineHeightProperty);
            txtTag.ClearValue(Block.LineStackingStrategyProperty);
            txtTag.Padding = new Thickness(0);
            var da = new DoubleAnimation(ExpandedHeight, UnexpandedHeight, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
            txtTag.BeginAnimation(HeightProperty, da);
            txtTag.ScrollToHome();

            var fadeOut = new DoubleAnimation(
                fromValue: 1.0,
                toValue: 0.0,
                duration: new Duration(TimeSpan.FromMilliseconds(500))
            )
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
            };

            LinedPaperOverlay.BeginAnimation(OpacityProperty, fadeOut);

            CurrentTextFragment = new TextFragment { Text = "" };
            if (_textPreviewHideTimer != null)
            {
                _textPreviewHideTimer.Stop();
                _textPreviewHideTimer = null;
            }
            TextPreviewPanel.Visibility = Visibility.Collapsed;
            // If the element list is showing but no fragment editor is, the list's text is copied
            // back into the box through the done command.
            if (Editor.Visibility == Visibility.Visible && TextElementEditor.Visibility != Visibility.Visible)
                RunCommand("done");
        }
        /// <summary>
        /// Text
        /// </summary>
        public string Text
        {
            get
            {
                return txtTag.Text;
            }
            set
            {
                // Assigning txtTag.Text also raises TextChanged, so placeholder visibility and
                // button states are updated twice.
                txtTag.Text = value;
                if (!String.IsNullOrEmpty(value))
                {
                    txtPlaceholder.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    txtPlaceholder.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// DefaultTag
        /// </summary>
        public string DefaultTag
        {
            get
            {
                return m_strDefaultTag;
            }
            set
            {
                m_strDefaultTag = value;
            }
        }
        private void SetDefaults()
        {
            // Records the compact height once at construction; later changes to UnexpandedHeight
            // do not update it.
            DefaultHeight = UnexpandedHeight;
        }
        public delegate void AskRequestedHandler();

        /// <summary>
        /// AskRequested
        /// </summary>
        public event AskRequestedHandler AskRequested;
        /// <summary>
        /// SubcomponentLostFocus
        /// </summary>
        public event RoutedEventHandler SubcomponentLostFocus;
        /// <summary>
        /// SubcomponentGotFocus
        /// </summary>
        public event RoutedEventHandler SubcomponentGotFocus;

        /// <summary>
        /// Builds a tiled brush one ruled line tall: a cream rectangle 100 by _lineSpacing with a
        /// thin, translucent rule one pixel above its bottom edge.
        /// </summary>
        private void SetupLinedPaperOverlay()
        {
            // Create a two-tile vertical pattern: one cream rect + one blue rule
            var paperRect = new RectangleGeometry(new Rect(0, 0, 100, _lineSpacing));
            var paperColor = Color.FromRgb(255, 253, 208); // warm cream

            var lineRect = new LineGeometry(
                startPoint: new Point(0, _lineSpacing - 1),
                endPoint: new Point(100, _lineSpacing - 1)
            );

            var drawing = new DrawingGroup
            {
                Children =
    {
        new GeometryDrawing(new SolidColorBrush(paperColor), null, paperRect),
        new GeometryDrawing(
            null,
            new Pen(
                new SolidColorBrush(Color.FromArgb(90, 120, 175, 235)), // faint blue-gray rule
                1.2
            ),
            lineRect
        )
    }
            };

            // Absolute viewport units repeat the tile every _lineSpacing pixels down the overlay,
            // whatever the overlay's size.
            var brush = new DrawingBrush(drawing)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 100, _lineSpacing),
                ViewportUnits = BrushMappingMode.Absolute
            };
            // Frozen brushes are read-only and can be reused across animations and repeated focus
            // changes.
            brush.Freeze();

            LinedPaperOverlay.Background = brush;

            // Cache the caret brush
            _legalPadCaretBrush = new SolidColorBrush(Color.FromRgb(20, 50, 200));
            _legalPadCaretBrush.Freeze();

        }
        /// <summary>
        /// Every command button carries its command name in its Tag, and that name is passed to
        /// RunCommand.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as Button).Tag.ToString();
            RunCommand(tag);
        }

        /// <summary>
        /// Logs each command, then dispatches it by name; names that match no case only produce the
        /// log entry.
        /// </summary>
        private void RunCommand(string tag)
        {
            App.LogEntry("commands", "Tagger.RunCommand(" + tag + ")");
            switch (tag)
            {
                case @"undo": txtTag.Undo(); App.Beep(); break;
                case @"copy": Clipboard.SetDataObject(Text); App.Beep(); break;
                // done copies the edited element list back into the box before hiding the editor;
                // editor does the reverse before showing it.
                case @"done": Text = TextElementsCollection.Text; ShowEditor(false); break;
                // The chained assignment runs right to left: the box is cleared first, then the
                // element list and both Listener texts, and the pending fragment is reset.
                case @"clear": Listener.CurrentText = Listener.IntermediateText = TextElementsCollection.Text = Text = ""; CurrentTextFragment = new TextFragment { Text = "" }; ShowEditor(false); break;
                // Stopping goes through LoseFocus first, so in-flight speech text is committed
                // before the Listener stops. Both paths beep and return focus to the text box.
                case @"speech": if (Listener.IsListening) { LoseFocus(); Listener.Stop(); } else { Listener.Start(); } App.Beep(); txtTag.Focus(); break;
                case @"editor": TextElementsCollection.Text = Text; ShowEditor(); break;
                case @"ask": AskRequested?.Invoke(); break;
            }
        }

        /// <summary>
        /// Showing animates both the editor and the text box from EditorHeight to ExpandedHeight.
        /// Hiding animates only the editor back down, collapses it when the animation ends and
        /// swaps the Edit and Done buttons back.
        /// </summary>
        private void ShowEditor(bool show = true)
        {
            DoubleAnimation da;
            if (show)
            {
                Editor.Visibility = System.Windows.Visibility.Visible;
                da = new DoubleAnimation(EditorHeight, ExpandedHeight, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
                Editor.BeginAnimation(HeightProperty, da);
                txtTag.BeginAnimation(HeightProperty, da);
                EditorButton.Visibility = System.Windows.Visibility.Collapsed;
                DoneButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                da = new DoubleAnimation(ExpandedHeight, EditorHeight, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
                // The editor is collapsed only after the shrink animation completes, so the motion
                // stays visible.
                da.Completed += Da_Completed;
                Editor.BeginAnimation(HeightProperty, da);
                EditorButton.Visibility = System.Windows.Visibility.Visible;
                DoneButton.Visibility = System.Windows.Visibility.Collapsed;
                txtTag.ScrollToEnd();
            }
        }

        private void Da_Completed(object sender, EventArgs e)
        {
            Editor.Visibility = System.Windows.Visibility.Collapsed;
        }
        public TextFragment CurrentTextFragment
        {
            // Each read builds a new TextFragment from CurrentText, so it never returns the
            // instance that was assigned.
            get
            {
                return new TextFragment() { Text = CurrentText };
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Assignments are ignored while the speech panel is hidden, the same rule the
                // speech handlers follow.
                if (SpeechPanel.Visibility != Visibility.Visible)
                {
                    return;
                }
                TextFragment tf = value;
                // Setting CurrentText resets Editing and raises change notifications for both
                // properties before the editor is rebound to the new fragment.
                CurrentText = tf.Text;
                TextElementEditor.DataContext = tf;
                OnPropertyChanged("CurrentTextFragment");
            }
        }
        public void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public string IntermediateText
        {
            get { return intermediateText; }
            set
            {
                // Like CurrentTextFragment, this ignores assignments while the speech panel is
                // collapsed, so unfocused Taggers keep their old value.
                if (SpeechPanel.Visibility != Visibility.Visible)
                {
                    return;
                }
                intermediateText = value;
                OnPropertyChanged("IntermediateText");
            }
        }
        public string CurrentText
        {
            get { return currentText; }
            set
            {
                currentText = value;
                Editing = false;
                OnPropertyChanged("CurrentText");
                OnPropertyChanged("CurrentTextFragment");
            }
        }

        internal void LoseFocus()
        {
            txtTag_LostFocus(null, null);
        }

        /// <summary>
        /// The speech panel is visible only while focus is within the control; the speech handlers
        /// and setters use that visibility as their on/off switch.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            SpeechPanel.Visibility = Visibility.Visible;
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            SpeechPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// MaxLength
        /// </summary>
        public double MaxLength
        {
            get
            {
                return txtTag.MaxLength;
            }
            set
            {
                // The double is truncated to an int, so 10.9 becomes 10.
                txtTag.MaxLength = (int)value;
            }
        }

        /// <summary> 
        /// TextAlignment 
        /// </summary> 
        public TextAlignment TextAlignment
        {
            // Write-only; it aligns the text box and the placeholder together and stretches the
            // placeholder so its alignment has room to apply.
            set
            {
                txtTag.TextAlignment = value;
                txtPlaceholder.TextAlignment = value;
                txtPlaceholder.HorizontalAlignment = HorizontalAlignment.Stretch;
            }
        }

        private void TextElementEditor_OnCommand(string s)
        {
            switch (s)
            {
                // accept ends fragment editing and clears the editor. edit sets Editing, so later
                // final speech results are appended to the editor text. Focus returns to the
                // control either way.
                case "accept":
                    Editing = false;
                    CurrentTextFragment = new TextFragment { Text = "", Mode = TextFragment.Modes.Display };
                    break;
                case "edit":
                    CurrentTextFragment.Mode = TextFragment.Modes.Edit;
                    Editing = true;
                    break;
                default:
                    break;
            }
            this.Focus();
        }

        private void ParagraphCollection_OnParagraphSelected(SpeechLibrary.Paragraph s)
        {
        }

        private void TextElementsCollection_OnCommand(string s)
        {
        }

        /// <summary>
        /// Binds the chosen element to the editor through the CurrentTextFragment setter and
        /// restores the editor from its dimmed 0.34 opacity over 200 ms.
        /// </summary>
        private void TextElementsCollection_OnElementSelected(TextFragment e)
        {
            CurrentTextFragment = e;
            var da = new DoubleAnimation(0.34, 1, new Duration(new TimeSpan(0, 0, 0, 0, 200)));
            TextElementEditor.BeginAnimation(OpacityProperty, da);
            if (CurrentTextFragment != null)
            {
                CurrentTextFragment.Focus();
            }
        }

        private void TextElementEditor_OnTextChanged(string s)
        {
        }

        /// <summary>
        /// Only sets a flag read in Tagger_Loaded, so it must be called before the control loads.
        /// </summary>
        internal void StartListening()
        {
            startListeningOnStartup = true;
        }

        internal void SelectAll()
        {
            txtTag.SelectAll();
        }

        /// <summary>
        /// Focuses the box and applies the focused notepad styling directly, with a placeholder
        /// prompting the user to start speech.
        /// </summary>
        internal void SetOSKMode(string placeholder = "<press start to use speech recognition>")
        {
            this.txtTag.Focus();
            txtPlaceholder.Text = placeholder;
            txtTag_GotFocus(null, null);
        }

        /// <summary>
        /// Folds pending speech text into the box and restores the compact look before stopping the
        /// shared Listener.
        /// </summary>
        internal void Commit()
        {
            LoseFocus();
            Listener.Stop();
        }

        internal void Expand()
        {
            // Grows the box the same way focus does, but over 1834 ms instead of 500.
            var da = new DoubleAnimation(UnexpandedHeight, ExpandedHeight, new Duration(new TimeSpan(0, 0, 0, 0, 1834)));
            txtTag.BeginAnimation(HeightProperty, da);
            txtTag.Focus();
        }
        private void txtTag_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Styling is deferred to Loaded priority so that it runs after the menu is set up; if
            // the box has no context menu, nothing is changed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (txtTag.ContextMenu == null)
                    return;
                // Brand blue (#0055DD)
                var textColor = new SolidColorBrush(Color.FromRgb(0x00, 0x55, 0xDD));
                textColor.Freeze();
                txtTag.ContextMenu.Background = Brushes.White;
                var style = new Style(typeof(TextBlock));
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, textColor));
                // An implicit TextBlock style in the menu's resources colours text blocks inside
                // menu items. Items that are MenuItem controls also get the foreground set
                // directly.
                txtTag.ContextMenu.Resources[typeof(TextBlock)] = style;
                foreach (var item in txtTag.ContextMenu.Items)
                {
                    if (item is System.Windows.Controls.MenuItem menuItem) // if the menu items are created as controls
                    {
                        menuItem.Foreground = textColor;
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
        private void TextElementsCollection_LostFocus(object sender, RoutedEventArgs e)
        {
            // A focus move that leaves the control itself focused keeps the editor open; any other
            // focus loss commits the element list through done.
            if (this.IsFocused)
            {
                return;
            }
            RunCommand("done");
        }
    }
}
