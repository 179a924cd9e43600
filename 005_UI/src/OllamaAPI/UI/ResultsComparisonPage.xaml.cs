/*
 * Builds a side-by-side view of how different models answered the same prompts. On construction it
 * starts an asynchronous pass on a worker thread over every message in the given conversations.
 * That pass groups user messages into prompt entries and attaches each model reply, with its
 * delay, to the most recent earlier prompt. Changes to the bound collection are marshalled to the
 * UI thread, and when the pass ends a status line sums up counts and average delay. Closing the
 * page cancels the pass through the shared cancellation source and raises OnClose for the host.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using RichTextBox = System.Windows.Controls.RichTextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace OllamaAPI.UI
{
    public partial class ResultsComparisonPage : Page
    {
        /// <summary>
        /// Prompt entries bound to promptsList; during processing they are changed only inside
        /// Dispatcher.Invoke.
        /// </summary>
        private readonly ObservableCollection<ComparisonDetails> _prompts;
        /// <summary>
        /// Shared between the processing pass and Close_Click; a cancel stops the loop at its next
        /// message.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public ResultsComparisonPage(ObservableCollection<Conversation> conversations)
        {
            InitializeComponent();
            _prompts = new ObservableCollection<ComparisonDetails>();
            _cancellationTokenSource = new CancellationTokenSource();

            promptsList.ItemsSource = _prompts;
            // Not awaited: InitializeAsync is async void and catches its own failures, so the
            // constructor returns before processing ends.
            InitializeAsync(conversations);
        }

        private async void InitializeAsync(ObservableCollection<Conversation> conversations)
        {
            try
            {
                txtStatus.Text = "Processing conversations...";
                await ProcessConversationsAsync(conversations, _cancellationTokenSource.Token);
                UpdateStatus();
            }
            catch (OperationCanceledException)
            {
                txtStatus.Text = "Processing cancelled";
            }
            catch (Exception ex)
            {
                txtStatus.Text = "Error processing conversations: " + ex.Message;
                MessageBox.Show("Error processing conversations: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async Task ProcessConversationsAsync(ObservableCollection<Conversation> conversations, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                // Merging all conversations and sorting by time lets a reply pair with a prompt
                // from any conversation, and the pairing rule relies on prompts being seen before
                // their replies.
                var allMessages = conversations
                    .SelectMany(c => c.Messages)
                    .OrderBy(m => m.Timestamp)
                    .ToList();

                var promptMap = new Dictionary<string, ComparisonDetails>();

                foreach (var message in allMessages)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (message.IsUser)
                    {
                        // Prompts are keyed by exact text, so the same question sent to several
                        // models becomes one entry.
                        if (!promptMap.TryGetValue(message.Content, out var existingPrompt))
                        {
                            var promptComp = new ComparisonDetails
                            {
                                Prompt = message.Content,
                                Timestamp = message.Timestamp
                            };

                            // Map writes and collection adds run on the UI thread so bound views
                            // see the change; the duplicate check above runs before this, so
                            // repeated prompt text keeps one entry, restamped to its latest send.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                promptMap[message.Content] = promptComp;
                                _prompts.Add(promptComp);
                            });
                        }
                        else
                        {
                            // Invoke blocks the worker until the UI thread has applied the change,
                            // so the next message's lookup sees it.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                existingPrompt.Timestamp = message.Timestamp;
                            });
                        }
                    }
                    else
                    {
                        // A reply timestamped before every prompt, or at the same instant as one,
                        // gets null here and is dropped.
                        var matchingPrompt = FindMatchingPrompt(promptMap, message.Timestamp);
                        if (matchingPrompt != null)
                        {
                            // The delay is measured from the prompt's current timestamp: a prompt
                            // at 10:00:00 and a reply at 10:00:04.5 give 4.5 seconds, and after a
                            // resend restamps the prompt, later replies count from the resend.
                            var response = new ComparisonResponse
                            {
                                ModelName = message.ModelName,
                                Content = message.Content,
                                Timestamp = message.Timestamp,
                                ResponseTime = (message.Timestamp - matchingPrompt.Timestamp).TotalSeconds
                            };

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                matchingPrompt.Responses.Add(response);
                            });
                        }
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Scans every entry for each reply and picks the one with the latest timestamp strictly
        /// before it.
        /// </summary>
        private ComparisonDetails FindMatchingPrompt(Dictionary<string, ComparisonDetails> promptMap, DateTime responseTime)
        {
            return promptMap.Values
                .Where(p => p.Timestamp < responseTime)
                .OrderByDescending(p => p.Timestamp)
                .FirstOrDefault();
        }

        private void UpdateStatus()
        {
            var totalPrompts = _prompts.Count;
            var totalResponses = _prompts.Sum(p => p.Responses.Count);
            // DefaultIfEmpty(0) keeps Average from throwing when there are no replies; replies of
            // 2 s and 3 s show as 2.50s.
            var avgResponseTime = _prompts.SelectMany(p => p.Responses).Select(r => r.ResponseTime).DefaultIfEmpty(0).Average();
            var uniqueModels = _prompts.SelectMany(p => p.Responses)
                .Select(r => r.ModelName)
                .Distinct()
                .Count();

            txtStatus.Text = $"Prompts: {totalPrompts} | Models: {uniqueModels} | " +
                            $"Total Responses: {totalResponses} | " +
                            $"Average Response Time: {avgResponseTime:0.00}s";
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling before the worker task starts, or between messages, ends InitializeAsync
            // in its cancelled branch.
            _cancellationTokenSource.Cancel();
            OnClose?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler OnClose;

        ~ResultsComparisonPage()
        {
            // The null check covers a constructor that threw before assigning the source.
            _cancellationTokenSource?.Dispose();
        }
    }
}
