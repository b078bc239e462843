/*
 * Negates a boolean in both binding directions, so a two-way binding always holds the inverse of
 * its source.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value throws on the cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
