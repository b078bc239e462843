/*
 * Code-behind for a RepeaterView subclass; its constructor only loads the layout declared in its
 * XAML.
 */
using CyleRia.Controls;
using Xamarin.Forms;
using FFImageLoading.Forms;
using CyleRia.Models;

namespace CyleRia.Views.FilterViews.FilterItemViews
{
public partial class IntensityExtendItemView : RepeaterView
{
	public IntensityExtendItemView ()
	{
		InitializeComponent ();
    }
}
}
