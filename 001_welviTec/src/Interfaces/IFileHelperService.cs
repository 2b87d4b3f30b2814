/*
 * Declares a service that turns a file name into a local file path.
 */
namespace welviTec.Interfaces
{
    public interface IFileHelperService
    {
        string GetLocalFilePath(string filename);
    }
}
