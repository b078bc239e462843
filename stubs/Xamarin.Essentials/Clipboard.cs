// Stand-in for Xamarin.Essentials (its served .NET build only throws): only the members CyleRia calls, for this machine.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Hands the copied text to the host's output.
    /// </summary>
    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.Out.WriteLine($"[clipboard] {text}");
            return Task.CompletedTask;
        }
    }
}
