/*
 * A Grid view whose read-more handler opens a description popup for the program held by its
 * binding context.
 */
using System;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Events;
using CyleRia.ViewModels;
using CyleRia.Views.ClassDetailsView;

namespace CyleRia.Views.PhoneViews.ProgramDetailsViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramDetailsTemplate : Grid
    {
        public ProgramDetailsTemplate()
        {
            InitializeComponent();
        }

        private async void ReadMoreClicked(object sender, EventArgs e)
        {
            // The binding context must be a ProgramDetailsPageViewModel, because its Program is
            // handed to the popup that goes onto the shared popup stack.
            await PopupNavigation.Instance.PushAsync(new ClassDescriptionPopupPage(((this.BindingContext as ProgramDetailsPageViewModel).Program)));
        }
    }
}
