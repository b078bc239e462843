/*
 * Sets the opacity of one star in a rating row by comparing the bound rating with the star's
 * position, given as the converter parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class RatingToStarOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int rating = (int)value;

            // A missing or non-numeric parameter parses to 0, so any non-negative rating gives
            // full opacity.
            int.TryParse(parameter as string, out int starOrder);

            // Example: rating 3 with parameter "4" gives 0.4, while parameter "3" gives 1.0.
            if (rating < starOrder)
            {
                return 0.4;
            }
            else
            {
                return 1.0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
