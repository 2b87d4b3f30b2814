// Stands in for Mono.Android's Android.Content and Android.Content.PM: contexts, intents, permissions and the package manager, which reads the head's AndroidManifest.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public string PackageName => PackageManager.Manifest.Attribute("package")?.Value;

        public PackageManager PackageManager { get; } = new PackageManager();

        public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(Phone.DataFolder).FullName);

        public Java.Lang.Object GetSystemService(string name)
        {
            // Any service other than notifications gives null here, unlike Android, which returns
            // its system services.
            return name == NotificationService ? NotificationManager.Device : null;
        }

        public Permission CheckSelfPermission(string permission)
        {
            lock (Phone.Granted)
            {
                // Only permissions granted through RequestPermissions count here, while Android
                // also grants normal permissions from the manifest at install.
                return Phone.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Intent : Java.Lang.Object
    {
        public Intent()
        {
        }

        public Intent(Context context, Type type)
        {
        }

        public Bundle Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (Extras ?? (Extras = new Bundle())).PutString(name, value);
            return this;
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }

    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal static XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Manifest;
            if (manifest.Attribute("package")?.Value != packageName)
            {
                // Android throws PackageManager.NameNotFoundException here, not
                // KeyNotFoundException.
                throw new KeyNotFoundException("NameNotFoundException: " + packageName);
            }
            return new PackageInfo { VersionName = manifest.Attribute(android + "versionName")?.Value };
        }
    }
}
