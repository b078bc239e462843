/*
 * Tablet header for a class-details page that swaps buttons for inline editors. Add-notes and
 * write-review first pass the view model's access check, then hide their trigger controls and
 * place a notes or review editor in fixed grid rows. Each editor's cancel or save removes it and
 * restores the controls, with saves going through the view model's save commands. The portrait and
 * landscape methods add and remove a recommended-classes view that is created once and shares the
 * header's binding context.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;

using Xamarin.Forms;

using Acr.UserDialogs;

using CyleRia.Extensions;

namespace CyleRia.Views.TabletViews.ClassDetailsViews
{
    public partial class ClassDetailsHeaderView : Grid
    {
        /// <summary>
        /// Built on the first portrait switch and reused after that; its binding context is copied
        /// only at creation.
        /// </summary>
        RecomendedClassesPortraitView _recomendedClassesView = null;

        Controls.TextEditorControl _notesEditor = null;

        WriteReviewView _reviewEditor = null;

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand WriteReviewCommand => new SingleExecutionCommand(async () => await ShowReviewEditor());

        public ClassDetailsHeaderView()
        {
            InitializeComponent();

            // The category tags come from CreateCategoryTemplate (ClassDetailsHeaderView.CategoryTemplate.xaml.cs).
            categoriesView.ItemTemplate = CreateCategoryTemplate();
        }

        async void ReadMoreClicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                new Views.ClassDetailsView.ClassDescriptionPopupPage((BindingContext as ViewModels.ClassDetailsPageViewModel).Class));
        }

        async void AddNotesClickedAsync(object sender, EventArgs e)
        {
            var vm = BindingContext as ViewModels.ClassDetailsPageViewModel;
            // With no view model or denied access, the layout is left unchanged.
            if (vm == null || !await vm.AccessIsAllowed())
            {
                return;
            }

            vm.NotesClicked();

            // Hidden only while the editor is shown; RemoveNotesEditorFromLayout makes them
            // visible again.
            this.notesLabel.IsVisible = false;
            this.addNotesButton.IsVisible = false;

            _notesEditor = new Controls.TextEditorControl()
            {
                CancelCommand = new SingleExecutionCommand(() => RemoveNotesEditorFromLayout()),
                SaveCommand = new SingleExecutionCommand<string>(notes =>
                {
                    vm.SaveNotesCommand?.Execute(notes);
                    RemoveNotesEditorFromLayout();
                }),

                EditorPlaceholder = "Type your notes..."
            };
            // One-way, so the editor opens with the current notes, and edits reach the view model
            // only through SaveCommand.
            _notesEditor.SetBinding(Controls.TextEditorControl.EditorTextProperty, "Class.Notes", BindingMode.OneWay, null, null);

            // Left, right, top and bottom with exclusive ends: column 0, row 11 only.
            this.Children.Add(_notesEditor, 0, 1, 11, 12);
        }

        void RemoveNotesEditorFromLayout()
        {
            this.notesLabel.IsVisible = true;
            this.addNotesButton.IsVisible = true;

            this.Children.Remove(_notesEditor);
            _notesEditor = null;
        }

        async Task ShowReviewEditor()
        {
            var vm = BindingContext as ViewModels.ClassDetailsPageViewModel;
            if (vm == null || !await vm.AccessIsAllowed(true))
            {
                return;
            }

            vm.TrackReviewStart();

            this.writeReviewButton.IsVisible = false;

            var saveCommand = new SingleExecutionCommand<string>(message =>
            {
                // A rating of 0 means the user has not rated yet, so an alert is shown and the
                // editor stays open for another try.
                if(_reviewEditor == null || _reviewEditor.Rating == 0)
                {
                    UserDialogs.Instance.Alert("You need to rate the class to save the review!");
                    return;
                }                
               
                vm?.SaveReviewCommand?.Execute(new Models.Views.ReviewModel() { Message = message, Rating = _reviewEditor.Rating});
                RemoveReviewEditorFromLayout();
            });

            _reviewEditor = new WriteReviewView(new SingleExecutionCommand(() => RemoveReviewEditorFromLayout()), saveCommand);            

            // Column 0, row 16.
            this.Children.Add(_reviewEditor, 0, 16);            
        }

        void RemoveReviewEditorFromLayout()
        {
            this.writeReviewButton.IsVisible = true;
            this.Children.Remove(_reviewEditor);
            _reviewEditor = null;
        }

        public void EnablePortretMode()
        {
            if (_recomendedClassesView == null)
            {
                _recomendedClassesView = new RecomendedClassesPortraitView()
                {
                    BindingContext = this.BindingContext,
                    Margin = new Thickness(0, 16, 0, 0)
                };
            }

            // Each portrait call adds the same cached instance at column 0, row 9.
            this.Children.Add(_recomendedClassesView, 0, 9);
        }

        public void EnableLandscapeMode()
        {
            // Nothing to remove if portrait mode was never enabled.
            if (_recomendedClassesView != null)
            {
                this.Children.Remove(_recomendedClassesView);
            }
        }
    }
}
