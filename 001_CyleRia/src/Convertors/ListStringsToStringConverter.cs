/*
 * Renders a list of strings as a bulleted block of text, one line per item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class ListStringsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var list = value as List<string>;

            // A null value or a value that is not a List<string>, such as an array, gives an empty
            // string; an empty list also gives empty text.
            if (list != null)
            {
                var builder = new StringBuilder();
                foreach (var item in list)
                {
                    // Every line ends with a newline, including the last, so ["a","b"] gives "●
                    // a\n● b\n".
                    builder.Append($"● {item}\n");
                }

                return builder.ToString();
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
