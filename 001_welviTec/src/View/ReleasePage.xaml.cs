/*
 * Shows one release: the page binds a ReleasePageViewModel, asks it to load tracks the first time
 * the page appears with none loaded, and renders tracks as rows of labels through DisplayTracks.
 * Tap handlers open the album in Spotify, share a link, or deactivate the release's artist after
 * confirmation and broadcast "CloseReleasePage" through MessagingCenter. The page also watches the
 * view model's property changes and shows an alert when LoadError becomes true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welviTec.Helpers;
using welviTec.Model;
using welviTec.ViewModel;
using welviTec.Resources;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;

using FFImageLoading;
using FFImageLoading.Work;
using Plugin.Share;
using Microsoft.AppCenter.Analytics;

namespace welviTec.View
{
	public partial class ReleasePage : ContentPage
	{
        ReleasePageViewModel vm;
        List<Track> TrackList;

        /// <summary>
        /// Builds the view model before InitializeComponent and, unlike the Release constructor,
        /// does not keep squareGrid square.
        /// </summary>
        public ReleasePage()
		{
            vm = new ReleasePageViewModel();

            InitializeComponent();

            // Set dummy title icon
            NavigationPage.SetTitleIcon(this, "dummyicon.png");

            BindingContext = vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }

        public ReleasePage(Release r)
        {
            InitializeComponent();

            // Set dummy title icon
            NavigationPage.SetTitleIcon(this, "dummyicon.png");

            // The view model receives this page as well as the release.
            vm = new ReleasePageViewModel(r, this);
            BindingContext = vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;

            // Keeps the grid square: after every size change the height request is set to the
            // current width, so a width of 320 gives a height of 320.
            squareGrid.SizeChanged += delegate {
                squareGrid.HeightRequest = squareGrid.Width * 1;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (vm == null)
                return;

            // Load tracks
            if (vm.CanLoadMore && !vm.IsBusy && vm.TrackList.Count == 0)
                vm.LoadTracksCommand.Execute(null);
        }

        /// <summary>
        /// Appends one row per track to the trackList layout without clearing it first, so a second
        /// call adds every track again; it iterates over a ToList copy of vm.TrackList.
        /// </summary>
        public void DisplayTracks()
        {
            // Updated album track list
            foreach (Track track in vm.TrackList.ToList())
            {
                StackLayout trackLayout = new StackLayout
                {
                    HeightRequest = 21,
                    Padding = new Thickness(0, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal
                };

                // The number column has a fixed width of 15 so the track names line up after it.
                trackLayout.Children.Add(new Label
                {
                    Text = track.TrackNumber.ToString(),
                    WidthRequest = 15,
                    TextColor = Color.FromHex("#7291a3"),
                    FontSize = 12
                });

                trackLayout.Children.Add(new Label
                {
                    Text = track.Name,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#7291a3"),
                    FontSize = 12
                });

                trackList.Children.Add(trackLayout);
            }
        }

        async void OnRemoveTapped(System.Object sender, System.EventArgs args)
        {
            // Confirm remove artist
            if (await DisplayAlert(AppResources.RemoveArtistHeading, AppResources.RemoveArtistFromReleasePrompt, AppResources.Yes, AppResources.Cancel))
            {
                // Deactivate Artist
                ArtistManager artistMgr = new ArtistManager();
                // DeactivateArtist takes a list, so the single artist id of this release is
                // wrapped in one.
                List<string> artistIdList = new List<string>();
                artistIdList.Add(vm.Release.ProviderArtistId);
                await artistMgr.DeactivateArtist(artistIdList);

                // Send broadcast event to close page
                MessagingCenter.Send(this, "CloseReleasePage", "test");
            }
        }

        async void OnPlayTapped(System.Object sender, System.EventArgs args)
        {
            // Load Spotify
            try
            {
                // Tries the Spotify app URI first; if opening it throws, the same album id is
                // opened as a web link instead.
                Device.OpenUri(new System.Uri("spotify://album/" + vm.Release.ProviderReleaseId));
            }
            catch (Exception)
            {
                Device.OpenUri(new System.Uri("https://open.spotify.com/album/" + vm.Release.ProviderReleaseId));
            }
        }

        async void OnShareTapped(System.Object sender, System.EventArgs args)
        {
            // Share release
            var message = new Plugin.Share.Abstractions.ShareMessage();
            message.Text = "New release notification on rennozo - " + vm.Release.Title + " by " + vm.Release.Artist;
            // The shared link uses the provider release id, the same id used for the Spotify album
            // links.
            message.Url = "https://www.rennozo.example/share/" + vm.Release.ProviderReleaseId;
            await Plugin.Share.CrossShare.Current.Share(message);

            // Analytics
            if (!App.IsDebugMode)
            {
                var properties = new Dictionary<string, string> {
                        { "Platform", App.DevicePlatform },
                        { "User", App.UserName },
                        { "Title", vm.Release.Title },
                        { "Artist", vm.Release.Artist }
                    };
                Analytics.TrackEvent("Release shared", properties);
            }
        }

        async void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every property change except LoadError is ignored here.
            if (e.PropertyName != "LoadError")
                return;

            // The alert appears only when LoadError is true, not when it changes back to false.
            if (((ReleasePageViewModel)sender).LoadError)
            {
                // Show error
                await DisplayAlert(AppResources.Error, AppResources.ReleaseTrackError, AppResources.OK);
            }
        }
    }
}
