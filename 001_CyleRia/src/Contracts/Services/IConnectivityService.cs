/*
 * Declares connection kinds, two change-event delegates, and a contract for tracking connectivity:
 * current state, active connection types, change events, starting and stopping tracking, and a
 * check driven by an assumed connected state.
 */
using System.Collections.Generic;

namespace CyleRia.Contracts.Services
{
    /// <summary>
    /// Each member has an explicit value, from Other = 0 to WiFi = 4.
    /// </summary>
    public enum ConnectionType
    {
        Other = 0,
        Bluetooth = 1,
        Cellular = 2,
        Desktop = 3,
        WiFi = 4
    }
    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);
    public delegate void ConnectivityTypeChangedEventHandler(object sender, ConnectivityTypeChangedEventArgs e);

    public interface IConnectivityService
    {
        event ConnectivityChangedEventHandler ConnectivityChanged;

        event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;

        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        void StartTracking();
        void StopTracking();
        void InitiativeCheckStatus(bool isConnectedAssumption);        
    }
}
