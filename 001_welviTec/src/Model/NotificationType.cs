/*
 * Holds five notification type names as upper-case string constants rather than an enum, so each
 * is compared as plain text.
 */
namespace welviTec.Model
{
    public static class NotificationType
    {
        public const string NewReleases = "NEWRELEASES";
        public const string UpcomingReleases = "UPCOMINGRELEASES";
        public const string Festivals = "FESTIVALS";
        public const string General = "GENERAL";
        public const string Silent = "SILENT";
    }
}
