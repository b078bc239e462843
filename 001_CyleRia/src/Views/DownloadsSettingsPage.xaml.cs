/*
 * Code-behind for a Xamarin.Forms page that only loads its XAML layout.
 */
using Xamarin.Forms;

namespace CyleRia.Views
{
    public partial class DownloadsSettingsPage
    {
        public DownloadsSettingsPage()
        {
            // Builds the controls declared in XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}
