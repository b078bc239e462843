/*
 * Changes the case of a bound string, choosing upper, lower or none from the converter parameter;
 * converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    /// <summary>
    /// A simple IValueConverter that will transpose a given value from 
    /// upper to lower case, and vice versa
    /// </summary>
    public class StringCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string paramString = System.Convert.ToString(parameter);
            // A null or empty parameter defaults to "U", so a binding with no parameter
            // uppercases.
            paramString = string.IsNullOrEmpty(paramString) ? "U" : paramString;

            // The parameter is uppercased first, so "l" and "L" both select lowercase; any other
            // text returns the string unchanged.
            switch (paramString.ToUpper())
            {
                case "U":
                    // A null value throws in both case branches, while the default branch passes
                    // null through.
                    return ((string)value).ToUpper();

                case "L":
                    return ((string)value).ToLower();

                default:
                    return (string)value;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
