/*
 * A track of a release, with its position number and its name.
 */
namespace welviTec.Model
{
    public class Track
    {
        public int TrackNumber { get; set; }
        public string Name { get; set; }
    }
}
