/*
 * Declares how to get a build number as text and a version code as an integer.
 */
namespace welviTec.DeviceInterfaces
{
    public interface IBuildNumber
    {
        string GetBuildNumber();

        int GetBuildVersionCode();
    }
}
