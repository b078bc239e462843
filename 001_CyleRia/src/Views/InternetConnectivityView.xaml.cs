/*
 * Code-behind for a label subclass defined in compiled XAML and loaded by its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class InternetConnectivityView : Label
	{
		public InternetConnectivityView ()
		{
			InitializeComponent ();
		}
	}
}
