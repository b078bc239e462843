/*
 * Popup page whose XAML-built view binds to an object supplied by its caller.
 */
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Effects;
using CyleRia.Resources;

namespace CyleRia.Views.ClassListingViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortTypePopupPage
    {
        public SortTypePopupPage(object bindingContext)
        {
            // Assigned before InitializeComponent so the XAML bindings see this context as they
            // are created.
            this.BindingContext = bindingContext;
            InitializeComponent();
        }
    }
}
