/*
 * Popup page that edits a profile through a caller-supplied binding context, marks the email frame
 * green or red as typed text passes or fails an email check, and closes on cancel.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Extensions;
using CyleRia.Helpers;

namespace CyleRia.Views.TabletViews.AccountViews
{
    public partial class EditProfilePopupPage : PopupPage
    {
        public EditProfilePopupPage(object bindingContext)
        {
            // Set before InitializeComponent so XAML bindings see the context as the page builds.
            BindingContext = bindingContext;
            InitializeComponent();
        }

        void EmailTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Null text is skipped, leaving the border color unchanged.
            if (e.NewTextValue != null)
            {
                emailFrame.BorderColor = e.NewTextValue.IsValidEmail() ? Color.Green : Color.Red;
            }
        }

        async void CancelButtonClicked(object sender, EventArgs e)
        {
            // Pops the topmost popup off the popup navigation stack.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
