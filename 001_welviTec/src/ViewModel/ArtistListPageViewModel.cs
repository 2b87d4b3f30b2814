/*
 * Backs the artist list page. It loads the user's active or inactive artists from the server,
 * depending on InactiveArtists, into ArtistList. It also keeps a separate list of the artists
 * chosen for the activate or deactivate button. Derived texts and flags are raised by hand
 * whenever the property they depend on changes. When a load ends with no artists while the device
 * is offline, it waits for connectivity to return and then reloads once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using welviTec.Model;
using welviTec.Resources;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// The user's active or inactive artists, with a selection to activate or deactivate.
    /// </summary>
    public class ArtistListPageViewModel : BaseViewModel
    {
        public ArtistListPageViewModel()
        {
            // Read once here; afterwards only HandleConnectionEvent updates it.
            IsConnected = CrossConnectivity.Current.IsConnected;
            ArtistList = new ObservableCollection<UserArtist>();
            SelectedArtistList = new List<UserArtist>();
            SwitchListLabel = AppResources.ArtistListSwitchInactive;
        }

        public string NoInternetIconPath { get { return "welviTec.Images.nointernet.svg"; } }

        bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected == value)
                    return;
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
                OnPropertyChanged(nameof(DisplayOfflineMsg));
            }
        }

        public bool DisplayOfflineMsg { get { return !IsConnected; } }

        bool _noResults;
        public bool NoResults
        {
            get { return _noResults; }
            set
            {
                if (_noResults == value)
                    return;
                _noResults = value;
                OnPropertyChanged(nameof(NoResults));
                // Removing before adding keeps at most one subscription, however often NoResults
                // turns true.
                if (value && !CrossConnectivity.Current.IsConnected)
                {
                    CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
                    CrossConnectivity.Current.ConnectivityChanged += HandleConnectionEvent;
                }
            }
        }

        bool _loadError;
        public bool LoadError
        {
            get { return _loadError; }
            set
            {
                if (_loadError == value)
                    return;
                _loadError = value;
                OnPropertyChanged(nameof(LoadError));
            }
        }

        ObservableCollection<UserArtist> _artistList;
        public ObservableCollection<UserArtist> ArtistList
        {
            get { return _artistList; }
            set
            {
                if (Equals(_artistList, value))
                    return;
                _artistList = value;
                OnPropertyChanged(nameof(ArtistList));
                // ListPageDesc shows the count, so a new list must refresh it.
                OnPropertyChanged(nameof(ListPageDesc));
            }
        }

        /// <summary>
        /// A plain list whose changes are not observed, so every method that alters it raises
        /// ArtistsSelected itself.
        /// </summary>
        public List<UserArtist> SelectedArtistList { get; set; }

        public bool ArtistsSelected { get { return SelectedArtistList.Count > 0; } }

        bool _inactiveArtists;
        public bool InactiveArtists
        {
            get { return _inactiveArtists; }
            set
            {
                if (_inactiveArtists == value)
                    return;
                _inactiveArtists = value;
                OnPropertyChanged(nameof(InactiveArtists));
                OnPropertyChanged(nameof(AddIconVisible));
                OnPropertyChanged(nameof(ListPageTitle));
                OnPropertyChanged(nameof(ListPageDesc));
                // Switching the status changes titles and texts only; the list is reloaded only by
                // running the load command.
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        string _switchListLabel;
        public string SwitchListLabel
        {
            get { return _switchListLabel; }
            set { SetProperty(ref _switchListLabel, value); }
        }

        public bool AddIconVisible { get { return !InactiveArtists; } }

        public string ListPageTitle
        {
            get { return InactiveArtists ? AppResources.ArtistListInactiveHeading : AppResources.YourArtists; }
        }

        public string ListPageDesc
        {
            get { return ArtistList.Count + " " + (InactiveArtists ? AppResources.InactiveArtistsLower : AppResources.ActiveArtistsLower); }
        }

        public string ButtonText
        {
            get { return InactiveArtists ? AppResources.ActivateButtonText : AppResources.DeactivateButtonText; }
        }

        public async Task<bool> HandleSelectedArtist(UserArtist artist)
        {
            // Remove returns true when the artist was already selected, so a second tap on the
            // same artist deselects it. The return value is the new selection state.
            bool selected = !SelectedArtistList.Remove(artist);
            if (selected)
                SelectedArtistList.Add(artist);
            OnPropertyChanged(nameof(ArtistsSelected));
            return selected;
        }

        public async Task DeselectArtists()
        {
            // Clears each IsSelected flag before emptying the list, so no cell keeps showing a
            // selection.
            foreach (UserArtist artist in SelectedArtistList)
                artist.IsSelected = false;
            SelectedArtistList.Clear();
            OnPropertyChanged(nameof(ArtistsSelected));
        }

        Command loadArtistsCommand;
        public Command LoadArtistsCommand
        {
            // Created on first read and reused afterwards.
            get { return loadArtistsCommand ?? (loadArtistsCommand = new Command(async () => await ExecuteLoadArtistsCommand())); }
        }

        public async Task ExecuteLoadArtistsCommand()
        {
            // Flags are reset first so an earlier error or empty state does not show during the
            // load.
            IsBusy = true;
            NoResults = false;
            LoadError = false;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

                OAuthClient client = new OAuthClient();
                string status = InactiveArtists ? "inactive" : "active";
                // With InactiveArtists true the query is status=inactive, otherwise status=active.
                string json = await client.SendGetRequest(App.Current.Token.access_token, "/api/artists/?status=" + status);
                if (string.IsNullOrEmpty(json))
                {
                    // An empty body marks a load error, while a null body leaves LoadError false.
                    LoadError = json != null;
                }
                else
                {
                    // Selections point at items of the old list, so they are dropped before it is
                    // replaced.
                    await DeselectArtists();
                    ArtistList = JsonConvert.DeserializeObject<ObservableCollection<UserArtist>>(json);
                }
            }
            catch
            {
                LoadError = true;
            }
            IsBusy = false;
            // After a failed load the old list stays and NoResults reflects it. Setting it true
            // while offline starts waiting for the connection.
            NoResults = ArtistList.Count == 0;
        }

        async void HandleConnectionEvent(object sender, EventArgs args)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                await ExecuteLoadArtistsCommand();
                // Checked again after the reload; the handler then unsubscribes so later changes
                // do not reload.
                IsConnected = CrossConnectivity.Current.IsConnected;
                CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
            }
        }
    }
}
