// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System;

namespace Prism.Ioc
{
    /// <summary>
    /// Registrations into the application's container. A later registration of a type replaces an
    /// earlier one.
    /// </summary>
    public interface IContainerRegistry
    {
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        void Register<TFrom, TTo>() where TTo : TFrom;

        void RegisterInstance(Type type, object instance);

        /// <summary>
        /// Makes the page type navigable under the name (a URI segment).
        /// </summary>
        void RegisterForNavigation(Type type, string name);
    }
}
