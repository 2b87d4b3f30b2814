// Stands in for FFImageLoading.Forms' CachedImage (a Xamarin.Forms Image that takes a CacheType) and FFImageLoading.Cache.CacheType.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public Cache.CacheType? CacheType { get; set; }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}
