/*
 * Converts between an enum value and its integer value in both directions, with the enum type
 * passed as the converter parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class EnumToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int nVal = 0;

            if (parameter is Type enumType)
            {
                // Parses the value's text into the enum type, then unboxes it as int, which
                // succeeds only for int-based enums. Without a Type parameter the result stays 0.
                nVal = (int)Enum.Parse(enumType, value.ToString());
            }

            return nVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum enumVal = null;

            if (parameter is Type enumType)
            {
                // Enum.Parse accepts a member name or numeric text, so "2" gives the member with
                // value 2; without a Type parameter null is returned.
                enumVal = (Enum)Enum.Parse(enumType, value.ToString());
            }

            return enumVal;
        }
    }
}
