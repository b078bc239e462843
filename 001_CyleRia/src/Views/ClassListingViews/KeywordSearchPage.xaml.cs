/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML layout.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using CyleRia.Controls;

namespace CyleRia.Views.ClassListingViews
{
    public partial class KeywordSearchPage : CustomContentPage
	{
		public KeywordSearchPage ()
		{
			InitializeComponent ();
		}
	}
}
