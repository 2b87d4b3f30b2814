/*
 * A release group announced for an artist: first release date, title, disambiguation, release type
 * and track count.
 */
using System;

namespace welviTec.Model
{
    public class UpcomingReleaseGroup
    {
        public Artist Artist { get; set; }
        public DateTime FirstReleaseDate { get; set; }
        public string Title { get; set; }
        public string Disambiguation { get; set; }
        public string ReleaseType { get; set; }
        public int NumberOfTracks { get; set; }
    }
}
