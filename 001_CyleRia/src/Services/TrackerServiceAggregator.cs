/*
 * Acts as a single ITrackerService that fans each event out to every registered tracker in the
 * order added. With no trackers registered an event goes nowhere, and a tracker added twice
 * receives each event twice.
 */
using System.Collections.Generic;
using CyleRia.Contracts.Services;

namespace CyleRia.Services
{
    public class TrackerServiceAggregator : ITrackerService
    {
        List<ITrackerService> _trackerServices;

        public TrackerServiceAggregator()
        {
            _trackerServices = new List<ITrackerService>();
        }

        public void TrackEvent(string eventName, Dictionary<string, string> parameters)
        {
            foreach (var service in _trackerServices)
            {
                service.TrackEvent(eventName, parameters);
            }
        }

        public void AddTracker(ITrackerService tracker)
        {
            _trackerServices.Add(tracker);
        }
    }
}
