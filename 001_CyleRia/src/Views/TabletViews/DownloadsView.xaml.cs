/*
 * Tablet downloads layout that scrolls back to the top, animated, shortly after its items grid
 * reports an updated item.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.ViewModels;

namespace CyleRia.Views.TabletViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadsView : Grid
    {
        private DownloadsPageViewModel _viewModel;

        public DownloadsView()
        {
            InitializeComponent();

            // Subscribes after InitializeComponent, because itemsGrid only exists once the XAML is
            // loaded.
            itemsGrid.ItemUpdated += ItemsGrid_ItemUpdated;
        }

        async void ItemsGrid_ItemUpdated(object sender, EventArgs e)
        {
            // The handler is async void, so whoever raises ItemUpdated does not wait for this 100
            // ms delay or the scroll.
            await Task.Delay(100);
            await scrollView.ScrollToAsync(0d, 0d, true);
        }
    }
}
