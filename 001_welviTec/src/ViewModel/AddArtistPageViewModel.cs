/*
 * Searches for artists by a user-entered term with an authenticated GET request and exposes the
 * results and status flags for binding. SearchArtistsCommand runs ExecuteSearchArtistsCommand,
 * which sets IsBusy to block re-entry, renews the token, fetches and deserializes the list, then
 * sets LoadError and NoResults. If a search ends with no results while offline, setting NoResults
 * subscribes to connectivity changes so the search runs again once the connection returns.
 */
using System;
using System.Collections.ObjectModel;
using welviTec.Model;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms.Internals;

namespace welviTec.ViewModel
{
	[Preserve(AllMembers = true)]
	public class AddArtistPageViewModel : BaseViewModel
	{
		private string _searchTerm = "";
		private bool _isConnected;
		private bool _noResults;
		private bool _isButtonEnabled;
		private bool _loadError;
        private ObservableCollection<SearchArtist> _artists;
        Command searchArtistsCommand;

		public AddArtistPageViewModel()
		{
			// A snapshot taken at construction; after that only HandleConnectionEvent updates it.
			IsConnected = CrossConnectivity.Current.IsConnected;
			NoResults = false;
		}

        public string NoInternetIconPath
        {
            get { return nameof(welviTec) + ".Images." + "nointernet.svg"; }
        }

		public bool IsConnected
		{
			get { return _isConnected; }
			set
			{
				if (_isConnected == value) return;
				_isConnected = value;
				OnPropertyChanged("IsConnected");
				OnPropertyChanged("DisplayOfflineMsg");
			}
		}

		public bool DisplayOfflineMsg
		{
			get { return !IsConnected; }
		}

		public bool NoResults
		{
			get { return _noResults; }
			set
			{
				if (_noResults == value) return;
				_noResults = value;
				OnPropertyChanged("NoResults");
				// Because of the early return above, repeated empty searches while offline do not
				// add the handler a second time.
				if (value && !CrossConnectivity.Current.IsConnected)
				{
					CrossConnectivity.Current.ConnectivityChanged += HandleConnectionEvent;
				}
			}
		}

		public string SearchTerm
		{
			get { return _searchTerm; }
			set
			{
				if (string.Equals(_searchTerm, value)) return;
				_searchTerm = value;
				OnPropertyChanged("IsButtonEnabled");
				OnPropertyChanged("SearchTerm");
			}
		}

		public bool IsButtonEnabled
		{
			// Derived from SearchTerm, whose setter raises this notice: "a" gives true and ""
			// gives false.
			get { return SearchTerm.Length > 0 ? true : false; }
			set
			{
				if (_isButtonEnabled == value) return;
				_isButtonEnabled = value;
				OnPropertyChanged("IsButtonEnabled");
			}
		}

		public bool LoadError
		{
			get { return _loadError; }
			set
			{
				if (_loadError == value) return;
				_loadError = value;
				OnPropertyChanged("LoadError");
			}
		}

        public ObservableCollection<SearchArtist> Artists
        {
            get { return _artists; }
            set
            {
                if (Equals(_artists, value)) return;
                _artists = value;
                OnPropertyChanged("Artists");
            }
        }

        public Command SearchArtistsCommand
        {
            get
            {
                // Created once on first access; because can-execute reads IsBusy, ChangeCanExecute
                // must follow every IsBusy change.
                return searchArtistsCommand ?? (searchArtistsCommand = new Command(async () => await ExecuteSearchArtistsCommand(), () =>
                {
                    return !IsBusy;
                }));
            }
        }

        public async Task ExecuteSearchArtistsCommand()
        {
            if (IsBusy) return;

            IsBusy = true;
            SearchArtistsCommand.ChangeCanExecute();
			LoadError = false;

			// Escaping keeps the term inside one URL path segment, so "a b" is sent as "a%20b".
			string searchStr = Uri.EscapeDataString(SearchTerm);

			try
			{
				// Validate authtoken. If it has expired, attempt to refresh token
				await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

				// GET request to the API
				string relativeUrl = "/api/artists/search/" + searchStr;
				OAuthClient client = new OAuthClient();
				var responseString = await client.SendGetRequest(App.Current.Token.access_token, relativeUrl);
				// A null or empty body counts as a failure and leaves Artists holding the previous
				// results.
				if (responseString == null || responseString == "")
				{
					LoadError = true;
				}
				else
				{
					// Deserialise the response
					Artists = JsonConvert.DeserializeObject<ObservableCollection<SearchArtist>>(responseString); 
					if (Artists == null) LoadError = true;
				}
			}
			catch
			{
				// Any exception, including a failed token renewal, is reported only through
				// LoadError.
				LoadError = true;
			}

			// Update page
			if (LoadError)
			{
				NoResults = true;
			}
			else
			{
				// Artists is non-null here, because a null deserialization result would have set
				// LoadError.
				NoResults = Artists.Count == 0 ? true : false;
			}
			IsBusy = false;
			SearchArtistsCommand.ChangeCanExecute();
		}

		private async void HandleConnectionEvent(object sender, EventArgs a)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				// Refresh page
				await ExecuteSearchArtistsCommand();
				// Runs after the retry finishes, so the offline message stays visible until the
				// new results are in.
				IsConnected = CrossConnectivity.Current.IsConnected;
				// Reset event
				CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
			}
		}
	}
}
