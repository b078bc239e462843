/*
 * Code-behind for a Grid whose contents are declared in XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyleRia.Controls;

namespace CyleRia.Views.PhoneViews.YogaForBeginnersViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BenefitsView : Grid
    {
        public BenefitsView()
        {
            // Builds the children declared in the XAML; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
