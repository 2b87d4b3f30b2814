/*
 * Registers an Android way with the Xamarin.Forms dependency service to read the current UI
 * culture, and to set both the formatting and UI culture of the calling thread only.
 */
using System.Globalization;
using System.Threading;
using Xamarin.Forms;

[assembly: Dependency(typeof(welviTec.Droid.Localize))]
namespace welviTec.Droid
{
    public class Localize : ILocale
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
