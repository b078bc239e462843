// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System;

namespace Prism.Navigation
{
    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    internal class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }
}
