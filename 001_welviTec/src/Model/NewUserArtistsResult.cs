/*
 * Reports a total artist count and how many of those are followed.
 */
namespace welviTec.Model
{
    public class NewUserArtistsResult
    {
        public int TotalArtists { get; set; }
        public int FollowedArtists { get; set; }
    }
}
