using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Models.BusinessModels;
using CyleRia.ViewModels;
using CyleRia.ViewModels.AllViewModels;

namespace CyleRia.Views.PhoneViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgramsPage : CustomContentPage
	{
		public ProgramsPage()
		{
			// Layout, bindings and tap commands are all defined in the XAML.
			InitializeComponent();
		}
	}
}
