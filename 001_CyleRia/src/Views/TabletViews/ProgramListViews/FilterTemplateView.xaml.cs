/*
 * Category filter grid whose click handler asks the owning programs page to scroll to the bound
 * category.
 */
using Xamarin.Forms;
using CyleRia.Models.Views;

namespace CyleRia.Views.TabletViews.ProgramListViews
{
    public partial class FilterTemplateView : Grid
    {
        public ProgramsPage ParentPageView { get; set; }

        public FilterTemplateView()
        {
            InitializeComponent();
        }

        private void CategoryClicked(object sender, System.EventArgs e)
        {
            // Nothing happens while ParentPageView is unset; a binding context that is not a
            // ProgramCategoryModel is passed as null.
            ParentPageView?.ScrollToCategory(BindingContext as ProgramCategoryModel);
        }
    }
}
