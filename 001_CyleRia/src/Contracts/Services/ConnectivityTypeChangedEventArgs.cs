/*
 * Event data pairing the connected flag with the connection types in use after a change.
 */
using System;
using System.Collections.Generic;

namespace CyleRia.Contracts.Services
{
    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }
}
