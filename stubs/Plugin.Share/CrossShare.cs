// Stands in for Xam.Plugin.Share: instead of opening the share sheet it prints each message on the device's screen and keeps it in Shared.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareImplementation();
    }

    public class ShareImplementation : IShare
    {
        public List<ShareMessage> Shared { get; } = new List<ShareMessage>();

        public Task<bool> Share(ShareMessage message)
        {
            lock (Shared)
            {
                Shared.Add(message);
            }

            System.Console.WriteLine("device: share sheet: " + message.Text + " " + message.Url);

            return Task.FromResult(true);
        }
    }
}
