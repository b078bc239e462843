// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using Prism.Ioc;
using Prism.Navigation;
using Unity;
using Unity.Resolution;

namespace Prism.Unity
{
    /// <summary>
    /// IContainerRegistry and IContainerProvider over a Unity container, plus the names pages are
    /// registered under for navigation.
    /// </summary>
    internal class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly Dictionary<string, Type> _pagesByName = new Dictionary<string, Type>();
        private readonly Dictionary<Type, string> _namesByPage = new Dictionary<Type, string>();

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
        }

        public IUnityContainer Instance { get; }

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public void Register<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterType(typeof(TFrom), typeof(TTo));
        }

        public void RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
        }

        public void RegisterForNavigation(Type type, string name)
        {
            Instance.RegisterType(typeof(object), type, name);

            lock (_pagesByName)
            {
                _pagesByName[name] = type;
                _namesByPage[type] = name;
            }
        }

        /// <summary>
        /// INavigationService resolved outside a page's view model: a new application-level service.
        /// </summary>
        internal void RegisterNavigationService(Func<INavigationService> create)
        {
            Instance.RegisterFactory(typeof(INavigationService), c => create());
        }

        public object Resolve(Type type)
        {
            return Instance.Resolve(type);
        }

        internal object Resolve(Type type, params ResolverOverride[] overrides)
        {
            return Instance.Resolve(type, overrides);
        }

        /// <summary>
        /// A new page registered under the name; throws when the name is unknown.
        /// </summary>
        internal object CreatePage(string name)
        {
            lock (_pagesByName)
            {
                if (!_pagesByName.ContainsKey(name))
                {
                    throw new InvalidOperationException("No page is registered for navigation under '" + name + "'.");
                }
            }

            return Instance.Resolve(typeof(object), name);
        }

        /// <summary>
        /// The name the page type is registered under, or null.
        /// </summary>
        internal string GetNavigationName(Type pageType)
        {
            lock (_pagesByName)
            {
                return _namesByPage.TryGetValue(pageType, out var name) ? name : null;
            }
        }
    }
}
