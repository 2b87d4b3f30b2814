/*
 * Gives the Xamarin.Forms dependency service an Android way to turn a file name into a path inside
 * the app's private files folder.
 */
using System.IO;
using welviTec.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(welviTec.Droid.FileHelperService))]
namespace welviTec.Droid
{
    public class FileHelperService : IFileHelperService
    {
        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, filename);
        }
    }
}
