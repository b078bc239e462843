/*
 * Converts a user state into a bool for visibility, using the same parameter tests as the
 * grid-width converter: "0" checks for Beginer and "1" for the absence of Member.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Models.Enums;

namespace CyleRia.Convertors
{
    public class UserStateToVisibilityConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This unboxes directly, so a null value or one that is not a UserStateEnum throws.
            UserStateEnum stateEnum = (UserStateEnum)value;
            string type = (string)parameter;
            if (type == "0")
            {
                return stateEnum.HasFlag(UserStateEnum.Beginer);
            }
            else if (type == "1")
            {
                return !stateEnum.HasFlag(UserStateEnum.Member);
            }

            // Any other parameter, null included, yields true.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
