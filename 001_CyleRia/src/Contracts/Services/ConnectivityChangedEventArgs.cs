/*
 * Event data carrying a single connected-or-not flag for connectivity change notifications.
 */
using System;

namespace CyleRia.Contracts.Services
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
