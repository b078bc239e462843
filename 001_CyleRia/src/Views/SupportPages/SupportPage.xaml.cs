/*
 * Stops the page's activity indicator once its web view finishes a navigation, listening for that
 * only while the page is shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Helpers;

namespace CyleRia.Views.SupportPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : CustomContentPage
    {
        public SupportPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Pairing this with the unsubscribe in OnDisappearing keeps handlers from stacking
            // across repeated visits.
            webView.Navigated += WebViewLoaded;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            webView.Navigated -= WebViewLoaded;
        }

        private void WebViewLoaded(object sender, WebNavigatedEventArgs e)
        {
            // Navigated also fires on failed loads, so the spinner stops either way.
            activityIndicator.IsRunning = false;
        }
    }
}
