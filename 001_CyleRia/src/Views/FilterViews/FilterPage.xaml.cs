/*
 * Code-behind for a page whose layout comes from compiled XAML, derived from CustomContentPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;

namespace CyleRia.Views.FilterViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterPage : CustomContentPage
    {
        public FilterPage()
        {
            // Builds the elements declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
