/*
 * Registered with the Xamarin.Forms dependency service so shared code can read the installed
 * package's version name and the device's Android API level.
 */
using welviTec.DeviceInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(welviTec.Droid.BuildNumberImplementation))]
namespace welviTec.Droid
{
    public class BuildNumberImplementation: IBuildNumber
    {
        public string GetBuildNumber()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public int GetBuildVersionCode()
        {
            return (int)Android.OS.Build.VERSION.SdkInt;
        }
    }
}
