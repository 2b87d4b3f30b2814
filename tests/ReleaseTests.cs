/*
 * Checks the new and upcoming release lists for a signed-up user by reading their rows off the
 * screen as text. New releases are grouped under day headings. A release page's play, share and
 * remove actions are checked through the opened URIs, the shared messages and the server's artist
 * list. Upcoming releases come from artists added through the web API, and their order and badges
 * are compared row by row.
 */
using System;
using System.Linq;
using System.Net.Http;
using Android.StandIn;
using Plugin.Share;
using welviTec.Resources;
using welviTec.View;
using welviTec.ViewModel;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class ReleaseTests
    {
        [Fact]
        public void NewReleasesGroupedByDayOpenWithTracksPlayShareAndRemoveTheArtist()
        {
            var token = User.StartSignedIn();
            User.Open(AppResources.NewReleases);
            Phone.WaitFor("Low Country");
            var screen = Phone.Screen;
            // Today's group is headed by the Today label, while older groups use the long date
            // format, as for the release three days back.
            Assert.Contains("# " + AppResources.Today + "\n- Paper Lanterns | Maple Run", screen.Replace("\r", ""));
            Assert.Contains("# " + DateTime.Today.AddDays(-3).ToString("D") + "\n- Low Country", screen.Replace("\r", ""));

            User.Tap("Low Country");
            Phone.WaitFor("Home by Nine");
            User.Tap("play");
            Phone.WaitUntil(() => Phone.OpenedUris.Contains(new Uri("https://open.spotify.com/album/rl0102")));
            User.Tap("share");
            // Shared holds the messages the share implementation recorded; the wait matches both
            // the text and the end of the link.
            var shared = ((ShareImplementation)CrossShare.Current).Shared;
            Phone.WaitUntil(() => shared.Any(m => m.Text.Contains("Low Country by Maple Run") && m.Url.EndsWith("/rl0102")));

            User.Tap("remove");
            // Confirming the removal must make the server list the artist as inactive and drop the
            // artist's releases from the list.
            User.Tap(AppResources.Yes);
            Phone.WaitUntil(() => Phone.CurrentPage is ReleaseListPage && Phone.Screen.Contains("Tidewater") && !Phone.Screen.Contains("Maple Run"));
            Assert.Contains("ar1001", User.Call(HttpMethod.Get, "/api/artists/?status=inactive", token));
        }

        [Fact]
        public void UpcomingReleasesInDateOrderWithProximityBadges()
        {
            var token = User.StartSignedIn();
            foreach (var artist in new[] { "ar1005", "ar1006" })
            {
                User.Call(HttpMethod.Post, "/api/artists/add/", token, "{\"ProviderArtistId\":\"" + artist + "\"}");
            }
            User.Open(AppResources.UpcomingReleases);
            Phone.WaitFor("Static Bloom");
            // Only lines that start with "- " are release rows; the badges read Tomorrow at 1 day
            // and In 3 days or In 6 days, while the row 21 days out has none.
            var rows = Phone.Screen.Split('\n').Where(l => l.StartsWith("- ")).Select(l => l.Trim()).ToList();
            Assert.Equal(new[]
            {
                "- " + DateTime.Today.AddDays(1).ToString("d MMM yyyy") + " | Tomorrow | Glow | Lumen Vale | 1 track",
                "- " + DateTime.Today.AddDays(3).ToString("d MMM yyyy") + " | In 3 days | Moonwater (Remix) | Remix | Ivory Tide | 1 track",
                "- " + DateTime.Today.AddDays(6).ToString("d MMM yyyy") + " | In 6 days | Harbour Lights | The Quiet Harbours | 3 tracks",
                "- " + DateTime.Today.AddDays(21).ToString("d MMM yyyy") + " | Static Bloom | Deluxe | Northbound Static | 4 tracks"
            }, rows);

            // A refresh the server refuses keeps the list.
            Phone.Run(() => App.Current.Token.access_token = "refused");
            Phone.PullToRefresh();
            // The refused refresh must set LoadError yet keep the rows already shown, and it must
            // record no error.
            Phone.WaitUntil(() => ((UpcomingReleasesPageViewModel)Phone.CurrentPage.BindingContext).LoadError);
            Assert.Contains("Static Bloom", Phone.Screen);
            Assert.Empty(Phone.Errors);
        }
    }
}
