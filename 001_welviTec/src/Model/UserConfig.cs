namespace welviTec.Model
{
    /// <summary>
    /// The user's settings, kept in the token. NewUser is null until setup is saved, true while the
    /// artists are imported, then false.
    /// </summary>
    public class UserConfig
    {
        public bool? NewUser { get; set; }
        public bool? AddToPlaylist { get; set; }
        public bool SearchSavedTracks { get; set; }
        public bool FollowAddedArtists { get; set; }
        public CleanUpPlaylistOption CleanUpPlaylist { get; set; }
    }
}
