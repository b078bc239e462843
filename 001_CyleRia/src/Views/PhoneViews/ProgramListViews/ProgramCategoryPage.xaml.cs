/*
 * Code-behind for a XAML page built on CustomContentPage; it adds no behavior beyond loading its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;

namespace CyleRia.Views.PhoneViews.ProgramListViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramCategoryPage : CustomContentPage
    {
        public ProgramCategoryPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
