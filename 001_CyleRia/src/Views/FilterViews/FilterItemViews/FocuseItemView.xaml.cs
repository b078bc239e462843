/*
 * Code-behind for a Grid whose contents are defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.FilterViews.FilterItemViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FocuseItemView : Grid
    {
        public FocuseItemView()
        {
            // Builds the children declared in XAML; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
