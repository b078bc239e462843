/*
 * A popup page whose only code builds its declared layout when constructed.
 */
namespace CyleRia.Views.Account
{
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;

    public partial class ChangePasswordPopupPage : PopupPage
    {
        public ChangePasswordPopupPage()
        {
            // Named controls stay null until this call runs.
            InitializeComponent();
        }
    }
}
