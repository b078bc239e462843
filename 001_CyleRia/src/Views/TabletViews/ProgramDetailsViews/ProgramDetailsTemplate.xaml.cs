/*
 * Grid template whose read-more handler opens a popup for the program held by the page view model
 * in its binding context.
 */
using Rg.Plugins.Popup.Services;
using CyleRia.Controls;
using CyleRia.ViewModels;
using CyleRia.Views.ClassDetailsView;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.TabletViews.ProgramDetailsViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramDetailsTemplate : Grid
    {
        public ProgramDetailsTemplate() { InitializeComponent(); }

        private async void ReadMoreClicked(object sender, EventArgs e)
        {
            // Requires a ProgramDetailsPageViewModel as BindingContext; any other context makes
            // the cast null, so reading Program throws. The true argument animates the push.
            await PopupNavigation.Instance.PushAsync(new ClassDescriptionPopupPage((this.BindingContext as ProgramDetailsPageViewModel).Program), true);
        }
    }
}
