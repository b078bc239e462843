/*
 * Reads a minimum and a maximum length from two entries and writes them to the Filter of the
 * parent FilterControl when an entry loses focus. Unparseable input is stored as -1, and so is a
 * maximum that is not positive. The clear handlers empty an entry and reset its bound to -1.
 * Nothing is stored unless Parent is a FilterControl.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyleRia.Models.Views;

namespace CyleRia.Views.FilterViews.FilterItemViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LengthExtendItemView : Grid
	{
		/// <summary>
		/// Set by the BindingContextChanged handlers and null until then, which ClearEntry
		/// tolerates.
		/// </summary>
		Entry _minLengtrhEntry;
		Entry _maxLengtrhEntry;

		public LengthExtendItemView ()
		{
			InitializeComponent ();
		}


		private void MaxLengthEntryBindingContextChanged (object sender, EventArgs e)
		{
			_maxLengtrhEntry = sender as Entry;
		}

		private void MinLengthEntryBindingContextChanged (object sender, EventArgs e)
		{
			_minLengtrhEntry = sender as Entry;
		}

		private void MinLengthEntryUnfocused (object sender, FocusEventArgs e)
		{
			var filter = (Parent as Controls.FilterControl)?.Filter;
			var entry = sender as Entry;

			if (filter != null)
            {
				// Any integer is kept, zero or negative included; "abc" or empty text stores -1.
				if (int.TryParse (entry.Text, out int result))
					filter.MinLength = result;
				else
					filter.MinLength = -1;
            }
		}

		private void MaxLengthEntryUnfocused (object sender, FocusEventArgs e)
		{
			var filter = (Parent as Controls.FilterControl)?.Filter;
			var entry = sender as Entry;

			if (filter != null)
			{
				if (int.TryParse (entry.Text, out int result))
				{
					// Unlike the minimum, "0" or "-3" here stores -1.
					if (result > 0)
						filter.MaxLength = result;
					else
						filter.MaxLength = -1;
                }
				else
					filter.MaxLength = -1;
			}
		}

		private void ClearMin (object sender, EventArgs e)
		{
			ClearEntry (_minLengtrhEntry);

			var filter = (Parent as Controls.FilterControl)?.Filter;
			if (filter != null)
				filter.MinLength = -1;
		}

		private void ClearMax (object sender, EventArgs e)
		{
			ClearEntry (_maxLengtrhEntry);

			var filter = (Parent as Controls.FilterControl)?.Filter;
			if (filter != null)
            {
				// MinLength is saved and assigned back after the reset, so it ends at its earlier
				// value.
				var min = filter.MinLength;
				filter.MaxLength = -1;
				filter.MinLength = min;
            }
		}

		private void ClearEntry (Entry entry)
		{
			if (entry != null)
            {
				entry.Unfocus ();
				entry.Text = string.Empty;
            }
		}

		public void ClearFocus ()
		{
			if (minEntry.IsFocused)
				minEntry.Unfocus ();
			if (maxEntry.IsFocused)
				maxEntry.Unfocus ();
		}
	}
}
