/*
 * Picks an image asset by number: NumberOfImages is clamped and rounded to a half step, then
 * appended to ImageSource to form the Source name. Source is recomputed on binding-context changes
 * and on NumberOfImages changes; setting ImageSource alone does not refresh it.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    public class RepeatedImage : CachedImage
	{
        public double NumberOfImages
        {
            get { return (double)GetValue(NumberOfImagesProperty); }
            set { SetValue(NumberOfImagesProperty, value); }
        }

        public static readonly BindableProperty NumberOfImagesProperty = BindableProperty.Create(nameof(NumberOfImages),
            typeof(double), typeof(RepeatedImage), 1.0, BindingMode.TwoWay, null, OnNumberOfImagesChanged);

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(RepeatedImage), null, BindingMode.TwoWay);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateSource();
        }

        private void UpdateSource()
        {
            var v = NumberOfImages;
            // Values below -1 clear the image. Values from -1 up to 0 map to 0, those below 1 to
            // 1, and 5 or more to 5.
            if (v >= -1)
            {
                if (v < 0)
                {
                    v = 0;
                }
                else if (v < 1)
                {
                    v = 1;
                }
                else if (v >= 5)
                {
                    v = 5;
                }
                else
                {
                    // Rounds to the nearest half using banker's rounding: 2.3 gives 2.5, while
                    // 2.25 becomes 4.5, which rounds to 4 and so gives 2.0.
                    v = Math.Round(v / 0.5) * 0.5;
                }

                // Whole values carry no decimal, so 3 gives "name_3", while 2.5 formats as "2.5"
                // and becomes "name_2_5". The Replace applies to the whole string, so any '.'
                // inside ImageSource also becomes '_'.
                if (Math.Abs(v % 1) < 0.1)
                {
                    Source = ImageSource + "_" + v;
                }
                else
                {
                    Source = (ImageSource + "_" + v.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)).Replace('.', '_');
                }
            }
            else
            {
                Source = null;
            }
        }

        private static void OnNumberOfImagesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is RepeatedImage ri)
            {
                ri.UpdateSource();
            }
        }
	}
}
