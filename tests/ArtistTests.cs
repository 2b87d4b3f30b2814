/*
 * Exercises the artist screens against the server. The first test deactivates and reactivates
 * artists and syncs. The second searches, reactivates an inactive artist, adds a new one after the
 * extra permission prompt, and deactivates one from the search list. After each UI step, the
 * server's own artist lists are read back through the API to check that the change reached it.
 * Both tests end by requiring that no errors were recorded on the phone.
 */
using System.Linq;
using System.Net.Http;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using welviTec.Resources;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class ArtistTests
    {
        /// <summary>
        /// Fetches the artists with the given status using the token and joins their Name fields
        /// with ", ", so one string comparison checks both membership and the order the server
        /// returns.
        /// </summary>
        static string Artists(JObject token, string status) =>
            string.Join(", ", JArray.Parse(User.Call(HttpMethod.Get, "/api/artists/?status=" + status, token)).Select(a => (string)a["Name"]));

        [Fact]
        public void YourArtistsDeactivateActivateAndSync()
        {
            var token = User.StartSignedIn();
            User.Open("Your artists");
            Phone.WaitFor("3 active artists");
            User.Tap("Maple Run");
            User.Tap("Lumen Vale");
            Phone.WaitFor("- Lumen Vale | ●");
            User.Tap("Deactivate");
            User.Tap("Yes");
            // Two of the three starting artists were deactivated together, which leaves 1 active.
            Phone.WaitFor("1 active artists");
            Assert.Equal("Lumen Vale, Maple Run", Artists(token, "inactive"));

            User.Tap("Show inactive artists");
            Phone.WaitFor("2 inactive artists");
            User.Tap("Maple Run");
            User.Tap("Activate");
            User.Tap("Yes");
            Phone.WaitFor("1 inactive artists");
            Assert.Equal("Maple Run, The Quiet Harbours", Artists(token, "active"));

            User.Tap("Show active artists");
            Phone.WaitFor("2 active artists");
            User.Tap("sync");
            User.Tap("Yes");
            // The sync takes the 2 active artists back to 3, so exactly one artist is counted as
            // added.
            Phone.WaitFor("1 artist added. You now have 3 artists.");
            User.Tap("OK");
            Phone.WaitFor("3 active artists");
            Assert.Empty(Phone.Errors);
        }

        /// <summary>
        /// Opens the add view, waits until the search entry exists, and only then types, because
        /// typing needs the field to be found by its placeholder.
        /// </summary>
        static void Search(string term)
        {
            User.Tap("add");
            Phone.WaitUntil(() => Phone.Find(AppResources.ArtistEntryPlaceholderText) != null);
            Phone.Type(AppResources.ArtistEntryPlaceholderText, term, true);
        }

        /// <summary>
        /// Uses First, so a missing row throws InvalidOperationException and fails the test instead
        /// of returning null.
        /// </summary>
        static string Row(string artist) => Phone.Screen.Split('\n').First(l => l.StartsWith("- " + artist));

        [Fact]
        public void AddArtistSearchesReactivatesFollowsAfterPermissionAndDeactivates()
        {
            var token = User.StartSignedIn();
            // Turning on AddToPlaylist and FollowAddedArtists before opening the screen is what
            // makes adding a new artist below ask for the additional permission.
            User.Call(HttpMethod.Post, "/api/users/config/", token, "{\"AddToPlaylist\":true,\"FollowAddedArtists\":true}");
            // Deactivating ar1003 up front leaves 2 active artists and gives the search an
            // inactive artist to reactivate.
            User.Call(HttpMethod.Post, "/api/artists/deactivate/", token, "[\"ar1003\"]");
            User.Open("Your artists");
            Phone.WaitFor("2 active artists");
            Search("");
            Phone.WaitFor("No artists found");
            Phone.Type(AppResources.ArtistEntryPlaceholderText, "e", true);
            Phone.WaitFor("Juniper & The Owls");
            // In search results, followed artists end in their status and unfollowed ones end in
            // their follower count, for example 5,120 for Cassie Dune.
            Assert.EndsWith("| Active", Row("Maple Run"));
            Assert.EndsWith("| Inactive", Row("Lumen Vale"));
            Assert.EndsWith("| 5,120 followers", Row("Cassie Dune"));
            User.Tap("Lumen Vale");
            User.Tap("Yes");
            Phone.WaitFor("3 active artists");

            Search("dune");
            User.Tap("Cassie Dune");
            User.Tap("Yes");
            Phone.WaitFor(AppResources.AdditionalPermissionPrompt);
            User.Tap("OK");
            User.Tap("Allow");
            Phone.WaitFor("The artist has been added, with their recent releases.");
            User.Tap("OK");
            Phone.WaitFor("4 active artists");
            Assert.Equal("Cassie Dune, Lumen Vale, Maple Run, The Quiet Harbours", Artists(token, "active"));
            // The sync answer's FollowedArtists must match the four active artists listed just
            // above.
            Assert.Equal(4, (int)JObject.Parse(User.Call(HttpMethod.Post, "/api/artists/sync/", token))["FollowedArtists"]);

            // Tapping an artist who is already active in the search list and confirming
            // deactivates them, so the count drops from 4 to 3.
            Search("maple");
            User.Tap("Maple Run");
            User.Tap("Yes");
            Phone.WaitFor("3 active artists");
            Assert.Equal("Maple Run", Artists(token, "inactive"));
            Assert.Empty(Phone.Errors);
        }
    }
}
