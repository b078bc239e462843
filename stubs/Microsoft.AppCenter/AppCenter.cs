// Stand-in for Microsoft.AppCenter (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Records and prints the start; nothing is sent anywhere.
    /// </summary>
    public static class AppCenter
    {
        private static readonly List<Type> _startedServices = new List<Type>();

        public static IReadOnlyList<Type> StartedServices
        {
            get
            {
                lock (_startedServices)
                {
                    return _startedServices.ToArray();
                }
            }
        }

        public static void Start(string appSecret, params Type[] services)
        {
            lock (_startedServices)
            {
                _startedServices.AddRange(services ?? new Type[0]);
            }

            Console.Out.WriteLine("[appcenter] start: " + string.Join(", ", (services ?? new Type[0]).Select(type => type.Name)));
        }
    }
}
