using Xamarin.Forms.Xaml;
using CyleRia.Controls;

namespace CyleRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : CustomContentPage
    {
        public AboutPage()
        {
            // The view model's commands open the site, the policy, the store review and the share
            // sheet; the page only lays them out.
            InitializeComponent();
        }
    }
}
