// Stand-in for Xamarin.Essentials (its served .NET build only throws): only the members CyleRia calls, for this machine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    /// <summary>
    /// Values the app casts to its own ConnectionType, so they are fixed.
    /// </summary>
    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess networkAccess, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = networkAccess;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    /// <summary>
    /// The network state the host or a test gives; Internet over WiFi until told otherwise.
    /// </summary>
    public static class Connectivity
    {
        private static readonly object _gate = new object();

        private static NetworkAccess _networkAccess = NetworkAccess.Internet;

        private static ConnectionProfile[] _connectionProfiles = { ConnectionProfile.WiFi };

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get
            {
                lock (_gate)
                {
                    return _networkAccess;
                }
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                lock (_gate)
                {
                    return _connectionProfiles.ToArray();
                }
            }
        }

        /// <summary>
        /// For the host and tests: sets the state and raises ConnectivityChanged on the calling
        /// thread.
        /// </summary>
        public static void SetState(NetworkAccess networkAccess, params ConnectionProfile[] connectionProfiles)
        {
            var profiles = (connectionProfiles ?? new ConnectionProfile[0]).ToArray();
            lock (_gate)
            {
                _networkAccess = networkAccess;
                _connectionProfiles = profiles;
            }

            Console.Out.WriteLine($"[connectivity] {networkAccess} ({string.Join(", ", profiles)})");
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(networkAccess, profiles.ToArray()));
        }
    }
}
