/*
 * Backs the upcoming-releases page: the load command validates the OAuth token, fetches the
 * release groups as JSON and exposes them through ReleaseGroupList, with LoadError and NoResults
 * flags for the view. IsBusy guards against overlapping loads and feeds the commands' can-execute
 * checks. When a load ends empty while the device is offline, the NoResults setter hooks a
 * connectivity handler that reloads once the connection is back and then updates IsConnected. A
 * separate info bar is shown until a closure record named UpcomingReleasesInfo exists in the local
 * database, and closing the bar writes that record.
 */
using System;
using welviTec.Model;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using System.IO.Compression;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace welviTec.ViewModel
{
    public class UpcomingReleasesPageViewModel : BaseViewModel
    {

        /// <summary>
        /// Embedded resource path of the offline icon; it is constant, so it raises no change
        /// notification.
        /// </summary>
        public string NoInternetIconPath { get { return "welviTec.Images.nointernet.svg"; } }

        #region UpdateMessage

        bool _isConnected;
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                // Returning early on an unchanged value keeps the setter from raising change
                // notifications for no change.
                if (_isConnected == value)
                    return;
                _isConnected = value;
                this.OnPropertyChanged("IsConnected");
                // DisplayOfflineMsg has no setter and is computed from IsConnected, so its
                // notification has to be raised here.
                this.OnPropertyChanged("DisplayOfflineMsg");
            }
        }

        public bool DisplayOfflineMsg
        {
            get
            {
                return !IsConnected;
            }
        }

        #endregion


        bool _noResults;
        public bool NoResults
        {
            get
            {
                return _noResults;
            }
            set
            {
                if (_noResults == value)
                    return;
                _noResults = value;
                this.OnPropertyChanged("NoResults");
                // Only a change to true can subscribe; setting false leaves any attached handler
                // in place.
                if( value == true)
                {
                    if(!CrossConnectivity.Current.IsConnected)
                    {
                        // Subscribes only when the list came back empty while offline;
                        // HandleConnectionEvent reloads and unsubscribes once the connection
                        // returns. A handler left by an earlier offline result is replaced.
                        CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
                        CrossConnectivity.Current.ConnectivityChanged += HandleConnectionEvent;
                    }
                }
            }
        }

        bool _loadError;
        public bool LoadError
        {
            get
            {
                return _loadError;
            }
            set
            {
                if (_loadError == value)
                    return;
                _loadError = value;
                this.OnPropertyChanged("LoadError");
            }
        }

        ObservableCollection<UpcomingReleaseGroup> _releaseGroupList;
        public ObservableCollection<UpcomingReleaseGroup> ReleaseGroupList
        {
            get
            {
                return _releaseGroupList;
            }
            set
            {
                // For these collections this is a reference comparison, so a freshly deserialized
                // list always replaces the old one and notifies, even with identical contents.
                if (object.Equals(_releaseGroupList, value))
                    return;
                _releaseGroupList = value;
                this.OnPropertyChanged("ReleaseGroupList");
            }
        }

        Command loadUpcomingReleasesCommand;
        /// <summary>
        /// Gets the load upcoming releases command.
        /// </summary>
        public Command LoadUpcomingReleasesCommand
        {
            get
            {
                // Created on first access and cached, so the view and the ChangeCanExecute calls
                // below work on the same instance.
                return loadUpcomingReleasesCommand ??
                (loadUpcomingReleasesCommand =
                new Command(async () => await ExecuteLoadUpcomingReleasesCommand(), () => { return !IsBusy; }));
            }
        }

        public UpcomingReleasesPageViewModel()
        {
            // Connectivity as it is at construction; after this only HandleConnectionEvent updates
            // it.
            IsConnected = CrossConnectivity.Current.IsConnected;
            ReleaseGroupList = new ObservableCollection<UpcomingReleaseGroup>();
            // The field already starts false, so the setter returns early here and does not
            // subscribe.
            NoResults = false;
        }

        bool _infoBarVisible;
        public bool InfoBarVisible
        {
            get
            {
                return _infoBarVisible;
            }
            set
            {
                if (_infoBarVisible == value)
                    return;
                _infoBarVisible = value;
                this.OnPropertyChanged("InfoBarVisible");
            }
        }

        /// <summary>
        /// Shows the bar when no closure record named UpcomingReleasesInfo is found and hides it
        /// otherwise; being async void, callers cannot await it.
        /// </summary>
        public async void DisplayInfoBar()
        {
            var info = await Task.Run(() => App.Database.GetUserInfoClosureAsync("UpcomingReleasesInfo"));
            if (info == null)
            {
                InfoBarVisible = true;
            }
            else
                InfoBarVisible = false;
        }

        Command closeInfoBarCommand;
        public Command CloseInfoBarCommand
        {
            get
            {
                return closeInfoBarCommand ??
                (closeInfoBarCommand =
                new Command(async () => await ExecuteCloseInfoBarCommand(), () => { return !IsBusy; }));
            }
        }

        public async Task ExecuteCloseInfoBarCommand()
        {
            var info = await Task.Run(() => App.Database.GetUserInfoClosureAsync("UpcomingReleasesInfo"));
            // The record is inserted only when none exists yet; its presence is what
            // DisplayInfoBar checks on later visits.
            if (info == null)
            {
                InfoBarVisible = false;
                info = new UserInfoClosure();
                info.Name = "UpcomingReleasesInfo";
                info.DateClosed = DateTime.Now;
                await App.Database.InsertUserInfoClosureAsync(info);
            }
        }

        public async Task ExecuteLoadUpcomingReleasesCommand()
        {
            // This guard is needed besides CanExecute because the method is public and is also
            // called directly by HandleConnectionEvent.
            if (IsBusy)
                return;

            IsBusy = true;
            // Cleared first so the empty state is not shown during the load; setting false never
            // subscribes to connectivity events.
            NoResults = false;
            // Re-evaluates the !IsBusy check so bound controls are disabled while the load runs.
            LoadUpcomingReleasesCommand.ChangeCanExecute();

            bool error = false;
            LoadError = false;
            try
            {
                //Check if token is valid, if not, renew
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

                //Send the request
                OAuthClient client = new OAuthClient();
                String str = await client.SendGetRequest(App.Current.Token.access_token, "/api/releases/upcoming/");
                // On failure the previous list is kept, since the assignment happens only after a
                // successful request and parse; an empty body (an HTTP error) parses to no list.
                ReleaseGroupList = JsonConvert.DeserializeObject<ObservableCollection<UpcomingReleaseGroup>>(str) ?? throw new JsonSerializationException("The response holds no release list.");
            }
            catch
            {
                // An exception from token renewal, the request or parsing is swallowed here, so
                // the code below always resets IsBusy.
                error = true;
            }
            if (error)
                LoadError = true;

            IsBusy = false;
            // Re-enables the command now that IsBusy is false again.
            LoadUpcomingReleasesCommand.ChangeCanExecute();
            // Runs after IsBusy is cleared.
            NoResults = ReleaseGroupList.Count == 0;
        }

        private async void HandleConnectionEvent(object sender, EventArgs args)
        {
            // Events that report no connection are ignored and the handler stays subscribed for a
            // later change.
            if (CrossConnectivity.Current.IsConnected)
            {
                // The reload runs before IsConnected is updated, so the offline message stays
                // visible until the reload has finished.
                await ExecuteLoadUpcomingReleasesCommand();
                IsConnected = CrossConnectivity.Current.IsConnected;
                // Removing the handler after the reload means one reconnect triggers one reload.
                CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
            }
        }
    }
}
