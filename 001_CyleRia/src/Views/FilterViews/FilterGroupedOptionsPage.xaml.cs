/*
 * Code-behind that builds a page from its build-time compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.FilterViews
{
    /// <summary>
    /// Interaction logic for FilterGroupedOptionsPage
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterGroupedOptionsPage
    {
        public FilterGroupedOptionsPage()
        {
            // Named XAML elements are unset until this call runs.
            InitializeComponent();
        }
    }
}
