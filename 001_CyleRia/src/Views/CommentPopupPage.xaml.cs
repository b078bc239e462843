/*
 * Shows a popup where the user types a reply to a review and either posts it or cancels. Post is
 * enabled only for non-blank text at least as long as the app-wide "MinCharacters" resource.
 * Posting hands the review and the text to the supplied command, then closes the popup.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Models.Views;

namespace CyleRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPopupPage : PopupPage
    {
        private ReviewModel _reviewModel;

        public ICommand ReplyToReviewCommand { get; set; }

        public CommentPopupPage()
        {
            InitializeComponent();
        }

        public CommentPopupPage(ICommand replyToReviewCommand, ReviewModel review)
        {
            InitializeComponent();
            ReplyToReviewCommand = replyToReviewCommand;
            _reviewModel = review;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Gives the editor input focus as soon as the popup shows.
            editor.Focus();
        }

        private void EditorTextChanged(object sender, TextChangedEventArgs e)
        {
            // Length counts whitespace: with MinCharacters of 5, "ab   " enables Post but "     "
            // does not.
            postButton.IsEnabled = !string.IsNullOrWhiteSpace(e.NewTextValue) &&
                                           (e.NewTextValue.Length >= (int)Application.Current.Resources["MinCharacters"]);
        }

        private void CancelButtonClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PopAsync();
            });
        }

        private void PostButtonClicked(object sender, EventArgs e)
        {
            if (postButton.IsEnabled)
            {
                // The command receives a Tuple whose Item1 is the review and Item2 is the reply
                // text.
                ReplyToReviewCommand.Execute(new Tuple<ReviewModel, string>(_reviewModel, editor.Text));
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync();
                });
            }
        }
    }
}
