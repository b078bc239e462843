namespace CyleRia.Views.ClassDetailsView {
    using Xamarin.Forms.Xaml;
    
    
    public partial class ClassDescriptionPopupPage : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        public ClassDescriptionPopupPage() {
            this.InitializeComponent();
        }
        
        public ClassDescriptionPopupPage(object bindingContext) {
            this.InitializeComponent();
            this.BindingContext = bindingContext;
        }
    }
}
