/*
 * Grid-based view that loads its XAML-defined layout when constructed, with missing-doc-comment
 * warnings suppressed.
 */
#pragma warning disable 1591

namespace CyleRia.Views.TabletViews.AccountViews {
    
    
    public partial class AccountView : global::Xamarin.Forms.Grid {
        public AccountView() {
            InitializeComponent();
        }
    }
}
#pragma warning restore 1591
