/*
 * Checks the playlist section and the settings that drive it, moving through the drawer and
 * checking results through the web API. Both tests share SwitchOffPlaylistAndSave. It turns off
 * adding to the playlist, saves, and waits until the app's token config records the change, so
 * later steps see the saved setting.
 */
using System;
using System.Net.Http;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using welviTec.Resources;
using welviTec.View;
using welviTec.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class PlaylistSettingsTests
    {
        // Opens a section from the drawer, which a swipe also opens over a page with a back arrow.
        static void Menu(string section)
        {
            Phone.Tap("≡");
            User.Tap(section);
        }

        static void SwitchOffPlaylistAndSave()
        {
            Menu(AppResources.Settings);
            Phone.Toggle(AppResources.SettingsPlaylistLabel, false);
            User.Tap(AppResources.SaveButtonText);
            Phone.WaitUntil(() => App.Current.Token.user_config.AddToPlaylist == false);
        }

        [Fact]
        public void PlaylistShowsItsStatusCreatesANewOneAndLeadsToSettings()
        {
            var token = User.StartSignedIn();
            // Adds an artist on the server before the playlist opens, so the later track counts
            // come from the server's playlist.
            User.Call(HttpMethod.Post, "/api/artists/add/", token, "{\"ProviderArtistId\":\"ar1004\"}");
            Menu(AppResources.YourPlaylist);
            // The wait also requires the disabled marker to be gone, which means the status has
            // loaded and the playlist is active.
            Phone.WaitUntil(() => Phone.Screen.Contains("10 tracks") && !Phone.Screen.Contains("(disabled)"));
            // Carriage returns are removed so the multi-line match holds with either line ending.
            Assert.Contains("New releases\n10 tracks\nCreated " + DateTime.Today.ToString("d MMM yyyy"), Phone.Screen.Replace("\r", ""));
            User.Tap(AppResources.PlaylistCreateNew);
            User.Tap(AppResources.Yes);
            User.Tap(AppResources.OK);
            Phone.WaitFor("13 tracks");

            SwitchOffPlaylistAndSave();
            Menu(AppResources.YourPlaylist);
            // With adding switched off, the section must show the config heading and a link to
            // settings in place of the playlist status.
            Phone.WaitFor(AppResources.PlaylistConfigHeading);
            User.Tap(AppResources.GoToSettings);
            Phone.WaitUntil(() => Phone.CurrentPage is SettingsPage);
        }

        [Fact]
        public void SavedSettingsStayAfterARestartAndHomeFollows()
        {
            var token = User.StartSignedIn();
            Menu(AppResources.Settings);
            Phone.Toggle(AppResources.SettingsSavedMusicLabel, true);
            Phone.Pick(AppResources.SettingsCleanUpPlaylistOptionsTitle, "3 months");
            User.Tap(AppResources.SaveButtonText);
            Phone.WaitUntil(() => (bool)JObject.Parse(User.Call(HttpMethod.Get, "/api/users/config/", token))["SearchSavedTracks"]);
            var config = JObject.Parse(User.Call(HttpMethod.Get, "/api/users/config/", token));
            // The "3 months" choice must be stored as PeriodValue 3 and PeriodType m, which this
            // line joins into "3m".
            Assert.Equal("3m", (string)config["CleanUpPlaylist"]["PeriodValue"] + config["CleanUpPlaylist"]["PeriodType"]);

            // The restart keeps the data folder and the stored account, so both settings must come
            // back from saved state.
            User.Start(keepData: true);
            Phone.WaitFor("Your top festivals");
            User.Open(AppResources.Settings);
            Phone.WaitFor("<3 months v>");
            Assert.Contains(AppResources.SettingsSavedMusicDesc + "\n(on)", Phone.Screen.Replace("\r", ""));

            SwitchOffPlaylistAndSave();
            // Takes the home page at the root of the detail navigation; it must stop checking the
            // playlist after the switch, with no restart.
            var home = Phone.Run(() => ((NavigationPage)((FlyoutPage)App.Current.MainPage).Detail).RootPage);
            Phone.WaitUntil(() => !((HomePageViewModel)home.BindingContext).CheckPlaylist);
        }
    }
}
