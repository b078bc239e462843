/*
 * Switches three button columns between fixed widths and auto sizing each time the page is
 * resized.
 */
using Prism.Navigation;
using Xamarin.Forms;
using CyleRia.Controls;


namespace CyleRia.Views.TabletViews.HomeViews
{
    public partial class HomePage : CustomContentPage
    {
        public HomePage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Fixed widths apply only when all three buttons show and the width is under 780, so
            // 700 gives 120, 140 and 80.
            if (begginerButton.IsVisible && goalButton.IsVisible && joinButton.IsVisible && width < 780)
            {
                beginnerButtonWidth.Width = 120;
                goalButtonWidth.Width = 140;
                joinButtonWidth.Width = 80;
                return;
            }

            // Any other case, such as a hidden button, restores auto sizing so the fixed widths
            // don't linger.
            beginnerButtonWidth.Width = GridLength.Auto;
            goalButtonWidth.Width = GridLength.Auto;
            joinButtonWidth.Width = GridLength.Auto;
        }
    }
}
