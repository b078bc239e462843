/*
 * A Grid whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.FilterViews.FilterItemViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LengthDefaultView : Grid
    {
        public LengthDefaultView()
        {
            // Builds the children declared in the paired XAML into this Grid.
            InitializeComponent();
        }
    }
}
