/*
 * Drives the settings pages through the app UI, then reads the server's copy of the settings over
 * the API to check what was saved. OpenSettings signs in, opens Settings, taps the chosen sub-page
 * and returns the sign-in token that the later API calls send. The notification test checks which
 * switch combinations show the all-off warning. The release test adds and removes filters, checks
 * that an invalid filter is refused and confirms the saved release types and filters.
 */
using System.Linq;
using System.Net.Http;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using welviTec.Resources;
using Xamarin.Forms;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class SettingsPagesTests
    {
        static JObject OpenSettings(string page)
        {
            var token = User.StartSignedIn();
            User.Open(AppResources.Settings);
            User.Tap(page);
            // Waits until every switch reads "(on)" and none reads "(off)". This gives each test a
            // known all-on starting state, which its expected values assume.
            Phone.WaitUntil(() => Phone.Screen.Contains("(on)") && !Phone.Screen.Contains("(off)"));
            return token;
        }

        [Fact]
        public void NotificationSwitchesAreSavedAndAllOffWarns()
        {
            var token = OpenSettings(AppResources.NotificationSettings);
            Phone.Toggle(AppResources.NotificationChannelNameNewReleases, false);
            Phone.Toggle(AppResources.NotificationChannelNameUpcomingReleases, false);
            Phone.Toggle(AppResources.NotificationChannelNameFestivals, false);
            // With three of the four channels off, no warning is shown yet. Turning General off as
            // well makes all four off, which brings the warning up.
            Assert.DoesNotContain(AppResources.NotificationSettingsWarning, Phone.Screen);
            Phone.Toggle(AppResources.NotificationChannelNameGeneral, false);
            Phone.WaitFor(AppResources.NotificationSettingsWarning);
            // Turning Festivals back on before saving gives the expected saved order false, false,
            // true, false for NewReleases, UpcomingReleases, Festivals and General.
            Phone.Toggle(AppResources.NotificationChannelNameFestivals, true);
            User.Tap(AppResources.SaveButtonText);
            User.Tap(AppResources.OK);
            var saved = JObject.Parse(User.Call(HttpMethod.Get, "/api/users/notificationsettings/", token));
            Assert.Equal(new[] { false, false, true, false }, new[] { "NewReleases", "UpcomingReleases", "Festivals", "General" }.Select(k => (bool)saved[k]));
            // Leaving and reopening the page reloads the saved switches. Festivals is still on, so
            // the warning must stay hidden.
            Phone.Back();
            User.Tap(AppResources.NotificationSettings);
            Phone.WaitUntil(() => Phone.Screen.Contains("(on)"));
            Assert.DoesNotContain(AppResources.NotificationSettingsWarning, Phone.Screen);
        }

        [Fact]
        public void ReleaseTypesAndFiltersAreSavedAndAnInvalidFilterIsRefused()
        {
            var token = OpenSettings(AppResources.NewReleaseSettings);
            Phone.Toggle(AppResources.ReleaseTypeSinglesEPs, false);
            // "bad<filter>" is typed last. The asserts below expect it never to reach the list.
            foreach (var filter in new[] { "Remix", "Live (2019)", "bad<filter>" })
            {
                Phone.Type(AppResources.UserReleaseFilterHeading, filter);
                User.Tap(AppResources.Add);
            }
            Phone.WaitFor("- Live (2019)");
            Phone.Tap("remove in Remix");
            Phone.WaitUntil(() => !Phone.Screen.Contains("- Remix"));
            // The Add button is expected to be disabled once the invalid filter has been typed.
            Assert.False(((Button)Phone.Find(AppResources.Add)).IsEnabled);
            Assert.DoesNotContain("- bad<filter>", Phone.Screen);
            User.Tap(AppResources.SaveButtonText);
            Phone.WaitFor(AppResources.NewReleaseSettingsUpdateSuccessMsg);
            var saved = JObject.Parse(User.Call(HttpMethod.Get, "/api/users/releasesettings/", token));
            Assert.Equal(new[] { false, true, true }, new[] { "Singles", "Albums", "Compilations" }.Select(k => (bool)saved[k]));
            // "Remix" was removed and "bad<filter>" was refused, so only "Live (2019)" is saved.
            Assert.Equal(new[] { "Live (2019)" }, saved["Filters"].Values<string>());
        }
    }
}
