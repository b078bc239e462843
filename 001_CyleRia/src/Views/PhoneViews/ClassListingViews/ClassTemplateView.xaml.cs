using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.PhoneViews.ClassListingViews
{
    public partial class ClassTemplateView : Grid
    {
        public ClassTemplateView()
        {
            // Builds the grid's children from the paired XAML markup; without this call the grid
            // stays empty.
            InitializeComponent();
        }
    }
}
