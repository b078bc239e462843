/*
 * Extends the AppCompat navigation page renderer to store the theme's action bar height, in
 * pixels, in ConstantHelper.NavigationBarHeight each time the element changes.
 */
using Android.Content;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using CyleRia.Droid.Renderers;
using CyleRia.Helpers;


[assembly: ExportRenderer(typeof(NavigationPage), typeof(NavigationPageRenderer))]
namespace CyleRia.Droid.Renderers
{
    public class NavigationPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        private readonly Context _context;

        public NavigationPageRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            // Reads the ActionBarSize attribute from the theme, with 0 as the fallback; Recycle
            // then releases the styled-attribute array.
            var tv = _context.Theme.ObtainStyledAttributes(new int[] { Android.Resource.Attribute.ActionBarSize });
            ConstantHelper.NavigationBarHeight = (int)tv.GetDimension(0, 0);
            tv.Recycle();
        }
    }
}
