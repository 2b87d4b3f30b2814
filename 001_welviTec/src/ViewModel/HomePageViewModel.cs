/*
 * Backs the home page: ExecuteGetHomeStatsCommand posts the app version, stores the returned
 * HomeStats and copies its totals into bindable properties whose setters build localized headings
 * and sentences. A stats load is skipped while another runs or within a minute of the last
 * success. After a load it fetches festivals if none are held and, when AddToPlaylist is on,
 * starts the playlist status check. One StringBuilder serves every property that composes text.
 * Tap commands publish MessagingCenter messages, and a UserConfigChanged message reruns the stats
 * load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SkiaSharp;
using welviTec.Model;
using Xamarin.Forms;
using welviTec.Resources;

namespace welviTec.ViewModel
{
    public class HomePageViewModel : BaseViewModel
    {
        /// <summary>
        /// This scratch buffer is shared by TopFestivalName, ActiveArtistsText and the ReleaseTotal
        /// and UpcomingReleaseTotal setters. Each use clears it first and copies the text out with
        /// ToString, so one property's text never ends up in another's.
        /// </summary>
        System.Text.StringBuilder strBuilder;

        string _todayReleaseTotal;
        string _releaseTotal;
        string _releaseHeading;
        string _releaseTotalText;
        /// <summary>
        /// It starts as "" rather than null, so the first numeric value, even "0", differs and runs
        /// the setter's text building.
        /// </summary>
        string _upcomingReleaseTotal = "";
        string _upcomingReleaseTotalText;
        int _upcomingReleaseTomorrowTotal;
        bool _upcomingReleaseTomorrowTotalVisible;
        int _upcomingRelease7DayTotal;
        bool _upcomingRelease7DayTotalVisible;
        string _artistTotal;
        HomeStats _homeStats;
        DateTime _homeStatsLastLoaded;
        PlaylistInfo _playlistInfo;
        bool _checkPlaylist;
        bool _displayPlaylist;
        bool _playlistOk;
        bool _artistsResultVisible;
        bool _releasesResultVisible;
        List<FestivalChartResult> _topFestivals;
        int _topFestivalArtistCount;
        private Command getPlaylistStatusCommand;
        private Command getHomeStatsCommand;
        private Command playlistTappedCommand;
        private Command releasesTappedCommand;
        private Command upcomingReleasesTappedCommand;
        private Command festivalsTappedCommand;
        private Command artistsTappedCommand;
        bool _loadError;
        private OAuthClient client;

        /// <summary>
        /// These icon names are constant values for the view to bind to, so they raise no change
        /// notices.
        /// </summary>
        public string NewReleasesIconPath
        {
            get { return "welviTec.Images.newsolid.svg"; }
        }

        public string UpcomingReleasesIconPath
        {
            get { return "welviTec.Images.calendar.svg"; }
        }

        public string FestivalsIconPath
        {
            get { return "welviTec.Images.festivals.svg"; }
        }

        public string ArtistsIconPath
        {
            get { return "welviTec.Images.artists.svg"; }
        }

        public string PlaylistIconPath
        {
            get { return "welviTec.Images.playlisthome.svg"; }
        }

        public string TodayReleaseTotal
        {
            get => _todayReleaseTotal;
            set
            {
                if (string.Equals(_todayReleaseTotal, value, StringComparison.Ordinal))
                    return;

                _todayReleaseTotal = value;
                OnPropertyChanged(nameof(TodayReleaseTotal));

                // The value must parse as an integer, or int.Parse throws. Exactly 1 picks the
                // singular heading, while 0 and every other count pick ReleasesToday; for example,
                // "3" gives the plural.
                if (int.Parse(value) == 1)
                    ReleaseHeading = AppResources.ReleaseToday;
                else
                    ReleaseHeading = AppResources.ReleasesToday;
            }
        }

        public string ReleaseTotal
        {
            get => _releaseTotal;
            set
            {
                if (string.Equals(_releaseTotal, value, StringComparison.Ordinal))
                    return;

                _releaseTotal = value;
                OnPropertyChanged(nameof(ReleaseTotal));
                // The builder is cleared before this text is built, since other members use the
                // same instance.
                strBuilder.Clear();

                // For example, "1" appends the single-release sentence as it is, while "7" formats
                // HomeReleaseTotalText with "7". "0" also takes the formatted branch, and a
                // non-integer value throws in int.Parse.
                if (int.Parse(value) == 1)
                    strBuilder.Append(AppResources.HomeReleaseTotalTextSingle);
                else
                    strBuilder.AppendFormat(AppResources.HomeReleaseTotalText, value);

                ReleaseTotalText = strBuilder.ToString();
            }
        }

        public string ReleaseHeading
        {
            get => _releaseHeading;
            set
            {
                if (string.Equals(_releaseHeading, value, StringComparison.Ordinal))
                    return;

                _releaseHeading = value;
                OnPropertyChanged(nameof(ReleaseHeading));
            }
        }

        public string ReleaseTotalText
        {
            get => _releaseTotalText;
            set
            {
                if (string.Equals(_releaseTotalText, value, StringComparison.Ordinal))
                    return;

                _releaseTotalText = value;
                OnPropertyChanged(nameof(ReleaseTotalText));
            }
        }

        public string UpcomingReleaseTotal
        {
            get => _upcomingReleaseTotal;
            set
            {
                if (string.Equals(_upcomingReleaseTotal, value, StringComparison.Ordinal))
                    return;

                _upcomingReleaseTotal = value;
                OnPropertyChanged(nameof(UpcomingReleaseTotal));
                strBuilder.Clear();

                // Same rule as ReleaseTotal: "1" gives the singular sentence and any other integer
                // string is passed to the multi format. An empty or non-numeric value throws in
                // int.Parse.
                if (int.Parse(value) == 1)
                    strBuilder.Append(AppResources.UpcomingReleaseTotalTextSingle);
                else
                    strBuilder.AppendFormat(AppResources.UpcomingReleaseTotalTextMulti, value);

                UpcomingReleaseTotalText = strBuilder.ToString();
            }
        }

        public string UpcomingReleaseTotalText
        {
            get => _upcomingReleaseTotalText;
            set
            {
                if (string.Equals(_upcomingReleaseTotalText, value, StringComparison.Ordinal))
                    return;

                _upcomingReleaseTotalText = value;
                OnPropertyChanged(nameof(UpcomingReleaseTotalText));
            }
        }

        public int UpcomingReleaseTomorrowTotal
        {
            get => _upcomingReleaseTomorrowTotal;
            set
            {
                if (_upcomingReleaseTomorrowTotal == value)
                    return;

                _upcomingReleaseTomorrowTotal = value;
                // Visibility follows the count: 0 or a negative value hides the line, and 1 or
                // more shows it. The Visible setter raises its own notice.
                if (value > 0)
                    UpcomingReleaseTomorrowTotalVisible = true;
                else
                    UpcomingReleaseTomorrowTotalVisible = false;

                OnPropertyChanged(nameof(UpcomingReleaseTomorrowTotal));
                OnPropertyChanged(nameof(UpcomingReleaseTomorrowTotalVisible));
            }
        }

        public bool UpcomingReleaseTomorrowTotalVisible
        {
            get => _upcomingReleaseTomorrowTotalVisible;
            set
            {
                if (_upcomingReleaseTomorrowTotalVisible == value)
                    return;

                _upcomingReleaseTomorrowTotalVisible = value;
                OnPropertyChanged(nameof(UpcomingReleaseTomorrowTotalVisible));
            }
        }

        public int UpcomingRelease7DayTotal
        {
            get => _upcomingRelease7DayTotal;
            set
            {
                if (_upcomingRelease7DayTotal == value)
                    return;

                _upcomingRelease7DayTotal = value;
                // The same rule applies here: a count above 0 shows the line, and 0 or below hides
                // it.
                if (value > 0)
                    UpcomingRelease7DayTotalVisible = true;
                else
                    UpcomingRelease7DayTotalVisible = false;

                OnPropertyChanged(nameof(UpcomingRelease7DayTotal));
                OnPropertyChanged(nameof(UpcomingRelease7DayTotal));
            }
        }

        public bool UpcomingRelease7DayTotalVisible
        {
            get => _upcomingRelease7DayTotalVisible;
            set
            {
                if (_upcomingRelease7DayTotalVisible == value)
                    return;

                _upcomingRelease7DayTotalVisible = value;
                OnPropertyChanged(nameof(UpcomingRelease7DayTotalVisible));
            }
        }

        public string ArtistTotal
        {
            get => _artistTotal;
            set
            {
                if (string.Equals(_artistTotal, value, StringComparison.Ordinal))
                    return;

                _artistTotal = value;
                OnPropertyChanged(nameof(ArtistTotal));
            }
        }

        public string ActiveArtistsText
        {
            // The text is rebuilt on every read from HomeStats. For example, ArtistTotal 120 and
            // FollowedArtistTotal 80 give "120 " plus ActiveArtistsLower, then ", " plus
            // FollowingLower and " 80". With 80 and 80 the second part is left out, and the result
            // is "" until HomeStats is loaded.
            get
            {
                if (HomeStats == null)
                    return "";

                strBuilder.Clear();

                strBuilder.Append(HomeStats.ArtistTotal.ToString() + " " + AppResources.ActiveArtistsLower);
                if(HomeStats.ArtistTotal > HomeStats.FollowedArtistTotal)
                {
                    strBuilder.Append(", " + AppResources.FollowingLower + " " + HomeStats.FollowedArtistTotal.ToString());
                }

                return strBuilder.ToString();
            }
        }

        public HomeStats HomeStats
        {
            get => _homeStats;
            set
            {
                if (Equals(_homeStats, value))
                    return;

                _homeStats = value;
                    OnPropertyChanged(nameof(HomeStats));
                // ActiveArtistsText has no setter, so its notice is raised here whenever HomeStats
                // changes.
                OnPropertyChanged(nameof(ActiveArtistsText));
            }
        }

        public DateTime HomeStatsLastLoaded
        {
            get => _homeStatsLastLoaded;
            set
            {
                if (DateTime.Equals(_homeStatsLastLoaded, value))
                    return;

                _homeStatsLastLoaded = value;
                OnPropertyChanged(nameof(HomeStatsLastLoaded));
            }
        }

        public PlaylistInfo PlaylistInfo
        {
            get => _playlistInfo;
            set
            {
                if (Equals(_playlistInfo, value))
                    return;

                _playlistInfo = value;
                OnPropertyChanged(nameof(PlaylistInfo));
            }
        }
        
        public bool CheckPlaylist
        {
            get => _checkPlaylist;
            set
            {
                if (_checkPlaylist == value)
                    return;

                _checkPlaylist = value;
                OnPropertyChanged(nameof(CheckPlaylist));
            }
        }

        public bool DisplayPlaylist
        {
            get => _displayPlaylist;
            set
            {
                if (_displayPlaylist == value)
                    return;

                _displayPlaylist = value;
                OnPropertyChanged(nameof(DisplayPlaylist));
            }
        }

        public bool PlaylistOk
        {
            get => _playlistOk;
            set
            {
                if (_playlistOk == value)
                    return;

                _playlistOk = value;
                OnPropertyChanged(nameof(PlaylistOk));
            }
        }

        public bool ArtistsResultVisible
        {
            get => _artistsResultVisible;
            set
            {
                if (_artistsResultVisible == value)
                    return;

                _artistsResultVisible = value;
                OnPropertyChanged(nameof(ArtistsResultVisible));
            }
        }

        public bool ReleasesResultVisible
        {
            get => _releasesResultVisible;
            set
            {
                if (_releasesResultVisible == value)
                    return;

                _releasesResultVisible = value;
                OnPropertyChanged(nameof(ReleasesResultVisible));
            }
        }

        public List<FestivalChartResult> TopFestivals
        {
            get => _topFestivals;
            set
            {
                if (Equals(_topFestivals, value))
                    return;

                _topFestivals = value;
                // TopFestivalName is computed from this list, so its notice goes out with the
                // list's own.
                OnPropertyChanged(nameof(TopFestivalName));
                OnPropertyChanged(nameof(TopFestivals));
            }
        }
        
        public int TopFestivalArtistCount
        {
            get => _topFestivalArtistCount;
            set
            {
                if (_topFestivalArtistCount == value)
                    return;

                _topFestivalArtistCount = value;
                OnPropertyChanged(nameof(TopFestivalArtistCount));
                OnPropertyChanged(nameof(TopFestivalName));
            }
        }

        public string TopFestivalName
        {
            // The name is computed on each read. A null or empty list gives HomeTopFestivalsNone,
            // and one entry gives the first festival's name alone. Two entries add
            // HomeTopFestivalAndOther. Five entries format HomeTopFestivalAndOthers with 4, the
            // number of festivals after the first.
            get
            {
                if (TopFestivals == null || TopFestivals.Count == 0)
                {
                    return AppResources.HomeTopFestivalsNone;
                }

                strBuilder.Clear();

                strBuilder.Append(TopFestivals[0].Festival.Name);
                if (TopFestivals.Count == 2)
                {
                    strBuilder.Append(" " + AppResources.HomeTopFestivalAndOther);
                }
                else if (TopFestivals.Count > 2)
                {
                    strBuilder.AppendFormat(" " + AppResources.HomeTopFestivalAndOthers, TopFestivals.Count - 1);
                }

                return strBuilder.ToString();
            }
        }

        public Command GetPlaylistStatusCommand
        {
            // Both load commands are created on first read and share the !IsBusy predicate, which
            // is re-read only when ChangeCanExecute runs.
            get => getPlaylistStatusCommand ?? (getPlaylistStatusCommand = new Command(async () => await ExecuteGetPlaylistStatusCommand(), () => !IsBusy));
        }

        public Command GetHomeStatsCommand
        {
            get => getHomeStatsCommand ?? (getHomeStatsCommand = new Command(
                       async () => await ExecuteGetHomeStatsCommand(), () => !IsBusy));
        }

        public Command PlaylistTappedCommand
        {
            // The tap commands are built in the constructor with no CanExecute, so they run on
            // every tap, busy or not.
            get => playlistTappedCommand;
        }

        public Command ReleasesTappedCommand
        {
            get => releasesTappedCommand;
        }

        public Command UpcomingReleasesTappedCommand
        {
            get => upcomingReleasesTappedCommand;
        }

        public Command FestivalsTappedCommand
        {
            get => festivalsTappedCommand;
        }

        public Command ArtistsTappedCommand
        {
            get => artistsTappedCommand;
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

        public HomePageViewModel()
        {
            playlistTappedCommand = new Command(OnPlaylistTapped);
            releasesTappedCommand = new Command(OnReleasesTapped);
            upcomingReleasesTappedCommand = new Command(OnUpcomingReleasesTapped);
            artistsTappedCommand = new Command(OnArtistsTapped);
            festivalsTappedCommand = new Command(OnFestivalsTapped);

            strBuilder = new StringBuilder();

            client = new OAuthClient();

            // The constructor reads App.Current.Token.user_config, so a token with its user config
            // must exist before this view model is built. A null AddToPlaylist counts as off, and
            // CheckPlaylist then keeps its default of false.
            if (App.Current.Token.user_config.AddToPlaylist != null && App.Current.Token.user_config.AddToPlaylist == true)
            {
                CheckPlaylist = true;
            }

            // Each settings change reruns the stats load, which returns at once if a load is
            // running or HomeStats is a minute old or less. It then re-reads AddToPlaylist, and
            // turning it off also clears DisplayPlaylist.
            MessagingCenter.Subscribe<SettingsPageViewModel>(this, "UserConfigChanged", (sender) =>
            {
                GetHomeStatsCommand.Execute(null);

                if (App.Current.Token.user_config.AddToPlaylist != null && App.Current.Token.user_config.AddToPlaylist == true)
                {
                    CheckPlaylist = true;
                }
                else
                {
                    CheckPlaylist = false;
                    DisplayPlaylist = false;
                }

            });
        }

        /// <summary>
        /// This reads the playlist status without renewing the token first. Any exception is
        /// swallowed, which leaves PlaylistInfo and the flags as they were, and IsBusy is released
        /// either way.
        /// </summary>
        public async Task ExecuteGetPlaylistStatusCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            GetPlaylistStatusCommand.ChangeCanExecute();

            LoadError = false;

            try
            {
                var uri = "/api/playlists/status/";
                var json = await client.SendGetRequest(App.Current.Token.access_token, uri);

                if (json != null && json != "")
                {
                    PlaylistInfo = JsonConvert.DeserializeObject<PlaylistInfo>(json);
                    // PlaylistOk mirrors Exists and DisplayPlaylist is its inverse: a missing
                    // playlist sets DisplayPlaylist to true and an existing one sets it to false.
                    PlaylistOk = PlaylistInfo.Exists;
                    if (PlaylistInfo.Exists == false)
                    {
                        DisplayPlaylist = true;
                    }
                    else
                    {
                        DisplayPlaylist = false;
                    }
                }
            }
            catch
            {
            }

            IsBusy = false;
            GetPlaylistStatusCommand.ChangeCanExecute();
        }

        public async Task ExecuteGetHomeStatsCommand()
        {
            if (IsBusy)
                return;

            if (HomeStats != null)
            {
                // For example, with HomeStats loaded, a call 45 seconds after the last success
                // gives 0.75 minutes and returns, while a call after 90 seconds gives 1.5 and
                // reloads. Before the first success HomeStats is null, so every call loads.
                if ((DateTime.Now - HomeStatsLastLoaded).TotalMinutes <= 1)
                    return;
            }

            IsBusy = true;
            GetHomeStatsCommand.ChangeCanExecute();

            bool error = false;
            LoadError = false;

            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

                // If building the request throws, jsonToPost stays empty and the post is still
                // sent with an empty body.
                string jsonToPost = string.Empty;

                try
                {
                    var jsonHomeStatsRequest = new HomeStatsRequest()
                    {
                        AppVersion = App.Current.AppVersion
                    };

                    jsonToPost = JsonConvert.SerializeObject(jsonHomeStatsRequest, Newtonsoft.Json.Formatting.Indented);
                }
                catch (Exception)
                {
                    Console.WriteLine("Getting app version failed");
                }

                var uri = "/api/users/homestats/";

                var json = await client.SendPostRequestJson(App.Current.Token.access_token, uri, jsonToPost);

                // A null reply counts as an error, and the error flag sets LoadError once after
                // the try.
                if (json == null)
                {
                    error = true;
                }
                else
                {
                    // HomeStats is stored first and its totals are then copied. Each copy goes
                    // through int.ToString, so the setters' int.Parse calls get valid integers.
                    HomeStats = JsonConvert.DeserializeObject<HomeStats>(json);

                    TodayReleaseTotal = HomeStats.TodayReleaseTotal.ToString();
                    ReleaseTotal = HomeStats.ReleaseTotal.ToString();
                    ArtistTotal = HomeStats.ArtistTotal.ToString();
                    UpcomingReleaseTotal = HomeStats.UpcomingReleaseTotal.ToString();
                    UpcomingReleaseTomorrowTotal = HomeStats.UpcomingReleaseTomorrowTotal;
                    UpcomingRelease7DayTotal = HomeStats.UpcomingRelease7DayTotal;
                    ReleasesResultVisible = true;
                    ArtistsResultVisible = true;

                    // The artist total is also copied into the static App.ArtistCount.
                    App.ArtistCount = HomeStats.ArtistTotal;

                    // A null TopFestivals keeps the previous list and only zeroes the count.
                    if (HomeStats.TopFestivals != null)
                    {
                        TopFestivals = HomeStats.TopFestivals;
                        // An empty list, or a first entry without an ArtistCount, counts 0.
                        TopFestivalArtistCount = TopFestivals.Count > 0 ? TopFestivals[0].ArtistCount ?? 0 : 0;
                    }
                    else
                    {
                        TopFestivalArtistCount = 0;
                    }
                    // The time is stamped only on success, so after a failure the next call
                    // reloads at once.
                    HomeStatsLastLoaded = DateTime.Now;
                }

            }
            catch
            {
                error = true;
            }

            if (error)
            {
                LoadError = true;
            }

            // IsBusy is cleared before the steps below because the playlist check returns at once
            // while it is true.
            IsBusy = false;
            GetHomeStatsCommand.ChangeCanExecute();

            // This is reached after any attempted load, failed or not, and fetches festivals only
            // when none are held yet.
            if (App.Festivals == null || App.Festivals.Count == 0)
            {
                await App.FestivalManager.LoadFestivals(true);
            }

            if (CheckPlaylist)
            {
                // Execute starts the async check without awaiting it, so this method can finish
                // before the playlist status arrives.
                GetPlaylistStatusCommand.Execute(null);
            }
        }

        private void OnPlaylistTapped(object s)
        {
            // Each tap handler only publishes a message with this view model as sender.
            // Subscribers to that message string on HomePageViewModel act on it, and with no
            // subscriber nothing happens.
            MessagingCenter.Send(this, "DisplayPlaylistFromHome");
        }

        private void OnReleasesTapped(object s)
        {
            MessagingCenter.Send(this, "DisplayReleasesFromHome");
        }

        private void OnUpcomingReleasesTapped(object s)
        {
            MessagingCenter.Send(this, "DisplayUpcomingReleasesFromHome");
        }

        private void OnFestivalsTapped(object s)
        {
            MessagingCenter.Send(this, "DisplayFestivalsFromHome");
        }

        private void OnArtistsTapped(object s)
        {
            MessagingCenter.Send(this, "DisplayArtistsFromHome");
        }
    }
}
