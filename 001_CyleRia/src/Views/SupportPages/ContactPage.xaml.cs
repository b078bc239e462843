/*
 * Gives live feedback on the contact form by recolouring the email and name frames green or red
 * each time that entry's text changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Extensions;

namespace CyleRia.Views.SupportPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage
    {
        public ContactPage()
        {
            InitializeComponent();
        }

        private void EmailTextChanged(object sender, TextChangedEventArgs e)
        {
            // A null new value leaves the border colour as it was, while empty text still goes
            // through the check.
            if (e.NewTextValue != null)
            {
                emailFrame.BorderColor = e.NewTextValue.IsValidEmail() ? Color.Green : Color.Red;
            }
        }

        private void NameTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                // Each keystroke checks the whole current text again, so the border can switch
                // between red and green while typing.
                nameFrame.BorderColor = e.NewTextValue.IsValidName() ? Color.Green : Color.Red;
            }
        }
    }
}
