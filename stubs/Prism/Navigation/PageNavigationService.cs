// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// The navigation service of one page (or, with no page, of the application). Segments are
    /// names registered with RegisterForNavigation. Pages change synchronously on the calling
    /// thread (no animation), so the returned task is complete once the pages are in place.
    /// </summary>
    internal class PageNavigationService : INavigationService
    {
        private readonly PrismApplicationBase _application;
        private readonly Page _page;

        internal PageNavigationService(PrismApplicationBase application, Page page)
        {
            _application = application;
            _page = page;
        }

        public Task<INavigationResult> GoBackAsync()
        {
            return GoBackAsync(null);
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            try
            {
                var from = _page ?? PageLifecycle.GetShownPage(_application.MainPage);
                var navigationPage = PageLifecycle.GetNavigationPage(from);

                // Modal pages are never popped here; Prism's GoBackAsync closes a modal page when
                // there is no stack to pop.
                if (navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2)
                {
                    // Nothing to pop: a normal outcome at the root of a stack, not logged.
                    return new NavigationResult { Exception = new InvalidOperationException("There is no page to go back to.") };
                }

                var error = await PageLifecycle.PopAsync(navigationPage, NavigationParameters.ForSegment(parameters, NavigationMode.Back));

                return error == null ? new NavigationResult { Success = true } : new NavigationResult { Exception = error };
            }
            catch (Exception e)
            {
                return Failed("GoBackAsync", e);
            }
        }

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            return NavigateAsync(uri?.OriginalString, parameters, useModalNavigation, animated);
        }

        /// <summary>
        /// The animated and useModalNavigation arguments are ignored here, unlike Prism.
        /// </summary>
        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                bool absolute;
                var segments = ParseSegments(name, out absolute);

                // No IConfirmNavigation check runs before the pages change, unlike Prism, which
                // can cancel navigation there.
                if (absolute || _application.MainPage == null)
                {
                    await ReplaceRootAsync(segments, parameters);
                }
                else
                {
                    await NavigateRelativeAsync(segments, parameters);
                }

                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Failed("NavigateAsync(" + name + ")", e);
            }
        }

        internal string GetNavigationUriPath()
        {
            var names = new List<string>();
            var page = _page ?? PageLifecycle.GetShownPage(_application.MainPage);

            while (page != null)
            {
                if (page.Parent is NavigationPage navigationPage)
                {
                    var stack = navigationPage.Navigation.NavigationStack;
                    var index = stack.ToList().IndexOf(page);

                    for (var i = index; i >= 0; i--)
                    {
                        names.Add(GetName(stack[i]));
                    }

                    page = navigationPage;
                }
                else
                {
                    names.Add(GetName(page));
                    page = page.Parent as Page;
                }
            }

            names.Reverse();

            return "/" + string.Join("/", names);
        }

        private string GetName(Page page)
        {
            return _application.ContainerExtension.GetNavigationName(page.GetType()) ?? page.GetType().Name;
        }

        private static INavigationResult Failed(string what, Exception e)
        {
            Console.Error.WriteLine("Prism navigation failed: " + what + ": " + e);

            return new NavigationResult { Exception = e };
        }

        /// <summary>
        /// "app:///A/B", "/A/B" are absolute; "A/B" is relative.
        /// </summary>
        private static List<string> ParseSegments(string uri, out bool absolute)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentException("The navigation URI is empty.");
            }

            var path = uri.Trim();
            var scheme = path.IndexOf("://", StringComparison.Ordinal);

            absolute = scheme >= 0 || path.StartsWith("/", StringComparison.Ordinal);

            if (scheme >= 0)
            {
                path = path.Substring(scheme + 3);
            }

            var segments = new List<string>();

            // A query string such as 'A?id=1' is not split off into parameters as Prism does, so
            // it stays in the segment name passed to CreatePage.
            foreach (var segment in path.Split('/'))
            {
                if (segment.Length > 0)
                {
                    segments.Add(segment);
                }
            }

            if (segments.Count == 0)
            {
                throw new ArgumentException("The navigation URI '" + uri + "' names no page.");
            }

            return segments;
        }

        private Segment CreateSegment(string name, INavigationParameters parameters)
        {
            var page = (Page)_application.ContainerExtension.CreatePage(name);

            PageLifecycle.Attach(page);

            return new Segment(name, page, NavigationParameters.ForSegment(parameters, NavigationMode.New));
        }

        /// <summary>
        /// The segments become the new MainPage; the previous pages are destroyed.
        /// </summary>
        private async Task ReplaceRootAsync(List<string> names, INavigationParameters parameters)
        {
            var segments = names.Select(n => CreateSegment(n, parameters)).ToList();
            var root = await ComposeAsync(segments, 0);

            Initialize(segments);

            var oldRoot = _application.MainPage;
            var previous = PageLifecycle.GetShownPage(oldRoot);

            _application.MainPage = root;

            NavigatedFromAndTo(previous, segments);
            PageLifecycle.Destroy(oldRoot);
        }

        private async Task NavigateRelativeAsync(List<string> names, INavigationParameters parameters)
        {
            var from = _page ?? PageLifecycle.GetShownPage(_application.MainPage);

            if (!PageLifecycle.IsShownInApplication(from, _application))
            {
                throw new InvalidOperationException("The page " + from?.GetType().Name + " navigating '" + string.Join("/", names) + "' is no longer part of the application's pages.");
            }

            var segments = names.Select(n => CreateSegment(n, parameters)).ToList();
            var first = segments[0].Page;

            if (first is MasterDetailPage)
            {
                // A menu segment starts a new root.
                await ReplaceWithAsync(null, segments);

                return;
            }

            if (first is NavigationPage)
            {
                // Inside a menu the Detail becomes the new NavigationPage; elsewhere it replaces the
                // root the page sits in.
                await ReplaceWithAsync(PageLifecycle.GetMasterDetailPage(from), segments);

                return;
            }

            var navigationPage = PageLifecycle.GetNavigationPage(from);

            // Here the pages replace the root; Prism would push them modally from a page outside
            // any NavigationPage.
            if (navigationPage == null)
            {
                // No NavigationPage to push on: the pages become the new root.
                await ReplaceWithAsync(null, segments);

                return;
            }

            if (segments.Any(s => s.Page is MasterDetailPage || s.Page is NavigationPage))
            {
                throw new NotSupportedException("A pushed page cannot be followed by a MasterDetailPage or NavigationPage segment.");
            }

            Initialize(segments);

            var previous = navigationPage.CurrentPage;

            foreach (var segment in segments)
            {
                await navigationPage.PushAsync(segment.Page, false);
            }

            NavigatedFromAndTo(previous, segments);
        }

        /// <summary>
        /// Puts the composed segments in the Detail of the menu, or in MainPage when there is no menu.
        /// </summary>
        private async Task ReplaceWithAsync(MasterDetailPage masterDetailPage, List<Segment> segments)
        {
            var root = await ComposeAsync(segments, 0);

            Initialize(segments);

            var previous = PageLifecycle.GetShownPage(_application.MainPage);
            Page old;

            if (masterDetailPage != null)
            {
                old = masterDetailPage.Detail;
                masterDetailPage.Detail = root;
            }
            else
            {
                old = _application.MainPage;
                _application.MainPage = root;
            }

            NavigatedFromAndTo(previous, segments);
            PageLifecycle.Destroy(old);
        }

        /// <summary>
        /// A MasterDetailPage takes what follows as its Detail; a NavigationPage gets the following
        /// pages as its stack. Any other page must be the last segment.
        /// </summary>
        private static async Task<Page> ComposeAsync(List<Segment> segments, int index)
        {
            var page = segments[index].Page;

            if (index == segments.Count - 1)
            {
                return page;
            }

            if (page is MasterDetailPage masterDetailPage)
            {
                masterDetailPage.Detail = await ComposeAsync(segments, index + 1);

                return masterDetailPage;
            }

            if (page is NavigationPage navigationPage)
            {
                for (var i = index + 1; i < segments.Count; i++)
                {
                    if (segments[i].Page is MasterDetailPage || segments[i].Page is NavigationPage)
                    {
                        throw new NotSupportedException("'" + segments[i].Name + "' cannot be pushed on a NavigationPage.");
                    }

                    await navigationPage.PushAsync(segments[i].Page, false);
                }

                return navigationPage;
            }

            // A TabbedPage or CarouselPage followed by other segments is rejected here, though
            // Prism accepts such deep links.
            throw new NotSupportedException("'" + segments[index].Name + "' cannot hold the pages after it (only a MasterDetailPage or a NavigationPage can).");
        }

        /// <summary>
        /// Innermost segment first, as Prism builds a deep link from its end.
        /// </summary>
        private static void Initialize(List<Segment> segments)
        {
            for (var i = segments.Count - 1; i >= 0; i--)
            {
                var parameters = segments[i].Parameters;

                PageLifecycle.Invoke<IInitialize>(segments[i].Page, a => a.Initialize(parameters));
            }
        }

        /// <summary>
        /// The page that was shown hears OnNavigatedFrom with the parameters of the first segment;
        /// then every segment, innermost first, hears OnNavigatedTo with its own parameters.
        /// </summary>
        private static void NavigatedFromAndTo(Page previous, List<Segment> segments)
        {
            var first = segments[0].Parameters;

            if (previous != null)
            {
                PageLifecycle.Invoke<INavigatedAware>(previous, a => a.OnNavigatedFrom(first));
            }

            for (var i = segments.Count - 1; i >= 0; i--)
            {
                var parameters = segments[i].Parameters;

                PageLifecycle.Invoke<INavigatedAware>(segments[i].Page, a => a.OnNavigatedTo(parameters));
            }
        }

        private class Segment
        {
            public Segment(string name, Page page, NavigationParameters parameters)
            {
                Name = name;
                Page = page;
                Parameters = parameters;
            }

            public string Name { get; }

            public Page Page { get; }

            public NavigationParameters Parameters { get; }
        }
    }
}
