// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;

namespace Prism.Mvvm
{
    /// <summary>
    /// Maps a view type (its full name, as Type.ToString() gives it) to its view model type.
    /// </summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> _viewModels = new Dictionary<string, Type>();

        /// <summary>
        /// Builds a view model for a view; set by the running application (it resolves from its
        /// container). Null means Activator.CreateInstance.
        /// </summary>
        internal static Func<object, Type, object> ViewModelFactory { get; set; }

        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (_viewModels)
            {
                _viewModels[viewTypeName] = viewModelType;
            }
        }

        public static void Register<T, VM>()
        {
            Register(typeof(T).ToString(), typeof(VM));
        }

        /// <summary>
        /// The view model for the view, or null when none is registered for its type.
        /// </summary>
        internal static object CreateViewModel(object view)
        {
            Type viewModelType;

            lock (_viewModels)
            {
                if (!_viewModels.TryGetValue(view.GetType().ToString(), out viewModelType))
                {
                    return null;
                }
            }

            var factory = ViewModelFactory;

            return factory != null ? factory(view, viewModelType) : Activator.CreateInstance(viewModelType);
        }
    }
}
