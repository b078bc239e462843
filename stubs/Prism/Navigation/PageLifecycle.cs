// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Page helpers of the navigation: a page's own view model, the shown page, lifecycle calls and
    /// back navigation through NavigationPage.Popped (so a page's own Navigation.PopAsync() is
    /// handled like GoBackAsync).
    /// </summary>
    internal static class PageLifecycle
    {
        /// <summary>
        /// The view model set on each navigated page. Lifecycle calls go to the page and this view
        /// model only, never to a BindingContext inherited from a parent page.
        /// </summary>
        private static readonly ConditionalWeakTable<Page, object> _viewModels = new ConditionalWeakTable<Page, object>();

        private static readonly ConditionalWeakTable<NavigationPage, PendingPop> _pendingPops = new ConditionalWeakTable<NavigationPage, PendingPop>();

        /// <summary>
        /// Gives a newly created page its view model (when one is registered for its type) and
        /// watches a NavigationPage for pops.
        /// </summary>
        internal static void Attach(Page page)
        {
            var viewModel = ViewModelLocationProvider.CreateViewModel(page);

            if (viewModel != null)
            {
                _viewModels.AddOrUpdate(page, viewModel);
                page.BindingContext = viewModel;
            }

            if (page is NavigationPage navigationPage)
            {
                navigationPage.Popped += OnPopped;
            }
        }

        internal static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page == null)
            {
                return;
            }

            if (page is T pageTarget)
            {
                action(pageTarget);
            }

            if (_viewModels.TryGetValue(page, out var viewModel) && !ReferenceEquals(viewModel, page) && viewModel is T viewModelTarget)
            {
                action(viewModelTarget);
            }
        }

        /// <summary>
        /// The page the user sees: through a MasterDetailPage's Detail and a NavigationPage's
        /// CurrentPage.
        /// </summary>
        internal static Page GetShownPage(Page root)
        {
            var page = root;

            while (true)
            {
                if (page is MasterDetailPage masterDetailPage && masterDetailPage.Detail != null)
                {
                    page = masterDetailPage.Detail;
                }
                else if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                {
                    page = navigationPage.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>
        /// The NavigationPage a page pushes on: itself, a menu's Detail, or the one holding it.
        /// </summary>
        internal static NavigationPage GetNavigationPage(Page page)
        {
            if (page is NavigationPage self)
            {
                return self;
            }

            if (page is MasterDetailPage masterDetailPage)
            {
                return masterDetailPage.Detail as NavigationPage;
            }

            for (var element = page?.Parent; element != null; element = element.Parent)
            {
                if (element is NavigationPage navigationPage)
                {
                    return navigationPage;
                }

                if (element is MasterDetailPage)
                {
                    return null;
                }
            }

            return null;
        }

        internal static MasterDetailPage GetMasterDetailPage(Page page)
        {
            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is MasterDetailPage masterDetailPage)
                {
                    return masterDetailPage;
                }
            }

            return null;
        }

        internal static bool IsShownInApplication(Page page, Application application)
        {
            for (Element element = page; element != null; element = element.Parent)
            {
                if (ReferenceEquals(element, application.MainPage))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// IDestructible on every navigated page of the tree, innermost and topmost first.
        /// </summary>
        internal static void Destroy(Page page)
        {
            if (page == null)
            {
                return;
            }

            if (page is MasterDetailPage masterDetailPage)
            {
                Destroy(masterDetailPage.Detail);
            }
            else if (page is NavigationPage navigationPage)
            {
                navigationPage.Popped -= OnPopped;

                foreach (var child in navigationPage.Navigation.NavigationStack.Reverse().ToList())
                {
                    Destroy(child);
                }
            }

            Invoke<IDestructible>(page, a => a.Destroy());
            _viewModels.Remove(page);
        }

        /// <summary>
        /// Pops the top page with the given (Back) parameters; returns what a lifecycle call threw.
        /// </summary>
        internal static async Task<Exception> PopAsync(NavigationPage navigationPage, NavigationParameters parameters)
        {
            var pending = new PendingPop { Parameters = parameters };

            _pendingPops.AddOrUpdate(navigationPage, pending);

            try
            {
                await navigationPage.PopAsync(false);
            }
            finally
            {
                _pendingPops.Remove(navigationPage);
            }

            return pending.Error;
        }

        /// <summary>
        /// Back navigation, whoever popped: OnNavigatedFrom on the popped page, OnNavigatedTo on the
        /// revealed one (same parameters object, mode Back), then Destroy on the popped page.
        /// </summary>
        private static void OnPopped(object sender, NavigationEventArgs e)
        {
            var navigationPage = (NavigationPage)sender;

            _pendingPops.TryGetValue(navigationPage, out var pending);

            var parameters = pending?.Parameters ?? NavigationParameters.ForSegment(null, NavigationMode.Back);

            try
            {
                Invoke<INavigatedAware>(e.Page, a => a.OnNavigatedFrom(parameters));
                Invoke<INavigatedAware>(navigationPage.CurrentPage, a => a.OnNavigatedTo(parameters));
                Destroy(e.Page);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Prism back navigation from " + e.Page?.GetType().Name + " failed: " + exception);

                if (pending != null)
                {
                    pending.Error = exception;
                }
            }
        }

        private class PendingPop
        {
            public NavigationParameters Parameters { get; set; }

            public Exception Error { get; set; }
        }
    }
}
