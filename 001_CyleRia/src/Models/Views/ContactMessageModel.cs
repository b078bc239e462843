/*
 * Bindable form state for a contact message, with each field raising change notification through
 * Prism's SetProperty when its value changes.
 */
using Prism.Mvvm;

namespace CyleRia.Models.Views
{
    public class ContactMessageModel : BindableBase
    {
        string _name;

        string _email;

        string _subject;

        string _message;

        bool _isIncludeDebugInfo;

        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }

        public string Email { get { return _email; } set { SetProperty(ref _email, value); } }

        public string Subject { get { return _subject; } set { SetProperty(ref _subject, value); } }

        public string Message { get { return _message; } set { SetProperty(ref _message, value); } }

        public bool IsIncludeDebugInfo { get { return _isIncludeDebugInfo; } set { SetProperty(ref _isIncludeDebugInfo, value); } }
    }
}
