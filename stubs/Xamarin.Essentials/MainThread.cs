// Stand-in for Xamarin.Essentials (its served .NET build only throws): only the members CyleRia calls, for this machine.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>
        /// Runs at once when called on the main thread, else through the Xamarin.Forms main-thread
        /// queue.
        /// </summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (!Device.IsInvokeRequired)
            {
                try
                {
                    return Task.FromResult(func());
                }
                catch (Exception exception)
                {
                    return Task.FromException<T>(exception);
                }
            }

            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    completion.SetResult(func());
                }
                catch (Exception exception)
                {
                    completion.SetException(exception);
                }
            });
            return completion.Task;
        }
    }
}
