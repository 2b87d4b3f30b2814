// Stands in for Xamarin.Forms.Platform.Android's Forms class and ExportRendererAttribute, and for its platform services: Forms.Init sets Xamarin.Forms up on the device's main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        static IReadOnlyList<string> flags;

        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags)
        {
            if (Forms.flags != null)
            {
                return;
            }
            if (IsInitialized)
            {
                throw new InvalidOperationException("SetFlags must be called before Init");
            }
            Forms.flags = flags;
        }

        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
            {
                Assembly.Load(name);
            }
            Device.SetFlags(flags ?? new string[0]);
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            if (!IsInitialized)
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(Phone.Dialogs, Page.AlertSignalName, (page, alert) => Phone.Open(alert));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(Phone.Dialogs, Page.ActionSheetSignalName, (page, sheet) => Phone.Open(sheet));
            }
            IsInitialized = true;
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Phone.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always the light theme here, unlike the platform, which follows the device's dark-mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

        public Ticker CreateTicker() => new MainThreadTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token is ignored here, so a cancelled load goes on, while the platform
        /// passes the token to its request.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

        public void OpenUriAction(Uri uri) => Phone.OpenUri(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.StartTimer(interval, callback);

        public void QuitApplication() => Phone.Close();

        // Text is measured as the device's font would set it: about half an em per character, 1.3 em per line.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            switch (view)
            {
                case Label label: text = label.FormattedText?.ToString() ?? label.Text; fontSize = label.FontSize; break;
                case Button button: text = button.Text; fontSize = button.FontSize; break;
                case Entry entry: text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text; fontSize = entry.FontSize; break;
                case Switch _: return new SizeRequest(new Size(51, 31));
                default: return new SizeRequest(new Size(40, 40));
            }
            var width = (text ?? "").Length * fontSize * 0.55;
            var lines = double.IsInfinity(widthConstraint) || width <= widthConstraint ? 1 : Math.Ceiling(width / widthConstraint);
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * fontSize * 1.3));
        }
    }

    // The app's isolated storage: a folder beside its files.
    class IsolatedStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Phone.DataFolder, ".isolated", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Phone.ScreenWidth * ScalingFactor, Phone.ScreenHeight * ScalingFactor);

        public override Size ScaledScreenSize => new Size(Phone.ScreenWidth, Phone.ScreenHeight);

        /// <summary>
        /// A fixed density of 3 and a 360 by 640 screen here, where the platform reads both from
        /// the device's display.
        /// </summary>
        public override double ScalingFactor => 3;
    }

    class MainThreadTicker : Ticker
    {
        bool enabled;

        protected override async void EnableTimer()
        {
            enabled = true;
            while (enabled)
            {
                await Task.Delay(16).ConfigureAwait(false);
                Phone.Post(() => SendSignals());
            }
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }
    }

    class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double fontSize) => resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return resources;
        }
    }

    // Application.Properties, kept in a file of the app's data folder as the platform keeps them.
    class PropertiesStore : IDeserializer
    {
        static string FilePath => Path.Combine(Phone.DataFolder, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var saved = File.Exists(FilePath) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            return Task.FromResult<IDictionary<string, object>>(saved.ToDictionary(p => p.Key, p => (object)p.Value));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Phone.DataFolder);
            // Every value is saved as its ToString text and read back as a string, so an int or
            // bool stored in Application.Properties comes back as text; the platform serializes
            // the values with their types.
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value?.ToString())));
            return Task.CompletedTask;
        }
    }
}
