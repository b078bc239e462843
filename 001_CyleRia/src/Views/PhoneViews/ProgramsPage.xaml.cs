/*
 * Phone page whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.ViewModels;

namespace CyleRia.Views.PhoneViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgramsPage : CustomContentPage
	{
		public ProgramsPage()
		{
			// Named XAML elements stay null until this runs.
			InitializeComponent();
		}
	}
}
