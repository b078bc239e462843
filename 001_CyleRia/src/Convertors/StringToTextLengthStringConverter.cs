/*
 * Builds a character counter such as "12/200" from the bound string's length and the maximum given
 * as the converter parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class StringToTextLengthStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = value as string;
            int length = 0;
            // A null or non-string value counts as length 0, giving "0/" followed by the
            // parameter.
            if (stringValue != null)
            {
                length = stringValue.Length;
            }
            return string.Format("{0}/{1}", length, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
