/*
 * Code-behind for the favorites page; when the sort icon is tapped, it opens a sort-type popup and
 * gives it the page's binding context.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Views.ClassListingViews;

namespace CyleRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesPage : CustomContentPage
    {
        public FavoritesPage()
        {
            InitializeComponent();
        }

        public async void SortIconTapped(object sender, EventArgs e)
        {
            // The popup gets whatever BindingContext the page holds when the icon is tapped.
            await PopupNavigation.Instance.PushAsync(new SortTypePopupPage(BindingContext));
        }
    }
}
