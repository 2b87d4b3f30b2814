/*
 * Hosts the Xamarin.Forms application object and decides which top-level page is shown. It starts
 * on a splash page and waits for connectivity. It then turns a stored token, or a login response
 * saved by SaveLoginResponse and handled by the success action delegates, into a logged-in session
 * through TokenManager. Static fields hold the shared session state (token, login flag,
 * notification hub id), so notification registration happens whether the hub id or the login
 * arrives first. Page swaps started from background work are marshalled to the main thread.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Threading.Tasks;
using welviTec.View;
using System.Collections.Generic;
using welviTec.Model;
using welviTec.Resources;
using welviTec.Data;
using welviTec.Core;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace welviTec
{
    public partial class App : Application
    {
        static NavigationPage _NavPage;

        /// <summary>
        /// Kept so the login actions can reach the current login page; DisplayLogin replaces it
        /// each time.
        /// </summary>
        static LoginPage _LoginPage;
        /// <summary>
        /// Set only by DisplayRootPage; UpdateMenuSelectedItem and DisplaySettingsPage depend on
        /// it.
        /// </summary>
        static RootPage _RootPage;
        static UserConfig UserConfig;
        static NoInternetPage NoInternetPage;
        /// <summary>
        /// Set true by the token handlers and false on logout or when a stored token fails
        /// validation; SetNHRegId reads it to decide whether to register now.
        /// </summary>
        static bool IsLoggedIn;
        /// <summary>
        /// Stays null until the platform reports an id through SetNHRegId.
        /// </summary>
        static string NotificationHubRegId = null;

        /// <summary>
        /// Assigned in the constructor, giving callers a typed App instead of Application.Current.
        /// </summary>
        public static App Current;

        public static string base_url = Constants.ApiBaseUrl;

        public static int ArtistCount = 0;

        public string CultureInfo;

        public static ObservableCollection<FestivalChartResult> Festivals = new ObservableCollection<FestivalChartResult>();

        public static int AndroidBuildVersionCode;

        public static bool IsDebugMode;
        public static bool FirstStart;

        public string NewReleasesNotificationChannelName => AppResources.NotificationChannelNameNewReleases;
        public string UpcomingReleasesNotificationChannelName => AppResources.NotificationChannelNameUpcomingReleases;
        public string FestivalsNotificationChannelName => AppResources.NotificationChannelNameFestivals;
        public string GeneralNotificationChannelName => AppResources.NotificationChannelNameGeneral;

        /// <summary>
        /// Any platform other than iOS reports "Android"; the value is sent as an analytics
        /// property.
        /// </summary>
        public static string DevicePlatform
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                    return "iOS";
                else
                    return "Android";
            }
        }


        static FestivalManager festivalManager;
        /// <summary>
        /// Created on first access and then shared by every caller.
        /// </summary>
        public static FestivalManager FestivalManager
        {
            get
            {
                if (festivalManager == null)
                {
                    festivalManager = new FestivalManager();
                }
                return festivalManager;
            }
        }

        static TokenManager _tokenManager;
        public static TokenManager TokenManager
        {
            get
            {
                if (_tokenManager == null)
                {
                    _tokenManager = new TokenManager();
                }
                return _tokenManager;
            }
        }

        static bool festivalsBusy = false;
        public static bool FestivalsBusy  
        {
            get { return festivalsBusy; }
            set { festivalsBusy = value; }
        }

        static string dbPath;
        static AppDatabase database;
        /// <summary>
        /// Uses dbPath, which the constructor sets, so reading this before the App is constructed
        /// passes a null path to AppDatabase.
        /// </summary>
        public static AppDatabase Database
        {
            get
            {
                if (database == null)
                    database = new AppDatabase(dbPath);
                return database;
            }
        }

        /// <summary>
        /// Raw query-string result of the login flow; it must be stored with SaveLoginResponse
        /// before any success action runs, because those actions parse it.
        /// </summary>
        static string _LoginResponse = null;

        static Token _Token;

        public App()
        {
            InitializeComponent();
            App.Current = this;

            // The splash page stays until a token handler or connectivity handler shows another
            // page.
            MainPage = new SplashPage();
            NoInternetPage = new NoInternetPage();

            dbPath = DependencyService.Get<Interfaces.IFileHelperService>().GetLocalFilePath("WelviTecDatabase.db");

            //Check that there is a connection, if not then wait for a connection
            if (!CrossConnectivity.Current.IsConnected)
                CrossConnectivity.Current.ConnectivityChanged += HandleConnectionEvent;

            // The device culture drives both resource lookup and the platform locale.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                CultureInfo locale = DependencyService.Get<ILocale>().GetCurrentCultureInfo();
                AppResources.Culture = locale;
                DependencyService.Get<ILocale>().SetLocale(locale);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                AndroidBuildVersionCode = DependencyService.Get<DeviceInterfaces.IBuildNumber>().GetBuildVersionCode();
            }

            IsDebugMode = false;
        }

        /// <summary>
        /// Fires on every connectivity change but acts only once connected, then unsubscribes so
        /// CheckForAccount is sent once per subscription.
        /// </summary>
        private void HandleConnectionEvent(object sender, System.EventArgs a)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                MessagingCenter.Send(this, "CheckForAccount");
                CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
            }
        }

        protected override void OnStart()
        {
            AppCenter.Start("ios={ios-app-secret};" +
                  "android={android-app-secret};",
                  typeof(Analytics), typeof(Crashes));

            // When offline, the no-internet page is shown; the handler subscribed in the
            // constructor sends CheckForAccount later when a connection appears.
            if (CrossConnectivity.Current.IsConnected)
            {
                MessagingCenter.Send(this, "CheckForAccount");
            }
            else
                MainPage = NoInternetPage;
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public double AppVersion
        {
            get
            {
                string buildNumber = DependencyService.Get<DeviceInterfaces.IBuildNumber>().GetBuildNumber();
                return Convert.ToDouble(buildNumber, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public static string LoginResponse
        {
            get { return _LoginResponse; }
        }

        public Token Token
        {
            get
            {
                return _Token;
            }
        }

        public void SaveToken(Token token)
        {
            _Token = token;
        }

        public static String UserName
        {
            get
            {
                return _Token.user_name;
            }
        }

        /// <summary>
        /// Always stores the id, but registers immediately only when already logged in; otherwise
        /// HandleStoredToken or HandleTokenResponse registers it after login, always with an empty
        /// tag array.
        /// </summary>
        public async void SetNHRegId(string regId)
        {
            NotificationHubRegId = regId;
            if (IsLoggedIn)
            {
                var NHManager = new NotificationHubManager();
                await NHManager.RegisterAsync(regId, new string[0]);
            }
        }

        /// <summary>
        /// Rebuilds a token from its stored string and validates or renews it; a null result means
        /// the session is invalid and the login page is shown.
        /// </summary>
        public async Task HandleStoredToken(string tokenStr)
        {
            Token token = TokenManager.CreateTokenFromString(tokenStr);
            token = await TokenManager.ValidateAndRenewToken(token);

            if (token != null)
            {
                IsLoggedIn = true;

                //Update notification registration with the user info
                if (NotificationHubRegId != null)
                {
                    var NHManager = new NotificationHubManager();
                    await NHManager.RegisterAsync(NotificationHubRegId, new string[0]);
                }

                // NewUser is three-state: null opens SettingsPage in its first-run mode (argument
                // true), true opens the new-user page, and false opens the root page.
                if (token.user_config.NewUser == null)
                    Device.BeginInvokeOnMainThread(() => { MainPage = new SettingsPage(true); });
                else if (token.user_config.NewUser == true)
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayNewUserPage(); });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayRootPage(); });
                }

                // Analytics events are skipped in debug mode; the constructor sets IsDebugMode to
                // false.
                if (IsDebugMode == false)
                {
                    Analytics.TrackEvent("App Started",
                        new Dictionary<string, string> {
                        { "Platform", DevicePlatform },
                        { "User", token.user_name }
                        });
                }
            }
            else
            {
                IsLoggedIn = false;
                Device.BeginInvokeOnMainThread(() => { DisplayLogin(); });
            }
        }

        /// <summary>
        /// A new page each time, so _LoginPage always points at the instance that FailedLoginAction
        /// and SuccessfulLoginAction will use.
        /// </summary>
        public void DisplayLogin()
        {
            _LoginPage = new LoginPage();
            MainPage = _LoginPage;
        }

        public void DisplayRootPage()
        {
            _RootPage = new RootPage();
            MainPage = _RootPage;
        }

        public void DisplayNewUserPage()
        {
            var newUserPage = new NewUserPage();
            MainPage = newUserPage;
        }

        public void NewUserSetupComplete()
        {
            MessagingCenter.Send(this, "NewUserSetupComplete");
        }

        /// <summary>
        /// Reads provider, external_access_token and external_refresh_token from the response, e.g.
        /// "provider=p&amp;external_access_token=a&amp;external_refresh_token=r", and exchanges
        /// them for a local token; a missing key makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public async void HandleTokenResponse(String resp, bool redirectToRoot)
        {
            Dictionary<string, string> parameters = HttpUtility.ParseQueryString(resp);
            string provider = parameters["provider"];
            string access_token = parameters["external_access_token"];
            string refresh_token = parameters["external_refresh_token"];
            welviTec.Model.Token token = await TokenManager.GetLocalAccessToken(provider, access_token, refresh_token);
            _Token = token;
            TokenManager.SendToken(token);

            IsLoggedIn = true;

            //Update notification registration with the user info
            if (NotificationHubRegId != null)
            {
                var NHManager = new NotificationHubManager();
                await NHManager.RegisterAsync(NotificationHubRegId, new string[0]);
            }

            // With redirectToRoot false, SettingsPage in first-run mode is shown whatever NewUser
            // holds.
            if (redirectToRoot)
            {
                if (token.user_config.NewUser == null)
                    Device.BeginInvokeOnMainThread(() => { MainPage = new SettingsPage(true); });
                else if (token.user_config.NewUser == true)
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayNewUserPage(); });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayRootPage(); });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { MainPage = new SettingsPage(true); });
            }
        }

        /// <summary>
        /// Performs the same token exchange as HandleTokenResponse but changes no page. The outcome
        /// is reported through the "AuthUpdateResult" message, where "Success" pairs with the
        /// "Fail" sent by FailedAuthUpdateAction.
        /// </summary>
        public async void HandleAuthUpdateTokenResponse(String resp)
        {
            Dictionary<string, string> parameters = HttpUtility.ParseQueryString(resp);
            string provider = parameters["provider"];
            string access_token = parameters["external_access_token"];
            string refresh_token = parameters["external_refresh_token"];
            welviTec.Model.Token token = await TokenManager.GetLocalAccessToken(provider, access_token, refresh_token);
            _Token = token;
            TokenManager.SendToken(token);

            IsLoggedIn = true;

            MessagingCenter.Send(this, "AuthUpdateResult", "Success");
        }

        public void SaveLoginResponse(String resp)
        {
            _LoginResponse = resp;
        }

        /// <summary>
        /// Each read returns a new delegate. A haslocalaccount value of "False" routes to the
        /// settings page and any other value routes by NewUser. If the key is absent, no token work
        /// starts, but the modal is still popped and the splash page shown.
        /// </summary>
        public Action SuccessfulLoginAction
        {
            get
            {
                return new Action(() =>
                {
                    Dictionary<string, string> parameters = HttpUtility.ParseQueryString(_LoginResponse);
                    if (parameters.ContainsKey("haslocalaccount"))
                    {
                        if (parameters["haslocalaccount"] == "False")
                        {
                            // The Task constructor plus Start runs the handler on the thread pool;
                            // because HandleTokenResponse is async void, the task completes at its
                            // first await, not when the login finishes.
                            Task t = new Task(() => HandleTokenResponse(_LoginResponse, false));
                            t.Start();
                        }
                        else
                        {
                            Task t = new Task(() => HandleTokenResponse(_LoginResponse, true));
                            t.Start();
                        }
                    }

                    // The splash page shown here is later replaced by the page chosen on the main
                    // thread by the background handler.
                    _LoginPage.Navigation.PopModalAsync();
                    MainPage = new SplashPage();
                });
            }
        }

        public Action SuccessfulAuthUpdateAction
        {
            get
            {
                return new Action(() =>
                {
                    Task t = new Task(() => HandleAuthUpdateTokenResponse(_LoginResponse));
                    t.Start();
                });
            }
        }

        public System.Action FailedLoginAction
        {
            get
            {
                return new Action(() =>
                {
                    // Pops only when a modal is open, then shows the error alert on the login
                    // page.
                    if (_LoginPage.Navigation.ModalStack.Count > 0)
                        _LoginPage.Navigation.PopModalAsync();
                    _LoginPage.DisplayAlert(AppResources.LoginErrorHeading, AppResources.LoginErrorMsg, AppResources.OK);
                });
            }
        }

        public System.Action FailedAuthUpdateAction
        {
            get
            {
                return new Action(() =>
                {
                    MessagingCenter.Send<App, string>(this, "AuthUpdateResult", "Fail");
                });
            }
        }
        
        /// <summary>
        /// Requires DisplayRootPage to have run, since it dereferences _RootPage.
        /// </summary>
        public void UpdateMenuSelectedItem(MenuType menuType)
        {
            _RootPage.RootMenu.UpdateSelectedItem(menuType);
        }


        #region Log out


        /// <summary>
        /// Order matters: subscribers get the Logout message before the session state is cleared
        /// and the login page replaces the current one.
        /// </summary>
        public void LogoutUser()
        {
            MessagingCenter.Send(TokenManager, "Logout");
            IsLoggedIn = false;
            UserConfig = null;
            SaveToken(null);
            GC.Collect();
            DisplayLogin();
        }

        public async void DisplaySettingsPage()
        {
            // Does nothing if the root page has never been shown.
            if (_RootPage == null)
                return;

            await _RootPage.NavigateAsync(MenuType.Settings);
        }


        public void DisplayNoInternetPage()
        {
            // Pushes the page modally over the current page, whereas OnStart replaces MainPage
            // outright.
            MainPage.Navigation.PushModalAsync(NoInternetPage);
        }



        public void DisplayNetworkFailurePage()
        {
            // Marshalled to the main thread so callers on background threads can use this method.
            Device.BeginInvokeOnMainThread(async () => {

                MainPage = new NetworkFailurePage();
            });

        }



        #endregion
    }
}
