/*
 * Code-behind for a Grid view whose content comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.PhoneViews.YogaForBeginnersViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutAllStylesView : Grid
    {
        public AboutAllStylesView()
        {
            // Builds the children declared in the XAML; without it the grid stays empty.
            InitializeComponent();
        }
    }
}
