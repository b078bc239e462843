/*
 * Builds a heading with the class count in parentheses, so 7 gives "Classes (7)".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class TotalClassesToTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var totalClasses = (int)value;
            // A count of -1 drops the parentheses; the cast above throws for a null or non-int
            // value.
            if (totalClasses == -1)
            {
                return "Classes";
            }
            return $"Classes ({totalClasses})";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
