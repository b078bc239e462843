/*
 * Turns an intensity label into how many images to repeat, ranking the four known labels from 1 to
 * 4.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class IntensityStringToImagesCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var intensityText = value as string;

            if (intensityText != null)
            {
                // Matching is exact and case-sensitive, so a label with different casing or extra
                // spaces falls through to -1.
                switch (intensityText)
                {
                    case "Ahhhhhh":
                        return 1;
                    case "Everyday Namaste":
                        return 2;
                    case "You'll Feel It":
                        return 3;
                    case "Bring a Towel":
                        return 4;
                }
            }

            // Unknown labels, null and non-string values all give -1.
            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // RepeatedImage binds NumberOfImages two-way, so Forms calls this: nothing goes back.
            return Binding.DoNothing;
        }
    }
}
