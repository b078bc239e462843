/*
 * Exports a ScrollView renderer that keeps a static reference to the most recently attached
 * instance, so other code in the assembly can reach the active scroll view.
 */
using System;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using CyleRia.Droid.Renderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ScrollView), typeof(CustomScrollViewRenderer))]
namespace CyleRia.Droid.Renderers
{
    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        internal static CustomScrollViewRenderer Instance { get; private set; }

        public CustomScrollViewRenderer(Context context) : base(context)
        { }

        public CustomScrollViewRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        { }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // A newly attached renderer replaces the stored one; detaching or disposing clears it
            // only if this instance is still the one stored.
            if (e.NewElement != null)
            {
                Instance = this;
            }
            else if (Instance == this)
            {
                Instance = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (Instance == this)
                Instance = null;
            base.Dispose(disposing);
        }
    }
}
