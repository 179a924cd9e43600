// Stand-in for the WinRT Windows.Networking.PushNotifications and Windows.ApplicationModel.Background types
// (no WinRT projection for net48 is served). The Windows push notification service (WNS) is a hosted service
// that is not rebuilt: a desktop program without package identity gets no channel, so creating one fails
// with the "Element not found" error Windows gives, and callers take their no-push path (SignalR stays).
// Background task registrations are kept in this process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Networking.PushNotifications
{
    public sealed class RawNotification
    {
        public string Content { get; internal set; }
    }

    public sealed class PushNotificationReceivedEventArgs
    {
        public bool Cancel { get; set; }

        public RawNotification RawNotification { get; internal set; }
    }

    public sealed class PushNotificationChannel
    {
        public string Uri { get; internal set; }

        public DateTimeOffset ExpirationTime { get; internal set; }

        public event TypedEventHandler<PushNotificationChannel, PushNotificationReceivedEventArgs> PushNotificationReceived;

        public void Close() { PushNotificationReceived = null; }
    }

    public static class PushNotificationChannelManager
    {
        public static Task<PushNotificationChannel> CreatePushNotificationChannelForApplicationAsync()
        {
            return Task.FromException<PushNotificationChannel>(
                new InvalidOperationException("Element not found. (No Windows push notification service for this program.)"));
        }
    }
}

namespace Windows.ApplicationModel.Background
{
    public enum BackgroundAccessStatus
    {
        Unspecified,
        AlwaysAllowed,
        AllowedSubjectToSystemPolicy,
        DeniedBySystemPolicy,
        DeniedByUser
    }

    public static class BackgroundExecutionManager
    {
        public static Task<BackgroundAccessStatus> RequestAccessAsync()
        {
            // Always Unspecified, so callers see neither allowed nor denied.
            return Task.FromResult(BackgroundAccessStatus.Unspecified);
        }
    }

    public interface IBackgroundTrigger { }

    public sealed class PushNotificationTrigger : IBackgroundTrigger { }

    public sealed class BackgroundTaskCompletedEventArgs
    {
        public Guid InstanceId { get; internal set; }
    }

    public sealed class BackgroundTaskProgressEventArgs
    {
        public Guid InstanceId { get; internal set; }

        public uint Progress { get; internal set; }
    }

    public delegate void BackgroundTaskCompletedEventHandler(IBackgroundTaskRegistration sender, BackgroundTaskCompletedEventArgs args);

    public delegate void BackgroundTaskProgressEventHandler(IBackgroundTaskRegistration sender, BackgroundTaskProgressEventArgs args);

    public interface IBackgroundTaskRegistration
    {
        string Name { get; }

        Guid TaskId { get; }

        void Unregister(bool cancelTask);
    }

    public sealed class BackgroundTaskRegistration : IBackgroundTaskRegistration
    {
        private static readonly Dictionary<Guid, IBackgroundTaskRegistration> tasks = new Dictionary<Guid, IBackgroundTaskRegistration>();

        internal BackgroundTaskRegistration(string name) { Name = name; TaskId = Guid.NewGuid(); }

        public static IReadOnlyDictionary<Guid, IBackgroundTaskRegistration> AllTasks
        {
            get { lock (tasks) return new Dictionary<Guid, IBackgroundTaskRegistration>(tasks); }
        }

        public string Name { get; }

        public Guid TaskId { get; }

        /// <summary>
        /// Completed and Progress are never raised here.
        /// </summary>
        public event BackgroundTaskCompletedEventHandler Completed;

        public event BackgroundTaskProgressEventHandler Progress;

        public void Unregister(bool cancelTask)
        {
            lock (tasks) tasks.Remove(TaskId);
            Completed = null;
            Progress = null;
        }

        internal static BackgroundTaskRegistration Add(string name)
        {
            var registration = new BackgroundTaskRegistration(name);
            lock (tasks) tasks[registration.TaskId] = registration;
            return registration;
        }
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger trigger;

        public string Name { get; set; }

        public string TaskEntryPoint { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger) { this.trigger = trigger; }

        public BackgroundTaskRegistration Register()
        {
            if (string.IsNullOrEmpty(Name) || trigger == null)
                throw new InvalidOperationException("A background task needs a name and a trigger.");
            // TaskEntryPoint never runs and the trigger never fires. Unlike WinRT, the
            // registration is not kept across runs.
            return BackgroundTaskRegistration.Add(Name);
        }
    }
}
