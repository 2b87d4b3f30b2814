/*
 * Reads the playlist status from the server into PlaylistInfo and exposes flags for the page:
 * online or not, whether the playlist exists, and whether the last load succeeded or failed.
 * CreateNewPlaylist posts to the create endpoint and, on success, runs the status load again so
 * the page shows the new playlist. Both operations share IsBusy. The reload starts only after
 * IsBusy is cleared, because the status load returns at once while busy.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using welviTec.Model;
using welviTec.Resources;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// Status of the user's release playlist (GET /api/playlists/status/) and its re-creation.
    /// </summary>
    public class PlaylistPageViewModel : BaseViewModel
    {
        bool _isConnected;
        PlaylistInfo _playlistInfo;
        bool _playlistOk;
        bool _playlistInfoLoaded;
        bool _playlistConfigOff;
        bool _loadError;
        Command getPlaylistInfoCommand;
        OAuthClient client = new OAuthClient();

        public string PlaylistIconPath => "welviTec.Images.playlisthome.svg";

        public string NoInternetIconPath => "welviTec.Images.nointernet.svg";

        public bool IsConnected
        {
            get => _isConnected;
            // DisplayOfflineMsg is derived from this value, so it is raised together with it.
            set { SetProperty(ref _isConnected, value); OnPropertyChanged(nameof(DisplayOfflineMsg)); }
        }

        public bool DisplayOfflineMsg => !IsConnected;

        public PlaylistInfo PlaylistInfo
        {
            get => _playlistInfo;
            // The label is computed from the info, so it is raised whenever the info is replaced.
            set { SetProperty(ref _playlistInfo, value); OnPropertyChanged(nameof(NumberOfTracksLabel)); }
        }

        public string NumberOfTracksLabel
        {
            get
            {
                // Before the first successful load there is no info, and the label stays empty.
                if (PlaylistInfo == null)
                    return "";

                if (PlaylistInfo.NumberOfTracks == 1)
                    return AppResources.TrackSingle;

                // Example: 1 track gives TrackSingle; 0 or 5 tracks give the Tracks format filled
                // with that count.
                return string.Format(AppResources.Tracks, PlaylistInfo.NumberOfTracks);
            }
        }

        public bool PlaylistOk
        {
            get => _playlistOk;
            set => SetProperty(ref _playlistOk, value);
        }

        public bool PlaylistInfoLoaded
        {
            get => _playlistInfoLoaded;
            set => SetProperty(ref _playlistInfoLoaded, value);
        }

        public bool PlaylistConfigOff
        {
            get => _playlistConfigOff;
            set => SetProperty(ref _playlistConfigOff, value);
        }

        public bool LoadError
        {
            get => _loadError;
            set => SetProperty(ref _loadError, value);
        }

        public Command GetPlaylistInfoCommand
        {
            get => getPlaylistInfoCommand ?? (getPlaylistInfoCommand = new Command(async () => await ExecuteGetPlaylistInfoCommand()));
        }

        public PlaylistPageViewModel()
        {
            // Connectivity is read once here and refreshed at every load.
            IsConnected = CrossConnectivity.Current.IsConnected;
        }

        public async Task ExecuteGetPlaylistInfoCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            LoadError = false;
            IsConnected = CrossConnectivity.Current.IsConnected;
            bool error = false;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                var json = await client.SendGetRequest(App.Current.Token.access_token, "/api/playlists/status/");
                PlaylistInfo = JsonConvert.DeserializeObject<PlaylistInfo>(json);
                // If the JSON deserializes to null, reading Exists throws, and the catch records a
                // load error.
                PlaylistOk = PlaylistInfo.Exists;
            }
            catch
            {
                // Unlike the settings pages, this load records its failures so the page can show
                // them.
                error = true;
            }
            // A failed load sets this to false, even if an earlier load had succeeded.
            PlaylistInfoLoaded = !error;
            IsBusy = false;

            if (error)
                LoadError = true;
        }

        /// <summary>
        /// Creates (or replaces) the playlist, then reloads its status. True when the server
        /// created it.
        /// </summary>
        public async Task<bool> CreateNewPlaylist()
        {
            if (IsBusy)
                return false;

            IsBusy = true;
            bool success = false;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                // This overload returns the response body as a string. Success is judged only by
                // the body being non-empty.
                var json = await client.SendPostRequestJson(App.Current.Token.access_token, "/api/playlists/create/", "");
                success = !string.IsNullOrEmpty(json);
            }
            catch
            {
            }
            // Must be cleared before the reload, or ExecuteGetPlaylistInfoCommand's busy guard
            // would return at once.
            IsBusy = false;

            if (success)
                await ExecuteGetPlaylistInfoCommand();

            // True means the create succeeded, even if the status reload after it failed; that
            // reload reports through LoadError.
            return success;
        }
    }
}
