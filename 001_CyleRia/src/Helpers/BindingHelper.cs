/*
 * Exposes access-state values as static properties so views can bind to them without a view model;
 * both derived properties read the same lazily resolved access manager.
 */
using Prism;
using Prism.Ioc;
using CyleRia.Contracts.Managers;
using CyleRia.Models.Enums;

namespace CyleRia.Helpers
{
    public static class BindingHelper
    {
        private static IAccessManager _accessManager;
        
        /// <summary>
        /// Resolved from the running App's container on first read and kept for the life of the
        /// process, so the first access must come after that container is built.
        /// </summary>
        public static IAccessManager AccessManager
        {
            get
            {
                if (_accessManager == null)
                {
                    _accessManager =(IAccessManager) ((App)App.Current).Container.Resolve(typeof(IAccessManager));
                }

                return _accessManager;
            }
        }

        /// <summary>
        /// Returns an empty string for every state other than the two trial-expired ones.
        /// </summary>
        public static string NoAccessMessage
        {
            get
            {
                var message = "";

                switch (AccessManager.AccessState)
                {
                    case AccessStateEnum.DeviceRegisteredTrialExpired:
                        message = "Join Now or create a free account to access";
                        break;
                    case AccessStateEnum.UserRegisteredTrialExpired:
                        message = "Join Now to access";
                        break;
                }

                return message;
            }
        }

        /// <summary>
        /// True for exactly the states that give NoAccessMessage a non-empty text.
        /// </summary>
        public static bool ShowTrialRegistrationOffer
        {
            get
            {
                var showOffer = false;

                switch (AccessManager.AccessState)
                {
                    case AccessStateEnum.DeviceRegisteredTrialExpired:
                    case AccessStateEnum.UserRegisteredTrialExpired:
                        showOffer = true;
                        break;
                }

                return showOffer;
            }
        }
    }
}
