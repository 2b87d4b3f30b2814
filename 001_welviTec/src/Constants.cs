/*
 * Keeps the service address, both app-store listing addresses and a referrer code as compile-time
 * constants, and declares a culture interface.
 */
namespace welviTec
{
    public static class Constants
    {
        public const string ApiBaseUrl = "https://www.rennozo.example";
        public const string AndroidStoreUrl = "https://play.google.com/store/apps/details?id=rennozo.android";
        public const string IosStoreUrl = "https://itunes.apple.com/gb/app/rennozo/id1277138090?mt=8";
        public const string FesticketReferrerCode = "rennozo";
    }

    /// <summary>
    /// Lets code read the current culture and set a new one.
    /// </summary>
    public interface ILocale
    {
        System.Globalization.CultureInfo GetCurrentCultureInfo();
        void SetLocale(System.Globalization.CultureInfo ci);
    }
}
