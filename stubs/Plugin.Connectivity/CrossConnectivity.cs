// Stands in for Xam.Plugin.Connectivity: the device's network state, switched by the device stand-in.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        private bool isConnected = true;

        public event ConnectivityChangedEventHandler ConnectivityChanged;

        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (isConnected == value)
                {
                    return;
                }

                isConnected = value;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
            }
        }

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (!IsConnected)
            {
                return false;
            }

            try
            {
                var schemeEnd = host.IndexOf("://", StringComparison.Ordinal);
                host = host.Substring(schemeEnd < 0 ? 0 : schemeEnd + 3).Split('/', '?', '#')[0];
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(host, port);
                    var done = await Task.WhenAny(connect, Task.Delay(msTimeout));
                    return done == connect && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
