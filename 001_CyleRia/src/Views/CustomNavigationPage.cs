/*
 * A navigation page that sets its page background and bar text to white when constructed.
 */
using Xamarin.Forms;

namespace CyleRia.Views
{
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage()
        {
            BackgroundColor = Color.White;
            BarTextColor = Color.White;
        }
    }
}
