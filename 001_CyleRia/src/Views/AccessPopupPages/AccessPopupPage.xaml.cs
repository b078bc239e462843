/*
 * A popup page from Rg.Plugins.Popup whose layout is compiled from its XAML file.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CyleRia.Views.AccessPopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessPopupPage : PopupPage
    {
        public AccessPopupPage()
        {
            // Builds the XAML-declared controls; without this call the popup shows no content.
            InitializeComponent();
        }
    }
}
