using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Unity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using CyleRia.Events;

namespace CyleRia.Extensions
{
    public static class NavigationExtention
    {
        /// <summary>
        /// Maps a key to a PopupPage type; filled by RegisterPopups and read by ShowPopup, and
        /// static, so it lasts for the whole process.
        /// </summary>
        private static Dictionary<string, Type> _popups = new Dictionary<string, Type>();

        /// <summary>
        /// Set only by NavigateFromMenuAsync and cleared by ClearEventAggregator; while null,
        /// MenuNavigationEvent is not published.
        /// </summary>
        private static IEventAggregator _eventAggregator;

        /// <summary>
        /// When set, NavigateFromMenuAsync uses this instead of the service it was called on.
        /// </summary>
        public static INavigationService NavigationService;

        public static void RegisterTypeForViewModelNavigation<TView, TViewModel>(
                this IContainerRegistry container) where TView : Page
                                                   where TViewModel : class
        {
            var type = typeof(TView);

            // Maps the view type name to the view model for Prism's view-model locator. The next
            // line registers the view under the view model's FullName, which is the segment name
            // the other helpers build.
            ViewModelLocationProvider.Register(type.ToString(), typeof(TViewModel));

            container.RegisterForNavigation(type, typeof(TViewModel).FullName);
        }

        public static void RegisterPopups<TView>(
                this IContainerRegistry container, string key) where TView : PopupPage
        {
            var type = typeof(TView);

            // A repeated key is ignored, so the first registered page type wins; registration goes
            // only into the static dictionary, not the container.
            if (!_popups.ContainsKey(key))
            {
                _popups.Add(key, type);
            }
        }

        public static async Task ShowPopup<TViewModel>(this INavigationService navigationService, string key, NavigationParameters parameters = null) where TViewModel : IInitialize
        {
            if (_popups.ContainsKey(key))
            {
                // An unregistered key does nothing. TViewModel must have a public constructor
                // taking the navigation service, or CreateInstance throws; Initialize runs before
                // binding, so the page binds to an already initialized view model.
                var page = (PopupPage)Activator.CreateInstance(_popups[key]);

                var viewModel = (IInitialize)Activator.CreateInstance(typeof(TViewModel), args: navigationService);

                viewModel.Initialize(parameters);

                page.BindingContext = viewModel;

                await PopupNavigation.Instance.PushAsync(page);
            }
        }

        public static async Task ClosePopup(this INavigationService navigationService)
        {
            // Pops the topmost popup, whichever one it is.
            await PopupNavigation.Instance.PopAsync();
        }

        public static Task NavigateAsync<TViewModel>(this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) where TViewModel : BindableBase
        {
            return navigationService.NavigateAsync(typeof(TViewModel).FullName, parameters, useModalNavigation, animated);
        }

        public static async Task ResetNavigation<TMenuViewModel, TNavigationViewModel, TViewModel>(
            this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true, params string[] deepNavigation) where TViewModel : BindableBase
        {
            string resetNavigationString = "app:///" + typeof(TMenuViewModel).FullName + "/" + typeof(TNavigationViewModel).FullName + "/" + typeof(TViewModel).FullName;

            if (deepNavigation != null && deepNavigation.Length > 0)
            {
                var deepNavigationString = string.Empty;

                foreach (var nav in deepNavigation)
                {
                    deepNavigationString += "/" + nav;
                }

                resetNavigationString += deepNavigationString;
            }

            // The navigation is marshalled to the main thread, and the menu event below is
            // published only after it completes.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                return await navigationService.NavigateAsync(new Uri(resetNavigationString, UriKind.Absolute), parameters, useModalNavigation, animated);
            });

            _eventAggregator?.GetEvent<MenuNavigationEvent>().Publish(typeof(TViewModel)); //to change menu page
        }

        public static async Task ResetNavigation<TMenuViewModel, TNavigationViewModel>(
            this INavigationService navigationService, Type viewModel, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true, params string[] deepNavigation)
        {
            // Same as the generic overload, but the target view model is passed as a Type and the
            // navigation is not marshalled to the main thread.
            string resetNavigationString = "app:///" + typeof(TMenuViewModel).FullName + "/" + typeof(TNavigationViewModel).FullName + "/" + viewModel.FullName;

            if (deepNavigation != null && deepNavigation.Length > 0)
            {
                var deepNavigationString = string.Empty;

                foreach (var nav in deepNavigation)
                {
                    deepNavigationString += "/" + nav;
                }

                resetNavigationString += deepNavigationString;
            }

            await navigationService.NavigateAsync(new Uri(resetNavigationString, UriKind.Absolute), parameters, useModalNavigation, animated);

            _eventAggregator?.GetEvent<MenuNavigationEvent>().Publish(viewModel); //to change menu page
        }

        public static Task ResetNavigation<TViewModel>(
            this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            // A single absolute segment, so the view model's page becomes the only page; no menu
            // event is published.
            string resetNavigationString = "app:///" + typeof(TViewModel).FullName;

            return navigationService.NavigateAsync(new Uri(resetNavigationString, UriKind.Absolute), parameters, useModalNavigation, animated);
        }

        public static Task LogOut<TViewModel>(
            this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) where TViewModel : BindableBase
        {
            // Same navigation string as ResetNavigation<TViewModel>, limited to BindableBase view
            // models.
            return navigationService.NavigateAsync("app:///" + typeof(TViewModel).FullName, parameters, useModalNavigation, animated);
        }

        public static Task StartFromCurrentPage<TNavigationViewModel, TViewModel>(
            this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) where TViewModel : BindableBase
        {
            // Absolute two-segment path: the navigation page, then the view model's page, with no
            // menu around them.
            return navigationService.NavigateAsync("app:///" + typeof(TNavigationViewModel).FullName + "/" + typeof(TViewModel).FullName, parameters, useModalNavigation, animated);
        }

        public static Task NavigateFromMenuAsync<TNavigationViewModel, TViewModel>(
            this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) where TViewModel : BindableBase
        {
            // Closes the flyout whether the main page is a MasterDetailPage or a NavigationPage
            // whose current page is one.
            if (Xamarin.Forms.Application.Current.MainPage is Xamarin.Forms.MasterDetailPage masterDetailPage)
            {
                masterDetailPage.IsPresented = false;
            }
            else if (Application.Current.MainPage is NavigationPage navPage
                && navPage.CurrentPage is Xamarin.Forms.MasterDetailPage menuPage)
            {
                menuPage.IsPresented = false;
            }

            if (NavigationService != null)
            {
                navigationService = NavigationService;
            }

            if (_eventAggregator == null)
            {
                _eventAggregator = (App.Current as PrismApplication)?.Container.Resolve<IEventAggregator>();
            }

            //to changel menu page
            _eventAggregator?.GetEvent<MenuNavigationEvent>().Publish(typeof(TViewModel));

            // A relative path, so this navigates from the current page instead of resetting the
            // stack.
            return navigationService.NavigateAsync(typeof(TNavigationViewModel).FullName + "/" + typeof(TViewModel).FullName, parameters, useModalNavigation, animated);
        }

        public static async Task ChangeDetailPageAsync<TNavigationViewModel, TViewModel>(
            this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) where TViewModel : BindableBase
        {
            // The page being replaced is captured before navigating and removed afterwards, so the
            // new page takes its place in the detail stack. This happens only when the main page
            // is a MasterDetailPage whose Detail is a NavigationPage.
            Page currentPage = null;
            NavigationPage navigationPage = null;

            if (Xamarin.Forms.Application.Current.MainPage is Xamarin.Forms.MasterDetailPage masterDetailPage)
            {
                if (masterDetailPage.Detail is NavigationPage navPage)
                {
                    navigationPage = navPage;
                    currentPage = navPage.CurrentPage;
                }
            }

            await navigationService.NavigateAsync(typeof(TViewModel).FullName, parameters, useModalNavigation, animated);

            if (navigationPage != null && currentPage != null)
            {
                navigationPage.Navigation.RemovePage(currentPage);
            }
        }

        public static Task InitMenu<TMenuViewModel, TNavigationViewModel, TViewModel>(
            this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) where TViewModel : BindableBase
        {
            // Relative three-segment path: the menu page, the navigation page, then the view
            // model's page.
            return navigationService.NavigateAsync(typeof(TMenuViewModel).FullName + "/" + typeof(TNavigationViewModel).FullName + "/" + typeof(TViewModel).FullName, parameters, useModalNavigation, animated);
        }

        /// <summary>
        /// Returns the text after the last '.' and before a later '?': "/A.Nav/A.Home?x=True" gives
        /// "Home". With no '?' it returns everything after the last '.'; with neither character,
        /// the whole string; with only a '?', the text before it.
        /// </summary>
        public static string CurrentPageFromNavigationUriPath(this string navigationUriPath)
        {
            var index = navigationUriPath.LastIndexOf('.');

            //remove ?WonAfterDownload=True
            var index2 = navigationUriPath.LastIndexOf('?');

            if (index < index2)
            {
                return navigationUriPath.Substring(index + 1, (index2 - index - 1));
            }
            else
            {
                return navigationUriPath.Substring(index + 1, navigationUriPath.Length - index - 1);
            }
        }

        public static void ClearEventAggregator()
        {
            // The next NavigateFromMenuAsync resolves the aggregator again; until then the
            // ResetNavigation overloads publish no menu event.
            _eventAggregator = null;
        }
    }
}
