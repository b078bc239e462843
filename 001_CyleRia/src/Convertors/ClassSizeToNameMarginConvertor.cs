/*
 * Turns a string into a right margin that grows by 8 units per character. Null, empty or
 * non-string values give no margin.
 */
using System;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class ClassSizeToNameMarginConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var valString = value as string;
            if (string.IsNullOrEmpty(valString))
            {
                return new Thickness(0);
            }
            else
            {
                // For example, "XL" gives Thickness(0, 0, 16, 0), which sets only the right side.
                return new Thickness(0, 0, valString.Length * 8, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
