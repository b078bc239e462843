/*
 * Code-behind for a grid of classes that passes an edit-mode request to whichever of two page view
 * models is its binding context, and scrolls back to the top after the inner items grid reports an
 * update.
 */
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Extensions;
using CyleRia.ViewModels;

namespace CyleRia.Views.TabletViews.ClassListingViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AllClassesView : Grid
	{
		DateTime _lastScrollDateTime;

		public System.Windows.Input.ICommand EnableEditModeCommand
		{
			get
			{
				// Each read of the property builds a new command instance.
				return new SingleExecutionCommand(() =>
				{
					// Edit mode is requested only when the recorded scroll time is more than 300
					// milliseconds old.
					if (_lastScrollDateTime.AddMilliseconds(300) < DateTime.Now)
					{
						if (this.BindingContext is FavoritesPageViewModel favoritesViewModel)
							favoritesViewModel.EnableEditModeCommand?.Execute(null);
						else if (this.BindingContext is DownloadsPageViewModel downloadsViewModel)
							downloadsViewModel.EnableEditModeCommand?.Execute(null);
					}
				});
			}
		}

		public AllClassesView()
		{
			InitializeComponent();

			itemsGrid.ItemUpdated += ItemsGrid_ItemUpdated;
		}

		private async void ItemsGrid_ItemUpdated(object sender, EventArgs e)
		{
			// Waits 100 milliseconds, then animates the scroll view back to its origin.
			await Task.Delay(100);
			await scrollView.ScrollToAsync(0, 0, true);
		}
	}
}
