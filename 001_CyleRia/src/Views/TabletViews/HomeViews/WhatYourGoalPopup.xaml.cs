/*
 * Shows a popup page whose XAML content binds to the home page view model supplied by the caller.
 */
using CyleRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace CyleRia.Views.TabletViews.HomeViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhatYourGoalPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public WhatYourGoalPopup(HomePageViewModel context)
        {
            // The context is assigned before InitializeComponent, so XAML bindings resolve against
            // it as they are created.
            BindingContext = context;
            InitializeComponent();
        }
    }
}
