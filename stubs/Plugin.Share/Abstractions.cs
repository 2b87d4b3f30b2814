// Stands in for Xam.Plugin.Share's abstractions: the share interface and the message it takes.
using System.Threading.Tasks;

namespace Plugin.Share.Abstractions
{
    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
    }

    public class ShareMessage
    {
        public string Text { get; set; }

        public string Url { get; set; }
    }
}
