/*
 * Shows one festival chart result on a Xamarin.Forms page. The constructor wraps the result in a
 * view model, binds it, and lists the user's artists under date headings. When the page appears,
 * it asks the view model to load other artists if none are loaded yet. Tap handlers open a map, a
 * ticket page with a referrer code (tracked in analytics outside debug mode), and the festival
 * website.
 */
using welviTec.Helpers;
using welviTec.Images;
using welviTec.Model;
using welviTec.ViewModel;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FestivalPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and used by every handler as the source of the festival data.
        /// </summary>
        FestivalPageViewModel vm;

        public FestivalPage(FestivalChartResult festivalChartResult)
        {
            InitializeComponent();
            vm = new FestivalPageViewModel();
            vm.FestivalChartResult = festivalChartResult;

            BindingContext = vm;

            LoadUserArtistStack(festivalChartResult);
        }

        private void LoadUserArtistStack(FestivalChartResult fest)
        {
            // Only the first stage artist's date is checked, yet the loop reads every artist's
            // date with .Value, so dates must be present for all artists whenever the first has
            // one.
            bool useStageDate = fest.StageArtists.Count > 0 && fest.StageArtists[0].FestivalStageDate.HasValue;

            // Festivals with no stage dates, or that start and end on the same day, skip the date
            // groups and show the single userArtistLabel instead.
            if (useStageDate && fest.Festival.Start.Date != fest.Festival.End.Date)
            {
                DateTime lastDate = fest.StageArtists[0].FestivalStageDate.Value;
                StringBuilder artists = new StringBuilder();
                int artistCount = 0;

                Label dateLabel = CreateDateLabel(lastDate);
                userArtistStack.Children.Add(dateLabel);

                // Grouping by ArtistId keeps only each artist's first entry, in order of first
                // appearance. A heading is added on each date change, so entries are expected to
                // be ordered by date.
                foreach (Artist artist in fest.StageArtists.GroupBy(g => g.ArtistId).Select(s => s.First()).ToList())
                {
                    DateTime currentDate = artist.FestivalStageDate.Value;
                    // Only the calendar day is compared. For example, artists on Fri, Fri, Sat
                    // give: Fri heading, "A · B", Sat heading, "C".
                    if (lastDate.Date != currentDate.Date)
                    {
                        lastDate = currentDate.Date;

                        // Writes the names collected for the previous day before adding the next
                        // heading, and never adds an empty label.
                        if (artists.Length > 0)
                        {
                            Label artistsLbl = CreateArtistLabel(artists);
                            userArtistStack.Children.Add(artistsLbl);
                            artists.Clear();
                        }

                        var newDateLabel = CreateDateLabel(lastDate);
                        userArtistStack.Children.Add(newDateLabel);
                        // The reset means the first name under a new heading gets no leading
                        // separator.
                        artistCount = 0;
                    }

                    if (artistCount > 0)
                    {
                        artists.Append(" · ");
                    }

                    artists.Append(artist.Name.ToUpper());
                    artistCount++;
                }

                // The loop writes names only when the date changes, so the last day's names are
                // written here.
                if (artists.Length > 0)
                {
                    Label artistsLbl = CreateArtistLabel(artists);
                    userArtistStack.Children.Add(artistsLbl);
                }
            }
            else
            {
                userArtistLabel.IsVisible = true;
            }
        }

        private Label CreateDateLabel(DateTime date)
        {
            // Abbreviated weekday, two-digit day and abbreviated month, formatted with the current
            // culture and then uppercased.
            Label dateLabel = new Label() { Text = date.ToString("ddd dd MMM").ToUpper() };
            dateLabel.Margin = new Thickness(0, 0, 0, 2);
            dateLabel.FontSize = 11;
            dateLabel.FontAttributes = FontAttributes.Bold;
            dateLabel.TextColor = Color.FromHex("#bf654d");
            dateLabel.HorizontalTextAlignment = TextAlignment.Center;

            return dateLabel;
        }

        private Label CreateArtistLabel(StringBuilder sb)
        {
            Label curArtistLabel = new Label() { FontSize = 15, Text = sb.ToString() };
            curArtistLabel.Margin = new Thickness(0, 0, 0, 12);
            curArtistLabel.TextColor = Color.FromHex("#bf654d");
            curArtistLabel.HorizontalTextAlignment = TextAlignment.Center;

            return curArtistLabel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Attempt to load more if there are more to load
            if (vm != null && vm.CanLoadMore == true && vm.IsBusy == false && vm.OtherArtists.Count == 0)
            {
                // The guard means returning to the page does not reload once other artists exist
                // or a load is already running.
                vm.LoadOtherArtistsCommand.Execute(null);
            }
        }

        public async void OnMapTapped(object o, EventArgs e)
        {
            // The coordinates are used both as the search query and as the map centre, at zoom
            // level 11.
            Device.OpenUri(new Uri("https://maps.google.com/?q=" + vm.FestivalChartResult.Festival.Latitude + "," + vm.FestivalChartResult.Festival.Longitude + "&ll=" + vm.FestivalChartResult.Festival.Latitude + "," + vm.FestivalChartResult.Festival.Longitude + "&z=11"));
        }

        public void OnTicketsTapped(object o, EventArgs e)
        {
            Device.OpenUri(new Uri(vm.FestivalChartResult.Festival.PackagesUrl + "?referrer=" + Constants.FesticketReferrerCode));

            // Analytics events are sent only when the app is not in debug mode.
            if (!App.IsDebugMode)
            {
                Analytics.TrackEvent("Festicket Tapped", new Dictionary<string, string>
                    {
                        { "Platform", App.DevicePlatform },
                        { "User", App.UserName },
                        { "FestivalId", vm.FestivalChartResult.Festival.FestivalId.ToString() },
                        { "FestivalName", vm.FestivalChartResult.Festival.Name }
                    });
            }
        }

        public void OnVisitWebsiteTapped(object o, EventArgs e)
        {
            string website = string.Empty;

            if (!vm.FestivalChartResult.Festival.Website.Contains("http://") && !vm.FestivalChartResult.Festival.Website.Contains("https://"))
            {
                website = "http://" + vm.FestivalChartResult.Festival.Website;
            }
            else
            {
                website = vm.FestivalChartResult.Festival.Website;
            }

            Device.OpenUri(new Uri(website));
        }
    }
}
