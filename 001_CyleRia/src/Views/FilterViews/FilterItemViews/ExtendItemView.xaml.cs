/*
 * Code-behind for a compiled XAML view that extends the project's RepeaterView control.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.FilterViews.FilterItemViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtendItemView : Controls.RepeaterView
    {
        public ExtendItemView()
        {
            // Builds the elements declared in the XAML markup; without it the view stays empty.
            InitializeComponent();
        }
    }
}
