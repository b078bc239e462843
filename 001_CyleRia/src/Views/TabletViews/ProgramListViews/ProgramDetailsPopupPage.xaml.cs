/*
 * Shows a popup whose frame is placed at the absolute bounds the caller passes in and bound to the
 * caller's data. Background taps close it and run the closed callback, while the learn-more tap
 * only runs its own callback.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.TabletViews.ProgramListViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramDetailsPopupPage : PopupPage
    {
        private Action _closedPopupAction;
        private Action _learnMoreClicked;

        public ProgramDetailsPopupPage(object bindingContext, (double x, double y, double width, double height) cordinates, Action closedPopup, Action learnModeClicked)
        {
            // InitializeComponent has to run first, because the frame element is created from
            // XAML.
            InitializeComponent();

            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(cordinates.x, cordinates.y, cordinates.width, cordinates.height));
            BindingContext = bindingContext;
            _closedPopupAction = closedPopup;
            _learnMoreClicked = learnModeClicked;
        }

        private void TappedBackground(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the closed callback can run before the pop finishes.
            PopupNavigation.Instance.PopAsync();
            _closedPopupAction?.Invoke();
        }

        private void LearnModeClicked(object sender, EventArgs e)
        {
            // This leaves the popup open, so the callback has to close it if that is wanted.
            _learnMoreClicked?.Invoke();
        }
    }
}
