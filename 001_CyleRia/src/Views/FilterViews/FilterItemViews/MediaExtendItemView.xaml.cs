/*
 * Grid view whose layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.FilterViews.FilterItemViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaExtendItemView : Grid
    {
        public MediaExtendItemView()
        {
            // Without this call, the children declared in the XAML are never created.
            InitializeComponent();
        }
    }
}
