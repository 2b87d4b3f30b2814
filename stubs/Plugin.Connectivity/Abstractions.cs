// Stands in for Xam.Plugin.Connectivity's abstractions: the connectivity interface and its change event.
using System;
using System.Threading.Tasks;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }

        event ConnectivityChangedEventHandler ConnectivityChanged;

        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
