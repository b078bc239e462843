// Stand-in for Microsoft.AppCenter.Analytics (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Records and prints each event; nothing is sent anywhere.
    /// </summary>
    public static class Analytics
    {
        private static readonly List<KeyValuePair<string, IDictionary<string, string>>> _events =
            new List<KeyValuePair<string, IDictionary<string, string>>>();

        /// <summary>
        /// A snapshot of the tracked events (name, a copy of the properties), oldest first.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents
        {
            get
            {
                lock (_events)
                {
                    return _events.ToArray();
                }
            }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var copy = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
            lock (_events)
            {
                _events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, copy));
            }

            Console.Out.WriteLine($"[analytics] {name}" + (copy.Count == 0 ? string.Empty : " {" + string.Join(", ", copy.Select(pair => pair.Key + "=" + pair.Value)) + "}"));
        }
    }
}
