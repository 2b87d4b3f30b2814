/*
 * Walks a signed-up user through the festival chart: its ranking against a stored earlier
 * position, its filters, a festival's detail page and a refresh that the server refuses. Before
 * the chart opens, the test edits the app's local database, so the rows it reads reflect both the
 * server's chart and the position kept from earlier. The helpers read the screen as plain text,
 * one row per line, and wait for the filter page before they use it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.StandIn;
using welviTec.Model;
using welviTec.Resources;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class FestivalTests
    {
        /// <summary>
        /// Gives the month label as the filter pickers show it; for example, Month(20) on 1 Mar
        /// 2025 is 21 Mar 2025, which formats as "Mar 2025".
        /// </summary>
        static string Month(int days) => DateTime.Today.AddDays(days).ToString("MMM yyyy");

        static void OpenFilters()
        {
            User.Tap("settingsfilters");
            Phone.WaitUntil(() => Phone.Find(AppResources.FilterCountry) != null);
        }

        /// <summary>
        /// Returns the first screen line that names the festival, trimmed; First throws if the
        /// festival is not on screen.
        /// </summary>
        static string Row(string festival) => Phone.Screen.Split('\n').First(l => l.Contains(festival)).Trim();

        [Fact]
        public async Task ChartRanksKeepsPositionsFiltersAndShowsAFestival()
        {
            var token = User.StartSignedIn();
            // Yesterday's chart, as an earlier start kept it: Northfield Festival was third.
            var yesterday = DateTime.Now.AddDays(-1);
            // Moves each stored last position for festivals 1 to 4 to just before yesterday, so
            // the row inserted next becomes festival 1's latest position.
            foreach (var id in new[] { 1, 2, 3, 4 })
            {
                var row = await App.Database.GetLastPositionForFestivalAsync(id);
                if (row != null)
                {
                    row.PositionDate = yesterday.AddMinutes(-1);
                    await App.Database.UpdateFestivalChartPositionAsync(row);
                }
            }
            await App.Database.InsertFestivalChartPositionAsync(new FestivalChartPosition { FestivalId = 1, Position = 3, DateAddedToChart = yesterday, PositionDate = yesterday });
            User.Open("Your top festivals");
            Phone.WaitFor("3 festivals");
            Phone.WaitUntil(() => Row("Dunes Open Air").Contains("Added:"));
            // The test compares the row's leading fields as text only; this row starts at position
            // 1 after being third yesterday.
            Assert.StartsWith("- 1 | 2 | 2 | Northfield Festival", Row("Northfield Festival"));
            Assert.EndsWith("Added: Yesterday", Row("Northfield Festival"));
            Assert.StartsWith("- 1 | 2 |", Row("Harbour Nights"));
            Assert.StartsWith("- 2 | 1 |", Row("Dunes Open Air"));
            // Opening the chart must store the new position, so festival 1's latest stored row now
            // holds 1 instead of the inserted 3.
            Assert.Equal(1, (await App.Database.GetLastPositionForFestivalAsync(1)).Position);

            // A refreshed chart offers only the artists now playing.
            User.Call(HttpMethod.Post, "/api/artists/deactivate/", token, "[\"ar1001\"]");
            Phone.PullToRefresh();
            // The deactivated artist must drop out of the refreshed chart and out of the artist
            // search in the filter.
            Phone.WaitUntil(() => !Phone.Screen.Contains("MAPLE RUN"));
            OpenFilters();
            Phone.Type(AppResources.ArtistEntryPlaceholderText, "maple", true);
            Phone.WaitFor("No artist found");

            OpenFilters();
            Phone.Pick(AppResources.FilterDateAdded, "Today");
            User.Tap("Filter");
            Phone.WaitFor("2 festivals");
            Assert.DoesNotContain("Northfield Festival", Phone.Screen);

            // Dates picked the wrong way round are swapped.
            OpenFilters();
            // From is a later month than To here, and the reopened filter must show them swapped:
            // Month(20) first, Month(60) second.
            Phone.Pick(AppResources.FilterFrom, Month(60));
            Phone.Pick(AppResources.FilterTo, Month(20));
            User.Tap("Filter");
            Phone.WaitFor("2 festivals");
            OpenFilters();
            Phone.WaitFor("<" + Month(20) + " v>");
            Assert.Contains("<" + Month(60) + " v>", Phone.Screen);

            Phone.Type(AppResources.ArtistEntryPlaceholderText, "lumen", true);
            User.Tap("Lumen Vale");
            User.Tap("Filter");
            Phone.WaitFor("1 festival");
            Assert.DoesNotContain("Harbour Nights", Phone.Screen);

            User.Tap("Dunes Open Air");
            Phone.WaitFor("CASSIE DUNE");
            User.Tap("Festicket.com");
            User.Tap("Zandvoort, " + new System.Globalization.RegionInfo("NL").DisplayName);
            // The last two opened URIs must match, in the order of the taps: the ticket link with
            // its referrer query, then the map link built from the festival's coordinates.
            Assert.Equal(new[] { "https://tickets.example/dunes-open-air?referrer=rennozo", "https://maps.google.com/?q=52.3712,4.5311&ll=52.3712,4.5311&z=11" }, Phone.OpenedUris.TakeLast(2).Select(u => u.ToString()));

            // A refresh the server refuses leaves the chart empty.
            Phone.Tap("←");
            Phone.WaitUntil(() => Phone.CurrentPage is View.FestivalChartPage);
            // Sets a token that the server refuses, on the app's thread; the refresh must end with
            // NoResults and must record no error.
            Phone.Run(() => App.Current.Token.access_token = "refused");
            Phone.PullToRefresh();
            Phone.WaitUntil(() => ((ViewModel.FestivalChartPageViewModel)Phone.CurrentPage.BindingContext).NoResults);
            Assert.Empty(Phone.Errors);
        }
    }
}
