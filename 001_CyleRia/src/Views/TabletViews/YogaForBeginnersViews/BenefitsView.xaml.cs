/*
 * Grid-based view whose layout is defined in its paired XAML markup.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.TabletViews.YogaForBeginnersViews
{
    public partial class BenefitsView : global::Xamarin.Forms.Grid
    {

		public BenefitsView ()
		{
			// Builds the XAML-declared children; named elements are unusable before this runs.
			this.InitializeComponent ();
		}
	}
}
