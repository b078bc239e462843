/*
 * Code-behind for a page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;
using CyleRia.Controls;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoalPage : CustomContentPage
    {
        public GoalPage()
        {
            // Builds the elements declared in the page's XAML.
            InitializeComponent();
        }
    }
}
