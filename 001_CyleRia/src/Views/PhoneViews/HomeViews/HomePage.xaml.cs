using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Helpers;
using CyleRia.Models;
using Xamarin.Forms;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    public partial class HomePage : CustomContentPage
    {
        /// <summary>
        /// HomePage.Layout builds the page in code and supplies InitializeComponent.
        /// </summary>
        public HomePage()
        {
            // Must run before any named XAML element is used, since those stay null until then.
            InitializeComponent();
        }
    }
}
