using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using CyleRia.Extensions;
using CyleRia.Models.Views;
using CyleRia.ViewModels;
using CyleRia.Views.TabletViews.ClassDetailsViews;

namespace CyleRia.Controls.Tablet
{
    /// <summary>
    /// Review entry row of the tablet program details list: the class details' WriteReviewView
    /// (stars and editor) made usable from XAML. Save posts the review through the binding
    /// context's SaveReviewCommand and then runs CancelCommand, which closes the row, as Cancel
    /// does.
    /// </summary>
    public class WriteReviewControl : WriteReviewView
    {
        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(WriteReviewControl));

        /// <summary>
        /// Bindable stand-in for the view's plain CancelCommand.
        /// </summary>
        public new ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        public WriteReviewControl() : base(null, null)
        {
            // The view hands its constructor commands to the editor once, while loading; this
            // control's commands replace them and read CancelCommand at tap time.
            TextEditor.CancelCommand = new SingleExecutionCommand(() => CancelCommand?.Execute(null));
            TextEditor.SaveCommand = new SingleExecutionCommand<string>(Save);
        }

        private void Save(string message)
        {
            // A rating of zero means no star was picked yet.
            if (Rating == 0)
            {
                UserDialogs.Instance.Alert("You need to rate the program to save the review!");
                return;
            }

            (BindingContext as BaseContentViewModel)?.SaveReviewCommand?.Execute(new ReviewModel { Message = message, Rating = Rating });
            CancelCommand?.Execute(null);
        }
    }
}
