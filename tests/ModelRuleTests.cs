/*
 * Unit tests of model rules that need no device and no server: the date order of the chart filter,
 * and the labels shown for a searched artist. Each case builds a model object directly, sets its
 * inputs, and compares the derived properties as a single tuple.
 */
using System;
using System.Globalization;
using welviTec.Model;
using Xunit;

namespace welviTec.Tests
{
    public class ModelRuleTests
    {
        // Months of 2025 as picked in the festival chart filter, "from" or "to" first; 0 is no date.
        [Theory]
        [InlineData(true, 3, 1, 1, 3)]
        [InlineData(false, 3, 1, 1, 3)]
        [InlineData(true, 1, 3, 1, 3)]
        [InlineData(false, 1, 3, 1, 3)]
        [InlineData(true, 2, 2, 2, 2)]
        [InlineData(true, 3, 0, 3, 0)]
        [InlineData(false, 0, 1, 0, 1)]
        public void FestivalChartFilterKeepsFromNoLaterThanTo(bool fromFirst, int from, int to, int expectedFrom, int expectedTo)
        {
            DateTime? Month(int m) => m == 0 ? (DateTime?)null : new DateTime(2025, m, 1);
            var filter = new FestivalChartFilter();
            // Setting the dates in both orders shows the swap happens whichever date is set last;
            // for example, from March and to January end as January and March.
            if (fromFirst)
            {
                filter.FromDate = Month(from);
                filter.ToDate = Month(to);
            }
            else
            {
                filter.ToDate = Month(to);
                filter.FromDate = Month(from);
            }
            // When either side is null, both dates stay as they were set.
            Assert.Equal((Month(expectedFrom), Month(expectedTo)), (filter.FromDate, filter.ToDate));
        }

        [Theory]
        [InlineData(1, 0, 0, 1, "1 follower", "", "Playing 1 festival")]
        [InlineData(0, 1, 0, 0, "0 followers", "1 release", "Playing 0 festivals")]
        [InlineData(12345, 3, 0, 2, "12,345 followers", "3 releases", "Playing 2 festivals")]
        [InlineData(2, 1, 2, 0, "2 followers", "1 release, 2 upcoming", "Playing 0 festivals")]
        [InlineData(2, 3, 2, 0, "2 followers", "3 releases", "Playing 0 festivals")]
        [InlineData(2, 0, 1, 0, "2 followers", "1 upcoming release", "Playing 0 festivals")]
        [InlineData(2, 0, 4, 0, "2 followers", "4 upcoming releases", "Playing 0 festivals")]
        public void SearchArtistCountLabels(int followers, int recent, int upcoming, int festivals, string followersLabel, string releasesLabel, string festivalsLabel)
        {
            var culture = CultureInfo.CurrentCulture;
            // Pins the culture so that numbers group with ',' as in 12,345; the finally restores
            // the culture because later code on the thread reads it.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var artist = new SearchArtist { Followers = followers, ReleasesInLastMonth = recent, UpcomingReleases = upcoming, FestivalCount = festivals };
                // Labels are singular only for exactly 1, and the releases label is empty with no
                // releases; 1 recent and 2 upcoming read "1 release, 2 upcoming", while 3 recent
                // and 2 upcoming leave out the upcoming part.
                Assert.Equal((followersLabel, releasesLabel, festivalsLabel), (artist.FollowersLabel, artist.ReleasesInLastMonthLabel, artist.FestivalCountLabel));
                // HasReleases counts recent and upcoming releases together; for example, 0 recent
                // and 1 upcoming still give true.
                Assert.Equal((recent + upcoming > 0, upcoming > 0, festivals > 0), (artist.HasReleases, artist.HasUpcomingReleases, artist.PlayingFestivals));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData(false, false, "", "transparent", "#8b9eaf")]
        [InlineData(false, true, "", "transparent", "#8b9eaf")]
        [InlineData(true, false, "Active", "artists", "#bf654d")]
        [InlineData(true, true, "Inactive", "inactiveartists", "#525a5c")]
        public void SearchArtistStateLabels(bool userArtist, bool deleteFlag, string state, string icon, string color)
        {
            var artist = new SearchArtist { UserArtist = userArtist, DeleteFlag = deleteFlag };
            // When UserArtist is false, the neutral state applies whatever DeleteFlag is; the icon
            // path is the icon name placed between welviTec.Images. and .svg.
            Assert.Equal((state, "welviTec.Images." + icon + ".svg", color), (artist.UserArtistState, artist.UserArtistIconPath, artist.UserArtistStateColor));
        }
    }
}
