/*
 * A Xamarin.Forms grid used as a media filter item.
 */
using Xamarin.Forms;

namespace CyleRia.Views.FilterViews.FilterItemViews
{
	public partial class MediaDefaultItemView : Grid
	{
		public MediaDefaultItemView()
		{
			// Builds the grid's children from its XAML markup.
			InitializeComponent();
		}
	}
}
