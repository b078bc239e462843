/*
 * Code-behind for a Grid whose layout comes from its XAML, compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.PhoneViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadsView : Grid
    {
        public DownloadsView()
        {
            // Builds the child elements declared in the XAML; without this call the grid stays
            // empty.
            InitializeComponent();
        }
    }
}
