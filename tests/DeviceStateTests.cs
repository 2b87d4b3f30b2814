/*
 * Drives the app through a lost connection and through push messages, and checks how each page
 * recovers. Each test first signs up a fresh account with User.StartSignedIn, which gives it a new
 * data folder and the test server shared by the "device" collection. The offline test switches
 * Phone.Online and App.base_url to move pages between their offline, loaded and failure states.
 * The push test calls the messaging service directly with hand-built messages, then reads the
 * server's state file and the notifications the device posted.
 */
using System;
using System.Linq;
using System.Net.Http;
using Android.OS;
using Android.StandIn;
using Firebase.Messaging;
using Newtonsoft.Json.Linq;
using welviTec.Droid;
using welviTec.Resources;
using welviTec.View;
using welviTec.ViewModel;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class DeviceStateTests
    {
        /// <summary>
        /// Builds a message that carries only a data bundle; the type entry is the one value the
        /// test changes to choose a channel or no notification at all.
        /// </summary>
        static RemoteMessage Push(string title, string body, string type)
        {
            var data = new Bundle();
            data.PutString("title", title);
            data.PutString("body", body);
            data.PutString("type", type);
            return new RemoteMessage(data);
        }

        [Fact]
        public void OfflineStartWaitsForTheConnectionAndPagesRecover()
        {
            User.StartSignedIn();
            Phone.Close();
            Phone.Online = false;
            Phone.Launch<MainActivity>();
            Phone.WaitFor(AppResources.NoInternetText);
            Phone.Online = true;
            Phone.WaitUntil(() => Phone.CurrentPage.BindingContext is HomePageViewModel home && home.PlaylistInfo != null && !home.IsBusy);

            Phone.Online = false;
            User.Open(AppResources.NewReleases);
            Phone.WaitFor(AppResources.OfflineText);
            Phone.Online = true;
            Phone.WaitFor("Paper Lanterns");

            // Points the static base URL at an address other than the test server's so that the
            // next refresh fails; the finally restores Server.Url, because later tests in the
            // collection read the same static field.
            App.base_url = "http://127.0.0.1:9";
            try
            {
                Phone.PullToRefresh();
                Phone.WaitUntil(() => Phone.CurrentPage is NetworkFailurePage);
            }
            finally
            {
                App.base_url = Server.Url;
            }
        }

        [Fact]
        public void PushTokenIsRegisteredAndMessagesShowOnTheirChannel()
        {
            var token = User.StartSignedIn();
            var service = new MyFirebaseMessagingService();
            var handle = "fcm-" + Guid.NewGuid().ToString("N");
            service.OnNewToken(handle);
            // The new token must reach the server under this user, so the wait reads the server's
            // state file until a record under Nh matches both the handle and the user name.
            Phone.WaitUntil(() => HttpRuleTests.State()["Nh"].Values().Any(r => (string)r["Handle"] == handle && (string)r["User"] == (string)token["user_name"]));

            User.Open(AppResources.YourTopFestivals);
            Phone.WaitFor("Northfield Festival");
            // This flag is set if any property change on the chart's view model arrives on a
            // thread not named main; the FESTIVALS message later must not trigger that.
            var offMainThread = false;
            ((FestivalChartPageViewModel)Phone.CurrentPage.BindingContext).PropertyChanged += (s, e) => offMainThread |= System.Threading.Thread.CurrentThread.Name != "main";
            // The artist is added on the server only, so Waldklang can appear only after the app
            // reloads its chart.
            User.Call(HttpMethod.Post, "/api/artists/add/", token, "{\"ProviderArtistId\":\"ar1007\"}");
            service.OnMessageReceived(Push("New release", "Maple Run: Paper Lanterns", "NEWRELEASES"));
            Assert.Equal(("default", "New release"), Phone.Notifications.Select(n => (n.ChannelId, n.Title)).Single());
            // A SILENT message must post no second notification and must not reload the chart, so
            // Waldklang is still absent afterwards.
            service.OnMessageReceived(Push("Quiet", "refresh", "SILENT"));
            Assert.Equal("New release", Phone.Notifications.Single().Title);
            Assert.DoesNotContain("Waldklang", Phone.Screen);
            service.OnMessageReceived(Push("Festivals", "A new festival for you", "FESTIVALS"));
            Assert.Equal("festivals", Phone.Notifications.Single().ChannelId);
            Phone.WaitFor("Waldklang");
            Assert.False(offMainThread);
        }
    }
}
