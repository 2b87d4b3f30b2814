/*
 * Loads the four notification switches from the notification settings endpoint on construction,
 * and posts all four back when the save command runs. WarningVisible is on when every switch is
 * off and no request is running. Each switch setter raises it again, and the load raises it once
 * more after IsBusy clears. A failed load is swallowed and leaves every switch false; a save
 * reports through SettingsUpdated or UpdateError.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// The four push notification types (the Model.NotificationType channels) the user receives.
    /// </summary>
    public class NotificationSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The same URI is used for the GET that loads the settings and the POST that saves them.
        /// </summary>
        const string SettingsUri = "/api/users/notificationsettings/";

        bool _newReleases;
        bool _upcomingReleases;
        bool _festivals;
        bool _general;
        bool _settingsUpdated;
        bool _updateError;
        Command updateNotificationSettingsCommand;
        OAuthClient client = new OAuthClient();

        public bool NewReleases
        {
            get => _newReleases;
            set { SetProperty(ref _newReleases, value); OnPropertyChanged(nameof(WarningVisible)); }
        }

        public bool UpcomingReleases
        {
            get => _upcomingReleases;
            set { SetProperty(ref _upcomingReleases, value); OnPropertyChanged(nameof(WarningVisible)); }
        }

        public bool Festivals
        {
            get => _festivals;
            set { SetProperty(ref _festivals, value); OnPropertyChanged(nameof(WarningVisible)); }
        }

        public bool General
        {
            get => _general;
            set { SetProperty(ref _general, value); OnPropertyChanged(nameof(WarningVisible)); }
        }

        /// <summary>
        /// Example: with all four switches false and no request running it is true; turning on
        /// Festivals alone makes it false.
        /// </summary>
        public bool WarningVisible => !IsBusy && !NewReleases && !UpcomingReleases && !Festivals && !General;

        public bool SettingsUpdated
        {
            get => _settingsUpdated;
            set => SetProperty(ref _settingsUpdated, value);
        }

        public bool UpdateError
        {
            get => _updateError;
            set => SetProperty(ref _updateError, value);
        }

        public Command UpdateNotificationSettingsCommand
        {
            get => updateNotificationSettingsCommand ?? (updateNotificationSettingsCommand = new Command(async () => await ExecuteUpdateNotificationSettingsCommand()));
        }

        public NotificationSettingsPageViewModel()
        {
            // Not awaited, so the constructor returns before the settings arrive; the method
            // catches its own errors.
            ExecuteGetNotificationSettingsCommand();
        }

        public async Task ExecuteGetNotificationSettingsCommand()
        {
            // There is no busy guard. Setting busy hides the warning while the switches still hold
            // their false defaults.
            IsBusy = true;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                var json = await client.SendGetRequest(App.Current.Token.access_token, SettingsUri);
                // The JSON keys are matched to the template's four property names.
                var settings = JsonConvert.DeserializeAnonymousType(json, new { NewReleases = false, UpcomingReleases = false, Festivals = false, General = false });
                NewReleases = settings.NewReleases;
                UpcomingReleases = settings.UpcomingReleases;
                Festivals = settings.Festivals;
                General = settings.General;
            }
            catch
            {
            }
            IsBusy = false;
            // Needed because WarningVisible reads IsBusy, which changed after the switch setters
            // last raised it.
            OnPropertyChanged(nameof(WarningVisible));
        }

        public async Task ExecuteUpdateNotificationSettingsCommand()
        {
            // Returns early while the constructor's load is still running, so the save cannot post
            // the default values.
            if (IsBusy)
                return;

            IsBusy = true;
            // Both outcome flags are reset, so each save produces a fresh change to true.
            SettingsUpdated = false;
            UpdateError = false;
            bool ok = false;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                // The anonymous object's property names become the JSON keys, the same ones the
                // load reads.
                var body = JsonConvert.SerializeObject(new { NewReleases, UpcomingReleases, Festivals, General });
                var response = await client.SendPostRequestJson(App.Current.Token.access_token, SettingsUri, body, true);
                // A null response, a non-success status or an exception all leave ok false.
                ok = response != null && response.IsSuccessStatusCode;
            }
            catch
            {
            }
            IsBusy = false;

            if (ok)
                SettingsUpdated = true;
            else
                UpdateError = true;
        }
    }
}
