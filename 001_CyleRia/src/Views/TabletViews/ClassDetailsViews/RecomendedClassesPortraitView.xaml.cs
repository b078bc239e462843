/*
 * Code-behind for a StackLayout whose children are built from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CyleRia.Views.TabletViews.ClassDetailsViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecomendedClassesPortraitView : StackLayout
	{
		public RecomendedClassesPortraitView()
		{
			// Builds the XAML-defined children; skipping it leaves the layout empty.
			InitializeComponent();
		}
	}
}
