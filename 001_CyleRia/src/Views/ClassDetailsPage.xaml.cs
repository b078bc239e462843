/*
 * Builds a Xamarin.Forms page on CustomContentPage whose constructor only loads its XAML markup.
 */
using Xamarin.Forms;
using CyleRia.Controls;

namespace CyleRia.Views
{
    public partial class ClassDetailsPage : CustomContentPage
    {
        public ClassDetailsPage()
        {
            InitializeComponent();
        }
    }
}
