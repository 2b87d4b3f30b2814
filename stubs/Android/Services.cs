// Stands in for Xamarin.Auth's account store (kept in a file of the app's data folder), Firebase.Messaging's service base, and the Android parts of the Forms plugins (their renderers' Init calls).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.OS;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        static readonly object file = new object();
        readonly string path;

        AccountStore(string path)
        {
            this.path = path;
        }

        public static AccountStore Create(Context context)
        {
            return new AccountStore(Path.Combine(context.FilesDir.AbsolutePath, "accounts.json"));
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (file)
            {
                return Read().Where(a => a.Service == serviceId).Select(a =>
                {
                    var account = new Account { Username = a.Username };
                    foreach (var property in a.Properties)
                    {
                        account.Properties[property.Key] = property.Value;
                    }
                    return account;
                }).ToList();
            }
        }

        public void Save(Account account, string serviceId)
        {
            lock (file)
            {
                var accounts = Read();
                accounts.RemoveAll(a => a.Service == serviceId && a.Username == account.Username);
                accounts.Add(new Stored { Service = serviceId, Username = account.Username, Properties = new Dictionary<string, string>(account.Properties) });
                // Accounts are written as plain JSON text here, whereas Xamarin.Auth on Android
                // keeps them in a password-protected key store.
                File.WriteAllText(path, JsonSerializer.Serialize(accounts));
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (file)
            {
                var accounts = Read();
                accounts.RemoveAll(a => a.Service == serviceId && a.Username == account.Username);
                File.WriteAllText(path, JsonSerializer.Serialize(accounts));
            }
        }

        List<Stored> Read()
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<List<Stored>>(File.ReadAllText(path)) : new List<Stored>();
        }

        class Stored
        {
            public string Service { get; set; }
            public string Username { get; set; }
            public Dictionary<string, string> Properties { get; set; }
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(Bundle bundle)
        {
            foreach (var key in bundle.KeySet())
            {
                Data[key] = bundle.GetString(key);
            }
        }

        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

// The plugins' renderers register themselves with ExportRenderer when their assembly loads; here the device has none to add.
namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace RoundedBoxView.Forms.Plugin.Droid
{
    public static class RoundedBoxViewRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public static class CarouselViewRenderer
    {
        public static void Init()
        {
        }
    }
}
