/*
 * Shows a popup whose editor is prefilled with a class's notes and focused when it appears, while
 * the cancel button closes it through the popup navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using CyleRia.Models.Views;
using Rg.Plugins.Popup.Services;

namespace CyleRia.Views.ClassDetailsView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClassNotesPopupPage : PopupPage
    {
        public ClassNotesPopupPage(object bindingContext, ClassModel classModel)
        {
            BindingContext = bindingContext;
            InitializeComponent();
            // Must follow InitializeComponent, which creates editor; a null classModel leaves the
            // text null.
            editor.Text = classModel?.Notes;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            editor.Focus();
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            // Runs the pop on the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PopAsync();
            });
        }
    }
}
