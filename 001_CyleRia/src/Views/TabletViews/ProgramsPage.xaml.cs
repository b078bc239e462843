/*
 * Scrolls a tablet page to the grid section that shows a given program category. The section is
 * found by its label text, then the scroll view animates it to the top.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Models.Views;

namespace CyleRia.Views.TabletViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramsPage
    {
        public ScrollView ScrollView;

        public ProgramsPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the XAML scrollView; otherwise the
            // public field would be null.
            ScrollView = scrollView;
        }

        public void ScrollToCategory(ProgramCategoryModel category)
        {
            // Only direct StackLayout children and their direct Labels are checked, and names must
            // match exactly.
            var targetView = programsGrid.Children.FirstOrDefault(c => (c is StackLayout) &&
                                                                       ((StackLayout) c).Children
                                                                                        .Any(child => (child is Label) &&
                                                                                            ((Label) child).Text ==
                                                                                             category.CategoryName));

			if (targetView != null)
			{
				// Not awaited, so the method returns while the animation runs.
				scrollView.ScrollToAsync(targetView, ScrollToPosition.Start, true);
			}
        }
    }
}
