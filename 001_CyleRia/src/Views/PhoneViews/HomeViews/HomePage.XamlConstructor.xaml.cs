/*
 * Gives the partial HomePage class its parameterless constructor, which loads the page layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Helpers;
using CyleRia.Prism;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    public partial class HomePage
    {
        public HomePage()
        {
            // Builds the page from its XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
