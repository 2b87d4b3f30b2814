// Stands in for Mono.Android's Java.Lang.Object (base of Android objects) and Java.IO.File (a path on the device).
namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public override string ToString()
        {
            return AbsolutePath;
        }
    }
}
