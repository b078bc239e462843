// Stand-in for Microsoft.AppCenter.Analytics (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Prints each event; nothing is sent anywhere.
    /// </summary>
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var copy = properties ?? new Dictionary<string, string>();
            Console.Out.WriteLine($"[analytics] {name}" + (copy.Count == 0 ? string.Empty : " {" + string.Join(", ", copy.Select(pair => pair.Key + "=" + pair.Value)) + "}"));
        }
    }
}
