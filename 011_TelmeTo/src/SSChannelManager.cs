/*
 * Keeps a user's channel collections in step with a remote service, a per-channel channel.xml on
 * disk, and an incoming manifest that downloads packages. SyncChannels runs SyncUser on a worker
 * thread. SyncUser fills ChannelSubscriptions, UserChannels and MitarenChannels, with collection
 * changes queued to the WPF dispatcher. SyncAllChannelPackages makes repeated passes in which each
 * channel downloads at most one package; each download blocks on a shared wait handle until the
 * manifest's PackageRemoved event releases it. Service completion handlers merge server channel
 * data through SyncChannelFromServer, which rewrites channel.xml and swaps the collection entries.
 * ServiceClient must be assigned before any server call, because its setter wires every completion
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using TelmeTo.ServiceReference;
using System.Threading;
using System.Net;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.IO;
using System.Timers;
using System.Xml;
using TelmeTo.Controls;
using System.ComponentModel;
using System.Collections;

namespace TelmeTo
{
    public class SSChannelManager
    {
        #region Variables

        /// <summary>
        /// Counts packages downloaded across all passes of one SyncAllChannelPackagesThread run. It
        /// is reset at the start of each run and is the value handed to
        /// SyncAllChannelPackagesComplete.
        /// </summary>
        public int VeamsSynchronizedThisLoop = 0;
        /// <summary>
        /// Running total across every run. No code here resets it.
        /// </summary>
        public int VeamsSynchronizedAllLoops = 0;
        /// <summary>
        /// Pass counter for the status text. It is reset at the start of each run and incremented
        /// only when a status line reports work or a later pass. If passes find 3 packages and then
        /// 0, it ends at 2.
        /// </summary>
        public int Loops = 0;
        /// <summary>
        /// Incremented once per SyncAllChannelPackagesThread run and never reset.
        /// </summary>
        public int Cycles = 0;
        private TelmeToUser _User;
        /// <summary>
        /// Assigned only by the constructor. SyncPackageForChannel queues downloads on it, and its
        /// PackageRemoved event is what releases the download wait.
        /// </summary>
        SSManifest IncomingManifest;

        private SSChannel _CurrentChannel;

        /// <summary>
        /// The channel whose package download the worker is waiting on. Assign it through
        /// CurrentlySyncingChannel so that CurrentlySyncingChannelName and its change notification
        /// stay in step.
        /// </summary>
        private SSChannel _CurrentlySyncingChannel;
        private string _CurrentlySyncingChannelName;

        /// <summary>
        /// Staleness threshold used by UpdateNextChannel. 360 minutes is six hours since the
        /// channel's LocalLastSyncTime.
        /// </summary>
        int MinutesBetweenSyncs = 360;

        /// <summary>
        /// Thread of the all-channels package loop. StopSyncAllChannelPackages aborts it and
        /// IsChannelSyncInProgress checks it.
        /// </summary>
        Thread m_SynchronizeThread;

        /// <summary>
        /// Thread of the single-channel exclusive loop. StopSyncAllChannelPackages aborts it.
        /// </summary>
        Thread m_SynchronizeAllPackagesForChannelThread;
        /// <summary>
        /// Completion events here don't carry the request arguments, so the last request's values
        /// are kept in these fields. Only the most recent request of each kind is remembered.
        /// </summary>
        private string m_strRemovedFetchChannelName = string.Empty;
        private string m_strRestorePackageID = string.Empty;
        private string m_strRestoreChannelName = string.Empty;
        /// <summary>
        /// Cancellation source of the most recent GetSubscriptionUpdates worker. It is replaced on
        /// each request and cleared by CancelSubscriptionUpdates.
        /// </summary>
        private CancellationTokenSource _subscriptionUpdatesCancellation;

        /// <summary>
        /// Names of channels with a subscribe or unsubscribe request outstanding. Names are added
        /// when the request is sent and removed by the name the server returns in Result.Message.
        /// </summary>
        public List<string> SubscriptionsChangesInProgress = new List<string>();
        /// <summary>
        /// Stays null until SyncUser runs with a reset. The reset replaces all three collections
        /// with new instances, so anything bound to the old instances must take the new ones (see
        /// ChannelSyncList.SetData).
        /// </summary>
        public ObservableCollection<SSChannel> ChannelSubscriptions;
        public ObservableCollection<SSChannel> UserChannels;
        /// <summary>
        /// Holds three fixed channels that SyncUser adds by name on every reset.
        /// </summary>
        public ObservableCollection<SSChannel> MitarenChannels;
        /// <summary>
        /// Replaced with an empty collection by each search method, then filled by
        /// serviceClient_GetChannelsCompleted.
        /// </summary>
        public ObservableCollection<SSChannel> SearchChannelsResult;

        // True between a sync being scheduled on the UI thread and the worker thread
        // releasing the slot. Must be set synchronously at schedule time (not inside the
        // thread) to prevent two Application.Idle callbacks from both scheduling a sync.
        private int _isSyncing = 0;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Base folder for per-channel subfolders. It must be set before any channel.xml read or
        /// write, because GetChannelStoragePath passes it to Path.Combine.
        /// </summary>
        public string ChannelStoragePath { get; set; } // occurs when we write a file
        public string InboundPackageStoragePath { get; set; }  // occurs when we cache a file

        /// <summary>
        /// UI-side list that receives the collection references on reset and per-package progress
        /// percentages. Most callers check it for null, but SetPercentOnPackage and
        /// SetCurrentChannel calls do not.
        /// </summary>
        public ChannelSyncList _ChannelSyncList;
        /// <summary>
        /// The last result returned by the public FilterCommand overload. GetPreviousChannelToPlay
        /// and GetNextChannelToPlay walk it.
        /// </summary>
        public IEnumerable<SSChannel> CurrentSet = null;
        TelmeToServiceClient _ServiceClient;
        /// <summary>
        /// Query of the outstanding channel search. It is echoed in ChannelSetUpdateComplete and
        /// then emptied.
        /// </summary>
        string CurrentSearchString;
        /// <summary>
        /// Set by GetSubscriptionUpdatesFromServer to refuse overlapping requests. It is cleared by
        /// the completion handler or by that method's catch.
        /// </summary>
        public bool AreSubscriptionUpdatesInProgress = false;
        Thread subscriptionUpdatesThread;
        Thread thread;
        public TelmeToUser User
        {
            get
            {
                return _User;
            }
            private set
            {
                _User = value;
            }
        }

        /// <summary>
        /// Forwards the package ID to the manifest. It does nothing when the manifest is null.
        /// </summary>
        public void AbortPackageSync(SSPackage package)
        {
            if (IncomingManifest != null) IncomingManifest.AbortPackageDownload(package.ID);
        }
        #endregion Properties

        #region Events

        /// <summary>
        /// Starts with an empty handler, so raising it works with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }
        #endregion Events

        #region Constructor

        /// <summary>
        /// A null manifest makes the constructor return early. PackageRemoved is then not hooked
        /// and InboundPackageStoragePath stays unset. The channel collections stay null until
        /// SyncUser resets them.
        /// </summary>
        public SSChannelManager(string strInboundPackageStoragePath, SSManifest incomingManifest)
        {

            IncomingManifest = incomingManifest;
            if (IncomingManifest == null) return;

            // This subscription is what ends the wait in SyncPackageForChannel.
            // IncomingManifest_PackageRemoved holds the only Set call on the wait handle here.
            IncomingManifest.PackageRemoved += new SSManifest.PackageAddedEventHandler(IncomingManifest_PackageRemoved);

            InboundPackageStoragePath = strInboundPackageStoragePath;
            SubscriptionsChangesInProgress = new List<string>();
        }


        /// <summary>
        /// Called from the ServiceClient setter. Each assignment subscribes all thirteen handlers
        /// again, so assigning the same client twice makes every completion handler run twice.
        /// </summary>
        void InitServiceClient()
        {
            ServiceClient.GetChannelCompleted += new EventHandler<TelmeTo.ServiceReference.GetChannelCompletedEventArgs>(ServiceClient_GetChannelCompleted);
            ServiceClient.GetSubscriptionUpdatesCompleted += new EventHandler<TelmeTo.ServiceReference.GetSubscriptionUpdatesCompletedEventArgs>(ServiceClient_GetSubscriptionUpdatesCompleted);
            ServiceClient.GetChannelsCompleted += new EventHandler<TelmeTo.ServiceReference.GetChannelsCompletedEventArgs>(serviceClient_GetChannelsCompleted);
            ServiceClient.SubscribeToChannelCompleted += new EventHandler<TelmeTo.ServiceReference.SubscribeToChannelCompletedEventArgs>(ServiceClient_SubscribeToChannelCompleted);
            ServiceClient.UnsubscribeFromChannelWithCommentsCompleted += new EventHandler<TelmeTo.ServiceReference.UnsubscribeFromChannelWithCommentsCompletedEventArgs>(ServiceClient_UnsubscribeFromChannelWithCommentsCompleted);
            ServiceClient.UnsubscribeFromChannelCompleted += new EventHandler<TelmeTo.ServiceReference.UnsubscribeFromChannelCompletedEventArgs>(ServiceClient_UnsubscribeFromChannelCompleted);
            ServiceClient.RegisterUserChannelCompleted += new EventHandler<TelmeTo.ServiceReference.RegisterUserChannelCompletedEventArgs>(ServiceClient_RegisterUserChannelCompleted);
            ServiceClient.UnregisterUserChannelCompleted += new EventHandler<TelmeTo.ServiceReference.UnregisterUserChannelCompletedEventArgs>(ServiceClient_UnregisterUserChannelCompleted);
            ServiceClient.UpdateUserChannelCompleted += new EventHandler<TelmeTo.ServiceReference.UpdateUserChannelCompletedEventArgs>(ServiceClient_UpdateUserChannelCompleted);
            ServiceClient.RemovePackageFromChannelCompleted += new EventHandler<TelmeTo.ServiceReference.RemovePackageFromChannelCompletedEventArgs>(ServiceClient_RemovePackageFromChannelCompleted);
            ServiceClient.RenameChannelCompleted += new EventHandler<TelmeTo.ServiceReference.RenameChannelCompletedEventArgs>(ServiceClient_RenameChannelCompleted);
            ServiceClient.GetPackagesRemovedFromChannelCompleted += new EventHandler<TelmeTo.ServiceReference.GetPackagesRemovedFromChannelCompletedEventArgs>(ServiceClient_GetPackagesRemovedFromChannelCompleted);
            ServiceClient.RestorePackageToChannelCompleted += new EventHandler<TelmeTo.ServiceReference.RestorePackageToChannelCompletedEventArgs>(ServiceClient_RestorePackageToChannelCompleted);
        }

        /// <summary>
        /// Passes the server's channel straight to UserChannelCreatedComplete.
        /// </summary>
        void ServiceClient_RegisterUserChannelCompleted(object sender, TelmeTo.ServiceReference.RegisterUserChannelCompletedEventArgs e)
        {
            TelmeToChannel channel = e.Result;
            if (UserChannelCreatedComplete != null) UserChannelCreatedComplete(channel);
        }

        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// call this to synchronize various info between this user and the server
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool SyncChannels(TelmeToUser user)
        {
            try
            {
                // User is assigned before the null check. Passing null therefore clears User and
                // returns false without starting a thread.
                User = user;
                if (user == null) return false;

                // Atomic gate: CompareExchange is the single place that decides whether
                // a new sync is needed. Setting _isSyncing here (before any scheduling)
                // means a second Application.Idle callback that fires before the inner
                // thread runs will see _isSyncing=1 and skip cleanly.
                if (_isSyncing != 0)
                {
                    LogEvent("SyncChannels: skipped — already syncing");
                    return false;
                }
                if (Interlocked.CompareExchange(ref _isSyncing, 1, 0) != 0)
                {
                    LogEvent("SyncChannels: skipped — lost race on _isSyncing");
                    return false;
                }

                LogEvent("SyncChannels: starting sync thread");
                // The worker is a foreground thread at lowest priority. SyncUser reads channel.xml
                // files on it, off the UI thread, while collection changes go through the
                // dispatcher.
                Thread scThread = new Thread(() =>
                {
                    // With no WPF Application (for example during shutdown), the gate is released
                    // and nothing is synced.
                    if (System.Windows.Application.Current == null)
                    {
                        Interlocked.Exchange(ref _isSyncing, 0);
                        return;
                    }
                    try
                    {
                        LogEvent("SyncChannels: thread running, calling SyncUser");
                        bool addedChannels = SyncUser();
                        LogEvent(string.Format("SyncChannels: SyncUser returned addedChannels={0}", addedChannels));
                        if (addedChannels == false)
                        {
                            // No new channels — safe to fire completion now
                            LogEvent("SyncChannels: firing ChannelSetUpdateComplete (no new channels)");
                            // Also reached when SyncUser failed or the user's server result wasn't
                            // Success. Listeners get "sync complete" in those cases too.
                            if (ChannelSetUpdateComplete != null)
                                ChannelSetUpdateComplete(ChannelSet.ChannelSubscriptions, "sync complete");
                        }
                        else
                        {
                            LogEvent("SyncChannels: ChannelSetUpdateComplete will fire from BeginInvoke");
                        }
                        // When addedChannels==true, SyncUser schedules its own
                        // BeginInvoke that will fire ChannelSetUpdateComplete.
                        // We must not fire it here too.
                    }
                    finally
                    {
                        LogEvent("SyncChannels: releasing _isSyncing");
                        Interlocked.Exchange(ref _isSyncing, 0);
                    }
                })
                {
                    Priority = ThreadPriority.Lowest
                };
                scThread.Start();
                // True means a sync thread was started, not that the sync succeeded.
                return true;
            }
            catch (Exception ex)
            {
                // Releases the gate so a failure while starting the thread doesn't block every
                // later SyncChannels call.
                Interlocked.Exchange(ref _isSyncing, 0);
                SSUtils.Beep();
                LogEvent("error in SyncAllChannels:" + ex.Message);
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Expects a sync in progress. CurrentlySyncingChannel is dereferenced without a null check
        /// after the manifest cancels the download.
        /// </summary>
        public void CancelSyncingPackage(SSPackage package)
        {
            IncomingManifest.CancelDownload(package);
            CurrentlySyncingChannel.RefreshCounts();
        }
        /// <summary>
        /// Aborts both package threads first, so neither can start another download. It then
        /// removes the in-flight package from the manifest and clears the current channel. The
        /// events are raised with nulls so listeners reset their state.
        /// </summary>
        public void StopSyncAllChannelPackages()
        {
            if (m_SynchronizeThread != null)
            {
                m_SynchronizeThread.Abort();
            }

            if (m_SynchronizeAllPackagesForChannelThread != null)
            {
                m_SynchronizeAllPackagesForChannelThread.Abort();
            }

            if (CurrentlySyncingChannel != null)
            {
                if (CurrentlySyncingChannel.CurrentlySyncingPackage != null)
                {
                    IncomingManifest.RemovePackage(CurrentlySyncingChannel.CurrentlySyncingPackage.ID);
                    CurrentlySyncingChannel.LocalLastSyncResult = "canceled";
                    CurrentlySyncingChannel.CurrentlySyncingPackage = null;
                }
                CurrentlySyncingChannel = null;
            }

            // fire the sync completed events to make sure the buttons get set back
            if (ChannelSyncEvent != null) ChannelSyncEvent(null, null);
            if (PackageSyncEvent != null) PackageSyncEvent(null, null, null);
            if (StatusChange != null) StatusChange("sync canceled");
        }

        /// <summary>
        /// Starts the all-channels loop on a background thread at lowest priority. The field is
        /// overwritten without checking for a running thread, so callers use
        /// IsChannelSyncInProgress first.
        /// </summary>
        public void SyncAllChannelPackages()
        {
            m_SynchronizeThread = new Thread(SyncAllChannelPackagesThread);
            m_SynchronizeThread.IsBackground = true;
            m_SynchronizeThread.Priority = ThreadPriority.Lowest;
            m_SynchronizeThread.Start();
        }
        /// <summary>
        /// Reports only the all-channels thread. The exclusive single-channel thread isn't
        /// considered.
        /// </summary>
        public bool IsChannelSyncInProgress()
        {
            if (m_SynchronizeThread != null && m_SynchronizeThread.IsAlive)
            {
                return true;
            }
            return false;
        }
        public delegate void SyncAllChannelPackagesCompleteHandler(int nPackagesSynchronized);
        public event SyncAllChannelPackagesCompleteHandler SyncAllChannelPackagesComplete;

        public delegate void UserMessageHandler(string strMessage);
        public event UserMessageHandler UserMessage;

        private void FireUserMessage(string strMessage)
        {
            if (UserMessage != null) UserMessage(strMessage);
        }
        /// <summary>
        /// Repeats full passes over the three collections until a pass downloads nothing. A pass
        /// downloads at most one package per channel, so a channel with 5 pending packages needs 5
        /// passes plus a final empty pass. Status is raised after each pass and once at the end,
        /// and then the completion event fires with the run total.
        /// </summary>
        public void SyncAllChannelPackagesThread()
        {
            LogEvent("Calling SyncAllChannelPackagesThread");
            int n = 0;
            Cycles++;
            VeamsSynchronizedThisLoop = 0;
            Loops = 0; //how many times we looped around

            string strStatus;
            try
            {
                do
                {
                    // Each call also zeroes the success and failure counters. Their later status
                    // text therefore counts only the current pass.
                    SetAllChannelPackagesSyncToPending(this.ChannelSubscriptions);
                    SetAllChannelPackagesSyncToPending(this.UserChannels);
                    SetAllChannelPackagesSyncToPending(this.MitarenChannels);


                    int i = 0;

                    i = SyncChannelPackage("subscriptions", this.ChannelSubscriptions);

                    int m = 0;
                    m = SyncChannelPackage("user channels", this.UserChannels);

                    int d = 0;
                    d = SyncChannelPackage("mitaren channels", this.MitarenChannels);

                    n = i + m + d;

                    // The first branch applies only when the very first pass found nothing.
                    // Otherwise Loops is pre-incremented, so passes of 3 then 0 report "3 ... loop
                    // 1" and then "0 ... loop 2".
                    if (n == 0 && Loops == 0)
                    {
                        strStatus = "channels up to date";
                    }
                    else
                    {
                        strStatus = n.ToString() + " packages sync'd on loop " + (++Loops).ToString();
                    }

                    if(StatusChange != null) StatusChange(strStatus);

                    this.VeamsSynchronizedThisLoop += n;
                    this.VeamsSynchronizedAllLoops += n;

                } while (n > 0);

                // After the loop n is always 0, so this tests only whether any pass did work.
                // Passes of 3, 2 and 0 give Loops 3 and the text "5 veams(s) sync'd in 3 loop(s)".
                if (n == 0 && Loops == 0)
                {
                    strStatus = "channels up to date";
                }
                else
                {
                    strStatus = VeamsSynchronizedThisLoop.ToString() + " veams(s) sync'd in " + this.Loops.ToString() + " loop(s)";
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes the final status. The completion event still fires
                // with whatever count was reached.
                strStatus = ex.Message;
                LogException(ex);
            }

            if(StatusChange != null) StatusChange(strStatus);

            if (SyncAllChannelPackagesComplete != null) SyncAllChannelPackagesComplete(this.VeamsSynchronizedThisLoop);
        }

        #region util functions

        /// <summary>
        /// Reset at the start of every pass by SetAllChannelPackagesSyncToPending and incremented
        /// in SyncPackageForChannel by download outcome.
        /// </summary>
        public int PackagesSuccessfullyDownloadedThisSync
        {
            get;
            set;
        }

        public int PackagesUnsuccessfullyDownloadedThisSync
        {
            get;
            set;
        }

        /// <summary>
        /// Counters are zeroed before the null check, so they are reset even when the collection is
        /// missing.
        /// </summary>
        private void SetAllChannelPackagesSyncToPending(ObservableCollection<SSChannel> channels)
        {
            this.PackagesSuccessfullyDownloadedThisSync = 0;
            this.PackagesUnsuccessfullyDownloadedThisSync = 0;

            if (channels == null) return;

            foreach (SSChannel c in channels)
            {
                c.CurrentStatus = "pending....";
            }
        }
        /// <summary>
        /// Returns how many channels in the collection made a download attempt this pass. Channels
        /// whose Packages is null are skipped and marked "no packages".
        /// </summary>
        private int SyncChannelPackage(string strCollectionName, ObservableCollection<SSChannel> channels)
        {
            try
            {
                if (StatusChange != null) StatusChange("syncing " + strCollectionName);
                int nPackagesSynchronized = 0;

                if (channels == null) return nPackagesSynchronized;

                // Iterates a snapshot. Each SyncPackageForChannel call can block for a whole
                // download, during which the dispatcher may replace entries in the live
                // collection.
                List<SSChannel> chanlist = channels.ToList();

                foreach (var c in chanlist)
                {
                    if (c.Packages == null)
                    {
                        LogEvent("no packages for channel:" + c.Name);
                        c.LocalLastSyncResult = "no packages";
                        continue;
                    }
                    if (SyncPackageForChannel(c)) nPackagesSynchronized++;
                }
                if(StatusChange != null) StatusChange(nPackagesSynchronized.ToString() + " package sync'd for " + strCollectionName);

                return nPackagesSynchronized;
            }
            catch (Exception ex)
            {
                // Any exception ends this collection's pass with 0, discarding the count so far.
                // Messages containing "aborted" are reduced to that single word for the status.
                LogException(ex);
                string strError = "error syncing package for " + strCollectionName + " " + ex.Message;
                if (strError.Contains("aborted")) strError = "aborted";
                if(StatusChange != null) StatusChange(strError);
                return 0;
            }
        }
        /// <summary>
        /// Raised by the manifest when a package leaves it. It releases the waiting download when
        /// the removed package is the tracked one, or when no package is tracked. Removals of other
        /// packages are ignored.
        /// </summary>
        private void IncomingManifest_PackageRemoved(SSPackage package)
        {
            if (CurrentlySyncingChannel != null)
            {
                if (CurrentlySyncingChannel.CurrentlySyncingPackage == null || package.ID == CurrentlySyncingChannel.CurrentlySyncingPackage.ID)
                {
                    CurrentlySyncingChannel.OnPropertyChanged(new PropertyChangedEventArgs("CachedPackageCount"));
                    _waitHandle.Set();
                }
            }
        }
        #endregion util functions

        #region Channel Properties

        /// <summary>
        /// The reference point for GetPreviousChannelToPlay and GetNextChannelToPlay, matched by
        /// name.
        /// </summary>
        public SSChannel CurrentChannel
        {
            set
            {
                _CurrentChannel = value;
            }

            get
            {
                return _CurrentChannel;
            }
        }

        /// <summary>
        /// Mirrors the channel's name into CurrentlySyncingChannelName, which raises
        /// PropertyChanged. Assigning null yields a null name through the null-conditional access.
        /// </summary>
        public SSChannel CurrentlySyncingChannel
        {
            set
            {
                _CurrentlySyncingChannel = value;
                try
                {
                    CurrentlySyncingChannelName = value?.Name;
                }
                catch (Exception ex)
                {
                    Beep();
                    LogEvent(ex.Message);
                    LogException(ex);
                }
            }

            get
            {
                return _CurrentlySyncingChannel;
            }
        }

        private void Beep()
        {
            SSUtils.Beep();
        }
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string CurrentlySyncingChannelName
        {
            set
            {
                _CurrentlySyncingChannelName = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("CurrentlySyncingChannelName"));
            }

            get
            {
                return _CurrentlySyncingChannelName;
            }
        }

        /// <summary>
        /// Progress handler attached to each package in SyncPackageForChannel, raised with a
        /// fraction. P0 formatting shows 0.5 as fifty percent with no decimals. With a tracked
        /// package it updates ChannelSyncList and raises PackageSyncEvent. With no tracked package
        /// it reports through ChannelSyncEvent instead.
        /// </summary>
        private void CurrentlySyncingPackage_PercentChanged(float percent)
        {
            string strStatus;
            if (_CurrentlySyncingChannel == null)
            {
                string strLog = "CurrentlySyncingPackage_PercentChanged called with no currently syncing channel (" + percent.ToString("P0") + ")";
                LogEvent(strLog);
                return;
            }
            if (_CurrentlySyncingChannel.CurrentlySyncingPackage == null)
            {
                string strLog = "caching unknown package of " + _CurrentlySyncingChannel.Name + " channel (" + percent.ToString("P0") + ")";
                ChannelSyncEvent(CurrentlySyncingChannel, strLog);
                return;
            }
            ChannelSyncList.SetPercentOnPackage(_CurrentlySyncingChannel.CurrentlySyncingPackage, percent);
            strStatus = "caching [" + percent.ToString("P0") + "] ";

            if (PackageSyncEvent != null) PackageSyncEvent(CurrentlySyncingChannel.CurrentlySyncingPackage, CurrentlySyncingChannel, strStatus);

        }

        /// <summary>
        /// Downloads at most one package for the channel and blocks the calling thread until the
        /// manifest removes it. It returns false when nothing is pending, the next package was
        /// canceled, or the manifest returned null. It returns true after any completed wait,
        /// including an incomplete download.
        /// </summary>
        private bool SyncPackageForChannel(SSChannel channel)
        {
            CurrentlySyncingChannel = channel;

            if(StatusChange != null) StatusChange("synchronizing " + CurrentlySyncingChannel.Name);

            channel.CurrentlySyncingPackagePercent = 0;
            // This timestamp is also what UpdateNextChannel compares against, so a package sync
            // postpones the channel's next server refresh.
            channel.LocalLastSyncTime = DateTime.Now;
            ChannelSyncList.SetCurrentChannel(channel);

            if (ChannelSyncEvent != null) ChannelSyncEvent(CurrentlySyncingChannel, channel.Name);

            SSPackageListItem NewPackage = channel.GetNextPackageToSync();

            // Status comes from the counts before this download. With 0 cached it is "nothing
            // cached"; with 10 of 10 it is "sync complete"; with 4 of 10 it is "syncing... ready
            // to play".
            if (channel.CachedPackageCount == 0)
            {
                channel.CurrentStatus = "nothing cached";
            }
            else
            if (channel.TotalPackageCount == channel.CachedPackageCount)
            {
                channel.CurrentStatus = "sync complete... ready to play";
            }
            else
            {
                channel.CurrentStatus = "syncing... ready to play";
            }

            // Nothing left to fetch: the counts are summarised, the tracked package is cleared,
            // and false tells the caller this channel did no work.
            if (NewPackage == null)
            {
                channel.LocalLastSyncResult = " unviewed and cached: " + channel.UnviewedAndCachedPackageCount.ToString() + " cached: " + channel.CachedPackageCount.ToString() + " unviewed: " + channel.UnviewedPackageCount;

                if (ChannelSyncEvent != null) ChannelSyncEvent(channel, "no packages to sync");
                CurrentlySyncingChannel.CurrentlySyncingPackage = null;
                if (PackageSyncEvent != null) PackageSyncEvent(null, channel, "no packages to sync");

                if (StatusChange != null) StatusChange("sync for '" + channel.Name + "' complete");
                return false;
            }
            // Canceled packages aren't retried here. SyncAllPackagesForChannel calls
            // ResetCanceledDownloads before its loop.
            if (NewPackage.DownloadCanceled)
            {
                string strLog = "package download has been canceled...download can be done manually for package:" + NewPackage.Subject;
                LogEvent(strLog);
                if (StatusChange != null) StatusChange(channel.Name + ":" + strLog);

                return false;
            }
            string strResult;
            string strStatus;
            LogEvent("caching package:" + NewPackage.Subject);
            // The returned manifest package becomes the tracked package.
            // IncomingManifest_PackageRemoved compares against it by ID.
            CurrentlySyncingChannel.CurrentlySyncingPackage = IncomingManifest.AddInboundPackage(NewPackage, false);
            IncomingManifest.Synchronize();
            if (CurrentlySyncingChannel.CurrentlySyncingPackage != null)
            {
                // Forwards this package's progress to CurrentlySyncingPackage_PercentChanged.
                CurrentlySyncingChannel.CurrentlySyncingPackage.PercentChanged += new SSPackage.PercentChangedEventHandler(CurrentlySyncingPackage_PercentChanged);

                if (PackageSyncEvent != null) PackageSyncEvent(channel.CurrentlySyncingPackage, channel, "initializing :" + NewPackage.Subject);
            }
            else
            { 
                if (StatusChange != null) StatusChange("error: addinboundpackage returned null");
                return false;
            }

            // Blocks this worker with no timeout until IncomingManifest_PackageRemoved sets the
            // handle. The handle is a static field replaced before each wait.
            _waitHandle = new AutoResetEvent(false);
            _waitHandle.WaitOne(); //wait for the package to complete

            // FullDownload decides which counter grows. Two successes and one failure give "2
            // veam(s) successfully sync'd ...1 failed attempt(s)".
            if (NewPackage.FullDownload)
            {
                PackagesSuccessfullyDownloadedThisSync++;
                strResult = "caching package complete:";
            }
            else
            {
                PackagesUnsuccessfullyDownloadedThisSync++;
                strResult = "caching package INCOMPLETE:";
            }
            CurrentlySyncingChannel.LocalLastSyncResult = strResult;

            strStatus = PackagesSuccessfullyDownloadedThisSync.ToString() + " veam(s) successfully sync'd";

            if (PackagesUnsuccessfullyDownloadedThisSync > 0)
            {
                strStatus += " ..." + PackagesUnsuccessfullyDownloadedThisSync.ToString() + " failed attempt(s)";
            }

            LogEvent(strResult + NewPackage.Subject + " " + strStatus);


            if (PackageSyncEvent != null) PackageSyncEvent(channel.CurrentlySyncingPackage, channel, strResult + ": " + NewPackage.Subject);
            if (StatusChange != null) StatusChange(strStatus);

            // Clearing the tracked package matters: with none tracked,
            // IncomingManifest_PackageRemoved treats any removal as the release.
            CurrentlySyncingChannel.CurrentlySyncingPackage = null;
            return true;
        }


        /// <summary>
        /// syncs a channel once in a thread so that teh ui doesnt hang
        /// </summary>
        /// <param name="channel"></param>
        public void SyncAllPackagesForChannelInNewThread(SSChannel channel)
        {
            // Asks the channel that is currently syncing to abort before the exclusive run starts.
            if (CurrentlySyncingChannel != null)
            {
                CurrentlySyncingChannel.AbortSync();
            }
            // The thread works on a fresh SSChannel read from channel.xml by name, not on the
            // caller's instance. In-memory changes to the passed object that weren't written
            // aren't seen.
            channel = ReadChannelXML(channel.Name);
            // Stored so StopSyncAllChannelPackages can abort it.
            m_SynchronizeAllPackagesForChannelThread = new Thread(()=> 
            {
                SyncAllPackagesForChannel(channel);
            });

            m_SynchronizeAllPackagesForChannelThread.IsBackground = true;
            m_SynchronizeAllPackagesForChannelThread.Priority = ThreadPriority.Lowest;
            m_SynchronizeAllPackagesForChannelThread.Start();
        }

        /// <summary>
        /// sychronize all packages for a given channel
        /// </summary>
        /// <param name="channel"></param>
        private void SyncAllPackagesForChannel(SSChannel channel)
        {
            // Runs on the exclusive thread. Canceled downloads are reset first, so
            // SyncPackageForChannel's canceled check doesn't stop the loop on previously canceled
            // packages.
            channel.ResetCanceledDownloads();
            if(ChannelSyncEvent !=null) ChannelSyncEvent(channel, channel.Name + " ->exclusive->");
            if(StatusChange != null) StatusChange("exclusively syncing " + channel.Name);
            LogEvent("Syncing channel exclusively:" + channel.Name);
            channel.CurrentStatus = "exclusive sync in progress...";

            channel.LocalLastSyncTime = DateTime.Now;
            // Counts attempts until SyncPackageForChannel returns false. Incomplete downloads
            // count too, because they return true.
            int n = 0;

            while (SyncPackageForChannel(channel)) n++;

            if (ChannelSyncEvent != null) ChannelSyncEvent(channel, channel.Name + ": " + n.ToString() + " packages");
            if(SyncComplete != null) SyncComplete(channel.Name + ": " + n.ToString() + " packages");
        }

        public delegate void SyncCompleteHandler(string strResults);
        public event SyncCompleteHandler SyncComplete;

        public delegate void StatusChangeHandler(string strStatus);
        /// <summary>
        /// StatusChange, ChannelSyncEvent and PackageSyncEvent are raised from worker threads
        /// during package syncs. UI handlers must marshal to the dispatcher themselves.
        /// </summary>
        public event StatusChangeHandler StatusChange;

        public delegate void ChannelSyncEventHandler(SSChannel channel, string strEvent);
        public event ChannelSyncEventHandler ChannelSyncEvent;

        public delegate void PackageSyncEventHandler(SSPackage package, SSChannel channel, string strEvent);
        public event PackageSyncEventHandler PackageSyncEvent;

        public delegate void LogEventHandler(string strEvent);
        public event LogEventHandler FireLogEvent;
        /// <summary>
        /// Does nothing when no one subscribes to FireLogEvent. LogException behaves the same way.
        /// </summary>
        private void LogEvent(string strEvent)
        {
            if (FireLogEvent != null) FireLogEvent(strEvent);
        }

        public delegate void LogExceptionHandler(Exception ex);
        public event LogExceptionHandler FireLogException;
        private void LogException(Exception ex)
        {
            if (FireLogException != null) FireLogException(ex);
        }

        /// <summary>
        /// Removes five punctuation characters and keeps everything else. "Tom &amp; Jerry, Inc."
        /// becomes "Tom  Jerry Inc". Names differing only in those characters, such as "A.B" and
        /// "AB", share one folder.
        /// </summary>
        private string GetChannelStoragePath(string strName)
        {
            string strChannelPath = strName.Replace(".", string.Empty);
            strChannelPath = strChannelPath.Replace("&", string.Empty);
            strChannelPath = strChannelPath.Replace("+", string.Empty);
            strChannelPath = strChannelPath.Replace("!", string.Empty);
            strChannelPath = strChannelPath.Replace(",", string.Empty);


            return Path.Combine(this.ChannelStoragePath, strChannelPath);
        }

        public bool DoesChannelXMLFileExist(string strChannelName)
        {
            // The file name is appended with a backslash, so the path follows the Windows
            // separator convention.
            string strChannelXML = GetChannelStoragePath(strChannelName) + "\\channel.xml";
            return File.Exists(strChannelXML);
        }
        /// <summary>
        /// Reads channel.xml from the channel's storage directory
        /// </summary>
        /// <param name="strChannelName"></param>
        /// <returns></returns>
        public SSChannel ReadChannelXML(string strChannelName)
        {
            // There are three outcomes. A missing file gives a blank channel. A parsed file gives
            // a channel renamed to the requested name with its package update times recomputed. A
            // failure deletes the file and gives a channel whose Status holds the error. Every
            // path returns a new SSChannel.
            string strChannelXML = GetChannelStoragePath(strChannelName) + "\\channel.xml";
            try
            {
                if (!File.Exists(strChannelXML))
                {
                    // OldestPackageUpdateTime is set to now in UTC. UpdateLocalChannelFromServer
                    // sends it to the server as a window bound.
                    return new SSChannel(strChannelName)
                    {
                        Name = strChannelName,
                        OldestPackageUpdateTime = DateTime.UtcNow
                    };
                }
                DataContractSerializer dcs = new DataContractSerializer(typeof(SSChannel));
                using (System.IO.FileStream stream = new System.IO.FileStream(strChannelXML, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // The serializer is built for SSChannel but its result is cast to
                    // TelmeToChannel, and then wrapped in a new SSChannel bound to this manager.
                    TelmeToChannel channel = dcs.ReadObject(stream) as TelmeToChannel;
                    // The stored name is overwritten so the channel stays keyed by the name used
                    // to find its folder.
                    channel.Name = strChannelName;
                    SSChannelManager.LoadLatestAndOldestPackageUpdateTimes(channel);
                    return new SSChannel(channel, this);
                }
            }
            catch (Exception ex)
            {
                // File is corrupt — delete it
                try
                {
                    // After a failed read the file is removed, so the next read takes the
                    // missing-file path and returns a blank channel.
                    File.Delete(strChannelXML);
                }
                catch (Exception ex2)
                {
                    LogEvent("Error in ReadChannelXML deleting '" + strChannelXML + "' :" + ex2.Message);
                }
                LogEvent("Error in ReadChannelXML for '" + strChannelName + "' :" + ex.Message);
                LogException(ex);
                return new SSChannel(strChannelName)
                {
                    Name = strChannelName,
                    Status = ex.Message
                };
            }
        }

        /// <summary>
        /// Leaves both times unchanged when Packages is null. It returns true in every case.
        /// </summary>
        public static bool LoadLatestAndOldestPackageUpdateTimes(TelmeToChannel channel)
        {
            if (channel.Packages != null)
            {

                channel.LatestPackageUpdateTime = SSPackageList.GetLatestPackageUpdateTime(channel.Packages.ToList());
                channel.OldestPackageUpdateTime = SSPackageList.GetOldestPackageUpdateTime(channel.Packages.ToList());
            }
            return true;
        }
        /// <summary>
        /// Creates the channel folder as a side effect. Callers that only test for the file's
        /// existence still leave an empty folder behind.
        /// </summary>
        private string GetChannelXMLPath(string strChannelName)
        {
            string strChannelPath = GetChannelStoragePath(strChannelName);

            // ensure each path exists
            if (!Directory.Exists(strChannelPath))
            {
                Directory.CreateDirectory(strChannelPath);
            }

            return strChannelPath + "\\channel.xml";
        }

        /// <summary>
        /// Writes only when no channel.xml exists yet. Returns false when it exists, otherwise the
        /// write result.
        /// </summary>
        public bool WriteChannelXMLIfItDoesntExist(SSChannel channel)
        {
            if (File.Exists(GetChannelXMLPath(channel.Name))) return false;
            return WriteChannelXML(channel);
        }
        /// <summary>
        /// FileMode.Create truncates any existing file. The serializer is built for SSChannel,
        /// matching ReadChannelXML's reader.
        /// </summary>
        public bool WriteChannelXML(SSChannel channel)
        {
            try
            {
                string path = GetChannelXMLPath(channel.Name);

                // write the incominxg package
                DataContractSerializer dcs = new DataContractSerializer(typeof(SSChannel));
                FileStream fs = new FileStream(path, System.IO.FileMode.Create);
                dcs.WriteObject(fs, channel);

                fs.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogEvent("Error in WriteChannelXML for '" + channel.Name + "' :" + ex.Message);
                LogException(ex);
                return false;
            }
        }

        public ChannelSyncList ChannelSyncList
        {
            get
            {
                return _ChannelSyncList;
            }
            set
            {
                _ChannelSyncList = value;
            }
        }

        /// <summary>
        /// Reading channel.xml can delete a corrupt file. A missing or unreadable file gives a
        /// channel whose cached count decides the answer.
        /// </summary>
        public bool IsChannelReadyToPlay(string strChannelName)
        {
            SSChannel sschannel = new SSChannel(this.ReadChannelXML(strChannelName), this);
            return sschannel.CachedPackageCount > 0;
        }
        #endregion Channel Properties

        #region Subscription Set Management
        // helper functions


        private bool DoesChannelCollectionContainChannel(ObservableCollection<SSChannel> collection, string strChannelName)
        {
            // A null collection means not found. An exception while enumerating, such as the
            // collection changing mid-loop, is logged and also treated as not found.
            if (collection == null) return false;
            try
            {
                foreach (SSChannel c in collection)
                {
                    if ((c != null) && (c.Name == strChannelName)) return true;
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return false;
        }


        /// <summary>
        /// Removes every entry with the name, not just the first. The ToList snapshot lets Remove
        /// run while the matches are iterated.
        /// </summary>
        private bool RemoveChannelFromCollection(ref ObservableCollection<SSChannel> collection, string strChannelName)
        {
            bool bRemoved = false;
            foreach (SSChannel c in collection.Where(c => c.Name == strChannelName).ToList())
            {
                collection.Remove(c);
                bRemoved = true;
            }
            return bRemoved;
        }

        /// <summary>
        /// call this to update the manager from the user returned by the server
        /// </summary>
        /// <param name="bReset"></param>
        public bool SyncUser(bool bReset = false)
        {
            LogEvent(string.Format("SyncUser: called with bReset={0}, ChannelSubscriptions={1}, User.Result={2}",
                bReset,
                ChannelSubscriptions?.Count.ToString() ?? "null",
                User?.Result?.Results));
            try
            {
                if (User == null)
                {
                    SSUtils.Beep();
                    LogEvent("Beep-Error in SSChannelManager:SyncUser()... User is null");
                    return false;
                }

                // The first call, with no collections yet, forces a reset.
                if (ChannelSubscriptions == null)
                    bReset = true;

                if (bReset)
                {
                    // New collection objects replace the old ones. That is why
                    // ChannelSyncList.SetData is given references to the new ones afterwards.
                    ChannelSubscriptions = new ObservableCollection<SSChannel>();
                    UserChannels = new ObservableCollection<SSChannel>();
                    MitarenChannels = new ObservableCollection<SSChannel>();

                    // Enable thread-safe collection access
                    var app = System.Windows.Application.Current;
                    if (app != null)
                    {
                        var subs = this.ChannelSubscriptions;
                        var user = this.UserChannels;
                        var veam = this.MitarenChannels;
                        // Invoke blocks this worker until the dispatcher has registered the three
                        // collections. WPF then takes the given locks when it reads them for
                        // binding while other threads change them.
                        app.Dispatcher.Invoke(() =>
                        {
                            BindingOperations.EnableCollectionSynchronization(subs, _channelSubscriptionsLock);
                            BindingOperations.EnableCollectionSynchronization(user, _userChannelsLock);
                            BindingOperations.EnableCollectionSynchronization(veam, _mitarenChannelsLock);
                        });
                    }

                    // These three channels are the fixed content of MitarenChannels. They are
                    // rebuilt on every reset, rather than being taken from the user's server
                    // record.
                    MitarenChannels.Add(new SSChannel("Ads"));
                    MitarenChannels.Add(new SSChannel("Tutorials"));
                    MitarenChannels.Add(new SSChannel("Alerts"));

                    if (ChannelSyncList != null)
                    {
                        // Queued, not run now. SetData may run after SyncUser has already
                        // returned.
                        System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ChannelSyncList.SetData(User, ref ChannelSubscriptions, ref UserChannels, ref MitarenChannels);
                            }));
                    }
                }

                // A failed server user result stops here with false. A reset done above is kept,
                // leaving only the three fixed channels.
                if (User.Result.Results != TelmeToDBResults.Success)
                {
                    LogEvent("not syncing subscription list : " + User.Result.Message);
                    return false;
                }

                // ensure we have any of the channels in the user's subscription list
                List<SSChannel> newSubscriptions = new List<SSChannel>();
                List<SSChannel> newUserChannels = new List<SSChannel>();
                LogEvent(string.Format("SyncUser: User.ChannelSubscriptions={0}, User.UserChannels={1}",
                    User.ChannelSubscriptions?.Length ?? 0, User.UserChannels?.Length ?? 0));
                if (User.ChannelSubscriptions != null)
                {
                    foreach (string channelName in User.ChannelSubscriptions)
                    {
                        if (DoesChannelCollectionContainChannel(ChannelSubscriptions, channelName) == false)
                        {
                            SSChannel sschannel = new SSChannel(this.ReadChannelXML(channelName), this);
                            // An own channel is still added to the subscriptions, only marked with
                            // a DeactivationReason.
                            if (sschannel.OwnerEmail == User.EmailAddress)  //Fix for channel user is both owner and subscriber which is not allowed
                            {
                                sschannel.DeactivationReason = @"you can not be subscribed to your own channel. it is not possible to do so anymore.";
                            }
                            newSubscriptions.Add(sschannel);
                        }
                    }
                }

                if (User.UserChannels != null)
                {
                    foreach (string channelName in User.UserChannels)
                    {
                        if (DoesChannelCollectionContainChannel(UserChannels, channelName) == false)
                        {
                            // build a new ss channel
                            TelmeToChannel c = this.ReadChannelXML(channelName);

                            // A blank channel, for example from a missing channel.xml, takes its
                            // owner details from the current user.
                            if (string.IsNullOrEmpty(c.OwnerID))
                            {
                                c.OwnerID = User.ID;
                                c.OwnerEmail = User.EmailAddress;
                                c.OwnerName = User.Name;
                            }

                            SSChannel sschannel = new SSChannel(c, this);
                            newUserChannels.Add(sschannel);
                        }
                    }
                }

                LogEvent(string.Format("SyncUser: newSubscriptions={0}, newUserChannels={1}",
                    newSubscriptions.Count, newUserChannels.Count));

                // Anything to change on the combined-subscriptions collection?
                if (newSubscriptions.Count > 0 || newUserChannels.Count > 0)
                {
                    LogEvent("SyncUser: queueing BeginInvoke to add channels + fire event");
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        LogEvent(string.Format("SyncUser BeginInvoke: executing — adding {0} subs + {1} user channels",
                            newSubscriptions.Count, newUserChannels.Count));
                        // Add new subscriptions to the observable collection
                        foreach (SSChannel chan in newSubscriptions)
                        {
                            // Checked again on the dispatcher, because another queued update may
                            // have added the same name after the lists were built.
                            if (!DoesChannelCollectionContainChannel(this.ChannelSubscriptions, chan.Name))
                            {
                                this.ChannelSubscriptions.Add(chan);
                            }
                        }

                        // Add new user channels to the observable collection
                        foreach (SSChannel chan in newUserChannels)
                        {
                            if (!DoesChannelCollectionContainChannel(this.UserChannels, chan.Name))
                            {
                                this.UserChannels.Add(chan);
                            }
                        }

                        LogEvent(string.Format("SyncUser BeginInvoke: collections now have {0} subs, {1} user channels — firing ChannelSetUpdateComplete",
                            ChannelSubscriptions?.Count ?? 0, UserChannels?.Count ?? 0));
                        if (ChannelSetUpdateComplete != null) ChannelSetUpdateComplete(ChannelSet.ChannelSubscriptions, "sync complete");
                    }));
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // An exception returns false, so SyncChannels fires its completion event anyway.
                LogEvent(ex.Message);
                LogException(ex);
            }
            return false;
        }

        #endregion Subscription Set Management

        #region channel management

        /// <summary>
        /// The aliases share values with the five base members, so a switch on the value sends, for
        /// example, AllMine and AllChannels to the ChannelSubscriptionsAndUserChannels case.
        /// </summary>
        public enum ChannelSet
        {
            ChannelSubscriptions,
            UserChannels,
            UserChannelsWithDeactivated,
            ChannelSubscriptionsAndUserChannels,
            SearchResults,
            // Other names the program uses for the same sets.
            ChannelSubscriptionsSearch = SearchResults, recent = SearchResults, UserOwnedChannels = UserChannels,
            AllMine = ChannelSubscriptionsAndUserChannels, AllChannels = ChannelSubscriptionsAndUserChannels,
            Default = ChannelSubscriptions, NoSpecification = ChannelSubscriptions
        }
        public enum SyncModes
        {
            SyncAll,
            SyncSet,
            SyncOne
        }
        // filter by command--return channel set
        private IEnumerable<SSChannel> FilterCommand(ChannelSet set)
        {
            // Returns lazy queries over the live collections. Each enumeration sees later changes,
            // and a change during enumeration throws. The single sets sort newest LastUpdate
            // first. The combined set is unsorted, and a channel in both lists appears twice. It
            // returns null when the needed collections are missing.
            switch (set)
            {
                case ChannelSet.ChannelSubscriptions:
                    if (ChannelSubscriptions == null) return null;
                    return ChannelSubscriptions.OrderByDescending(c => c.LastUpdate);
                case ChannelSet.UserChannels:
                    if (UserChannels == null) return null;
                    return UserChannels.Where(u => string.IsNullOrEmpty(u.DeactivationReason)).OrderByDescending(u => u.LastUpdate);
                case ChannelSet.UserChannelsWithDeactivated:
                    if (UserChannels == null) return null;
                    return UserChannels.OrderByDescending(u => u.LastUpdate);
                case ChannelSet.ChannelSubscriptionsAndUserChannels:
                    if (ChannelSubscriptions != null && UserChannels != null) return ChannelSubscriptions.Concat(UserChannels);
                    if (ChannelSubscriptions != null) return ChannelSubscriptions;
                    return UserChannels;
                case ChannelSet.SearchResults:
                    return SearchChannelsResult;
            }
            return null;
        }

        /// <summary>
        /// Returns the channel just before the current one in CurrentSet. In A, B, C with current B
        /// the result is A. With current A, no match, or missing inputs the result is null.
        /// </summary>
        public SSChannel GetPreviousChannelToPlay()
        {
            if (CurrentSet == null) return null;
            if (CurrentChannel == null) return null;

            SSChannel sschannel = null;
            foreach (SSChannel channel in CurrentSet)
            {
                if (channel.Name == CurrentChannel.Name)
                {
                    return sschannel;
                }
                sschannel = channel;
            }
            return null;
        }
        /// <summary>
        /// Returns the channel just after the current one. In A, B, C with current B the result is
        /// C. With current C the result is null, because the walk doesn't wrap.
        /// </summary>
        public SSChannel GetNextChannelToPlay()
        {
            if (CurrentSet == null) return null;
            if (CurrentChannel == null) return null;

            bool bFoundit = false;
            foreach (SSChannel channel in CurrentSet)
            {
                if (bFoundit) return channel;
                if (channel.Name == CurrentChannel.Name)
                {
                    bFoundit = true;
                    continue;
                }
            }
            return null;
        }
        /// <summary>
        /// call this to filter the cashed channel set and return the results to you
        /// </summary>
        /// <param name="set"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public IEnumerable<SSChannel> FilterCommand(ChannelSet set, TelmeToUser user = null)
        {
            try
            {
                // With a user, a sync is only started here. The set returned now reflects the
                // collections before it finishes, and ChannelSetUpdateComplete signals when to
                // filter again. One-argument calls inside the class bind to the private overload
                // and don't touch CurrentSet.
                if (user != null)
                {
                    // ensure we're synced with outbound user channels
                    // Because this operation takes a server round trip, we need to do it async
                    User = user;
                    SyncChannels(User);
                }
                CurrentSet = FilterCommand(set);
                return CurrentSet;
            }
            catch (Exception ex)
            {
                LogEvent("Exception in FilterCommand: set=" + set.ToString() + ex.Message);
                LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Assigning the client subscribes every completion handler, so it must be set before any
        /// server request.
        /// </summary>
        public TelmeToServiceClient ServiceClient
        {
            set
            {
                _ServiceClient = value;
                InitServiceClient();
            }
            get
            {
                return _ServiceClient;
            }
        }

        /// <summary>
        /// The four search methods each clear the results and send a query string. That string is
        /// "latest", "featured", "keywords:" plus the keywords, or "categories:" plus the
        /// categories.
        /// </summary>
        public void GetLatestChannels()
        {
            // clear the old search results
            SearchChannelsResult = new ObservableCollection<SSChannel>();
            GetChannelsFromServer("latest");
        }

        public void GetFeaturedChannels()
        {
            // clear the old search results
            SearchChannelsResult = new ObservableCollection<SSChannel>();
            GetChannelsFromServer("featured");
        }


        public void SearchChannelsByKeywords(string strKeywords)
        {
            // clear the old search results
            SearchChannelsResult = new ObservableCollection<SSChannel>();
            GetChannelsFromServer("keywords:" + strKeywords);
        }
        public void SearchChannelsByCategories(string strCategories)
        {
            // clear the old search results
            SearchChannelsResult = new ObservableCollection<SSChannel>();
            GetChannelsFromServer("categories:" + strCategories);
        }

        /// <summary>
        /// Only one query string is kept. A second search before the first completes overwrites it.
        /// </summary>
        private void GetChannelsFromServer(string s)
        {
            CurrentSearchString = s;           
            ServiceClient.GetChannelsAsync(s);
        }

        /// <summary>
        /// On an error or a null result the event is logged only: no event is raised and the query
        /// string is left set. Otherwise each result is wrapped and appended, and the event carries
        /// the query.
        /// </summary>
        void serviceClient_GetChannelsCompleted(object sender, TelmeTo.ServiceReference.GetChannelsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                LogEvent("Error in ChannelManager.serviceClient_GetChannelsCompleted()" + e.Error.Message);
                return;
            }
            if (e.Result == null)
            {
                LogEvent("serviceClient_GetChannelsCompleted null result");
                return;
            }
            foreach (TelmeToChannel c in e.Result.ToList())
            {
                SSChannel ssc = new SSChannel(c, this);
                SearchChannelsResult.Add(ssc);
            }

            if (ChannelSetUpdateComplete != null) ChannelSetUpdateComplete(ChannelSet.SearchResults, CurrentSearchString);
            CurrentSearchString = string.Empty;
        }

        /// <summary>
        /// reads the channel.xml from s3
        /// </summary>
        /// <param name="sschannel"></param>
        private TelmeToChannel UpdateChannelFromS3(SSChannel sschannel)
        {
            // The URL is built from the owner ID, the escaped channel name ("My Channel" becomes
            // "My%20Channel"), and a ticks value. The ticks make each request URL distinct.
            // GetResponse blocks the calling thread, and any failure returns null.
            try
            {
                string strUrl = @"https://channel-storage.example/";
                strUrl += sschannel.OwnerID + @"/channels/" + Uri.EscapeDataString(sschannel.Name) + @"/channeldata.xml";
                strUrl += "?ticks=" + DateTime.Now.Ticks.ToString();

                HttpWebRequest httpWebRequest = WebRequest.Create(strUrl) as HttpWebRequest;
                using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {

                    StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream());
                    XmlReader xmlReader = XmlReader.Create(sr);
                    DataContractSerializer dcs = new DataContractSerializer(typeof(TelmeToChannel));
                    TelmeToChannel channel = dcs.ReadObject(xmlReader) as TelmeToChannel;
                    sr.Close();
                    return channel;
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// The new thread only queues the work at Background priority. The channel loop therefore
        /// runs on the dispatcher thread, including each blocking web request and the 50 ms pause
        /// between channels. True means the thread started, not that updates finished.
        /// </summary>
        public bool GetSubscriptionsUpdatesFromS3()
        {
            try
            {
                subscriptionUpdatesThread = new Thread(() =>
                    {
                        System.Windows.Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action( () =>
                        {
                            try
                            {
                                IEnumerable<SSChannel> channels = FilterCommand(ChannelSet.ChannelSubscriptionsAndUserChannels);
                                if (channels != null)
                                {
                                    foreach (SSChannel c in channels)
                                    {
                                        LogEvent("updating channel from s3:" + c.Name);
                                        TelmeToChannel newchan = UpdateChannelFromS3(c);
                                        LogEvent("channel updated from s3:" + c.Name + " :" + c.Packages.Count().ToString());
                                        if (newchan != null)
                                        {
                                            // Merges the downloaded channel into the matching
                                            // local entry and rewrites its channel.xml.
                                            SyncChannelFromServer(newchan);
                                        }

                                        // update the local channel info from the new channel
                                        // notify the sync that a channel has been changed and needs uploading
                                        {
                                            // Raised even when the download failed, so listeners
                                            // receive null in that case.
                                            if (UserChannelUpdated != null)
                                                UserChannelUpdated(newchan);
                                        }
                                        Thread.Sleep(50);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogException(ex);
                            }
                        }));
                    });
                subscriptionUpdatesThread.Priority = ThreadPriority.Lowest;
                subscriptionUpdatesThread.Start();

                // Forces full collections on the calling thread immediately, whether or not the
                // queued work has run yet.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Walks channels oldest LocalLastSyncTime first and refreshes only the first older than
        /// MinutesBetweenSyncs. With channels last synced 7 and 10 hours ago, the 10-hour one is
        /// chosen. That refresh stamps its time to now, so repeated calls step through the stale
        /// channels one per call.
        /// </summary>
        public void UpdateNextChannel()
        {
            IEnumerable<SSChannel> channels = FilterCommand(ChannelSet.ChannelSubscriptionsAndUserChannels);
            if (channels == null) return;
            foreach (SSChannel c in channels.Where(x => x != null).OrderBy(x => x.LocalLastSyncTime).ToList())
            {
                // calculate sync time diff
                if ((DateTime.Now - c.LocalLastSyncTime).TotalMinutes > MinutesBetweenSyncs)
                {
                    LogEvent("UpdateNextChannel: " + c.Name + " Local Last Sync Time: " + c.LocalLastSyncTime.ToString());
                    UpdateLocalChannelFromServer(c);
                    return;
                }
            }
            LogEvent("UpdateNextChannel: all channels synced within the last " + MinutesBetweenSyncs.ToString() + " minutes");
        }

        /// <summary>
        /// Concatenates each channel's PackageList.FilterCommand result for the combined set.
        /// Returns null when neither collection exists.
        /// </summary>
        public IEnumerable<SSPackageListItem> GetChannelSetPackages(string strFilterCommand)
        {
            List<SSPackageListItem> channelPackages = new List<SSPackageListItem>();
            IEnumerable<SSChannel> channels = FilterCommand(ChannelSet.ChannelSubscriptionsAndUserChannels);
            if (channels == null) return null;
            foreach (SSChannel channel in channels.ToList())
            {
                if ((channel != null) && (channel.PackageList != null))
                {
                    IEnumerable<SSPackageListItem> set = channel.PackageList.FilterCommand(strFilterCommand);
                    channelPackages.AddRange(set);
                }
            }
            return channelPackages;
        }
        #endregion channel management

        #region server methods

        public void GetSubscriptionUpdatesFromServer()
        {
            // This plain flag, not the cancellation source, is what rejects a second request while
            // one is outstanding.
            if (AreSubscriptionUpdatesInProgress)
            {
                LogEvent("GetSubscriptionUpdatesFromServer aborted...already in progress");
                return;
            }
            AreSubscriptionUpdatesInProgress = true;
            try
            {
                IEnumerable<SSChannel> channels = FilterCommand(ChannelSet.ChannelSubscriptionsAndUserChannels);
                List <TelmeToChannel> TelmeToChannels = new List <TelmeToChannel>();
                int nchans = 0;
                if (channels != null)
                {
                    foreach (var c in channels)
                    {
                        if (c != null)
                        {
                            // A copy carries only the listed fields. Packages is passed by
                            // reference, and the update times are computed on the copy for the log
                            // line.
                            TelmeToChannel newc = new TelmeToChannel();

                            newc.ID = c.ID;
                            newc.Name = c.Name;
                            newc.Description = c.Description;
                            newc.Packages = c.Packages;
                            newc.DateCreated = c.DateCreated;
                            newc.LastUpdate = c.LastUpdate;
                            newc.Featured = c.Featured;
                            newc.OwnerEmail = c.OwnerEmail;
                            newc.OwnerID = c.OwnerID;
                            newc.OwnerName = c.OwnerName;
                            newc.OwnerAvatar = c.OwnerAvatar;


                            c.Status = "...";
                            string strMessage = "->channel '" + newc.Name + "' to be updated...";
                            if (c.Packages != null && c.Packages.Count() > 0)
                            {
                                LoadLatestAndOldestPackageUpdateTimes(newc);
                                strMessage += " count: " + newc.Packages.Count().ToString() + " oldest update: " + newc.OldestPackageUpdateTime.ToString() + " latest update: " + newc.LatestPackageUpdateTime.ToString();
                            }

                            TelmeToChannels.Add(newc);
                            nchans++;
                            LogEvent(strMessage);
                        }


                    }
                }

                if (ServiceClient != null)
                {
                    // The previous token is canceled before a new one is made. The token is
                    // checked only before the request and to silence logging after a failure, so a
                    // call already in flight isn't interrupted.
                    _subscriptionUpdatesCancellation?.Cancel();
                    _subscriptionUpdatesCancellation = new CancellationTokenSource();
                    var cancellationToken = _subscriptionUpdatesCancellation.Token;

                    new Thread(() => {
                        try
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                LogEvent("GetSubscriptionUpdates cancelled before starting");
                                return;
                            }
                            // A synchronous service call, kept off the caller's thread by the new
                            // thread.
                            ServiceClient.GetSubscriptionUpdates(TelmeToChannels.ToArray());
                        }
                        catch (Exception ex)
                        {
                            if (!cancellationToken.IsCancellationRequested)
                                LogException(ex);
                        }
                    }).Start();
                }
                else
                {
                    SSUtils.Beep();
                    LogEvent("Beep... ServiceClient is null in GetSubscriptionUpdatesFromServer ");
                }

                // Reported at once, counting channels sent, before any reply arrives.
                if (StatusChange != null) StatusChange("getting subscription updates for " + nchans.ToString() + " channels") ;
            }
            catch (Exception ex)
            {
                LogEvent("Exception in SSChannelManager:GetSubscriptionUpdatesFromServer");
                LogEvent(ex.Message);
                // Only exceptions on the calling thread reach here. Failures in the worker thread
                // are logged there and leave the flag set.
                AreSubscriptionUpdatesInProgress = false;
            }
        }

        /// <summary>
        /// True means the last subscription update returned no packages on any channel. It is set
        /// true at the start of the completion and set back to false on the worker thread when a
        /// channel carries packages.
        /// </summary>
        public bool _bSyncComplete = false;
        void ServiceClient_GetSubscriptionUpdatesCompleted(object sender, TelmeTo.ServiceReference.GetSubscriptionUpdatesCompletedEventArgs e)
        {
            // Cleared first, so even an error reply allows a new request.
            AreSubscriptionUpdatesInProgress = false;

            if (e.Error != null)
            {
                LogEvent("error: ServiceClient_GetSubscriptionUpdatesCompleted:" + e.Error.Message);
                if(StatusChange != null) StatusChange("error: "+ e.Error.Message);
                if (SyncComplete != null) SyncComplete(e.Error.Message);
                return;
            }
            try
            {
                _bSyncComplete = true;
                var result = e.Result.ToList();
                string strStatusChange = "";
                // Merges on a new thread. Three channels with 2, 0 and 5 packages give "channels:
                // 3 total veams: 7" and leave _bSyncComplete false.
                Thread t = new Thread(() => {
                    int nChannels = 0;
                    int nVeams = 0;
                    foreach (var channel in result)
                    {
                        nChannels++;
                        int countOfPacksOntheChannel = 0;
                        if (channel.Packages != null)
                        {
                            countOfPacksOntheChannel = channel.Packages.Count();
                            if (countOfPacksOntheChannel > 0)
                                _bSyncComplete = false;
                        }
    
                        nVeams +=  countOfPacksOntheChannel;
    
                        //we're still updating
                        SyncChannelFromServer(channel);
                    }
                    strStatusChange += "channels: " + nChannels.ToString() + " total veams: " + nVeams.ToString();
                        
                    LogEvent("GetSubscriptionUpdatesCompleted: skipping redundant SyncChannels — channels already updated in-memory");
                    if (ChannelSetUpdateComplete != null) ChannelSetUpdateComplete(ChannelSet.ChannelSubscriptions, "subscriptions");

                    if (StatusChange != null) StatusChange(strStatusChange);
                });
                t.Start();
            }
            catch (Exception ex)
            {
                // Shows the full exception text in a message box before logging it.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                LogException(ex);
                LogEvent("Error in SSChannelManager.ServiceClient_GetSubscriptionUpdatesCompleted():" + ex.Message);
            }
        }

        /// <summary>
        /// When updating from the server this function is needed to properly update all subscriptions/user channels
        /// </summary>
        /// <param name="channelFromServer"></param>
        private void SyncChannelFromServer(TelmeToChannel channelFromServer)
        {
            // Finds the first local entry with the server channel's name, looking in subscriptions
            // and then user channels. With no match nothing happens, not even a file write. A
            // match is rebuilt from server data, merged with the local entry's packages, and
            // written to channel.xml. The collection swap then happens on the dispatcher.
            try
            {
                var subscriptions = FilterCommand(ChannelSet.ChannelSubscriptionsAndUserChannels);
                var subList = subscriptions?.ToList();
                if (subList != null)
                {
                    foreach (var c in subList)
                    {
                        if (c != null && c.Name == channelFromServer.Name)
                        {
                            c.CurrentlySyncing = false;
                            string strMessage = string.Empty;
                            int countOfPacksOntheChannel = 0;
                            if (channelFromServer.Packages != null)
                            {
                                countOfPacksOntheChannel = channelFromServer.Packages.Count();
                                strMessage = "<-channel '" + channelFromServer.Name + "' returned from server with " + countOfPacksOntheChannel.ToString() +
                                    " packages- oldest: " + SSPackageList.GetOldestPackageUpdateTime(channelFromServer.Packages.ToList()).ToString() +
                                    " latest: " + SSPackageList.GetLatestPackageUpdateTime(channelFromServer.Packages.ToList()).ToString();
                            }
                            // An empty or null package list replaces the message with the "no
                            // packages" text.
                            if (countOfPacksOntheChannel == 0) strMessage = "<-channel '" + channelFromServer.Name + "' returned from server with no packages";

                            try
                            {
                                // SyncPackages receives the old local entry, so the new object can
                                // take over whatever local package state that method carries
                                // across.
                                SSChannel newsschannel = new SSChannel(channelFromServer, this);
                                newsschannel.SyncPackages(c);
                                this.WriteChannelXML(newsschannel);
                                strMessage += " cached package count: " + newsschannel.CachedPackageCount.ToString();
                                LogEvent(strMessage);

                                // Create a lambda expression that will run on the UI thread
                                Action uiUpdateAction = () =>
                                    {
                                        try
                                        {
                                            // Membership comes from the user's server lists, not
                                            // from where the match was found. The same new
                                            // instance can replace entries in both collections.
                                            if (User.ChannelSubscriptions != null &&
                                                User.ChannelSubscriptions.Contains(channelFromServer.Name))
                                            {
                                                // Update UI collection with thread-safe operation
                                                foreach (SSChannel existingChannel in ChannelSubscriptions
                                                             .Where(x => x.Name == channelFromServer.Name).ToList())
                                                {
                                                    ChannelSubscriptions.Remove(existingChannel);
                                                }

                                                ChannelSubscriptions.Add(newsschannel);
                                            }

                                            if (User.UserChannels != null && User.UserChannels.Contains(channelFromServer.Name))
                                            {
                                                // Update UI collection with thread-safe operation
                                                foreach (SSChannel existingschannel in UserChannels
                                                             .Where(x => x.Name == channelFromServer.Name).ToList())
                                                {
                                                    UserChannels.Remove(existingschannel);
                                                }

                                                UserChannels.Add(newsschannel);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogException(ex);
                                        }
                                    };
                                // Queued at Background priority. Without an Application nothing is
                                // swapped, although channel.xml has already been rewritten.
                                System.Windows.Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, uiUpdateAction);
                            }
                            catch (Exception ex)
                            {
                                LogException(ex);
                            }
                            // Stops at the first match. A channel present in both collections is
                            // merged once, and the dispatcher action updates both.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Exception in SyncChannelFromServer:" + ex.Message);
                LogException(ex);
            }
        }
        #endregion server methods

        #region launch user channel creation dialog

        public delegate void UserChannelCreatedHandler(TelmeToChannel channel);
        public event UserChannelCreatedHandler UserChannelCreatedComplete;
        #endregion launch user channel creation dialog

        #region launch user channel delete dialog

        public delegate void UserChannelDeletedHandler(TelmeToChannel channel);
        public event UserChannelDeletedHandler UserChannelDeletedComplete;
        #endregion launch user channel delete dialog

        #region launch user channel create dialog

        /// <summary>
        /// Arguments are the server result, the old name, and the new name kept from
        /// RenameChannelOnServer.
        /// </summary>
        public event Action<TelmeToDBResult, string, string> ChannelRenamed;
        public delegate void UserChannelUpdatedHandler(TelmeToChannel channel);
        public event UserChannelUpdatedHandler UserChannelUpdated;

        #endregion

        public delegate void UpdateUserSubscriptionHandler(TelmeToChannel channel, bool bSubscribed);
        public event UpdateUserSubscriptionHandler UserSubscriptionChangeComplete;

        /// <summary>
        /// currentSet tells listeners which set changed; strSearch carries the query or a short
        /// label such as "sync complete".
        /// </summary>
        public delegate void ChannelSetUpdateCompleteHandler(ChannelSet currentSet, string strSearch);
        public event ChannelSetUpdateCompleteHandler ChannelSetUpdateComplete;

        public delegate void PackageRemovedFromChannelHandler(string strPackageID, string strChannelName, string strResults);
        public event PackageRemovedFromChannelHandler PackageRemovedFromChannel;

        public delegate void PackagesRemovedFromChannelReceivedHandler(string strChannelName, TelmeToPackage[] packages, string strError);
        public event PackagesRemovedFromChannelReceivedHandler PackagesRemovedFromChannelReceived;

        public delegate void PackageRestoredToChannelHandler(string strPackageID, string strChannelName, string strResults);
        public event PackageRestoredToChannelHandler PackageRestoredToChannel;

        #region subscribe/unsubscribe to channel

        /// <summary>
        /// The update is optimistic. The channel is added locally and the change event fires before
        /// the server replies, and the completion fires it again. Requires User and ServiceClient
        /// to be set.
        /// </summary>
        public void SubscribeToChannel(SSChannel channel)
        {
            LogEvent("subscribing to " + channel.Name);
            ServiceClient.SubscribeToChannelAsync(User.ID, channel.Name);

            channel.Status = "subscribing";

            if (DoesChannelCollectionContainChannel(ChannelSubscriptions, channel.Name) == false)
            {
                ChannelSubscriptions.Add(channel);
            }
            SubscriptionsChangesInProgress.Add(channel.Name);
            if (UserSubscriptionChangeComplete != null) UserSubscriptionChangeComplete(channel, true);
        }

        void ServiceClient_SubscribeToChannelCompleted(object sender, TelmeTo.ServiceReference.SubscribeToChannelCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UserMessage(e.Error.Message);
                LogEvent(e.Error.Message);
                return;
            }
            // The server's Result.Message is taken as the channel name. It clears the pending
            // entry and finds the local channel.
            string message = e.Result.Message;
            SubscriptionsChangesInProgress.Remove(message);  //this one is no longer needed...no reason to hold on to this entry
            foreach (SSChannel channel in ChannelSubscriptions)
            {

                if (channel.Name == message)
                {
                    if (UserSubscriptionChangeComplete != null) UserSubscriptionChangeComplete(channel, true);
                    return;
                }
            }

            //not found so build it
            string strChannelPath = GetChannelXMLPath(message);
            SSChannel schannel;
            if (File.Exists(strChannelPath))  //load the local version
            {
                schannel = new SSChannel(this.ReadChannelXML(message), this);
            }
            else
            {
                schannel = new SSChannel(message);
            }

            // A channel missing locally is inserted at the top, built from channel.xml when one
            // exists or from its name alone.
            ChannelSubscriptions.Insert(0, schannel);
            if (UserSubscriptionChangeComplete != null) UserSubscriptionChangeComplete(schannel, true);
        }


        /// <summary>
        /// Deletes the local channel.xml and removes the first matching subscription before
        /// contacting the server. The change event fires at once with false.
        /// </summary>
        public void UnsubscribeFromChannelWithComments(SSChannel channel, string strComments)
        {
            channel.WaitMessage = "unsubscribing";
LogEvent("unsubscribing from " + channel.Name);
            // delete the local version
            string strChannelPath = GetChannelXMLPath(channel.Name);
            try {
                File.Delete(strChannelPath);
            } catch (Exception exception) {
                LogException(exception);
                LogEvent(exception.Message);
            }
            // The break is required: removing from the collection while the foreach continues
            // would invalidate its enumerator.
            foreach (SSChannel c in ChannelSubscriptions) {
                if (c.Name == channel.Name) {
                    ChannelSubscriptions.Remove(c);
                    break;
                }
            }

            ServiceClient.UnsubscribeFromChannelWithCommentsAsync(User.ID, channel.Name, strComments);
            SubscriptionsChangesInProgress.Add(channel.Name);
            if (UserSubscriptionChangeComplete != null) UserSubscriptionChangeComplete(channel, false);
        }

        /// <summary>
        /// Removes by the name in Result.Message. The request already removed the entry locally, so
        /// this usually finds nothing and raises no event. Returning right after Remove keeps the
        /// enumerator from being used after the change.
        /// </summary>
        void ServiceClient_UnsubscribeFromChannelWithCommentsCompleted(object sender, TelmeTo.ServiceReference.UnsubscribeFromChannelWithCommentsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UserMessage(e.Error.Message);
                LogEvent("Error in SSChannelManager:ServiceClient_UnsubscribeFromChannelCompleted: " + e.Error.Message);
                return;
            }
            string message = e.Result.Message;
            SubscriptionsChangesInProgress.Remove(message);  //this one is no longer needed...no reason to hold on to this entry

            foreach (SSChannel channel in ChannelSubscriptions)
            {
                if (channel.Name == message)
                {
                    ChannelSubscriptions.Remove(channel);
                    if (UserSubscriptionChangeComplete != null) UserSubscriptionChangeComplete(channel, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Same handling as the with-comments completion: clear the pending name, remove the first
        /// match, and raise the event.
        /// </summary>
        void ServiceClient_UnsubscribeFromChannelCompleted(object sender, TelmeTo.ServiceReference.UnsubscribeFromChannelCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UserMessage(e.Error.Message);
                LogEvent("Error in SSChannelManager:ServiceClient_UnsubscribeFromChannelCompleted: " + e.Error.Message);
                return;
            }
            string message = e.Result.Message;
            SubscriptionsChangesInProgress.Remove(message);  //this one is no longer needed...no reason to hold on to this entry

            foreach (SSChannel channel in ChannelSubscriptions)
            {
                if (channel.Name == message)
                {
                    ChannelSubscriptions.Remove(channel);
                    if (UserSubscriptionChangeComplete != null) UserSubscriptionChangeComplete(channel, false);
                    return;
                }
            }
        }
        #endregion subscribe/unsubscribe to channel

        /// <summary>
        /// A synchronous server call that blocks the caller. True only for Success; exceptions are
        /// logged and rethrown.
        /// </summary>
        public bool IsChannelNameAvailable(string strChannelName)
        {
            try
            {
                TelmeToDBResult channel = ServiceClient.IsChannelNameAvailable(strChannelName);
                if (channel.Results == TelmeToDBResults.Success) return true;

            }
            catch (Exception ex)
            {
                LogException(ex);
                throw;
            }
            return false;
        }

        public void UpdateUserChannelOnServer(TelmeToUser owner, TelmeToChannel sschannel)
        {
            this.User = owner;
            LogEvent("calling server to update user channel on server '" + sschannel.Name + "'");

            // A null ID is only logged; the update request is still sent.
            if (sschannel.ID == null)
            {
                LogEvent("error in updatechannelonserver ... channel id is null");
                SSUtils.Beep();
            }
            // ensure that we dont pass the packages
            TelmeToChannel updatedchannel = new TelmeToChannel();
            updatedchannel.ID = sschannel.ID;
            updatedchannel.Name = sschannel.Name;
            updatedchannel.LCName = sschannel.LCName;
            updatedchannel.Description = sschannel.Description;
            updatedchannel.Packages = sschannel.Packages;
            updatedchannel.DateCreated = sschannel.DateCreated;
            updatedchannel.LastUpdate = sschannel.LastUpdate;
            updatedchannel.Featured = sschannel.Featured;

            updatedchannel.AdsensePublisherID = sschannel.AdsensePublisherID;
            updatedchannel.VerticalBanner = sschannel.VerticalBanner;
            updatedchannel.HorizontalBanner = sschannel.HorizontalBanner;

            updatedchannel.BannerURL = sschannel.BannerURL;

            // ShareOptions is copied element by element. A null list is sent as the single entry
            // "none".
            if (sschannel.ShareOptions != null)
            {
                updatedchannel.ShareOptions = new string[sschannel.ShareOptions.Count()];
                for (int i = 0; i < sschannel.ShareOptions.Count(); i++)
                {
                    updatedchannel.ShareOptions[i] = sschannel.ShareOptions[i];
                }
            }
            else
            {
                // ensure we never change our share options to null
                updatedchannel.ShareOptions = new string[1];
                updatedchannel.ShareOptions[0] = "none";
            }

            if (sschannel.Moderators != null)
            {
                updatedchannel.Moderators = sschannel.Moderators.ToArray();
            }
            // Owner fields always come from the owner argument, overriding whatever the channel
            // held. Fields not copied above are not sent.
            updatedchannel.OwnerEmail = owner.EmailAddress;
            updatedchannel.OwnerID = owner.ID;
            updatedchannel.OwnerName = owner.Name;

            ServiceClient.UpdateUserChannelAsync(owner, updatedchannel); // we handle the event here
        }
        void SSChannelManager_UserChannelUpdated(TelmeToChannel channel)
        {
            // this isn't used
            if (channel.Result.Results == TelmeToDBResults.Success)
            {
                LogEvent(channel.Name + " user channel update completed...." + channel.Result.Message);
                SyncChannelFromServer(channel);
                this.SyncChannels(User);
            }
            if (UserChannelUpdated != null) UserChannelUpdated(channel);
        }
        /// <summary>
        /// On success the returned channel is merged and a user sync is started, which is skipped
        /// if one is already running; then UserChannelUpdated fires. On error a stand-alone channel
        /// with an Error result is sent instead. Its Name is null, so that log line starts with
        /// spaces.
        /// </summary>
        void ServiceClient_UpdateUserChannelCompleted(object sender, TelmeTo.ServiceReference.UpdateUserChannelCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                TelmeToChannel channel = e.Result;
                LogEvent(channel.Name + " user channel update completed...." + channel.Result.Message);
                SyncChannelFromServer(channel);
                this.SyncChannels(User);
                if (UserChannelUpdated != null) UserChannelUpdated(channel);
                return;
            }

            // handle an error
            TelmeToChannel failedResult = new TelmeToChannel();
            failedResult.Result = new TelmeToDBResult();
            failedResult.Result.Results = TelmeToDBResults.Error;
            failedResult.Result.Message = e.Error.Message;
            LogEvent(failedResult.Name + "  user channel update error...." + e.Error.Message);
            if (UserChannelUpdated != null) UserChannelUpdated(failedResult);
            LogEvent("error returned to ServiceClient_UpdateUserChannelCompleted:" + e.Error.Message);
            LogException(e.Error);

        }

        private string m_strRenameOldName;
        private string m_strRenameNewName;
        public void RenameChannelOnServer(string oldName, string newName, string ownerID)
        {
            // Kept so the completion can report both names. Only the latest rename is remembered.
            this.m_strRenameOldName = oldName;
            this.m_strRenameNewName = newName;
            LogEvent("calling server to rename channel '" + oldName + "' to '" + newName + "'");
            ServiceClient.RenameChannelAsync(oldName, newName, ownerID);   // we handle the event here
        }

        /// <summary>
        /// Success starts a user sync. ChannelRenamed fires in every case with the stored names and
        /// either the server result or a built Error result.
        /// </summary>
        void ServiceClient_RenameChannelCompleted(object sender, TelmeTo.ServiceReference.RenameChannelCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                TelmeToDBResult result = e.Result;
                LogEvent("RenameChannel completed: " + result.Message);
                if (result.Results == TelmeToDBResults.Success)
                {
                    SyncChannels(User);
                }
                ChannelRenamed?.Invoke(result, m_strRenameOldName, m_strRenameNewName);
                return;
            }

            LogEvent("RenameChannel error: " + e.Error.Message);
            LogException(e.Error);
            TelmeToDBResult errorResult = new TelmeToDBResult();
            errorResult.Results = TelmeToDBResults.Error;
            errorResult.Message = e.Error.Message;
            ChannelRenamed?.Invoke(errorResult, m_strRenameOldName, m_strRenameNewName);
        }

        /// <summary>
        /// Single-slot caller callback for the next GetChannel completion.
        /// UpdateLocalChannelFromServer replaces it.
        /// </summary>
        private EventHandler<TelmeTo.ServiceReference.GetChannelCompletedEventArgs> GetChannelCompletedEvent;

        /// <summary>
        /// this function is called to bring us up to date when a channel needs syncing
        /// </summary>
        /// <param name="sschannel"></param>
        /// <param name="CompletedEvent"></param>
        public void UpdateLocalChannelFromServer(SSChannel sschannel, EventHandler<TelmeTo.ServiceReference.GetChannelCompletedEventArgs> CompletedEvent = null)
        {
            // Stamping LocalLastSyncTime keeps UpdateNextChannel from choosing this channel again
            // for MinutesBetweenSyncs.
            sschannel.CurrentlySyncing = true;
            sschannel.LocalLastSyncTime = DateTime.Now;

            // only the latest completion handler is kept
            if (GetChannelCompletedEvent != null)
            {
                // Every previous handler is removed, so only the latest caller's callback fires.
                // Passing null leaves none.
                foreach (Delegate handler in GetChannelCompletedEvent.GetInvocationList())
                {
                    GetChannelCompletedEvent -= (EventHandler<TelmeTo.ServiceReference.GetChannelCompletedEventArgs>)handler;
                }
            }
            GetChannelCompletedEvent += CompletedEvent;

            // The channel.xml copy supplies the update-time window sent to the server. A missing
            // file gives an oldest time of now.
            SSChannel schannel = ReadChannelXML(sschannel.Name);
            LogEvent("calling server to update local channel from server '" + sschannel.Name + "' oldest: " + schannel?.OldestPackageUpdateTime.ToString() + " latest:" + schannel?.LatestPackageUpdateTime.ToString());
            ServiceClient.GetChannelAsync(sschannel.Name, schannel.OldestPackageUpdateTime, schannel.LatestPackageUpdateTime);
        }

        void ServiceClient_GetChannelCompleted(object sender, TelmeTo.ServiceReference.GetChannelCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                TelmeToChannel channel = e.Result;   // this channel could be the results of a subscription list of channels
                // A null result means up to date. The early return skips the caller's callback.
                if (channel == null)
                {
                    LogEvent("ServiceClient_GetChannelCompleted:channel is up to date");
                    return;
                }
                LogEvent(channel.Name + " get completed...." + channel.Result.Message);

                // NotFound results are merged as well as Success results.
                if (channel.Result.Results == TelmeToDBResults.Success || channel.Result.Results == TelmeToDBResults.NotFound)
                {
                    SyncChannelFromServer(channel);
                }
            }
            else
            {
                LogException(e.Error);
                LogEvent("error getting channel:" + e.Error.Message);
            }
            try
            {
                // Runs for errors too. Exceptions thrown by the caller's callback are logged
                // instead of propagating.
                if (GetChannelCompletedEvent != null) GetChannelCompletedEvent(sender, e);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// The result arrives through ServiceClient_RegisterUserChannelCompleted and
        /// UserChannelCreatedComplete.
        /// </summary>
        public void RegisterNewUserChannel(TelmeToChannel channel)
        {
            ServiceClient.RegisterUserChannelAsync(User, channel);
        }

        public void UnregisterUserChannel(TelmeToChannel channel)
        {
            ServiceClient.UnregisterUserChannelAsync(User, channel.Name);
        }

        /// <summary>
        /// Relays the server's channel to UserChannelDeletedComplete.
        /// </summary>
        void ServiceClient_UnregisterUserChannelCompleted(object sender, TelmeTo.ServiceReference.UnregisterUserChannelCompletedEventArgs e)
        {
            TelmeToChannel channel = e.Result;
            string strResult = channel.Result.Message;
            if (UserChannelDeletedComplete != null) UserChannelDeletedComplete(channel);
        }

        #region Remove and Restore packages

        // initiate a remove package call
        public void RemovePackageFromChannel(string strPackageID, string strChannelName)
        {
            ServiceClient.RemovePackageFromChannelAsync(strPackageID, strChannelName);
        }

        /// <summary>
        /// A success message is split around " removed from " or " not found in ". "pkg42 removed
        /// from News" gives ID "pkg42" and channel "News". If neither clue is found it beeps and
        /// returns with no event. A non-success result fires the event with empty ID and channel.
        /// </summary>
        private void ServiceClient_RemovePackageFromChannelCompleted(object sender, TelmeTo.ServiceReference.RemovePackageFromChannelCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UserMessage("error removing package from channel:" + e.Error.Message);
                return;
            }
            TelmeToDBResult result = e.Result;
            string strResults = result.Message;
            string strChannelName = string.Empty;
            string strPackageID = string.Empty;
            if (result.Results != TelmeToDBResults.Success)
            {
                SSUtils.Beep();
                LogEvent(strResults);
            }
            else
            {
                string strClue = " removed from ";
                int n = strResults.IndexOf(strClue);
                if (n == -1)
                {
                    strClue = " not found in ";
                    n = strResults.IndexOf(strClue);
                    LogEvent(strResults);
                }
                if (n == -1)
                {
                    Beep();
                    LogEvent(strResults);
                    return;
                }


                strPackageID = strResults.Substring(0, n).Trim();
                strChannelName = strResults.Substring(n + strClue.Length);
            }
            if (PackageRemovedFromChannel != null) PackageRemovedFromChannel(strPackageID, strChannelName, strResults);
        }

        // get removed packages from a channel
        public void GetPackagesRemovedFromChannel(string strChannelName)
        {
            m_strRemovedFetchChannelName = strChannelName;
            ServiceClient.GetPackagesRemovedFromChannelAsync(strChannelName);
        }

        /// <summary>
        /// Reports against the name stored by the last request. Errors pass null packages plus the
        /// message; success passes the packages, with a null array logged as 0.
        /// </summary>
        private void ServiceClient_GetPackagesRemovedFromChannelCompleted(object sender, TelmeTo.ServiceReference.GetPackagesRemovedFromChannelCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                LogException(e.Error);
                LogEvent("error getting removed packages for '" + m_strRemovedFetchChannelName + "':" +  e.Error.Message);
                if (PackagesRemovedFromChannelReceived != null) PackagesRemovedFromChannelReceived(m_strRemovedFetchChannelName, null, e.Error.Message);
                return;
            }
            TelmeToPackage[] packages = e.Result;
            LogEvent("removed packages received for '" + m_strRemovedFetchChannelName + "': " + (packages == null ? 0 : packages.Length).ToString());
            if (PackagesRemovedFromChannelReceived != null) PackagesRemovedFromChannelReceived(m_strRemovedFetchChannelName, packages, null);
        }

        // restore a package to a channel
        public void RestorePackage(string strPackageID, string strChannelName)
        {
            // Kept for the completion event, which doesn't return them.
            m_strRestorePackageID = strPackageID;
            m_strRestoreChannelName = strChannelName;
            ServiceClient.RestorePackageToChannelAsync(strPackageID, strChannelName);
        }

        /// <summary>
        /// The event fires on error with the error text, and also on non-success with the server
        /// message.
        /// </summary>
        private void ServiceClient_RestorePackageToChannelCompleted(object sender, TelmeTo.ServiceReference.RestorePackageToChannelCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                LogException(e.Error);
                UserMessage("error restoring package to channel:" + e.Error.Message);

                if (PackageRestoredToChannel != null) PackageRestoredToChannel(this.m_strRestorePackageID, m_strRestoreChannelName, e.Error.Message);
                return;
            }
            TelmeToDBResult result = e.Result;
            string strResults = result.Message;
            if (result.Results != TelmeToDBResults.Success)
            {
                SSUtils.Beep();
                LogEvent(strResults);
            }

            if (PackageRestoredToChannel != null) PackageRestoredToChannel(this.m_strRestorePackageID, m_strRestoreChannelName, strResults);
        }
        #endregion Remove and Restore packages

        // given an item and a channel, find the thnext package in the channel sequence

        public TelmeToPackage GetNextPackageToPlay(SSPackageListItem CurrentItem, string strFolderOrChannelName, bool bLocalOnly = true)
        {
            // Searches subscriptions only, taking the first channel whose name matches. Returns
            // null when none matches.
            if (ChannelSubscriptions != null)
            {
                foreach (SSChannel channel in ChannelSubscriptions)
                {
                    if (channel.Name != strFolderOrChannelName) continue;
                        return GetNextPackageToPlayFromPackages(CurrentItem, channel.Packages.ToList());
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the package after the current one, wrapping at the end. With a, b, c, current b
        /// gives c and current c gives a. An ID not found or an empty list gives null.
        /// </summary>
        public TelmeToPackage GetNextPackageToPlayFromPackages(SSPackageListItem CurrentItem, List<TelmeToPackage> packages)
        {
            for (int i = 0; i < packages.Count(); i++)
            {
                if (packages[i].ID == CurrentItem.ID)
                {
                    if (i < packages.Count - 1)
                    {
                        return packages[i + 1];
                    }
                    else
                    {
                        // wrap to top
                        return packages[0];
                    }
                }
            }
            return null;
        }

        #region Schedule Info

        /// <summary>
        /// Time-of-day bounds of the daily sync window. Start plus today's date gives
        /// CurrentScheduledSyncStartTime.
        /// </summary>
        public TimeSpan ScheduledSyncStartTime { get; set; }

        public TimeSpan ScheduledSyncEndTime { get; set; }

        public DateTime CurrentScheduledSyncStartTime { get { return DateTime.Today + ScheduledSyncStartTime; } }

        /// <summary>
        /// An end earlier than the start means an overnight window. Start 22:00 and end 06:00 put
        /// the end at 06:00 tomorrow.
        /// </summary>
        public DateTime CurrentScheduledSyncEndTime
        {
            get
            {
                DateTime endTime = DateTime.Today + ScheduledSyncEndTime;
                if (endTime < CurrentScheduledSyncStartTime)
                {
                    return endTime.AddDays(1);
                }
                return endTime;
            }
        }

        /// <summary>
        /// If today's start has passed, the next start is tomorrow. At 23:00 with start 22:00 that
        /// is 22:00 tomorrow.
        /// </summary>
        public DateTime NextScheduledSyncStartTime
        {
            get
            {
                if (CurrentScheduledSyncStartTime < DateTime.Now)
                {
                    return CurrentScheduledSyncStartTime.AddDays(1);
                }
                else return CurrentScheduledSyncStartTime;
            }
        }
        /// <summary>
        /// With start 22:00, end 06:00 and now 23:00, the current end is 06:00 tomorrow. That is
        /// still before the next start at 22:00 tomorrow, so a day is added, giving 06:00 the day
        /// after tomorrow.
        /// </summary>
        public DateTime NextScheduledSyncEndTime
        {
            get
            {
                DateTime endTime = CurrentScheduledSyncEndTime;

                // if we're already past the scheduled sync end time, move to tomorrow
                if (endTime < DateTime.Now) endTime = endTime.AddDays(1);

                // if the sync end time is before the sync start time, move it ahead a day
                if (endTime < NextScheduledSyncStartTime)
                {
                    endTime = endTime.AddDays(1);
                }
                return endTime;
            }
        }
        /// <summary>
        /// True only between today's start and the current end. With 09:00 to 17:00 it is true at
        /// 12:00 and false at 18:00.
        /// </summary>
        public bool IsCurrentTimeInSchedule
        { get
            {
                if (CurrentScheduledSyncStartTime > DateTime.Now)
                {
                    return false;
                }
                if (CurrentScheduledSyncEndTime < DateTime.Now)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Time until NextScheduledSyncStartTime, which is never in the past.
        /// </summary>
        private TimeSpan DurationToNextSync
        {
            get { return NextScheduledSyncStartTime - DateTime.Now; }
        }

        /// <summary>
        /// Length of the next window. The 22:00 to 06:00 example gives 8 hours.
        /// </summary>
        private TimeSpan DurationOfSyncSchedule
        {
            get { return NextScheduledSyncEndTime - NextScheduledSyncStartTime; }
        }

        /// <summary>
        /// Any date other than today is labelled "tomorrow". Durations show only the TimeSpan Hours
        /// and Minutes components, so 90 minutes reads "1 hours 30 minutes".
        /// </summary>
        public string DebugString
        {
            get
            {

                try
                {
                    string strRet = "";
                    string nl = Environment.NewLine;
                    strRet += " IsCurrentTimeInSchedule:";
                    strRet += this.IsCurrentTimeInSchedule;
                    strRet += nl;
                    strRet += "ScheduledSyncStartTime:";
                    strRet += ScheduledSyncStartTime.Hours.ToString();
                    strRet += nl;
                    strRet += " ScheduledSyncEndTime:";
                    strRet += ScheduledSyncEndTime.Hours.ToString();
                    strRet += nl;
                    strRet += " CurrentScheduledSyncStartTime:";
                    strRet += (CurrentScheduledSyncStartTime.Date == DateTime.Today) ? " today " : " tomorrow ";
                    strRet += CurrentScheduledSyncStartTime.ToString("h tt");
                    strRet += nl;
                    strRet += " CurrentScheduledSyncEndTime:";
                    strRet += (CurrentScheduledSyncEndTime.Date == DateTime.Today) ? " today " : " tomorrow ";
                    strRet += CurrentScheduledSyncEndTime.ToString("h tt");
                    strRet += nl;
                    strRet += " NextScheduledSyncStartTime:";
                    strRet += (NextScheduledSyncStartTime.Date == DateTime.Today) ? " today " : " tomorrow ";
                    strRet += NextScheduledSyncStartTime.ToString("h tt");
                    strRet += nl;
                    strRet += " NextScheduledSyncEndTime:";
                    strRet += (NextScheduledSyncEndTime.Date == DateTime.Today) ? " today " : " tomorrow ";
                    strRet += NextScheduledSyncEndTime.ToString("h tt");
                    strRet += nl;
                    strRet += " DurationToNextSync:";
                    strRet += DurationToNextSync.Hours.ToString() + " hours " + DurationToNextSync.Minutes.ToString() + " minutes";
                    strRet += nl;
                    strRet += " DurationOfSyncSchedule:";
                    strRet += DurationOfSyncSchedule.Hours.ToString() + " hours";
                    strRet += nl;
                    return strRet;
                }
                catch (Exception ex)
                {
                    LogException(ex);
                    return "err";
                }
            }
        }
        #endregion Schedule Info

        /// <summary>
        /// Uses today's window and the short time format of the current culture.
        /// </summary>
        public string TimeSettingsString
        {
            get
            {
                return string.Format("{0} to {1}", CurrentScheduledSyncStartTime.ToShortTimeString(), CurrentScheduledSyncEndTime.ToShortTimeString());
            }
        }
        /// <summary>
        /// Outside the window the text uses format items 2 to 4. A start 3 h 15 m away for an
        /// 8-hour window gives "3 hours, 15 minutes from now for 8 hours".
        /// </summary>
        public string TimeCalcString
        {
            get
            {
                if (this.IsCurrentTimeInSchedule)
                {
                    return "synchronization is currently scheduled to occur until " + CurrentScheduledSyncEndTime.ToShortTimeString();
                }
                else
                {
                    return string.Format("{2} hours, {3} minutes from now for {4} hours",
                        CurrentScheduledSyncStartTime.ToShortTimeString(),
                        CurrentScheduledSyncEndTime.ToShortTimeString(),
                        DurationToNextSync.Hours,
                        DurationToNextSync.Minutes,
                        DurationOfSyncSchedule.Hours);
                }
            }
        }
        #endregion

        /// <summary>
        /// Static, so it is shared by every manager instance. SyncPackageForChannel replaces it
        /// before each wait, and IncomingManifest_PackageRemoved sets whichever instance is
        /// current.
        /// </summary>
        private static EventWaitHandle _waitHandle = new AutoResetEvent(false);
        // Lock objects for thread-safe collection access
        private static readonly object _channelSubscriptionsLock = new object();
        private static readonly object _userChannelsLock = new object();
        private static readonly object _mitarenChannelsLock = new object();

        /// <summary>
        /// Cancel all subscription update polling - call before navigating away
        /// </summary>
        public void CancelSubscriptionUpdates()
        {
            // Cancels, disposes and forgets the source, and GetSubscriptionUpdatesFromServer makes
            // a new one next time. AreSubscriptionUpdatesInProgress isn't cleared here.
            try
            {
                if (_subscriptionUpdatesCancellation != null)
                {
                    LogEvent("Cancelling subscription updates thread");
                    _subscriptionUpdatesCancellation.Cancel();
                    _subscriptionUpdatesCancellation.Dispose();
                    _subscriptionUpdatesCancellation = null;
                }
            }
            catch (Exception ex) { LogException(ex); }
        }
    }
}
