/*
 * Popup page (Rg.Plugins.Popup) whose content is defined entirely in its compiled XAML.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.ProgramDetailsViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscribeForChallengePopup : PopupPage
    {
        public SubscribeForChallengePopup()
        {
            // Builds the XAML layout, so named elements are null until this runs.
            InitializeComponent();
        }
    }
}
