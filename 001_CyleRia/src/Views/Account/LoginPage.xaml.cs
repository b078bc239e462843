/*
 * Code-behind for a login page: tapping login takes focus off both entry fields, and tapping info
 * shows an alert explaining the stay-logged-in option.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.Account
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : Controls.CustomContentPage
	{
		public LoginPage() => InitializeComponent();

		public void LoginTapped(object sender, System.EventArgs e)
		{
			// Taking focus off both entries hides the on-screen keyboard.
			passwordEntry.Unfocus();
			usernameEntry.Unfocus();
		}

		public void InfoTapped(object sender, System.EventArgs e) => UserDialogs.Instance.Alert("If you select the option \"stay logged in\" you username and password will be encrypted and stored so you can automatically log in.");
		protected override void OnAppearing() => base.OnAppearing();
	}
}
