// Stand-in for Microsoft.AppCenter (not served here): only the members CyleRia calls.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Prints the start; nothing is sent anywhere.
    /// </summary>
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Out.WriteLine("[appcenter] start: " + string.Join(", ", (services ?? new Type[0]).Select(type => type.Name)));
        }
    }
}
