/*
 * Code-behind for a page whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;

namespace CyleRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : CustomContentPage
    {
        public AccountPage()
        {
            // Builds the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
