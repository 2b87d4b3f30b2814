// Stands in for Microsoft.AppCenter.Crashes: only named as a service in AppCenter.Start.
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
