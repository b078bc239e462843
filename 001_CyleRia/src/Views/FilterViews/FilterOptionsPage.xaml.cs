/*
 * Code-behind for a page whose controls come from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;

namespace CyleRia.Views.FilterViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterOptionsPage : CustomContentPage
    {
        public FilterOptionsPage()
        {
            // Builds the controls declared in the XAML markup and attaches them to this page.
            InitializeComponent();
        }
    }
}
