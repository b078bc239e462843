/*
 * A list view that passes each selected item to a bindable command and then clears the selection.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CyleRia.Views.HomeViews
{
	public partial class GoalListView : ListView
	{
		public static readonly BindableProperty SelectGoalProperty = BindableProperty.Create("SelectGoal", typeof(ICommand), typeof(GoalListView), null, BindingMode.OneWay, null, null, null, null, null);

		public ICommand SelectGoal
		{
			get { return (ICommand)GetValue(SelectGoalProperty); }
			set { SetValue(SelectGoalProperty, value); }
		}

		public GoalListView()
		{
			InitializeComponent();
		}

		private void ItemSelectedEvent(object sender, SelectedItemChangedEventArgs e)
		{
			// Only a non-null selected item reaches Execute; clearing the selection afterwards
			// lets the same goal be selected again.
			if (SelectGoal.CanExecute(e.SelectedItem) && e.SelectedItem != null)
			{
				SelectGoal.Execute(e.SelectedItem);
			}
			((ListView)sender).SelectedItem = null;
		}
	}
}
