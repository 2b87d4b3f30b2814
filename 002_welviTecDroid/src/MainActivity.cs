/*
 * Hosts the Xamarin.Forms app on Android: it starts Forms and several renderer plugins, loads App,
 * and on Android O and later creates notification channels. It also links MessagingCenter messages
 * to the account store. A custom NavigationPage renderer recolors each toolbar it sees added. The
 * login token lives in the Xamarin.Auth AccountStore under one service id. CheckForAccount reads
 * it, SaveAccountToken writes it and LogoutUser deletes it, each run on a background task started
 * from a message handler.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using AndroidX.AppCompat.Widget;
using FFImageLoading.Forms.Platform;
using welviTec;
using Xamarin.Forms;
using Xamarin.Auth;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(welviTec.Droid.CustomNavigationPageRenderer))]
namespace welviTec.Droid
{
    /// <summary>
    /// The assembly-level ExportRenderer attribute applies this renderer to every NavigationPage,
    /// so each navigation toolbar gets the same background color.
    /// </summary>
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        /// <summary>
        /// Holds the most recent Toolbar child seen by OnViewAdded and stays null until one is
        /// added.
        /// </summary>
        AndroidX.AppCompat.Widget.Toolbar toolbar;

        public CustomNavigationPageRenderer(Context context) : base(context)
        {
            // This is needed for the OnViewAdded override to fire
            AutoPackage = false;
        }

        public override void OnViewAdded(Android.Views.View child)
        {
            base.OnViewAdded(child);

            // Exact type comparison, so a class derived from Toolbar would not match and would
            // keep its default color.
            if (child.GetType() == typeof(AndroidX.AppCompat.Widget.Toolbar))
            {
                // Get a reference to toolbar
                this.toolbar = (AndroidX.AppCompat.Widget.Toolbar)child;

                // Set the toolbar background color
                this.toolbar.SetBackgroundColor(Color.FromHex("#1f2e3b").ToAndroid());
            }
        }
    }
    /// <summary>
    /// Listing Orientation and ScreenSize means rotation does not recreate the activity, so
    /// OnCreate and its subscriptions do not run again. SingleTop reuses the instance on top of the
    /// stack for new intents.
    /// </summary>
    [Activity(Label = "rennozo", Icon = "@drawable/icon", Theme = "@style/rennozo", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop )]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Per-instance guard so the "CheckForAccount" message starts the stored-account lookup at
        /// most once for this activity.
        /// </summary>
        bool checkedForAccount = false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Forms flags take effect only when set before Forms.Init.
            Forms.SetFlags("FastRenderers_Experimental");
            Forms.Init(this, bundle);

            // Plugin renderers are initialised before LoadApplication so they are registered by
            // the time App builds its pages.
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();
            RoundedBoxView.Forms.Plugin.Droid.RoundedBoxViewRenderer.Init();
            CachedImageRenderer.Init(false); 

            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();

            // App must exist before CreateNotificationChannels, because the channel names are read
            // from App.Current.
            LoadApplication(new App());

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                String[] permissions = { Android.Manifest.Permission.PostNotifications };

                if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
                {
                    // The permission prompt does not block, and channels are created below whether
                    // or not the user grants it.
                    RequestPermissions(permissions, 0);
                }

                CreateNotificationChannels();
            }

            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                }
            }
 
            // The flag and the unsubscribe together make later "CheckForAccount" messages do
            // nothing once the first has started the lookup.
            MessagingCenter.Subscribe<App>(this, "CheckForAccount", (sender) =>
            {
                if (checkedForAccount) { return; }

                checkedForAccount = true;

                // Runs the lookup off the UI thread, and CheckForAccount sends its UI work back to
                // the main thread itself.
                System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(() =>
                {
                    CheckForAccount();
                });
                t.Start();

                MessagingCenter.Unsubscribe<App>(this, "CheckForAccount");
            });

            // Each "Token" message starts its own save task, so several saves can overlap if
            // messages arrive close together.
            MessagingCenter.Subscribe<TokenManager, string>(this, "Token", (sender, arg) =>
            {
                System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(() =>
                {
                    SaveAccountToken(arg);
                });
                t.Start();
            });

            MessagingCenter.Subscribe<TokenManager>(this, "Logout", (sender) =>
            {
                System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(() =>
                {
                    LogoutUser();
                });
                t.Start();
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();  
        }

        /// <summary>
        /// Creates four channels with the same settings: default importance, badges and public
        /// lock-screen visibility. Their ids must match the strings passed to SetChannelId in
        /// MyFirebaseMessagingService.
        /// </summary>
        void CreateNotificationChannels()
        {
            NotificationImportance importance = NotificationImportance.Default;
            NotificationManager notificationManager = (NotificationManager)this.GetSystemService(Android.Content.Context.NotificationService);
            NotificationChannel notificationChannel = new NotificationChannel("default", App.Current.NewReleasesNotificationChannelName, importance);
            notificationChannel.SetShowBadge(true);
            notificationChannel.LockscreenVisibility = Android.App.NotificationVisibility.Public;

            notificationManager.CreateNotificationChannel(notificationChannel);            
            
            notificationChannel = new NotificationChannel("defaultupcoming", App.Current.UpcomingReleasesNotificationChannelName ,
                                                    importance);
            notificationChannel.SetShowBadge(true);
            notificationChannel.LockscreenVisibility = Android.App.NotificationVisibility.Public;

            notificationManager.CreateNotificationChannel(notificationChannel);

            notificationChannel = new NotificationChannel("festivals", App.Current.FestivalsNotificationChannelName,
                                        importance);
            notificationChannel.SetShowBadge(true);
            notificationChannel.LockscreenVisibility = Android.App.NotificationVisibility.Public;

            notificationManager.CreateNotificationChannel(notificationChannel);


            notificationChannel = new NotificationChannel("general", App.Current.GeneralNotificationChannelName,     //general just means alerts from rennozo of various types
                        importance);
            notificationChannel.SetShowBadge(true);
            notificationChannel.LockscreenVisibility = Android.App.NotificationVisibility.Public;

            notificationManager.CreateNotificationChannel(notificationChannel);

        }

        /// <summary>
        /// Hands the "token" property of each stored account to App.HandleStoredToken on the
        /// calling background thread. It expects every account to carry that key, as
        /// SaveAccountToken writes it.
        /// </summary>
        public void CheckForAccount()
        {

            // The service id "rennozo" must stay the same here, in Save and in Delete.
            IEnumerable<Account> accounts = AccountStore.Create(this).FindAccountsForService("rennozo");

            bool foundAccount = false;

            if (accounts != null)
            {

                foreach (var acct in accounts)
                {
                    foundAccount = true;

                    string token = acct.Properties["token"];

                    App.Current.HandleStoredToken(token);
                }
            }         

            // With no stored account the user must log in, and that page is shown on the main
            // thread because this method runs on a background task.
            if (!foundAccount)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.Current.DisplayLogin();
                });
            }
        }

        /// <summary>
        /// Stores the token under the "token" property key that CheckForAccount reads back,
        /// together with App.UserName.
        /// </summary>
        public void SaveAccountToken(string token)
        {
            string username = App.UserName;

            Account account = new Account
            {
                Username = username,
                Properties = { { "token", token } }
            };

            // Failures are caught and their message is printed to the console, so the background
            // task ends normally and callers are not told.
            try
            {
                AccountStore.Create(this).Save(account, "rennozo");
            }
            catch (Exception ex)
            {
                var errMsg = ex.Message;

                foreach (var ch in errMsg)
                {
                    Console.WriteLine(ch);
                }
            }
        }

        /// <summary>
        /// Removes every account stored for the service id. Each delete has its own try, so one
        /// failure does not stop the rest.
        /// </summary>
        public void LogoutUser()
        {

            IEnumerable<Account> accounts = AccountStore.Create(this).FindAccountsForService("rennozo");

            if (accounts != null)
            {

                foreach (var acct in accounts)
                {
                    try
                    {
                        AccountStore.Create(this).Delete(acct, "rennozo");
                    }
                    catch (Exception ex)
                    {
                        var errMsg = ex.Message;

                        foreach (var ch in errMsg)
                        {
                            Console.WriteLine(ch);
                        }
                    }

                }
            }
        }

    }
}
