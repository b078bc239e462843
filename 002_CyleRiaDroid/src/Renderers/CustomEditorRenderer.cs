/*
 * Gives a multiline editor a transparent background. Once an element is bound, its input type is
 * replaced with multiline text that capitalizes words and shows no suggestions, and the default
 * typeface is set.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace CyleRia.Droid.Renderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        public CustomEditorRenderer(System.IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);
           
            if (Control != null)
            {
                // A transparent color replaces the native background, so the editor draws no box
                // or underline of its own.
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                
                if (Element != null)
                {
                    // Plain assignment discards any input type set earlier, unlike the entry
                    // renderer, which adds a flag to the existing type.
                    Control.InputType = Android.Text.InputTypes.TextFlagCapWords | Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine | Android.Text.InputTypes.TextFlagNoSuggestions;
                    Control.Typeface = Typeface.Default;
                }
            }
        }
    }
}
