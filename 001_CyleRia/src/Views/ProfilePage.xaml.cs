/*
 * Code-behind for a compiled XAML page whose handler recolors the email frame's border as the
 * email text changes: green when valid, red otherwise.
 */
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Extensions;

namespace CyleRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : CustomContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
        }

        void EmailTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Null new text leaves the border color as it was.
            if (e.NewTextValue != null)
            {
                emailFrame.BorderColor = e.NewTextValue.IsValidEmail() ? Xamarin.Forms.Color.Green : Xamarin.Forms.Color.Red;
            }
        }
    }
}
