/*
 * Bindable user profile in which the name fields notify on change, while Email and Password are
 * plain properties.
 */
using Realms;

using Prism.Mvvm;

namespace CyleRia.Models.Views
{
    public class UserModel : BindableBase
    {
        string _username;

        string _displayName;

        string _firstName;

        string _lastName;

        public string Username { get { return _username; } set { SetProperty(ref _username, value); } }

        public string Email { get; set; }

        public string DisplayName { get { return _displayName; } set { SetProperty(ref _displayName, value); } }

        public string FirstName { get { return _firstName; } set { SetProperty(ref _firstName, value); } }

        public string LastName { get { return _lastName; } set { SetProperty(ref _lastName, value); } }

        public string Password { get; set; }

        /// <summary>
        /// Shallow copy, so edits made to a copy's fields do not touch the original's fields.
        /// </summary>
        public UserModel Clone() => MemberwiseClone() as UserModel;
    }
}
