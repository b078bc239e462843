// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using Prism.AppModel;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>
    /// The application: its constructor sets up the view model locator and the container, runs the
    /// platform's and the app's registrations, then OnInitialized.
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            ConfigureViewModelLocator();

            ContainerExtension = CreateContainerExtension();
            Container = ContainerExtension;

            RegisterRequiredTypes(ContainerExtension);
            platformInitializer?.RegisterTypes(ContainerExtension);
            RegisterTypes(ContainerExtension);

            NavigationService = CreateNavigationService(null);

            OnInitialized();
        }

        public IContainerProvider Container { get; }

        /// <summary>
        /// The application-level navigation service (it acts from the shown page).
        /// </summary>
        protected INavigationService NavigationService { get; set; }

        internal UnityContainerExtension ContainerExtension { get; }

        internal abstract UnityContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        /// <summary>
        /// View models come from the container; a constructor parameter INavigationService gets
        /// the service of the page being built.
        /// </summary>
        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.ViewModelFactory = (view, type) =>
                ContainerExtension.Resolve(type, new DependencyOverride(typeof(INavigationService), CreateNavigationService(view as Page)));
        }

        protected override void OnResume()
        {
            PageLifecycle.Invoke<IApplicationLifecycleAware>(PageLifecycle.GetShownPage(MainPage), a => a.OnResume());
        }

        protected override void OnSleep()
        {
            PageLifecycle.Invoke<IApplicationLifecycleAware>(PageLifecycle.GetShownPage(MainPage), a => a.OnSleep());
        }

        private void RegisterRequiredTypes(UnityContainerExtension containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IContainerProvider), containerRegistry);
            containerRegistry.RegisterInstance(typeof(IContainerRegistry), containerRegistry);
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterNavigationService(() => CreateNavigationService(null));
        }

        private INavigationService CreateNavigationService(Page page)
        {
            return new PageNavigationService(this, page);
        }
    }
}
