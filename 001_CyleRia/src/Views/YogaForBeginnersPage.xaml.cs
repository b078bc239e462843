/*
 * Builds the page from its XAML and sets an iOS-only back button title.
 */
using Xamarin.Forms;
using CyleRia.Controls;

namespace CyleRia.Views
{
    public partial class YogaForBeginnersPage : CustomContentPage
    {
        public YogaForBeginnersPage()
        {
            InitializeComponent();

            // On iOS, pages pushed above this one label their back button "Back".
            if (Device.RuntimePlatform == Device.iOS)
                NavigationPage.SetBackButtonTitle(this, "Back");
        }
    }
}
