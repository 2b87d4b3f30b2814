/*
 * Pairs a status value with the text displayed for it.
 */
namespace welviTec.Model
{
    public class ArtistListFilterStatus
    {
        public string Status { get; set; }
        public string Display { get; set; }

    }
}
