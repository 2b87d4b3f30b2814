/*
 * Holds the user's release filter text as one string.
 */
namespace welviTec.Model
{
    public class UserReleaseFilter
    {
        public string FilterText { get; set; }
    }
}
