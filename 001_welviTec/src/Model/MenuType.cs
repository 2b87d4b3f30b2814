/*
 * Lists nine menu entries with explicit values from zero to eight, so reordering the members keeps
 * each number.
 */
namespace welviTec.Model
{
    public enum MenuType
    {
        Home = 0,
        Releases = 1,
        UpcomingReleases = 2,
        Festivals = 3,
        Artists = 4,
        Playlist = 5,
        Settings = 6,
        Help = 7,
        Logout = 8
    }
}
