
/*
 * Grid view whose contents are defined in its paired XAML markup.
 */
using Xamarin.Forms;

namespace CyleRia.Views.FilterViews.FilterItemViews
{
	public partial class DefaultItemView : Grid
	{
		public DefaultItemView()
		{
			// Builds the XAML-declared children; without this call the grid stays empty.
			this.InitializeComponent();
		}
	}
}
