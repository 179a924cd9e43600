/*
 * Resolves a YouTube page URL into a downloadable MP4 stream through the YoutubeExtractor library,
 * downloads it into the package, and reports name, size, progress and status through SSFile
 * overrides. SetURL resolves synchronously, and the playlist constructor calls it. ResolveURL does
 * the same work on a thread started by ResolveURLAsync and reports the outcome through
 * URLResolved. Either path sets m_videoinfo, DownloadUrl and Title, which DownloadYouTubeVideo
 * then relies on to run the VideoDownloader. Completion flag files in the package's status
 * directory mark finished or failed downloads so later runs can skip them, and they are written
 * and checked under static locks shared by all instances. MyHttpUtilities adds a separate string
 * extension that splits a query string into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Windows.Threading;
using YoutubeExtractor;

namespace TelmeTo
{
    public class SSYoutubeExtractor : SSFile
    {
        public delegate void URLResolvedEventHandler(bool bSuccess);

        public event URLResolvedEventHandler URLResolved;

        /// <summary>
        /// Both locks are static, so flag writes and flag checks are serialized across every
        /// extractor instance. Writes and checks use separate locks, so a write can overlap a
        /// check.
        /// </summary>
        private static object completionFlagWriteLock = new object();
        private static object completionFlagCheckLock = new object();

        private IEnumerable<VideoInfo> videoInfos;
        private VideoInfo m_videoinfo;
        Thread _thread;
        private string _strYouTubePageURL;
        private string _strDownloadUrl;
        private string _strLocalFilePath;
        private string _strTitle;

        private VideoDownloader m_videoDownloader;
        private int m_Retries;

        /// <summary>
        /// Holds a percentage from 0 to 100 taken from the downloader's progress events. It is set
        /// to 100 directly when a completion flag is found.
        /// </summary>
        public float Progress;

        public string FileExtension {
            get {
                if (m_videoinfo != null)
                    return m_videoinfo.VideoExtension;
                else return "";
            }
        }

        /// <summary>
        /// Resolution runs inside the constructor through SetURL, so building this object makes
        /// blocking network calls.
        /// </summary>
        public SSYoutubeExtractor(SSPlayListItem playlistitem, SSPackage package, SSManifest.LogEventHandler logevent) : base(playlistitem.URL, package, null)
        {
            FireLogEvent += logevent;
            SetURL(playlistitem);
        }

        /// <summary>
        /// This constructor stores the URL but does not resolve it. Either ResolveURLAsync or
        /// SetURL must run before downloading.
        /// </summary>
        public SSYoutubeExtractor(String strURL, SSManifest.LogEventHandler logevent) : base(strURL)
        {
            FireLogEvent += logevent;
            this.YouTubePageURL = strURL;
        }

        public String FullScreenURL
        {
            get { return "https://youtube.googleapis.com/v/" + this.YouTubeVideoID + "?autoplay=1&showinfo=0"; }
        }

        public string ThumbnailURL {
            get {
                if (this.YouTubeVideoID == null) {
                    return null;
                }
                return "http://i3.ytimg.com/vi/" + YouTubeVideoID + "/hqdefault.jpg";

            }
        }

        public String RetryURL
        {
            get
            {
                return "http://youtube.com?v=" + this.YouTubeVideoID;

            }
        }
        public String YouTubeVideoID
        {
            get
            {
                {
                    if (string.IsNullOrEmpty(YouTubePageURL) || !Uri.IsWellFormedUriString(YouTubePageURL, UriKind.Absolute)) {
                        return null;
                    }
                    if (!YouTubePageURL.Contains("youtube")) {
                        return null;
                    }
                    Uri uri = new Uri(YouTubePageURL);
                    if (uri.Host.Contains("youtube.")) {

                        string strVideoID = HttpUtility.ParseQueryString(uri.Query)["v"];
                        if (!string.IsNullOrEmpty(strVideoID)) {
                            return strVideoID;
                        }
                    }



                    if (uri.AbsoluteUri.Contains("youtube.")) {
                        string strVideoID = HttpUtility.ParseQueryString(uri.Query)["v"];
                        if (!string.IsNullOrEmpty(strVideoID)) {
                            return strVideoID;
                        }

                        // As a last resort, everything after the first "v=" in a query parameter
                        // is taken. For example, "watch?v=abc123" yields "abc123".
                        string strQuery = HttpUtility.ParseQueryString(uri.Query)["query"];
                        if (!string.IsNullOrEmpty(strQuery)) {
                            int i = strQuery.IndexOf("v=");
                            if (i > -1) {
                                return strQuery.Substring(i + 2);
                            }
                        }


                    }

                    return null;
                }
            }

        }
        /// <summary>
        /// Returns at once, and the result arrives through URLResolved, raised on the new thread
        /// rather than on the caller's thread. A URL with no video ID fails synchronously and
        /// raises no event.
        /// </summary>
        public bool ResolveURLAsync()
        {
            if (YouTubeVideoID != null)
            {
                _thread = new Thread(ResolveURL);
                _thread.Start();
                return true;
            }
            else
            {
                Error = "Invalid URL";
                return false;
            }
        }

        public void Cancel()
        {
            if (_thread != null)
            {
                // Stops only the resolution thread. A running download is stopped by the progress
                // handler, which sees DownloadCanceled at its next event.
                _thread.Abort();
                _thread = null;
            }
            DownloadCanceled = true;
            if (TimeoutTimer != null) {
                TimeoutTimer.Stop();
            }

        }

        public bool SetURL(SSPlayListItem playlistitem)
        {
            try {
                String strURL = playlistitem.URL;
                this.YouTubePageURL = strURL;
                if (YouTubeVideoID != null) {
                    // GetDownloadUrls is a blocking network call.
                    videoInfos = DownloadUrlResolver.GetDownloadUrls(this.YouTubePageURL, true);
                    try {
                        try {
                            // Prefers MP4 at 1080p, then 720p, then 360p. A match with
                            // AudioBitrate 0 is replaced by the next lower resolution, and First
                            // throws when nothing matches, which is only logged. A 360p stream is
                            // kept even without audio.
                            m_videoinfo = Enumerable.First(
                                            videoInfos,
                                            info => info.VideoType == VideoType.Mp4 && info.Resolution == 1080);
                        }
                        catch (Exception ) {
                            LogEvent("no 1080p video founds");
                        }
                        if ((m_videoinfo == null) || (m_videoinfo.AudioBitrate == 0)) {
                            try {
                                m_videoinfo = Enumerable.First(
                                            videoInfos,
                                            info => info.VideoType == VideoType.Mp4 && info.Resolution == 720);
                            }
                            catch (Exception ) {

                                LogEvent("no 720p video founds");
                            }
                        }
                        if ((m_videoinfo == null) || (m_videoinfo.AudioBitrate == 0)) {
                            try {
                                m_videoinfo = Enumerable.First(
                                         videoInfos,
                                         info => info.VideoType == VideoType.Mp4 && info.Resolution == 360);
                            }
                            catch (Exception ) {
                                LogEvent("no 360p video founds");
                            }
                        }
                    }
                    catch (Exception ex) {
                        // Exceptions whose message contains "no match" are ignored here, and other
                        // messages are kept in Error.
                        if (!ex.Message.ToLower().Contains("no match")) {
                            Error = ex.Message;
                          
                        }
                    }

                    // The local file is named after the playlist item, not after the video title.
                    this.LocalFilePath = Path.Combine(this.DownloadDestinationPath, playlistitem.Name);
                    // When no stream matched, m_videoinfo is null and this line throws. The outer
                    // catch then sets Error and writes a completion flag.
                    this.Title = SSFile.CleanBadCharsFromFileName(m_videoinfo.Title);

                    bool bDirExists = File.Exists(LocalFilePath);
                    this.DownloadUrl = m_videoinfo.DownloadUrl;

                    return true;
                }
                else {
                    Error = "Invalid URL";
                    return false;
                }
            }
            catch (Exception e) {
                if (e.Message.ToLower().Contains("no match")) {
                    // Writing the flag makes later DoesCompletionFileExist checks report the item
                    // as finished, unless the message is one that WriteOutCompletionFlag filters
                    // out.
                    Error = "cannot be attached in mitaren";
                }
                else {
                    Error = e.Message;
                }
                this.WriteOutCompletionFlag(Error);
                return false;
            }
        }

        /// <summary>
        /// On success URLResolved fires with true only. On failure it fires with false.
        /// </summary>
        public void ResolveURL()
        {
            try {
             
                // Unlike SetURL, this path tries only 720p and then 360p and does not check audio.
                // When there is no 360p stream, First throws, and the catch leads to
                // URLResolved(false).
                videoInfos = DownloadUrlResolver.GetDownloadUrls(this.YouTubePageURL, true);
               
                    // Without a 720p stream, FirstOrDefault gives null and the 360p fallback below
                    // is tried.
                    m_videoinfo = Enumerable.FirstOrDefault(
                                    videoInfos,
                                    info => info.VideoType == VideoType.Mp4 && info.Resolution == 720);
                    if (m_videoinfo == null) { 
                        m_videoinfo = Enumerable.First(
                             videoInfos,
                             info => info.VideoType == VideoType.Mp4 && info.Resolution == 360);
                    }

                    this.DownloadUrl = m_videoinfo.DownloadUrl;
                    this.Title = SSFile.CleanBadCharsFromFileName(m_videoinfo.Title);
                    // The handler runs on the resolving thread, so UI handlers must marshal back
                    // to the UI thread themselves.
                    if (URLResolved != null) {
                        URLResolved(true);
                    }
                    return;
            }
            catch (Exception e) {
                if (e.Message.ToLower().Contains("no match")) {
                    Error = "cannot be attached in Mitaren";
                }
                else {
                    Error = e.Message;
                }
            }
            if (URLResolved != null) {
                URLResolved(false);
            }
        }

 
        public String YouTubePageURL
        {
            get
            {
                // Returns the stored URL when its host contains "youtube.". For another host whose
                // full URI contains "youtube.", it returns that URI's "query" parameter instead,
                // and in every other case it returns null.
                if (string.IsNullOrEmpty(_strYouTubePageURL) || !Uri.IsWellFormedUriString(_strYouTubePageURL, UriKind.Absolute))
                {
                    return null;
                }
                Uri uri = new Uri(_strYouTubePageURL);
                if (uri.Host.Contains("youtube.")) {
                    return _strYouTubePageURL;
                }

                if (uri.AbsoluteUri.Contains("youtube.")) {
                    return HttpUtility.ParseQueryString(uri.Query)["query"];
                }
                return null;

            }
            set { _strYouTubePageURL = value; }

        }

        public String DownloadUrl
        {
            get { return _strDownloadUrl; }
            set { _strDownloadUrl = value; }

        }

        public String LocalFilePath
        {
            get { return _strLocalFilePath; }
            set { _strLocalFilePath = value; }
        }

        public String Title
        {
            get { return _strTitle; }
            // Every assigned title is stripped of characters that are not allowed in file names,
            // because Name and the flag paths are built from it.
            set { _strTitle = SSFile.CleanBadCharsFromFileName(value); }
        }

        /// <summary>
        /// Any non-empty Error reports Error. A finished download (Progress 100, as set at the end
        /// or from the completion flag) reports Ready; otherwise the status is Downloading.
        /// </summary>
        public override DownloadStatusCode DownloadStatus {
            get {
                if (!string.IsNullOrEmpty(Error)) {
                    return DownloadStatusCode.Error;
                }
                if (Progress >= 100) {
                    return DownloadStatusCode.Ready;
                }
                else return DownloadStatusCode.Downloading;
            }
        }

        public override string Name {
            get {
                if (Title == null) {
                    return "unknown";
                }
                return SSFile.CleanBadCharsFromFileName(Title);
            }
        }

        public override string StatusText {
            get {
                if (!string.IsNullOrEmpty(Error)) {
                    return ("error: " +Error.ToLower());
                }
                // For example, 5 MB downloaded at 25% reads "downloading... 5 MB/~20 MB 25%
                // complete... ", in whatever format SSFile.GetFileSizeString produces.
                return "downloading... " + SSFile.GetFileSizeString(this.BytesDownloaded) + "/~" + SSFile.GetFileSizeString(this.FileSize) + " " + this.Progress.ToString("0") + "% complete... ";
            }
        }

        public void DownloadYouTubeVideo()
        {
            try {
                this.Error = string.Empty;

                int nTotalBytes = 0;
                //retries
                if (File.Exists(LocalFilePath)) {
                    SSYoutubeExtractorTools.DeleteWMPTags(LocalFilePath);
                    String strExisting = LocalFilePath;
                    String strExt = Path.GetExtension(LocalFilePath);
                    String strNewPath;
                    int nSequence = 0;
                    do {
                        nTotalBytes += (int)SSFile.GetFileSize(strExisting);
                        strNewPath = LocalFilePath + "._PART" + (++nSequence).ToString() + strExt;
                    }
                    while (File.Exists(strNewPath));

                    File.Move(strExisting, strNewPath);
                    SSYoutubeExtractorTools.DeleteWMPTags(strNewPath);



                }


                // The downloader is built before the flag check. When a flag exists, the method
                // returns without downloading and skips the final UpdateFileStatus, because
                // DoesCompletionFileExist has already updated the status.
                m_videoDownloader = new YoutubeExtractor.VideoDownloader(m_videoinfo, LocalFilePath, null);
                m_videoDownloader.DownloadProgressChanged += videoDownloader_DownloadProgressChanged;
                m_videoDownloader.DownloadStarted += videoDownloader_DownloadStarted;
                m_videoDownloader.DownloadFinished += videoDownloader_DownloadFinished;

                //does file already exist?
                if (DoesCompletionFileExist()) {
                    this.Progress = 100;
                    LogEvent("Completion file exists");
                    return;

                }

                LogEvent("downloading " + m_videoinfo.DownloadUrl);
                // Execute blocks until the download ends, and progress arrives through
                // videoDownloader_DownloadProgressChanged while it runs.
                m_videoDownloader.Execute();//exits and should be run inside a thread, we should get back events as progress occurs                

                SSYoutubeExtractorTools.DeleteWMPTags(LocalFilePath);//after it is downloaded that is..
            }
            catch (IOException ex) {
                Error = (ex.Message);
                // Counts IO failures for this instance. The fifth failure (m_Retries 5) writes a
                // flag, so the item stops being retried.
                m_Retries++;
                if (m_Retries > 4) {
                    WriteOutCompletionFlag(m_Retries.ToString() + " retries - limit exceeded");
                }
            }
            catch (WebException ex) {
                // A 403 writes a flag so the file is not attempted again. Other web errors set
                // Error but leave no flag, so the file can be downloaded again.
                if (ex.Message.Contains("403")) {
                    WriteOutCompletionFlag(ex.Message);
                    Error = ("access denied... this file can not be downloaded");


                }
                else {
                    Error = (ex.Message + " - probable shutdown ... progress " + this.Progress.ToString());
                }
            }
            catch (Exception ex) {
                if (ex.Message.Contains("403")) {
                    WriteOutCompletionFlag(ex.Message);
                    Error = ("access denied... this file can not be downloaded");
                }
                else {
                    Error = (ex.Message + " - probable shutdown ... progress " + this.Progress.ToString());
                }
                // Any other exception writes a flag with its message, so the item is later treated
                // as done unless WriteOutCompletionFlag filters that message out.
                WriteOutCompletionFlag(ex.Message);
            }
            // Reached after a normal finish and after each catch, so the package sees the final
            // Progress and Error.
            Package.UpdateFileStatus(this);
        }
        private bool ResumeDownload()
        {
            return true;
        }
        private void videoDownloader_DownloadFinished(object sender, EventArgs e)
        {

        }

        private void videoDownloader_DownloadStarted(object sender, EventArgs e)
        {

        }
        DispatcherTimer CancelTimer;
        private void StartCancelTimer()
        {
            CancelTimer = new DispatcherTimer();
            CancelTimer.Interval = new TimeSpan(0, 0, 1);
            CancelTimer.Tick += (sender, e) => {
                try {
                    if (this.DownloadCanceled) {

                    }
                }
                catch (Exception ex) {
                    Error = ex.Message;
                    LogEvent(ex.Message);
                }

            };
            CancelTimer.Start();
        }

        DispatcherTimer TimeoutTimer;
        private void StartTimeoutTimer()
        {
            TimeoutTimer = new DispatcherTimer();
            TimeoutTimer.Interval = new TimeSpan(0, 0, 60);
            float LastProgress = 0;
            TimeoutTimer.Tick += (sender, e) => {
                try {
                    if (this.Progress == LastProgress) {
                        LastProgress = this.Progress;

                    }

                }
                catch (WebException ex) {
                    Error = ex.Message;
                    LogEvent(ex.Message);
                }
                catch (Exception ex) {
                    Error = ex.Message;
                    LogEvent(ex.Message);
                }
            };
            TimeoutTimer.Start();
        }

        private void videoDownloader_DownloadProgressChanged(object sender, YoutubeExtractor.ProgressEventArgs e)
        {
            try {
                // The flag is written before Progress reaches 100, so by the time DownloadStatus
                // reports Ready the flag already exists.
                if (e.ProgressPercentage >= 100) {
                    WriteOutCompletionFlag("");
                }
                Progress = (float)e.ProgressPercentage;
                Package.UpdateFileStatus(this);
                // Cancellation takes effect only at a progress event: e.Cancel stops the
                // downloader and the reference is dropped.
                if (this.DownloadCanceled) {
                    e.Cancel = true;
                    DownloadCancelComplete = true;
                    this.m_videoDownloader = null;
                }
            }
            catch (WebException ex) {
                Error = ex.Message;
                Package.UpdateFileStatus(this);
                LogEvent(ex.Message);
            }
            catch (Exception ex) {
                Error = ex.Message;
                Package.UpdateFileStatus(this);
                LogEvent(ex.Message);
            }
        }

        public override long FileSize
        {
            get
            {
                try {
                    if (Progress == 0) {
                        return 0;
                    }
                    // Estimates the total from the fraction done. For example, 25,000,000 bytes at
                    // 50% gives 50,000,000. A Progress of 0 returns 0 instead of dividing by zero.
                    return (long)(BytesDownloaded / (Progress / 100.0f));
                }
                catch {

                    return 0;
                }
            }
        }

        public override long BytesDownloaded
        {
            get
            {
                // Measures the file currently at LocalFilePath, so renamed part files from earlier
                // attempts are not counted.
                return GetFileSize(this.LocalFilePath);
            }
        }

      
        public bool DoesCompletionFileExist()
        {
            // Waits up to one second for the check lock. When the flag exists, the method marks
            // progress 100, updates the status, releases the lock and returns true.
            if (Monitor.TryEnter(completionFlagCheckLock, 1000)) {
                if (File.Exists(this.CompletionFlagPath)) {
                    this.Progress = 100;
                    UpdateFileStatus();
                    Monitor.PulseAll(completionFlagCheckLock);
                    Monitor.Exit(completionFlagCheckLock);
                    return true;
                }
            }
            else {
                LogEvent("failed to lock completion file upon check");
            }
            // Releases the lock when it was taken but no flag was found. When TryEnter failed,
            // Exit throws SynchronizationLockException, and the empty catch swallows it.
            try {
                Monitor.PulseAll(completionFlagCheckLock);
                Monitor.Exit(completionFlagCheckLock);
            }
            catch (Exception) {
            }

            return false;
        }

        public string ReasonForNotDownloadingFlagPath {
            // The paths are built by plain concatenation, so both package directories must end
            // with a separator. Name falls back to "unknown" when Title is null, so unresolved
            // items share one flag path.
            get { return Package.DownloadDestinationPath + Name + ".rfndflag"; }
        }
        public string CompletionFlagPath {
            get { return Package.StatusLogsDirectoryPath +Name + ".complete"; }
        }

        /// <summary>
        /// An empty entry writes "Completed &lt;time&gt;". Any other entry writes "error:
        /// &lt;time&gt; &lt;entry&gt;" to both the completion flag and the reason flag. Messages
        /// about timeouts, thread aborts or WebClient write nothing, so that download is not marked
        /// done.
        /// </summary>
        private void WriteOutCompletionFlag(string strErrorLogEntry = "")
        {
            //otherwise we have a minor bug where a thread can override it since the last progress changed object call
            bool bLocked = false;
            try {
                // Gives up after one second without writing, and logs that the lock was not
                // obtained.
                if (!Monitor.TryEnter(completionFlagWriteLock, 1000)) {
                    LogEvent("failed to lock completion file upon write");
                    return;
                }
                bLocked = true;

                if (string.IsNullOrEmpty(strErrorLogEntry)) {
                    String strStatus = "Completed " + DateTime.Now.ToString();
                    WriteStringToFile(strStatus, CompletionFlagPath);
                    LogEvent(strStatus);
                }
                else {
                    String strStatus = "error: " + DateTime.Now.ToString() + " " + strErrorLogEntry.ToLower();
                     if (!strStatus.Contains("operation has timed out") && !strStatus.Contains("thread was being aborted") && !strStatus.Contains("webclient")) {
                        WriteStringToFile(strStatus, CompletionFlagPath);
                        LogEvent(strStatus);
                        WriteStringToFile(strStatus, ReasonForNotDownloadingFlagPath);
                    }
                }
            }
            catch (Exception ex) {
                LogEvent("error in WriteOutCompletionFlag:" + ex.Message);
            }
            finally {
                // Released here, so a write that throws does not leave the lock held.
                if (bLocked) {
                    Monitor.Exit(completionFlagWriteLock);
                }
            }
        }
    }
    public static class MyHttpUtilities
    {
        /// <summary>
        /// Splits on '&amp;' and '=' with no URL decoding. For example, "?v=abc&amp;amp;t=10" gives
        /// v = "abc" and t = "10". Pieces without '=' are skipped, and a repeated key makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        static public Dictionary<string, string> ParseQueryString(this string queryString)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Strips "amp;" so HTML-escaped "&amp;" separators split like "&". The text "amp;"
            // inside a value is removed as well.
            queryString = queryString.TrimStart('?').Replace("amp;", "");
            var valuePairs = queryString.Split('&');

            foreach (var item in valuePairs) {
                if (item.Contains('=')) {
                    var pair = item.Split('=');
                    // The value is only the text between the first and second '=', so "a=b=c"
                    // stores "b", and "a=" stores an empty string.
                    result.Add(pair[0], pair[1]);
                }
            }
            return result;
        }
    }
}
