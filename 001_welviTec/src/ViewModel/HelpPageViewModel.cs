/*
 * Returns the platform build number from DependencyService on every read, prefixed with "v".
 */
using welviTec.DeviceInterfaces;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    public class HelpPageViewModel
    {
        public string BuildNumber
        {
            get
            {
                return "v" + DependencyService.Get<IBuildNumber>().GetBuildNumber();
            }
        }
    }
}
