/*
 * Loads the track list of one release from the tracks endpoint, keyed by the release's provider
 * id. When the list arrives it calls the page's DisplayTracks, so the view model keeps a reference
 * to its page. On any failure TrackList is reset to an empty list and LoadError is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using welviTec.Model;
using welviTec.View;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// One release and its track list, which the page draws once loaded.
    /// </summary>
    public class ReleasePageViewModel : BaseViewModel
    {
        readonly ReleasePage page;

        public ReleasePageViewModel()
        {
            // Release and page stay null with this constructor alone. Loading tracks then throws
            // at Release.ProviderReleaseId and ends in LoadError.
            TrackList = new List<Track>();
        }

        public ReleasePageViewModel(Release release, ReleasePage page) : this()
        {
            Release = release;
            this.page = page;
        }

        public Release Release { get; }

        public List<Track> TrackList { get; private set; }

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

        Command loadTracksCommand;
        public Command LoadTracksCommand
        {
            get { return loadTracksCommand ?? (loadTracksCommand = new Command(async () => await ExecuteLoadTracksCommand())); }
        }

        public async Task ExecuteLoadTracksCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            LoadError = false;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

                OAuthClient client = new OAuthClient();
                // Escaped so that an id with reserved characters such as '/' stays a single path
                // segment.
                string json = await client.SendGetRequest(App.Current.Token.access_token, "/api/releases/tracks/" + Uri.EscapeDataString(Release.ProviderReleaseId));
                TrackList = JsonConvert.DeserializeObject<List<Track>>(json);
                // Called only after TrackList has been replaced, because the page draws from it.
                page.DisplayTracks();
            }
            catch
            {
                // Replaced with an empty list, so the page never reads a null list after a
                // failure.
                TrackList = new List<Track>();
                LoadError = true;
            }
            IsBusy = false;
        }
    }
}
