/*
 * Forwards named events and their string parameters unchanged to App Center Analytics.
 */
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using CyleRia.Contracts.Services;

namespace CyleRia.Services
{
    public class AppCenterTrackerService : ITrackerService
    {
        public void TrackEvent(string eventName, Dictionary<string, string> parameters)
        {
            Analytics.TrackEvent(eventName, parameters);
        }
    }
}
