/*
 * A StackLayout whose contents come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.TabletViews.ClassDetailsViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecomendedClassesLandscapeView : StackLayout
    {
        public RecomendedClassesLandscapeView()
        {
            // Builds the children declared in XAML; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
