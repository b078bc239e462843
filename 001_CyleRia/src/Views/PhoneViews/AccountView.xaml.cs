/*
 * Code-behind for a StackLayout whose layout is declared in XAML and compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.PhoneViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountView : StackLayout
    {
        public AccountView()
        {
            // Builds the child views declared in the paired XAML.
            InitializeComponent();
        }
    }
}
