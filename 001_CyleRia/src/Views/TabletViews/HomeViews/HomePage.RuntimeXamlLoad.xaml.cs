/*
 * Builds the home page at runtime by parsing its XAML, then looks up named elements and stores
 * them in fields so code can reach the column widths and round buttons.
 */
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.TabletViews.HomeViews
{
    public partial class HomePage : global::CyleRia.Controls.CustomContentPage
    {

        private void __InitComponentRuntime()
        {
            // Must run before the lookups below, since they search the name scope this load
            // creates.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::CyleRia.Views.TabletViews.HomeViews.HomePage));
            root = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CyleRia.Controls.CustomContentPage>(this, "root");
            beginnerButtonWidth = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ColumnDefinition>(this, "beginnerButtonWidth");
            goalButtonWidth = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ColumnDefinition>(this, "goalButtonWidth");
            joinButtonWidth = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ColumnDefinition>(this, "joinButtonWidth");
            // The lookup string must match the x:Name in the XAML exactly, misspelling included,
            // or the field is left null.
            begginerButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CyleRia.Controls.RoundButton>(this, "begginerButton");
            goalButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CyleRia.Controls.RoundButton>(this, "goalButton");
            joinButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CyleRia.Controls.RoundButton>(this, "joinButton");
        }
    }
}
