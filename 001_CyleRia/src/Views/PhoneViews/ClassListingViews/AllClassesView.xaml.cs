using System;
using CyleRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Threading.Tasks;
using CyleRia.Models.Views;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CyleRia.Views.PhoneViews.ClassListingViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AllClassesView : Grid
	{
        /// <summary>
        /// Stays null until the grid's binding context is set; the handlers below return early
        /// while it is null.
        /// </summary>
        AllClassesPageViewModel _viewModel;

        public AllClassesView()
        {
            InitializeComponent();         
        }

        /// <summary>
        /// Infinite scroll: when the appearing row has the same Id as the last loaded class, the
        /// view model is asked to load the next batch.
        /// </summary>
        void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (_viewModel == null)
                return;

            var classModel = e.Item as ClassModel;

            if (classModel != null)
            {
                var lastItem = _viewModel.YogaClasses.LastOrDefault();

                if (lastItem?.Id == classModel.Id)
                    _viewModel.LoadMoreClassesCommand.Execute(null);
            }
        }

        void GridBindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext != null)
            {
                _viewModel = BindingContext as AllClassesPageViewModel;
                // Removing the handler before adding it keeps exactly one subscription when the
                // same view model is bound again.
                _viewModel.OnUpdateListView -= OnUpdateListView;
                _viewModel.OnUpdateListView += OnUpdateListView;
            }
        }

        public void ViewCellBindingContextChanged(object sender, EventArgs e)
        {
            // A cell only gets its Delete action once the view model is known and the grid's own
            // context is not exactly that view model type.
            if (_viewModel == null || BindingContext.GetType() == typeof(AllClassesPageViewModel))
                return;

            var viewCell = (ViewCell)sender;

            // Clearing first stops repeated binding changes from stacking duplicate Delete items
            // on the same cell.
            viewCell.ContextActions.Clear();

            var deleteContextAction = new MenuItem
            {
                Text = "Delete",
                IsDestructive = true,
            };
            deleteContextAction.SetBinding(MenuItem.CommandProperty,
                                           new Binding("RemoveItemFromFavoriteCommand", source: _viewModel));
            // The cell's bound item is what the view model's remove command receives.
            deleteContextAction.CommandParameter = viewCell.BindingContext;

            viewCell.ContextActions.Add(deleteContextAction);
        }

        async void OnUpdateListView(object sender, EventArgs e)
        {
            if (_viewModel?.YogaClasses.Count > 0)
            {
                // Waits 100 ms, then scrolls with animation to centre the first class.
                await Task.Delay(100);
                classesListView.ScrollTo(_viewModel.YogaClasses[0], ScrollToPosition.Center, true);
            }
        }
    }
}
