/*
 * Covers how the app opens for an account at each stage of setup, and how home and the menu drawer
 * navigate. Each account is prepared through the web API and saved to the device's account store
 * before start. The app then chooses between setup, onboarding and home from the stored token and
 * the server config. StoredToken reads back what the app saved for the "rennozo" service.
 * SelectedRows reads, on the app's thread, which drawer rows are marked selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using welviTec.Droid;
using welviTec.Model;
using welviTec.View;
using Xamarin.Auth;
using Xamarin.Forms;
using Xunit;
using static welviTec.Resources.AppResources;

namespace welviTec.Tests
{
    [Collection("device")]
    public class HomeTests
    {
        /// <summary>
        /// Single throws unless exactly one account is stored for the service, so this check fails
        /// if the app saves a second account instead of updating the first one.
        /// </summary>
        static JObject StoredToken => JObject.Parse(AccountStore.Create(Android.App.Application.Context).FindAccountsForService("rennozo").Single().Properties["token"]);

        /// <summary>
        /// Reads the drawer's ListView items on the app's thread; the menu test expects exactly one
        /// selected row after each navigation.
        /// </summary>
        static List<string> SelectedRows => Phone.Run(() => ((IEnumerable<HomeMenuItem>)((RootPage)App.Current.MainPage).RootMenu.FindByName<ListView>("ListViewMenu").ItemsSource)
            .Where(i => i.IsSelected).Select(i => i.Title).ToList());

        [Fact]
        public void StoredAccountNotSetUpIsSetUpThenOpensHome()
        {
            // The account is only signed in, with NewUser null in user_config, so the app must
            // show the setup pages first.
            var token = User.SignIn();
            User.StartWith(token);
            Phone.WaitFor("Account connected");
            User.Tap(ContinueButtonText);
            Phone.Toggle(SettingsSavedMusicLabel, true);
            Phone.Toggle(SettingsPlaylistLabel, true);
            User.Tap(ContinueButtonText);
            Phone.WaitFor(NewUserHeading);
            // After setup is saved, the new-user heading shows first, and only then does the main
            // page become the root page.
            Phone.WaitUntil(() => App.Current.MainPage is RootPage, 30000);
            var config = JObject.Parse(User.Call(HttpMethod.Get, "/api/users/config/", token));
            // Both switches turned on in setup must reach the server, and NewUser must read false
            // once setup is done.
            Assert.Equal((false, true, true), ((bool)config["NewUser"], (bool)config["SearchSavedTracks"], (bool)config["AddToPlaylist"]));
            // The app must also write the finished config into the token it keeps in the account
            // store.
            Phone.WaitUntil(() => (bool?)StoredToken["user_config"]["NewUser"] == false);
            Assert.Empty(Phone.Errors);
        }

        [Fact]
        public void OnboardingShowsOnFirstStartUntilClosed()
        {
            var token = User.SignIn();
            // The config is saved on the server, so the account counts as set up; onboarding has
            // never been closed, though, so the slides must still show.
            User.Call(HttpMethod.Post, "/api/users/config/", token, "{\"AddToPlaylist\":false}");
            token["user_config"] = JObject.Parse(User.Call(HttpMethod.Get, "/api/users/config/", token));
            User.StartWith(token);
            Phone.WaitFor(NewUserHeading);
            Phone.WaitFor(OnboardReleasesText, 30000);
            Phone.Swipe(left: true);
            Phone.WaitFor(OnboardUpcomingText);
            User.Tap("close");
            Phone.WaitUntil(() => Phone.CurrentPage is HomePage);
            // Closing onboarding must record the FullOnboardV2 closure in the local database.
            Assert.NotNull(App.Database.GetUserInfoClosureAsync("FullOnboardV2").Result);
            Phone.Close();
            Phone.Launch<MainActivity>();
            // The relaunch keeps the same data folder, so home must open without onboarding, and
            // App.FirstStart must then read true.
            Phone.WaitFor(ActiveArtistsLower);
            Assert.True(App.FirstStart);
            Assert.IsType<HomePage>(Phone.CurrentPage);
        }

        [Fact]
        public void HomeShowsTheCountsAndEachTileOpensItsSection()
        {
            var token = User.StartSignedIn();
            // Asks the server for the same stats the home page uses, so that every expected label
            // is built from the numbers the app shows.
            var stats = JObject.Parse(User.Call(HttpMethod.Post, "/api/users/homestats/", token, "{}"));
            Phone.WaitFor(string.Format(HomeReleaseTotalText, stats["ReleaseTotal"]));
            var screen = Phone.Screen;
            // The singular label applies only when today's count is exactly 1; for example, 1
            // gives ReleaseToday, while 0 or 3 give ReleasesToday.
            Assert.Contains(stats["TodayReleaseTotal"] + Environment.NewLine + ((int)stats["TodayReleaseTotal"] == 1 ? ReleaseToday : ReleasesToday), screen);
            Assert.Contains(stats["ArtistTotal"] + " " + ActiveArtistsLower, screen);
            Assert.Contains(string.Format(UpcomingReleaseTotalTextMulti, stats["UpcomingReleaseTotal"]), screen);
            Assert.Contains((string)stats["TopFestivals"][0]["Festival"]["Name"], screen);
            // Each tile must open its page, and the back arrow must return to home before the next
            // tile is tapped.
            foreach (var (tile, page) in new[] { (string.Format(HomeReleaseTotalText, stats["ReleaseTotal"]), typeof(ReleaseListPage)), (YourArtists, typeof(ArtistListPage)), (YourTopFestivals, typeof(FestivalChartPage)), (UpcomingReleases, typeof(UpcomingReleasesPage)) })
            {
                User.Tap(tile);
                Phone.WaitUntil(() => page.IsInstanceOfType(Phone.CurrentPage));
                Phone.Tap("←");
                Phone.WaitUntil(() => Phone.CurrentPage is HomePage);
            }
        }

        [Fact]
        public void MenuOpensEachSectionAndItsRowFollowsThePageShown()
        {
            User.StartSignedIn();
            // Home chosen again before any other section keeps the page shown.
            var detail = Phone.Run(() => ((FlyoutPage)App.Current.MainPage).Detail);
            Phone.Tap("≡");
            User.Tap(Home);
            Phone.WaitUntil(() => !((FlyoutPage)App.Current.MainPage).IsPresented);
            Assert.Same(detail, Phone.Run(() => ((FlyoutPage)App.Current.MainPage).Detail));
            // The list ends with Home so the loop returns to where it started; after each tap,
            // only that section's row may be selected.
            var sections = new[] { (NewReleases, typeof(ReleaseListPage)), (UpcomingReleases, typeof(UpcomingReleasesPage)), (YourTopFestivals, typeof(FestivalChartPage)), (YourArtists, typeof(ArtistListPage)),
                (YourPlaylist, typeof(PlaylistPage)), (Settings, typeof(SettingsPage)), (HelpAndFeedback, typeof(HelpPage)), (Home, typeof(HomePage)) };
            foreach (var (row, page) in sections)
            {
                Phone.Tap("≡");
                User.Tap(row);
                Phone.WaitUntil(() => page.IsInstanceOfType(Phone.CurrentPage) && !((FlyoutPage)App.Current.MainPage).IsPresented);
                Assert.Equal(new[] { row }, SelectedRows);
            }
            // Back from home must return to the help page shown before it, and the selected row
            // must move back to that page's row.
            Phone.Tap("←");
            Phone.WaitUntil(() => Phone.CurrentPage is HelpPage && SelectedRows.SequenceEqual(new[] { HelpAndFeedback }));
        }
    }
}
