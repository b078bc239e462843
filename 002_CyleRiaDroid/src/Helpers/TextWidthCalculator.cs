/*
 * Measures how wide a string renders in a 13 sp TextView using the RobotoRegular.ttf asset. The
 * pixel width is converted back to scale-independent units. Null, empty or whitespace-only text
 * returns 0 without building a view.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using CyleRia.Contracts.Helpers;

namespace CyleRia.Droid.Helpers
{
    public class TextWidthCalculator : ITextWidthCalculator
    {
        public double GetWidth(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            var rect = new Rect();
            var textView = new TextView(MainActivity.MainActivityInstance);

            // The TextView TextSize setter takes scaled pixels, so 13 here is 13 sp.
            textView.TextSize = 13;
            textView.Typeface = Typeface.CreateFromAsset(MainActivity.MainActivityInstance.Assets, "RobotoRegular.ttf");
            textView.Paint.GetTextBounds(text, 0, text.Length, rect);

            int width = rect.Width();

            // Dividing by ScaledDensity turns pixels into sp-based units; for example, 52 px at a
            // scaled density of 2 gives 26.
            return width / textView.Resources.DisplayMetrics.ScaledDensity;
        }
    }
}
