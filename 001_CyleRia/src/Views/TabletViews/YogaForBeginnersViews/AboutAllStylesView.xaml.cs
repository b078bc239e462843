/*
 * A Grid-based view whose contents are defined entirely in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.TabletViews.YogaForBeginnersViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutAllStylesView : Grid
	{
		public AboutAllStylesView()
		{
			// Loads the children declared in the XAML into this Grid.
			InitializeComponent();
		}
	}
}
