using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.TabletViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JoinNowView : ScrollView
    {
        public JoinNowView()
        {
            // The two offers sit side by side; the BindingContext comes from JoinPage's selector.
            InitializeComponent();
        }
    }
}
