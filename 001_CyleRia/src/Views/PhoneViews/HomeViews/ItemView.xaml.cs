/*
 * Forwards taps on a grid item to the home page's view model, running its select command with this
 * item's binding context as the selected item.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.ViewModels;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemView : Grid
    {
        public HomePage ParentPage { get; set; }

        public ItemView()
        {
            InitializeComponent();
        }

        void TappedItem(object sender, EventArgs e)
        {
            // When ParentPage is unset or its binding context isn't a HomePageViewModel, the tap
            // is ignored.
            if (ParentPage != null && ParentPage.BindingContext is HomePageViewModel vm)
            {
                vm.SelectItemCommand.Execute(BindingContext);
            }
        }
        
    }
}
