/*
 * Tracks each browser page's WebView2 in one process-wide list of WebViewEntry objects and applies
 * bulk operations to them: refreshing audio, mute and memory stats, pausing and resuming media,
 * muting, sleeping, waking, disposing and sweeping orphans. Each entry wraps one page and raises
 * PropertyChanged only when a value really changes. Register also adds the page's control to
 * WebViewRegistry when its core is ready, and Unregister and DisposeAll clear both lists. Most
 * bulk loops run over a copy of Entries, so adding or removing pages during a loop does not break
 * the enumeration.
 */
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace EllaFen
{
    /// <summary>
    /// Per-page view model that holds the page fixed at construction and caches the audio, mute,
    /// suspension, process and memory state that Refresh or the manager's bulk methods update.
    /// </summary>
    public class WebViewEntry : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public MitarenBrowserPage BrowserPage { get; }

        public WebViewEntry(MitarenBrowserPage page)
        {
            BrowserPage = page ?? throw new ArgumentNullException(nameof(page));
        }

        /// <summary>
        /// Title and Url prefer the values kept in the page's data record and fall back to the live
        /// WebView values; Url yields an empty string when neither is set.
        /// </summary>
        public string Title => BrowserPage.PageData?.Title ?? BrowserPage.DocumentTitle;
        public string Url => BrowserPage.PageData?.Url ?? BrowserPage.Source?.ToString() ?? "";

        private bool _isPlayingAudio;
        public bool IsPlayingAudio
        {
            get => _isPlayingAudio;
            // Each setter compares before assigning, so repeated Refresh calls with unchanged
            // values raise no PropertyChanged.
            set { if (_isPlayingAudio != value) { _isPlayingAudio = value; OnPropertyChanged(nameof(IsPlayingAudio)); } }
        }

        private bool _isSuspended;
        public bool IsSuspended
        {
            get => _isSuspended;
            set { if (_isSuspended != value) { _isSuspended = value; OnPropertyChanged(nameof(IsSuspended)); } }
        }

        private bool _isMuted;
        public bool IsMuted
        {
            get => _isMuted;
            set { if (_isMuted != value) { _isMuted = value; OnPropertyChanged(nameof(IsMuted)); } }
        }

        private long _memoryUsageBytes;
        public long MemoryUsageBytes
        {
            get => _memoryUsageBytes;
            set
            {
                if (_memoryUsageBytes != value)
                {
                    _memoryUsageBytes = value;
                    // MemoryDisplay is computed from this field, so its change is announced along
                    // with it.
                    OnPropertyChanged(nameof(MemoryUsageBytes));
                    OnPropertyChanged(nameof(MemoryDisplay));
                }
            }
        }

        public string MemoryDisplay
        {
            get
            {
                // Zero or less means unknown and shows nothing, since Refresh stores 0 when the
                // process lookup fails; otherwise bytes become MB with one decimal, e.g. 157286400
                // / 1048576 = 150.0 MB.
                if (_memoryUsageBytes <= 0) return "";
                double mb = _memoryUsageBytes / (1024.0 * 1024.0);
                return $"{mb:F1} MB";
            }
        }

        private uint _processId;
        public uint ProcessId
        {
            get => _processId;
            set { if (_processId != value) { _processId = value; OnPropertyChanged(nameof(ProcessId)); } }
        }

        /// <summary>
        /// PauseAllMedia sets this on the entries it pauses and ResumeAllMedia clears it, so a
        /// resume restarts only media that the pause step stopped.
        /// </summary>
        public bool WasPausedByMinimize { get; set; }

        public async Task PauseMedia()
        {
            // Disposed pages and pages without a ready CoreWebView2 are skipped; script failures
            // are swallowed so one page cannot stop a caller's loop.
            if (BrowserPage.IsDisposed || !BrowserPage.IsCoreWebView2Available()) return;
            try
            {
                await BrowserPage.webView.CoreWebView2.ExecuteScriptAsync(
                    "document.querySelectorAll('video,audio').forEach(m => m.pause())");
            }
            catch (Exception) { }
        }

        public async Task ResumeMedia()
        {
            if (BrowserPage.IsDisposed || !BrowserPage.IsCoreWebView2Available()) return;
            try
            {
                // Only elements that are paused get play(), so media that is already playing is
                // left alone.
                await BrowserPage.webView.CoreWebView2.ExecuteScriptAsync(
                    "document.querySelectorAll('video,audio').forEach(m => { if(m.paused) m.play() })");
            }
            catch (Exception) { }
        }

        public void Refresh()
        {
            // Title and Url are always re-announced because they read through to the page and have
            // no backing fields to compare.
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Url));

            try
            {
                if (BrowserPage.IsCoreWebView2Available())
                {
                    // Audio state and memory are read in separate try blocks, so a failure in one
                    // does not skip the other.
                    IsPlayingAudio = BrowserPage.webView.CoreWebView2.IsDocumentPlayingAudio;
                    IsMuted = BrowserPage.webView.CoreWebView2.IsMuted;
                }
            }
            catch { }

            try
            {
                if (BrowserPage.IsCoreWebView2Available())
                {
                    // BrowserProcessId is the WebView2 browser process, which several pages can
                    // share, so the memory stored here is that process's working set and not a
                    // per-page figure.
                    ProcessId = BrowserPage.webView.CoreWebView2.BrowserProcessId;
                    if (ProcessId > 0)
                    {
                        // If that process has exited, GetProcessById throws and the catch below
                        // resets memory to 0, which MemoryDisplay shows as blank.
                        var proc = Process.GetProcessById((int)ProcessId);
                        MemoryUsageBytes = proc.WorkingSet64;
                    }
                }
            }
            catch { MemoryUsageBytes = 0; }
        }
    }

    /// <summary>
    /// Centralized manager for all WebView2 instances in MitarenBrowser.
    /// Provides tracking, media control, audio control, and lifecycle management.
    /// </summary>
    public class WebViewManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the single instance only once, even when first
        /// reached from several threads.
        /// </summary>
        private static readonly Lazy<WebViewManager> _instance = new Lazy<WebViewManager>(() => new WebViewManager());
        public static WebViewManager Instance => _instance.Value;

        /// <summary>
        /// Guards Entries in Register, Unregister, GetEntry, the snapshots, DisposeAll and the
        /// aggregate getters; the media, mute and suspend loops copy Entries without taking it.
        /// </summary>
        private readonly object _lock = new object();

        public ObservableCollection<WebViewEntry> Entries { get; } = new ObservableCollection<WebViewEntry>();

        private WebViewManager() { }

        public void Register(MitarenBrowserPage page)
        {
            if (page == null)
            {
                MitarenLogger.LogEvent("WebViewManager.Register: page is null");
                return;
            }

            lock (_lock)
            {
                // Registering the same page object again is ignored, so there is at most one entry
                // per page.
                if (Entries.Any(e => e.BrowserPage == page))
                    return;

                Entries.Add(new WebViewEntry(page));
            }

            // The control goes into WebViewRegistry only if its core is already available at this
            // point; a page registered before that stays out of the registry.
            if (page.IsCoreWebView2Available())
            {
                WebViewRegistry.Register(page.webView);
            }
        }

        public void Unregister(MitarenBrowserPage page)
        {
            if (page == null) return;

            lock (_lock)
            {
                var entry = Entries.FirstOrDefault(e => e.BrowserPage == page);
                if (entry != null)
                    Entries.Remove(entry);
            }

            // Registry removal runs outside the lock and its exceptions are ignored, so the entry
            // is gone even if this step fails.
            try { if (page.webView != null) WebViewRegistry.Unregister(page.webView); } catch { }
        }

        public WebViewEntry GetEntry(MitarenBrowserPage page)
        {
            lock (_lock)
            {
                // Returns null when the page was never registered or has since been unregistered.
                return Entries.FirstOrDefault(e => e.BrowserPage == page);
            }
        }

        public void RefreshAllStats()
        {
            List<WebViewEntry> entries;
            lock (_lock)
            {
                // Refresh runs on a copy outside the lock because it queries CoreWebView2 and the
                // OS process table; each entry's failure is ignored.
                entries = Entries.ToList();
            }

            foreach (var entry in entries)
            {
                try { entry.Refresh(); } catch { }
            }
        }

        public long TotalMemoryBytes
        {
            get
            {
                lock (_lock)
                {
                    // Pages sharing a process report the same working set, so entries are grouped
                    // by ProcessId and only the largest value per group is summed: two entries in
                    // process 10 at 200 MB and one in process 11 at 50 MB total 250 MB, not 450
                    // MB.
                    return Entries.GroupBy(e => e.ProcessId).Sum(g => g.Max(e => e.MemoryUsageBytes));
                }
            }
        }

        public List<WebView2> GetAllWebViews()
        {
            lock (_lock)
            {
                // Disposed pages and pages whose core isn't ready are left out, so callers get
                // only controls they can use.
                return Entries
                    .Where(e => !e.BrowserPage.IsDisposed && e.BrowserPage.IsCoreWebView2Available())
                    .Select(e => e.BrowserPage.webView)
                    .ToList<WebView2>();
            }
        }

        public bool AllowAudioWhenMinimized { get; set; }

        /// <summary>
        /// Refreshes each entry to read its live audio state, then flags and pauses only those
        /// playing; being async void, it returns to the caller at the first await, so callers
        /// cannot wait for it or see its errors.
        /// </summary>
        public async void PauseAllMedia()
        {
            foreach (var entry in Entries.ToList())
            {
                try
                {
                    entry.Refresh();
                    if (entry.IsPlayingAudio)
                    {
                        entry.WasPausedByMinimize = true;
                        await entry.PauseMedia();
                    }
                }
                catch (Exception) { }
            }
        }

        public async void ResumeAllMedia()
        {
            foreach (var entry in Entries.ToList())
            {
                try
                {
                    // The flag is cleared before resuming, so a second call does not resume the
                    // same entry twice.
                    if (entry.WasPausedByMinimize)
                    {
                        entry.WasPausedByMinimize = false;
                        await entry.ResumeMedia();
                    }
                }
                catch (Exception) { }
            }
        }

        public bool AnyPlayingAudio()
        {
            // Every entry is refreshed first so the answer reflects live CoreWebView2 state rather
            // than cached values.
            foreach (var entry in Entries.ToList())
            {
                try { entry.Refresh(); } catch { }
            }

            return Entries.Any(e => e.IsPlayingAudio);
        }

        public void MuteAll()
        {
            foreach (var entry in Entries.ToList())
            {
                try
                {
                    if (entry.BrowserPage.IsCoreWebView2Available())
                    {
                        // The control is muted first and the entry mirrors it only if that
                        // succeeds, keeping IsMuted in step with the control.
                        entry.BrowserPage.webView.CoreWebView2.IsMuted = true;
                        entry.IsMuted = true;
                    }
                }
                catch (Exception) { }
            }
        }

        public void UnmuteAll()
        {
            foreach (var entry in Entries.ToList())
            {
                try
                {
                    if (entry.BrowserPage.IsCoreWebView2Available())
                    {
                        entry.BrowserPage.webView.CoreWebView2.IsMuted = false;
                        entry.IsMuted = false;
                    }
                }
                catch (Exception) { }
            }
        }

        public async void SuspendAll()
        {
            foreach (var entry in Entries.ToList())
            {
                try
                {
                    // IsSuspended changes only after Sleep returns; if Sleep throws, the entry
                    // keeps its previous flag.
                    entry.BrowserPage.Sleep();
                    entry.IsSuspended = true;
                }
                catch (Exception) { }
            }
        }

        public void ResumeAll()
        {
            foreach (var entry in Entries.ToList())
            {
                try
                {
                    entry.BrowserPage.Wake();
                    entry.IsSuspended = false;
                }
                catch (Exception) { }
            }
        }

        public void DisposeAll()
        {
            lock (_lock)
            {
                // Pages are closed while the lock is held and the list is then emptied; afterwards
                // WebViewRegistry disposes any control it still holds alive.
                foreach (var entry in Entries.ToList())
                {
                    try { entry.BrowserPage.CloseAndDispose(); }
                    catch (Exception) { }
                }
                Entries.Clear();
            }
            WebViewRegistry.DisposeAll();
        }

        /// <summary>
        /// Sweeps for WebView2 instances that are no longer linked to a live browser
        /// page (or whose page has been disposed) and disposes them.
        /// </summary>
        /// <param name="livePages">The set of MitarenBrowserPage instances that are
        /// still genuinely owned by an open browser window. Every WebView2 the manager
        /// holds that does NOT belong to one of these (or whose page is disposed) is
        /// disposed and unregistered.</param>
        /// <returns>The number of orphaned WebView2 instances that were cleaned up.</returns>
        public int SweepOrphans(System.Collections.Generic.IEnumerable<MitarenBrowserPage> livePages)
        {
            // Snapshot the entries under the lock so we don't mutate the collection
            // while iterating it below.
            List<WebViewEntry> entries;
            lock (_lock)
            {
                entries = Entries.ToList();
            }

            // With a null livePages only pages already marked disposed count as orphans; null
            // items in livePages are dropped before the set is built.
            var liveSet = livePages == null
                ? null
                : new System.Collections.Generic.HashSet<MitarenBrowserPage>(livePages.Where(p => p != null));

            int cleaned = 0;
            foreach (var entry in entries)
            {
                var page = entry.BrowserPage;
                if (page == null)
                {
                    lock (_lock) { Entries.Remove(entry); }
                    continue;
                }

                // Example: entries for pages A, B and C with livePages {A, C} sweep only B, unless
                // A or C is already disposed.
                bool orphaned = page.IsDisposed
                    || (liveSet != null && !liveSet.Contains(page));

                if (orphaned)
                {
                    try
                    {
                        MitarenBrowserLog.LogEntry(
                            $"[TabLife] ORPHAN SWEEP — untracked WebView2 found, disposing. " +
                            $"url=\"{page.PageData?.Url}\", title=\"{page.PageData?.Title}\", isDisposed={page.IsDisposed}");
                        // cleaned counts only sweeps where both dispose calls finish; the entry is
                        // removed below even if they throw.
                        page.CloseAndDispose();
                        page.DisposeWebView();
                        cleaned++;
                    }
                    catch (Exception) { }

                    lock (_lock)
                    {
                        // Contains is checked again because another thread may have unregistered
                        // the entry since the snapshot was taken.
                        if (Entries.Contains(entry))
                            Entries.Remove(entry);
                    }
                }
            }

            if (cleaned > 0)
            {
                // Count takes the lock itself, so it reports the entries left after this sweep.
                MitarenLogger.LogEvent(
                    $"[WebViewManager] Orphan sweep reclaimed {cleaned} errant WebView2 " +
                    $"instance(s); {Count} still tracked");
            }

            return cleaned;
        }

        public int Count
        {
            get { lock (_lock) { return Entries.Count; } }
        }
    }
}
