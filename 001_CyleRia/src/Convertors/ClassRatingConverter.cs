/*
 * Formats a double rating to one decimal place for display and hides negative ratings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class ClassRatingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double rating = (double)value;

            //if less than 0 return empty string
            if (rating < 0)
                return string.Empty;

            // Formats with the current thread culture rather than the culture argument: 4.0 gives
            // "4.0" and 1234.5 gives "1,234.5" in en-US. A rating of 0 still shows "0.0", since
            // only values below zero are hidden.
            return string.Format("{0:N1}", rating);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
