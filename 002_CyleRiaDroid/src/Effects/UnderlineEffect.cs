/*
 * Underlines a label's native text by setting the underline paint flag when attached and clearing
 * it when detached. It sets the flag again whenever the label's Text or FormattedText changes.
 */
using Android.Graphics;
using Android.Widget;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CyleRia.Helpers;

namespace CyleRia.Droid.Effects
{
    public class UnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            SetUnderline(true);
        }

        protected override void OnDetached()
        {
            SetUnderline(false);
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            // Sets the flag again after the text content is replaced, so the underline stays on
            // new text.
            if ((args.PropertyName == Label.TextProperty.PropertyName) ||
                 (args.PropertyName == Label.FormattedTextProperty.PropertyName))
            {
                SetUnderline(true);
            }
        }

        void SetUnderline(bool underlined)
        {
            try
            {
                // If Control is not a TextView, this cast throws, and the exception is passed to
                // the Error extension instead of escaping.
                TextView textView = (Android.Widget.TextView)Control;

                if (underlined)
                {
                    // OR sets only the underline bit, and AND with the complement clears only that
                    // bit, so other paint flags are kept.
                    textView.PaintFlags |= PaintFlags.UnderlineText;
                }
                else
                {
                    textView.PaintFlags &= ~PaintFlags.UnderlineText;
                }
            }
            catch (Exception exception)
            {
                exception.Error();
            }
        }
    }
}
