// Stand-in for Rg.Plugins.Popup (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The stack of shown popups. Pushing and popping run on the Xamarin.Forms main thread.
    /// </summary>
    public class PopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        private readonly object _gate = new object();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// A snapshot, the bottom popup first and the shown one last.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_gate)
                {
                    return _stack.ToArray();
                }
            }
        }

        /// <summary>
        /// Shows the page on top. Its parent becomes the application's main page, so a popup with
        /// no binding context of its own binds to the main page's.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            return OnMainThread(() =>
            {
                lock (_gate)
                {
                    if (_stack.Contains(page))
                    {
                        throw new InvalidOperationException("The popup is already shown.");
                    }

                    _stack.Add(page);
                }

                page.Parent = Application.Current?.MainPage;
                page.SendAppearing();
            });
        }

        /// <summary>
        /// Removes the shown popup. Fails when no popup is shown.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                PopupPage page;
                lock (_gate)
                {
                    if (_stack.Count == 0)
                    {
                        throw new InvalidOperationException("No popup is shown.");
                    }

                    page = _stack[_stack.Count - 1];
                    _stack.RemoveAt(_stack.Count - 1);
                }

                page.SendDisappearing();
                page.Parent = null;
            });
        }

        private static Task OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                return Device.InvokeOnMainThreadAsync(action);
            }

            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                return Task.FromException(exception);
            }
        }
    }
}
