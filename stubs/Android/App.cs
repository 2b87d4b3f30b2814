// Stands in for Mono.Android's Android.App, Android.OS, Android.Runtime and Android.Util: activities and their lifecycle, services, notifications kept and shown by the device, bundles and the OS version.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        // The device's permission dialog, answered with Phone.AllowPermissions.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // The answer is given at once and kept in Phone.Granted, and no
            // OnRequestPermissionsResult callback follows; on Android the dialog answers later,
            // through that callback.
            foreach (var permission in permissions)
            {
                Phone.Print("permission " + permission + (Phone.AllowPermissions ? " allowed" : " denied"));
                lock (Phone.Granted)
                {
                    if (Phone.AllowPermissions)
                    {
                        Phone.Granted.Add(permission);
                    }
                }
            }
        }

        internal void Create(Bundle state) => OnCreate(state);
        internal void Start() => OnStart();
        internal void Resume() => OnResume();

        internal void Finish()
        {
            OnPause();
            OnStop();
            OnDestroy();
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // None of the arguments is kept here, unlike Android, whose PendingIntent wraps the
            // intent it is given so that tapping the notification starts it.
            return new PendingIntent();
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; internal set; }
        public NotificationImportance Importance { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool ShowBadge { get; private set; }

        public void SetShowBadge(bool showBadge)
        {
            ShowBadge = showBadge;
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// The icon is dropped and never checked here, while Android refuses to post a
            /// notification that has no valid small icon; auto-cancel and the content intent are
            /// dropped too.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }

            public Notification Build()
            {
                return (Notification)notification.MemberwiseClone();
            }
        }
    }

    // The device's one notification manager: its channels, and the notifications in the shade by id.
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Device = new NotificationManager();

        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        internal readonly SortedDictionary<int, Notification> Shown = new SortedDictionary<int, Notification>();

        public IList<NotificationChannel> NotificationChannels
        {
            get { lock (channels) return new List<NotificationChannel>(channels.Values); }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                // An id already created keeps its first channel and takes only the new name, while
                // Android also takes a new description and may lower the importance.
                if (channels.TryGetValue(channel.Id, out var existing))
                {
                    existing.Name = channel.Name;
                }
                else
                {
                    channels[channel.Id] = channel;
                }
            }
        }

        public void Notify(int id, Notification notification)
        {
            bool hasChannel;
            lock (channels)
            {
                hasChannel = notification.ChannelId != null && channels.ContainsKey(notification.ChannelId);
            }
            if (!hasChannel || Application.Context.CheckSelfPermission(Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                Phone.Print("notification dropped (" + (hasChannel ? "no permission" : "no channel " + notification.ChannelId) + "): " + notification.Title);
                return;
            }
            lock (Shown)
            {
                Shown[id] = notification;
            }
            Phone.Print("notification [" + notification.ChannelId + "] " + notification.Title + ": " + notification.Text);
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ICollection<string> KeySet() => values.Keys;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => values[key] = value;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always Android 13 here, whatever the device, where Android reports the device's own
            /// API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Runtime
{
    // Resource ids of this app are final when it is built; nothing to update.
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
    }
}
