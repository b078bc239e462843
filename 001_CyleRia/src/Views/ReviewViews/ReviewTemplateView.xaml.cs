/*
 * Review template layout whose reply handler runs OpenReplayCommand on the review bound to this
 * view.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;

namespace CyleRia.Views.ReviewViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewTemplateView : StackLayout
    {
        public ICommand ReplyToReviewCommand { get; set; }

        public ICommand OpenReplayCommand { get; set; }

        public ReviewTemplateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless the sender is a Label and OpenReplayCommand is set; the current
        /// BindingContext is passed as the command parameter.
        /// </summary>
        private void ReplyButton(object sender, EventArgs e)
        {
            if (sender is Label && OpenReplayCommand != null)
                OpenReplayCommand.Execute(BindingContext);
        }
    }
}
