/*
 * Code-behind for a popup page whose layout is defined in compiled XAML and loaded by the
 * constructor.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;

namespace CyleRia.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class InitialPopupPage : PopupPage
	{
		public InitialPopupPage ()
		{
			InitializeComponent ();
		}
	}
}
