/*
 * A Xamarin.Forms Grid whose content comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.TabletViews.ClassListingViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClassTemplate : global::Xamarin.Forms.Grid
	{
		public ClassTemplate()
		{
			// Builds the XAML-declared children; without this call the grid stays empty.
			InitializeComponent();
		}
	}
}
