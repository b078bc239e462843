/*
 * Code-behind for a Xamarin.Forms page on CustomContentPage, with its XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;

namespace CyleRia.Views.DownloadsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadsPage : CustomContentPage
    {
        public DownloadsPage()
        {
            // Builds the XAML-declared controls; they are not created until this call runs.
            InitializeComponent();
        }
    }
}
