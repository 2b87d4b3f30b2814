/*
 * Carries the app's version number, stored as a double.
 */
namespace welviTec.Model
{
    public class HomeStatsRequest
    {
        public double AppVersion { get; set; }
    }
}
