/*
 * Shows a PDF inside a web view by loading a viewer page bundled in the app's assets and passing
 * it the element's file path as a query parameter. The page is loaded when an element is attached
 * and again whenever its Uri property changes. Blank paths are ignored.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Runtime;
using Android.Webkit;
using CyleRia.Controls;
using CyleRia.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(PdfView), typeof(PdfViewRenderer))]
namespace CyleRia.Droid.Renderers
{
    public class PdfViewRenderer : WebViewRenderer
    {
        public PdfViewRenderer(Context context) : base(context)
        {
        }

        public PdfViewRenderer(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null) 
                return;

            if (!(Element is PdfView element))
                return;

            Control.Settings.AllowFileAccess = true;
            Control.Settings.AllowFileAccessFromFileURLs = true;
            Control.Settings.AllowUniversalAccessFromFileURLs = false;

            LoadFile(element.Uri);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes to any other property leave the loaded page as it is.
            if (e.PropertyName != PdfView.UriProperty.PropertyName) 
                return;

            if (!(Element is PdfView element))
                return;

            LoadFile(element.Uri);
        }

        void LoadFile(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                return;

            var file = System.Uri.EscapeDataString($"file://{uri}");
            Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={file}");
        }
    }
}
