// Stand-in for Xamarin.Essentials (its served .NET build only throws): only the members CyleRia calls, for this machine.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Uri { get; set; }
    }

    /// <summary>
    /// Hands the shared link to the host's output.
    /// </summary>
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.Out.WriteLine($"[share] {request?.Uri}");
            return Task.CompletedTask;
        }
    }
}
