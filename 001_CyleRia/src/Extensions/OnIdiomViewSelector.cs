/*
 * Chooses a view per device idiom from types set in XAML. Converting the selector to a View
 * creates an instance of the phone or tablet type and binds that instance's BindingContext with
 * the stored binding.
 */
using System;
using Xamarin.Forms;

namespace CyleRia.Extensions
{
    public class OnIdiomViewSelector
    {
        private Type _phone;
        private Type _tablet;
        /// <summary>
        /// These flags record that a setter ran, even with null, so a type explicitly set to null
        /// makes CreateInstance throw instead of falling back to ContentView.
        /// </summary>
        private bool _isPhoneSet;
        private bool _isTabletSet;
        private object _bindingContext;

        public Type Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                _phone = value;
                _isPhoneSet = true;
            }
        }
        public Type Tablet
        {
            get
            {
                return _tablet;
            }
            set
            {
                _tablet = value;
                _isTabletSet = true;
            }
        }

        public object BindingContext
        {
            get
            {
                return _bindingContext;
            }
            set
            {
                _bindingContext = value;
            }
        }

        public static implicit operator View(OnIdiomViewSelector onIdiom)
        {
            View view = null;
            // Phone and every idiom other than Tablet, such as Desktop, use the phone type, and an
            // unset type gives an empty ContentView. Each conversion creates a new instance, which
            // needs a public parameterless constructor.
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                default:
                    view = onIdiom._isPhoneSet
                               ? (View)Activator.CreateInstance(onIdiom.Phone)
                               : new ContentView();
                    break;

                case TargetIdiom.Tablet:
                    view = onIdiom._isTabletSet
                           ? (View)Activator.CreateInstance(onIdiom.Tablet)
                           : new ContentView();
                    break;
            }
            // BindingContext must hold a Binding object; any other value fails the cast.
            view.SetBinding(View.BindingContextProperty, (Binding)onIdiom.BindingContext);
            return view;
        }
    }
}
