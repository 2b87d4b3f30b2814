/*
 * Loads the user's three release-type switches and title filters from the release settings
 * endpoint when it is constructed. The page adds and removes filters in the local list, and the
 * save posts the switches and all filters back. Filters travel as plain strings and are wrapped in
 * UserReleaseFilter objects only locally. WarningVisible shows when no type is on and no request
 * is running, so each switch setter raises it again, and so does the end of the load. A failed
 * load is swallowed and leaves the defaults; a save reports through SettingsUpdated or
 * UpdateError.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using welviTec.Model;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// Release types and title filters the user is notified about. Filters are added and removed
    /// locally and saved with the types.
    /// </summary>
    public class NewReleaseSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The same URI serves both the GET that loads the settings and the POST that saves them.
        /// </summary>
        const string SettingsUri = "/api/users/releasesettings/";

        bool _singles;
        bool _albums;
        bool _compilations;
        string _newFilterText;
        ObservableCollection<UserReleaseFilter> _filterList = new ObservableCollection<UserReleaseFilter>();
        bool _settingsUpdated;
        bool _updateError;
        bool _filterListUpdated;
        Command removeFilterCommand;
        Command updateNewReleaseSettingsCommand;
        /// <summary>
        /// One client instance is shared by the load and the save.
        /// </summary>
        OAuthClient client = new OAuthClient();

        public bool Singles
        {
            get => _singles;
            set { SetProperty(ref _singles, value); OnPropertyChanged(nameof(WarningVisible)); }
        }

        public bool Albums
        {
            get => _albums;
            set { SetProperty(ref _albums, value); OnPropertyChanged(nameof(WarningVisible)); }
        }

        public bool Compilations
        {
            get => _compilations;
            set { SetProperty(ref _compilations, value); OnPropertyChanged(nameof(WarningVisible)); }
        }

        /// <summary>
        /// It depends on IsBusy, so after IsBusy changes it has to be raised explicitly, as the
        /// load does once it finishes.
        /// </summary>
        public bool WarningVisible => !IsBusy && !Singles && !Albums && !Compilations;

        public string NewFilterText
        {
            get => _newFilterText;
            set => SetProperty(ref _newFilterText, value);
        }

        public ObservableCollection<UserReleaseFilter> FilterList
        {
            get => _filterList;
            set => SetProperty(ref _filterList, value);
        }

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

        public bool FilterListUpdated
        {
            get => _filterListUpdated;
            set => SetProperty(ref _filterListUpdated, value);
        }

        public Command RemoveFilterCommand
        {
            // A typed command: the binding passes the filter to remove as the command parameter.
            get => removeFilterCommand ?? (removeFilterCommand = new Command<UserReleaseFilter>(ExecuteRemoveFilterCommand));
        }

        public Command UpdateNewReleaseSettingsCommand
        {
            get => updateNewReleaseSettingsCommand ?? (updateNewReleaseSettingsCommand = new Command(async () => await ExecuteUpdateNewReleaseSettingsCommand()));
        }

        public NewReleaseSettingsPageViewModel()
        {
            // Not awaited, so the constructor returns at once and the properties fill in when the
            // response arrives; the method catches its own errors.
            ExecuteGetNewReleaseSettingsCommand();
        }

        public async Task ExecuteGetNewReleaseSettingsCommand()
        {
            // There is no busy check here. Being busy keeps the warning hidden while the switches
            // are still at their false defaults.
            IsBusy = true;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                var json = await client.SendGetRequest(App.Current.Token.access_token, SettingsUri);
                // The anonymous template only gives the shape; JSON keys are matched to Singles,
                // Albums, Compilations and Filters by name.
                var settings = JsonConvert.DeserializeAnonymousType(json, new { Singles = false, Albums = false, Compilations = false, Filters = new List<string>() });
                Singles = settings.Singles;
                Albums = settings.Albums;
                Compilations = settings.Compilations;
                // Builds a new collection instead of filling the old one, so the FilterList setter
                // notifies the page of the new instance.
                FilterList = new ObservableCollection<UserReleaseFilter>(settings.Filters.Select(f => new UserReleaseFilter { FilterText = f }));
                RaiseFilterListUpdated();
            }
            catch
            {
            }
            IsBusy = false;
            // Raised after IsBusy is cleared, so the warning reflects the loaded switches; for
            // example, all three false shows it.
            OnPropertyChanged(nameof(WarningVisible));
        }

        public void ExecuteAddFilterCommand(string text)
        {
            // The text is added as given; empty or repeated text is not filtered out here.
            FilterList.Add(new UserReleaseFilter { FilterText = text });
            NewFilterText = string.Empty;
            RaiseFilterListUpdated();
        }

        void ExecuteRemoveFilterCommand(UserReleaseFilter filter)
        {
            // Removes by reference. If the filter is not in the list, Remove returns false and the
            // update flag is still raised.
            FilterList.Remove(filter);
            RaiseFilterListUpdated();
        }

        /// <summary>
        /// The page reacts only to a change to true, so the flag is cleared first.
        /// </summary>
        void RaiseFilterListUpdated()
        {
            FilterListUpdated = false;
            FilterListUpdated = true;
        }

        public async Task ExecuteUpdateNewReleaseSettingsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            // Both flags are reset, so each save can produce a fresh change to true that the page
            // can react to.
            SettingsUpdated = false;
            UpdateError = false;
            bool ok = false;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                // Filters go back as an array of strings, the same shape the load reads.
                var body = JsonConvert.SerializeObject(new { Singles, Albums, Compilations, Filters = FilterList.Select(f => f.FilterText) });
                var response = await client.SendPostRequestJson(App.Current.Token.access_token, SettingsUri, body, true);
                ok = response != null && response.IsSuccessStatusCode;
            }
            catch
            {
            }
            // Cleared before the outcome flags are set, so the page sees the result with the busy
            // state already off.
            IsBusy = false;

            if (ok)
                SettingsUpdated = true;
            else
                UpdateError = true;
        }
    }
}
