/*
 * Header of the class details page: it builds category tags from a template, and its taps open
 * popups for the class description and, once the view model grants access, for notes.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using CyleRia.ViewModels;
using CyleRia.Views.ClassDetailsView;

namespace CyleRia.Views.PhoneViews.ClassDetailsViews
{
    public partial class ClassDetailsHeaderView : StackLayout
    {
        public ClassDetailsHeaderView()
        {
            InitializeComponent();

            // The category tags are built by LoadDataTemplate (ClassDetailsHeaderView.CategoryTemplate.xaml.cs).
            categoriesView.ItemTemplate = new DataTemplate(LoadDataTemplate);
        }

        private async void ReadMoreClicked(object sender, EventArgs e)
        {
            // If the binding context is not a ClassDetailsPageViewModel, the popup is still
            // pushed, with a null class.
            await PopupNavigation.Instance.PushAsync(new ClassDescriptionPopupPage((BindingContext as ClassDetailsPageViewModel)?.Class));
        }

        private async void AddNotesClicked(object sender, EventArgs e)
        {
            // Returns early on any other binding context or when AccessIsAllowed(false) yields
            // false, so NotesClicked and the notes popup run only after access is granted.
            if (!(BindingContext is ClassDetailsPageViewModel viewModel) || !await viewModel.AccessIsAllowed(false))
            {
                return;
            }

            (BindingContext as ClassDetailsPageViewModel).NotesClicked();
            await PopupNavigation.Instance.PushAsync(new ClassNotesPopupPage(BindingContext, (BindingContext as ClassDetailsPageViewModel)?.Class));
        }
	}
}
