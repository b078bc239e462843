/*
 * Loads the XAML-defined master-detail menu page, then sets how its master pane shows.
 */
using CyleRia.Convertors;

using Xamarin.Forms;

namespace CyleRia.Views
{
    public partial class MenuPage : MasterDetailPage
    {
        public MenuPage()
        {
            InitializeComponent();

            // Set after InitializeComponent, so this replaces any value given in the XAML.
            MasterBehavior = MasterBehavior.SplitOnPortrait;
        }
    }
}
