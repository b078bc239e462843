/*
 * Shows a tablet review-entry panel that records a one-to-five star rating and passes the host's
 * save and cancel commands to its XAML. Tapping a star sets Rating and dims the stars above it,
 * while the header label text follows whichever page view model becomes the binding context.
 */
using System;
using System.Windows.Input;
using CyleRia.Extensions;
using Xamarin.Forms;

namespace CyleRia.Views.TabletViews.ClassDetailsViews
{
    public partial class WriteReviewView : Grid
    {
        public ICommand SaveCommand { get; set; } 
        public ICommand CancelCommand { get; set; }

        public ICommand StarTappedCommand
        {
            get
            {
                // A new command instance is built on every read of this property. The parameter
                // must be a boxed int, or the cast throws InvalidCastException.
                return new SingleExecutionCommand<object>(
                (param) =>
                {
                    var value = (int)param;

                    Rating = value;

                    // Values outside 1 to 5 still set Rating but leave the stars as they were. For
                    // example, 3 gives stars one to three full opacity and dims four and five to
                    // 0.4.
                    switch (value)
                    {

                        case 1:
                            UpdateStarOpacity(1, 0.4, 0.4, 0.4, 0.4);
                            break;
                        case 2:
                            UpdateStarOpacity(1, 1, 0.4, 0.4, 0.4);
                            break;
                        case 3:
                            UpdateStarOpacity(1, 1, 1, 0.4, 0.4);
                            break;
                        case 4:
                            UpdateStarOpacity(1, 1, 1, 1, 0.4);
                            break;
                        case 5:
                            UpdateStarOpacity(1, 1, 1, 1, 1);
                            break;
                    }

                });
            }
        }

        /// <summary>
        /// Rating stays 0 until a star is tapped.
        /// </summary>
        public int Rating { get; private set; }

        public Controls.TextEditorControl TextEditor => textEditControl;

        public WriteReviewView(ICommand cancelCommand, SingleExecutionCommand<string> saveCommand)
        {
            SaveCommand = saveCommand;
            // Both commands are set before InitializeComponent because these properties raise no
            // change notification.
            CancelCommand = cancelCommand;
            InitializeComponent();
        }

        private void UpdateStarOpacity(double opacity1 = 0.4, double opacity2 = 0.4, double opacity3 = 0.4, double opacity4 = 0.4, double opacity5 = 0.4)
        {
            star1.Opacity = opacity1;
            star2.Opacity = opacity2;
            star3.Opacity = opacity3;
            star4.Opacity = opacity4;
            star5.Opacity = opacity5;
        }

        public void OnBindingContextChanged(object sender, EventArgs e)
        {
            // A null context, or any other view model type, leaves the label text unchanged.
            if (BindingContext != null)
            {
                if (BindingContext is ViewModels.ProgramDetailsPageViewModel)
                {
                    rateLabel.Text = "RATE THIS PROGRAM";
                }
                else if (BindingContext is ViewModels.ClassDetailsPageViewModel)
                {
                    rateLabel.Text = "RATE THIS CLASS";
                }
            }
        }
    }
}
