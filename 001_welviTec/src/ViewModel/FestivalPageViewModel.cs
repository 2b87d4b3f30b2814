/*
 * Backs a festival detail page by loading the other artists of the festival in FestivalChartResult
 * from the server and checking whether that festival's website answers.
 * ExecuteLoadOtherArtistsCommand, run through LoadOtherArtistsCommand, is the only method that
 * fills the list and sets the status flags, and IsBusy lets only one load run at a time.
 * FestivalChartResult must be set before a load, because the request path and the website check
 * both read it. Connectivity is read once at construction, and HandleConnectionEvent reloads and
 * refreshes it when a connection is reported.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using welviTec.DeviceInterfaces;
using welviTec.Model;
using welviTec.Resources;
using welviTec.View;

namespace welviTec.ViewModel
{
    public class FestivalPageViewModel : BaseViewModel
    {
        private FestivalChartResult festivalChartResult;
        bool _isConnected;
        bool _festivalWebsiteOK;
        bool _noOtherArtists;
        bool _loadError;
        ObservableCollection<Artist> _otherArtists;
        private Command loadOtherArtistsCommand;

        public FestivalChartResult FestivalChartResult
        {
            get => festivalChartResult;
            set
            {
                if (Equals(festivalChartResult, value))
                    return;

                festivalChartResult = value;
                OnPropertyChanged(nameof(FestivalChartResult));
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected == value)
                    return;

                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
                OnPropertyChanged(nameof(DisplayOfflineMsg));
            }
        }

        /// <summary>
        /// This has no field of its own, so the IsConnected setter raises its change notice as
        /// well.
        /// </summary>
        public bool DisplayOfflineMsg
        {
            get => !IsConnected;
        }

        public bool FestivalWebsiteOK
        {
            get => _festivalWebsiteOK;
            set
            {
                if (_festivalWebsiteOK == value)
                    return;

                _festivalWebsiteOK = value;
                OnPropertyChanged(nameof(FestivalWebsiteOK));
            }
        }

        public bool NoOtherArtists
        {
            get => _noOtherArtists;
            set
            {
                if (_noOtherArtists == value)
                    return;

                _noOtherArtists = value;
                OnPropertyChanged(nameof(NoOtherArtists));
            }
        }

        public bool LoadError
        {
            get => _loadError;
            set
            {
                if (_loadError == value)
                    return;

                _loadError = value;
                OnPropertyChanged(nameof(LoadError));
            }
        }

        public ObservableCollection<Artist> OtherArtists
        {
            get => _otherArtists;
            set
            {
                if (Equals(_otherArtists, value))
                    return;

                _otherArtists = value;
                OnPropertyChanged(nameof(OtherArtists));
            }
        }

        /// <summary>
        /// The command is created on first read and then reused. Its !IsBusy predicate is only
        /// re-read when ChangeCanExecute is called, so bound controls disable and re-enable around
        /// each load.
        /// </summary>
        public Command LoadOtherArtistsCommand
        {
            get =>
                loadOtherArtistsCommand ?? (
                    loadOtherArtistsCommand = new Command(async () => await ExecuteLoadOtherArtistsCommand(),
                        () => !IsBusy));
        }

        public FestivalPageViewModel()
        {
            // OtherArtists starts empty, so NoOtherArtists can read Count even if no reply ever
            // fills it.
            OtherArtists = new ObservableCollection<Model.Artist>();
            IsConnected = CrossConnectivity.Current.IsConnected;
        }

        public async Task ExecuteLoadOtherArtistsCommand()
        {
            // This guard is needed besides CanExecute, because a direct call during a load returns
            // at once and changes nothing.
            if (IsBusy)
                return;

            IsBusy = true;
            LoadOtherArtistsCommand.ChangeCanExecute();

            LoadError = false;
            try
            {
                // The token is checked and renewed before its access_token is read for the request
                // below.
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);
                // A null FestivalChartResult or Festival throws here, and the catch turns that
                // into LoadError.
                var uri = "/api/festivals/festival/otherartists/" + FestivalChartResult.Festival.FestivalId.ToString();
                var client = new OAuthClient();

                var json = await client.SendGetRequest(App.Current.Token.access_token, uri);

                // A null or empty reply keeps the previous list instead of clearing it.
                if (json != null && json != "")
                {
                    OtherArtists = JsonConvert.DeserializeObject<ObservableCollection<Artist>>(json);
                }

                // This probes the website host on port 80 with a 5000 ms timeout. It runs only if
                // the artist request did not throw.
                FestivalWebsiteOK = await CrossConnectivity.Current.IsRemoteReachable(
                    FestivalChartResult.Festival.Website, 80, 5000);
            }
            catch
            {
                LoadError = true;
            }

            // These steps run after success and failure alike. IsBusy is cleared before
            // ChangeCanExecute so the predicate re-enables the command.
            IsBusy = false;
            LoadOtherArtistsCommand.ChangeCanExecute();
            NoOtherArtists = OtherArtists.Count == 0;
        }

        /// <summary>
        /// When a connection is reported, this reloads, refreshes IsConnected and detaches itself,
        /// so it acts on the first connected event only. Events without a connection leave it
        /// attached.
        /// </summary>
        private async void HandleConnectionEvent(object sender, EventArgs a)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                await ExecuteLoadOtherArtistsCommand();
                IsConnected = CrossConnectivity.Current.IsConnected;
                CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
            }
        }
    }
}
