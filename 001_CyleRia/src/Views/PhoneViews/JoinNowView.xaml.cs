/*
 * A scrollable view whose layout is built from its XAML by InitializeComponent.
 */
using Xamarin.Forms;

namespace CyleRia.Views.PhoneViews
{
    public partial class JoinNowView : ScrollView
    {
        public JoinNowView()
        {
            InitializeComponent();
        }
    }
}
