// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System;

namespace Prism.Ioc
{
    /// <summary>
    /// Resolves from the application's container; unregistered concrete types are built too.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }
}
