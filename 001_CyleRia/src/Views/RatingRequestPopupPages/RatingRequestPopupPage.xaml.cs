/*
 * Code-behind for a popup page from Rg.Plugins.Popup that only loads its XAML layout.
 */
namespace CyleRia.Views.RatingRequestPopupPages {
    
    
    /// <summary>
    ///     RatingRequestPopupPage
    /// </summary>
    public partial class RatingRequestPopupPage : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        public RatingRequestPopupPage() {
            // Builds the XAML-declared elements, so they exist only after this call.
            this.InitializeComponent();
        }
    }
}
