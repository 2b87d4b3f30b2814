/*
 * Keeps an editable copy of the user's config. The copy starts from the one stored in the token,
 * can be refreshed from the config endpoint, and is posted back on save. The clean-up picker
 * offers four fixed options: setting UserConfig selects the matching option, and picking an option
 * writes it into UserConfig, so the two stay in step. A successful save replaces both the token's
 * config and the local copy with the server's reply and sends "UserConfigChanged". In new-user
 * mode the settings start hidden, the notification settings entry is hidden, and a save opens the
 * new user page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using welviTec.Model;
using welviTec.Resources;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// The user's config (GET/POST /api/users/config/), edited on SettingsPage and polled by
    /// NewUserPage. In new-user mode the settings are set up once and saving continues to
    /// NewUserPage.
    /// </summary>
    public class SettingsPageViewModel : BaseViewModel
    {
        const string ConfigUri = "/api/users/config/";

        UserConfig _userConfig;
        CleanUpPlaylistOption _selectedCleanUpPlaylistOption;
        bool _settingsVisible;
        Command getUserConfigCommand;
        Command updateUserConfigCommand;
        OAuthClient client = new OAuthClient();

        public SettingsPageViewModel() : this(false)
        {
        }

        public SettingsPageViewModel(bool newUser)
        {
            NewUserInd = newUser;
            SettingsVisible = !newUser;
            // The options are never (inactive), 2 weeks, 1 month and 3 months. Index 0 is the
            // fallback the UserConfig setter uses.
            CleanUpPlaylistOptionList = new List<CleanUpPlaylistOption>
            {
                new CleanUpPlaylistOption { Active = false, PeriodValue = 0, PeriodType = "w" },
                new CleanUpPlaylistOption { Active = true, PeriodValue = 2, PeriodType = "w" },
                new CleanUpPlaylistOption { Active = true, PeriodValue = 1, PeriodType = "m" },
                new CleanUpPlaylistOption { Active = true, PeriodValue = 3, PeriodType = "m" }
            };

            // A copy, so that unsaved switch changes never reach the token.
            if (App.Current?.Token?.user_config != null)
                UserConfig = JsonConvert.DeserializeObject<UserConfig>(JsonConvert.SerializeObject(App.Current.Token.user_config));
        }

        public bool NewUserInd { get; }

        public bool NotificationSettingsVisible => !NewUserInd;

        public string BackgroundImage => "backgroundsettings.png";

        public string SaveButtonText => NewUserInd ? AppResources.ContinueButtonText : AppResources.SaveButtonText;

        public List<CleanUpPlaylistOption> CleanUpPlaylistOptionList { get; }

        public bool SettingsVisible
        {
            get => _settingsVisible;
            set => SetProperty(ref _settingsVisible, value);
        }

        /// <summary>
        /// Setting it selects the matching clean-up option (Never when none matches).
        /// </summary>
        public UserConfig UserConfig
        {
            get => _userConfig;
            set
            {
                if (Equals(_userConfig, value))
                    return;

                _userConfig = value;
                OnPropertyChanged(nameof(UserConfig));

                var cleanUp = value?.CleanUpPlaylist;
                // Example: {Active=true, 1, "m"} selects the third option. An inactive config or
                // an unlisted period, such as 6 weeks, falls back to never, and that option is
                // then written back into the config.
                SelectedCleanUpPlaylistOption = CleanUpPlaylistOptionList.FirstOrDefault(o => cleanUp != null && cleanUp.Active && o.PeriodValue == cleanUp.PeriodValue && o.PeriodType == cleanUp.PeriodType)
                    ?? CleanUpPlaylistOptionList[0];
            }
        }

        /// <summary>
        /// Kept in step with UserConfig.CleanUpPlaylist. The picker's null while it resets its
        /// items is ignored.
        /// </summary>
        public CleanUpPlaylistOption SelectedCleanUpPlaylistOption
        {
            get => _selectedCleanUpPlaylistOption;
            set
            {
                if (value == null)
                    return;

                // The config then references the list item itself, so the picker's items and the
                // config share one instance.
                if (UserConfig != null)
                    UserConfig.CleanUpPlaylist = value;

                SetProperty(ref _selectedCleanUpPlaylistOption, value);
            }
        }

        public Command GetUserConfigCommand
        {
            get => getUserConfigCommand ?? (getUserConfigCommand = new Command(async () => await ExecuteGetUserConfigCommand()));
        }

        public Command UpdateUserConfigCommand
        {
            get => updateUserConfigCommand ?? (updateUserConfigCommand = new Command(async () => await ExecuteUpdateUserConfigCommand()));
        }

        public async Task ExecuteGetUserConfigCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                var json = await client.SendGetRequest(App.Current.Token.access_token, ConfigUri);
                // An empty response keeps the current copy.
                if (!string.IsNullOrEmpty(json))
                    UserConfig = JsonConvert.DeserializeObject<UserConfig>(json);
            }
            catch
            {
            }
            IsBusy = false;
        }

        /// <summary>
        /// Saves the config, stores the server's copy in the token and tells the home page. A new
        /// user continues to NewUserPage, which waits for the import to finish.
        /// </summary>
        public async Task ExecuteUpdateUserConfigCommand()
        {
            // With no config there is nothing to save.
            if (IsBusy || UserConfig == null)
                return;

            IsBusy = true;
            string json = null;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                json = await client.SendPostRequestJson(App.Current.Token.access_token, ConfigUri, JsonConvert.SerializeObject(UserConfig));
                if (!string.IsNullOrEmpty(json))
                {
                    // Deserialized twice, so the token and the page hold separate objects and
                    // later unsaved edits never reach the token.
                    UpdateTokenUserConfig(JsonConvert.DeserializeObject<UserConfig>(json));
                    UserConfig = JsonConvert.DeserializeObject<UserConfig>(json);
                }
            }
            catch
            {
                // A failure after the post, such as in parsing, clears json so that no change
                // message is sent.
                json = null;
            }
            IsBusy = false;

            if (string.IsNullOrEmpty(json))
                return;

            MessagingCenter.Send(this, "UserConfigChanged");

            if (NewUserInd)
                App.Current.DisplayNewUserPage();
        }

        public void UpdateTokenUserConfig(UserConfig userConfig)
        {
            App.Current.Token.user_config = userConfig;
            // Hands the updated token to the token manager after its config has been replaced.
            App.TokenManager.SendToken(App.Current.Token);
        }

        public void OnAppearing()
        {
            try
            {
                // Any exception from updating the menu selection is ignored.
                App.Current.UpdateMenuSelectedItem(MenuType.Settings);
            }
            catch (Exception)
            {
            }
        }

        public void OnDisappearing()
        {
        }
    }
}
