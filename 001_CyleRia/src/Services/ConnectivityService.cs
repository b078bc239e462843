/*
 * Tracks whether the app can reach its API by combining the platform's network-access reports with
 * pings of the server. StartTracking subscribes to platform connectivity events and starts a
 * self-rescheduling 20-second timer. Both paths, plus InitiativeCheckStatus, feed
 * OnConnectivityChanged or OnConnectivityTypeChanged. These confirm a reported connection with a
 * ping, store it in _isConnected and raise the public events on the main thread. IsConnected
 * combines that shared flag with the current platform access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Refit;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyleRia.Contracts.Services;
using CyleRia.Helpers;
using ConnectivityChangedEventArgs = CyleRia.Contracts.Services.ConnectivityChangedEventArgs;

namespace CyleRia.Services
{
    public class ConnectivityService : IConnectivityService
    {
        private readonly IRefitService _refitService;
        private bool _isTracking;
        /// <summary>
        /// Incremented by each StartTracking call. A timer chain captures this value when scheduled
        /// and stops once it no longer matches, so a quick stop and restart cannot leave two chains
        /// running.
        /// </summary>
        private int _timerGeneration;
        private IList<ConnectionProfile> previousConnectionProfiles;
        private NetworkAccess previousConnectionState;

        public event ConnectivityChangedEventHandler ConnectivityChanged;
        public event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;

        /// <summary>
        /// Starts optimistic (true) and is overwritten by every ping result or confirmed event.
        /// </summary>
        bool _isConnected = true;
        public bool IsConnected

        {
            get
            {
                LogHelper.Debug($"Connectivity.NetworkAccess == NetworkAccess.Internet:" + $"{Connectivity.NetworkAccess == NetworkAccess.Internet}, _isConnected: {_isConnected}");
                // Both must hold: the platform reports Internet access and the last ping-based
                // check succeeded.
                return Connectivity.NetworkAccess == NetworkAccess.Internet && _isConnected;
            }
                
        }

        public IEnumerable<ConnectionType> ConnectionTypes
        {
            get
            {
                LogHelper.Debug();
                return ConvertConnectionProfiles(Connectivity.ConnectionProfiles);
            }
        }
        public ConnectivityService()
        {
            LogHelper.Debug();
            // A dedicated client with a 5-second timeout, so that each ping attempt fails quickly.
            _refitService = RestService.For<IRefitService>(new HttpClient { BaseAddress = new Uri(ConstantHelper.BaseApiUrl), Timeout = TimeSpan.FromSeconds(5) });
        }

        public void StartTracking()
        {
            LogHelper.Debug();
            if (_isTracking)
                return;
            LogHelper.Debug();
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            _isTracking = true;
            _timerGeneration++;
            SheduleTimer();
            // After a 2-second delay, raises an initial event from the current platform state; if
            // it reports Internet, OnConnectivityChanged pings to confirm it.
            Task.Run(async () =>
            {
                await Task.Delay(2000);
                OnConnectivityChanged(this, new ConnectivityChangedEventArgs { IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet });
            });
        }
        public void StopTracking()
        {
            LogHelper.Debug();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            _isTracking = false;
        }
                
        public async void InitiativeCheckStatus(bool isConnectedAssumption)
        {
            LogHelper.Debug($"isConnectedAssumption: {isConnectedAssumption}");
            _isConnected = isConnectedAssumption;
            OnConnectivityChanged(this, new ConnectivityChangedEventArgs { IsConnected = _isConnected });
            // The assumed value is announced first. This forced ping then corrects it, raising a
            // second event only when the result differs.
            var ping = await Ping(true);
            LogHelper.Debug($"ping result: {ping}");
            if (ping != _isConnected)
            {
                _isConnected = ping;
                OnConnectivityChanged(this, new ConnectivityChangedEventArgs { IsConnected = _isConnected });
            }
        }
        private async Task<bool> Ping(bool initiated = false)
        {
            LogHelper.Debug($"initiated: {initiated}");
            // When tracking is off, an unforced ping reports true without contacting the server.
            if (!(_isTracking || initiated))
                return true;
            LogHelper.Debug("Started");
            var ping = false;
            // Makes up to three attempts with 5-second pauses between them. The first success
            // returns true at once, and only three failures yield false.
            var loopNumber = 3;
            for (int i = 0; i < loopNumber; i++)
            {
                LogHelper.Debug($"loop number: {i}");
                try
                {
                    await _refitService.Ping();
                    LogHelper.Debug("Finished succesful");
                    return true;
                }
                catch
                {
                    UserDialogs.Instance.HideLoading();
                    LogHelper.Debug($"Finished failed loop {i}");
                    ping = false;
                }
                if(i < loopNumber - 1)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5));
                }
            }
            LogHelper.Debug("Finished");
            return ping;
        }
        private void SheduleTimer()
        {
            LogHelper.Debug();
            var generation = _timerGeneration;
            // The callback returns false, so each timer fires once. The next timer is scheduled
            // only after the ping finishes, so ticks never overlap even when a ping takes longer
            // than 20 seconds.
            Device.StartTimer(TimeSpan.FromSeconds(20), () =>
            {
                if (!_isTracking || generation != _timerGeneration)
                {
                    return false;
                }
                Task.Factory.StartNew(async () =>
                {
                    LogHelper.Debug("Started");
                    var oldCoonection = _isConnected;
                    _isConnected = await Ping();
                    LogHelper.Debug($"ping result: {_isConnected}, oldCoonection: {oldCoonection}");

                    if (oldCoonection != _isConnected)
                    {
                        OnConnectivityChanged(this, new ConnectivityChangedEventArgs { IsConnected = _isConnected });
                        // Both events pass through their handlers, which ping again when the new
                        // state is connected.
                        OnConnectivityTypeChanged(this, new ConnectivityTypeChangedEventArgs { IsConnected = _isConnected, ConnectionTypes = ConnectionTypes });
                    }
                    if (_isTracking && generation == _timerGeneration)
                    {
                        SheduleTimer();
                    }

                });
                return false;
            });
        }

        private async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            LogHelper.Debug($"e.IsConnected: {e.IsConnected}");
            // A reported connection is trusted only after a forced ping, while a disconnection is
            // accepted as reported.
            if (e.IsConnected)
            {
                e.IsConnected = await Ping(true);
                LogHelper.Debug($"ping result: {e.IsConnected}");
            }
            // Written before the event is raised, so handlers that read IsConnected see the new
            // value.
            _isConnected = e.IsConnected;
            Device.BeginInvokeOnMainThread(() =>
            {
                ConnectivityChanged?.Invoke(sender, e);
            });
        }

        private async void OnConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            LogHelper.Debug($"e.IsConnected: {e.IsConnected}");
            if (e.IsConnected)
            {
                e.IsConnected = await Ping(true);
                LogHelper.Debug($"ping result: {e.IsConnected}");
            }
            _isConnected = e.IsConnected;
            Device.BeginInvokeOnMainThread(() =>
            {
                ConnectivityTypeChanged?.Invoke(sender, e);
            });
        }
        private void Connectivity_ConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            // Raises the type event only when the profile list differs from the last one seen. The
            // first event always passes and stores a copy.
            if (previousConnectionProfiles == null || !e.ConnectionProfiles.SequenceEqual(previousConnectionProfiles))
            {
                previousConnectionProfiles = e.ConnectionProfiles.ToList();
                OnConnectivityTypeChanged(this, new ConnectivityTypeChangedEventArgs { IsConnected = e.NetworkAccess == NetworkAccess.Internet, ConnectionTypes = ConvertConnectionProfiles(e.ConnectionProfiles) });
            }

            // Raises the connected event when network access changes, and also on every event
            // while the stored state is Unknown.
            if (previousConnectionState == NetworkAccess.Unknown ||  e.NetworkAccess != previousConnectionState)
            {
                previousConnectionState = e.NetworkAccess;
                OnConnectivityChanged(this, new ConnectivityChangedEventArgs { IsConnected = e.NetworkAccess == NetworkAccess.Internet });
            }
        }
        private IEnumerable<ConnectionType> ConvertConnectionProfiles(IEnumerable<ConnectionProfile> connectionProfiles)
        {
            // Each profile is cast directly to ConnectionType; the sequence is lazy and is
            // evaluated when enumerated.
            return connectionProfiles.Select(item => (ConnectionType)item);
        }
    }
}
