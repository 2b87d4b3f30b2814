/*
 * Holds aggregate counts of releases and artists, including today's, tomorrow's, upcoming and
 * seven-day upcoming releases, plus a list of top festival chart results.
 */
using System.Collections.Generic;

namespace welviTec.Model
{
    public class HomeStats
    {
        public int TodayReleaseTotal { get; set; }
        public int ReleaseTotal { get; set; }
        public int ArtistTotal { get; set; }
        public int FollowedArtistTotal { get; set; }
        public int UpcomingReleaseTotal { get; set; }

        public int UpcomingReleaseTomorrowTotal { get; set; }

        public int UpcomingRelease7DayTotal { get; set; }
        public List<FestivalChartResult> TopFestivals { get; set; }
    }
}
