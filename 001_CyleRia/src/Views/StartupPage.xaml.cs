/*
 * Startup page code-behind whose XAML is compiled at build time instead of parsed at runtime.
 */
using CyleRia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupPage : CustomContentPage
    {
        public StartupPage()
        {
            // Builds the elements declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
