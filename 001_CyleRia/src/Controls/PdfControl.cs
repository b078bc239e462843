/*
 * Shows a PDF inside a web-view-based PdfView, with an optional spinner overlaid in the same grid
 * cell, and loads the document on binding-context changes once both Url and Name are set. On
 * Android the file is read from local storage and downloaded first when missing, and its path goes
 * to PdfView.Uri. On iOS the local file or the remote address goes to WebView.Source instead.
 * Completion is signalled through the constructor's callback: on Android right after the path is
 * set, on iOS from the view's Navigated event.
 */
using Xamarin.Forms;
using System.IO;
using Xamarin.Forms.Xaml;
using CyleRia.Extensions;
using CyleRia.Models.Views;
using System;

namespace CyleRia.Controls
{
    public class PdfControl : Grid
    {
        private readonly PdfView _pdfView;
        private readonly ActivityIndicator _indicator;
        /// <summary>
        /// Optional callback run at the end of a load; null is allowed and is skipped by the
        /// null-conditional calls.
        /// </summary>
        private readonly Action _loadingCompleted;
        public static readonly BindableProperty UrlProperty =
          BindableProperty.Create(nameof(Url), typeof(string), typeof(PdfControl), null, BindingMode.TwoWay);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public static readonly BindableProperty NameProperty =
      BindableProperty.Create(nameof(Name), typeof(string), typeof(PdfControl), null, BindingMode.TwoWay);

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public PdfControl() : this(true, null)
        {

        }

        /// <summary>
        /// Passing false for displayIndicator leaves _indicator null, and every later use checks
        /// for that.
        /// </summary>
        public PdfControl(bool displayIndicator, Action loadingCompleted)
        {
            _loadingCompleted = loadingCompleted;
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto },
            };

            _pdfView = new PdfView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            Children.Add(_pdfView, 0, 0);

            if (displayIndicator)
            {
                // Placed in row 0 together with the view, so it overlays the PDF and spins from
                // construction on.
                _indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsRunning = true };

                Children.Add(_indicator, 0, 0);
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS loads through Source, so only there does Navigated mark the end of
                // loading.
                _pdfView.Navigated += (sender, e) =>
                {
                    if (_indicator != null)
                    {
                        _indicator.IsRunning = false;
                    }

                    _loadingCompleted?.Invoke();
                };
            }
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Both values are required, and Url must be an absolute URI or the Uri constructor
            // throws.
            if (!string.IsNullOrWhiteSpace(Url) && Name != null)
            {
                var file = new FileModel { Uri = new Uri(Url), Name = Name };
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        if (_indicator != null)
                        {
                            _indicator.IsRunning = true;
                        }

                        if (!file.IsFileExist())
                        {
                            // Awaited so that the path set below points at a saved file before the
                            // view receives it.
                            await file.DownloadAndSaveFile();
                        }
                        _pdfView.Uri = file.FullPathForFile();

                        if (_indicator != null)
                        {
                            _indicator.IsRunning = false;
                        }
                        // Fires as soon as the path is assigned, not when the view has finished
                        // rendering it.
                        _loadingCompleted?.Invoke();
                        break;
                    case Device.iOS:
                        // A local copy wins, and its full path becomes a file Uri; otherwise the
                        // remote Url is loaded directly.
                        _pdfView.Source = file.IsFileExist() ? new Uri(file.FullPathForFile()) : file.Uri;

                        break;
                }
            }
        }

        private void OnPdfViewNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (_indicator != null)
            {
                _indicator.IsRunning = false;
            }

            _loadingCompleted?.Invoke();
        }
    }

    /// <summary>
    /// Adds a bindable string Uri to WebView; PdfControl sets it on Android, while iOS uses the
    /// inherited Source.
    /// </summary>
    public class PdfView : WebView
    {
        public static readonly BindableProperty UriProperty =
          BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfView), null, BindingMode.TwoWay);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
