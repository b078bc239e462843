/*
 * Switches a program details page between its list and a guide view as the view model's
 * ContentType changes. Handle_BindingContextChanged subscribes to the view model, and
 * ViewModel_PropertyChanged sends each content type to GuideTabSelected or GuideTabUnselected.
 * GuideTabSelected builds the guide controls on first use and adds them to the root grid: a tab
 * bar, then either a web view with a subscribe button and spinner for daily challenges or a PDF
 * control. Later calls only toggle visibility. On Android, list scrolling also shows or hides the
 * tab bar, and OpenReplyCommand opens a reply popup on phones or an inline reply row elsewhere.
 */
namespace CyleRia.Views.ProgramDetailsViews {
    public partial class ProgramDetailsPage : CyleRia.Controls.CustomContentPage {
        private Xamarin.Forms.View _tabsView;
        private CyleRia.ViewModels.ProgramDetailsPageViewModel _viewModel;
        private CyleRia.Controls.PdfControl _pdfControl;
        private Xamarin.Forms.WebView _webViewControl;
        /// <summary>
        /// True while the guide tab is shown; it stops DataListView_OnScroll from hiding the tab
        /// bar while the list is hidden and the guide is on screen.
        /// </summary>
        private bool _giudeTabSelected;
        private CyleRia.Controls.RoundButton _subscribeButton;
        private Xamarin.Forms.ActivityIndicator _activityIndicator;

        /// <summary>
        /// Each get builds a new SingleExecutionCommand. A null item or a failed access check ends
        /// it quietly. Phones push a CommentPopupPage wired to the view model's ReplyCommand; other
        /// idioms close the write-review view, ask the view model for a reply row, and scroll the
        /// list to centre it when one is returned.
        /// </summary>
        public System.Windows.Input.ICommand OpenReplyCommand {
            get {
                return new CyleRia.Extensions.SingleExecutionCommand<CyleRia.Models.Views.ReviewModel>(async item => {
                    if (item == null) {
                        return;
                    }
                    var vm = BindingContext as CyleRia.ViewModels.ProgramDetailsPageViewModel;
                    // AccessIsAllowed is awaited with true before any reply UI appears; a false
                    // result drops the tap.
                    if (vm == null || !await vm.AccessIsAllowed(true)) {
                        return;
                    }
                    if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone) {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new CommentPopupPage(vm.ReplyCommand, item), true);
                    } else {
                        vm.HideWriteReviewView.Execute(null);
                        var replyItem = vm.AddReplyItem(item);
                        if (replyItem != null) {
                            dataListView.ScrollTo(replyItem, Xamarin.Forms.ScrollToPosition.Center, true);
                        }
                    }
                });
            }
        }

        public ProgramDetailsPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Detaches from the previous view model first, so a replaced context no longer drives this
        /// page; a null context leaves _viewModel null and unsubscribed.
        /// </summary>
        private void Handle_BindingContextChanged(object sender, System.EventArgs e) {
            if (_viewModel != null) {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            if (BindingContext == null) {
                _viewModel = null;
                return;
            }
            _viewModel = BindingContext as CyleRia.ViewModels.ProgramDetailsPageViewModel;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only ContentType changes matter; every other property notification is ignored.
            if (e.PropertyName != "ContentType") {
                return;
            }
            switch (_viewModel.ContentType) {
                case CyleRia.ViewModels.ContentEnum.Guide:
                    dataListView.SelectionMode = Xamarin.Forms.ListViewSelectionMode.None;
                    GuideTabSelected();
                    break;
                case CyleRia.ViewModels.ContentEnum.Details:
                    dataListView.SelectionMode = Xamarin.Forms.ListViewSelectionMode.None;
                    GuideTabUnselected();
                    break;
                // Only the classes list on a phone allows selecting a row; guide, details, and
                // classes on other idioms all use None.
                case CyleRia.ViewModels.ContentEnum.Classes:
                    dataListView.SelectionMode = Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone
                        ? Xamarin.Forms.ListViewSelectionMode.Single
                        : Xamarin.Forms.ListViewSelectionMode.None;
                    GuideTabUnselected();
                    break;
            }
        }

        /// <summary>
        /// Hides the list and shows the tab bar plus the guide content. Each control is created on
        /// first use and appended to the root grid, so later calls only flip IsVisible.
        /// </summary>
        private void GuideTabSelected() {
            _giudeTabSelected = true;
            dataListView.IsVisible = false;
            var grid = Content as Xamarin.Forms.Grid;

            if (_tabsView == null) {
                _tabsView = new CyleRia.Controls.ProgramDetailsTabsControl();
                // These bindings take the current BindingContext as a fixed source, so they keep
                // following the object that was present when the tab bar was created.
                _tabsView.SetBinding(CyleRia.Controls.ProgramDetailsTabsControl.SelectedContentTypeProperty, new Xamarin.Forms.Binding("ContentType", source: BindingContext));
                _tabsView.SetBinding(CyleRia.Controls.ProgramDetailsTabsControl.IsGuideAvailableProperty, new Xamarin.Forms.Binding("IsGuideAvailable", source: BindingContext));
                _tabsView.SetBinding(CyleRia.Controls.ProgramDetailsTabsControl.IsDailyGuideProperty, new Xamarin.Forms.Binding("Program.IsDailyChallenge", source: BindingContext));
                grid.Children.Add(_tabsView);
            }
            if (!_tabsView.IsVisible) {
                _tabsView.IsVisible = true;
            }

            // Daily challenges show the guide in a WebView with a subscribe button and a loading
            // spinner; other programs use a PdfControl.
            if (_viewModel.Program.IsDailyChallenge) {
                // When both controls already exist, this is a return visit and they are only shown
                // again. The spinner field is null once the first navigation has finished, so the
                // spinner reappears only while that first load is still pending.
                if (_webViewControl != null && _subscribeButton != null) {
                    _webViewControl.IsVisible = true;
                    _subscribeButton.IsVisible = true;
                    if (_activityIndicator != null) {
                        _activityIndicator.IsVisible = true;
                    }
                    return;
                }

                // The top margin of 100 leaves room above the page content for the subscribe
                // button, which is placed at Start with a top margin of 50; the -10 bottom margin
                // stretches the view slightly past the grid's lower edge.
                _webViewControl = new Xamarin.Forms.WebView {
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Fill,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Fill,
                    Margin = new Xamarin.Forms.Thickness(0, 100, 0, -10)
                };
                _webViewControl.Navigated += _webViewControl_Navigated;
                _webViewControl.SetBinding(Xamarin.Forms.WebView.SourceProperty, new Xamarin.Forms.Binding("Program.GuidePdfUrl", source: BindingContext));
                _webViewControl.BindingContext = BindingContext;

                var accentColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkPurpleColor"];
                _subscribeButton = new CyleRia.Controls.RoundButton {
                    Text = "Sign Up to Receive Daily Emails",
                    Padding = 10,
                    FilledBackground = true,
                    BackgroundColor = accentColor,
                    HeightRequest = 20,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Start,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                    Margin = new Xamarin.Forms.Thickness(0, 50, 0, 10)
                };
                // The button's command is bound through AnimatedFrame.CommandProperty to the view
                // model's SubscribeCommand.
                _subscribeButton.SetBinding(CyleRia.Controls.AnimatedFrame.CommandProperty, new Xamarin.Forms.Binding("SubscribeCommand", source: BindingContext));

                _activityIndicator = new Xamarin.Forms.ActivityIndicator {
                    IsRunning = true,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Color = accentColor,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
                };

                // The spinner is added last, so it is drawn above the web view while the page
                // loads.
                grid.Children.Add(_subscribeButton);
                grid.Children.Add(_webViewControl);
                grid.Children.Add(_activityIndicator);
            } else {
                if (_pdfControl != null) {
                    _pdfControl.IsVisible = true;
                    return;
                }

                _pdfControl = new CyleRia.Controls.PdfControl {
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Fill,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Fill,
                    Margin = new Xamarin.Forms.Thickness(0, 40, 0, -10)
                };
                // The PDF control gets the guide URL and the program name through the same
                // fixed-source bindings used by the tab bar.
                _pdfControl.SetBinding(CyleRia.Controls.PdfControl.UrlProperty, new Xamarin.Forms.Binding("Program.GuidePdfUrl", source: BindingContext));
                _pdfControl.SetBinding(CyleRia.Controls.PdfControl.NameProperty, new Xamarin.Forms.Binding("Program.Name", source: BindingContext));
                _pdfControl.BindingContext = BindingContext;
                grid.Children.Add(_pdfControl);
            }
        }

        /// <summary>
        /// Reverses GuideTabSelected: shows the list and hides the guide controls for the program's
        /// type, plus the tab bar. The null checks skip any controls that were never built.
        /// </summary>
        private void GuideTabUnselected() {
            _giudeTabSelected = false;
            dataListView.IsVisible = true;

            if (_viewModel.Program.IsDailyChallenge) {
                if (_webViewControl != null && _webViewControl.IsVisible) {
                    _webViewControl.IsVisible = false;
                }
                if (_subscribeButton != null && _subscribeButton.IsVisible) {
                    _subscribeButton.IsVisible = false;
                }
                if (_activityIndicator != null && _activityIndicator.IsVisible) {
                    _activityIndicator.IsVisible = false;
                }
            } else if (_pdfControl != null && _pdfControl.IsVisible) {
                _pdfControl.IsVisible = false;
            }

            if (_tabsView != null && _tabsView.IsVisible) {
                _tabsView.IsVisible = false;
            }
        }

        /// <summary>
        /// Scroll hook. A value below 200 hides the tab bar unless the guide tab is active; 200 or
        /// more creates the tab bar if needed and shows it. For example, 150 with the list showing
        /// hides it, while 250 shows it.
        /// </summary>
        private void DataListView_OnScroll(object sender, int e) {
            if (e < 200) {
                if (_tabsView != null && _tabsView.IsVisible && !_giudeTabSelected) {
                    _tabsView.IsVisible = false;
                }
                return;
            }

            if (_tabsView == null) {
                _tabsView = new CyleRia.Controls.ProgramDetailsTabsControl();
                _tabsView.SetBinding(CyleRia.Controls.ProgramDetailsTabsControl.SelectedContentTypeProperty, new Xamarin.Forms.Binding("ContentType", source: BindingContext));
                _tabsView.SetBinding(CyleRia.Controls.ProgramDetailsTabsControl.IsGuideAvailableProperty, new Xamarin.Forms.Binding("IsGuideAvailable", source: BindingContext));
                _tabsView.SetBinding(CyleRia.Controls.ProgramDetailsTabsControl.IsDailyGuideProperty, new Xamarin.Forms.Binding("Program.IsDailyChallenge", source: BindingContext));
                (Content as Xamarin.Forms.Grid).Children.Add(_tabsView);
            }
            if (!_tabsView.IsVisible) {
                _tabsView.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs once. After the first navigation, the spinner is hidden, its field is cleared, and
        /// this handler is removed, so later loads in the web view show no spinner.
        /// </summary>
        private void _webViewControl_Navigated(object sender, Xamarin.Forms.WebNavigatedEventArgs e) {
            if (_activityIndicator == null) {
                return;
            }
            _activityIndicator.IsVisible = false;
            _activityIndicator = null;
            if (_webViewControl != null) {
                _webViewControl.Navigated -= _webViewControl_Navigated;
            }
        }

        /// <summary>
        /// Detaches the scroll and navigation handlers, so the list and the web view stop calling
        /// into this page while it is off screen.
        /// </summary>
        protected override void OnDisappearing() {
            dataListView.OnScroll -= DataListView_OnScroll;
            if (_webViewControl != null) {
                _webViewControl.Navigated -= _webViewControl_Navigated;
            }
            base.OnDisappearing();
        }

        protected override void OnAppearing() {
            // This page subscribes to list scrolling only on Android; elsewhere, the code here
            // shows the tab bar only through GuideTabSelected.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android") {
                dataListView.OnScroll += DataListView_OnScroll;
            }
            base.OnAppearing();
        }
    }
}
