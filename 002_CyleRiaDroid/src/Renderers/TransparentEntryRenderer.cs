/*
 * Gives an entry a transparent background. For entries that are neither passwords nor email
 * fields, it also turns off suggestions and sets the default typeface.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CyleRia.Droid.Renderers
{
    public class TransparentEntryRenderer : EntryRenderer
    {
        public TransparentEntryRenderer(Context context) : base(context)
        {
        }

        public TransparentEntryRenderer(System.IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);

                // Password and email entries are skipped, so their masking or email input type is
                // not altered.
                if (Element != null && !Element.IsPassword && Element.Keyboard != Keyboard.Email)
                {
                    // Adds the no-suggestions flag and keeps the class bits the entry
                    // had before.
                    Control.InputType = Control.InputType | Android.Text.InputTypes.TextFlagNoSuggestions;
                    // Applied only in the same branch, so password and email entries keep their
                    // typeface.
                    Control.Typeface = Typeface.Default;
                }
            }
        }
    }
}
