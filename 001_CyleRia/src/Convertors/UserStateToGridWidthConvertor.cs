/*
 * Turns a user state or an access state into a grid width of Star or zero, choosing which test to
 * apply by the string parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Models.Enums;

namespace CyleRia.Convertors
{
    public class UserStateToGridWidthConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws when the parameter is not a string.
            string type = (string)parameter;
            if (value is UserStateEnum stateEnum)
            {
                if (type == "0")
                {
                    // Parameter "0" gives Star when the Beginer flag is set.
                    return stateEnum.HasFlag(UserStateEnum.Beginer) ? GridLength.Star : new GridLength(0d);
                }
                else if (type == "1")
                {
                    // Parameter "1" gives Star when the Member flag is absent.
                    return !stateEnum.HasFlag(UserStateEnum.Member) ? GridLength.Star : new GridLength(0d);
                }
            }
            else if (value is AccessStateEnum accessState)
            {
                if (type == "1")
                {
                    // For an access state only parameter "1" is handled, giving zero width for
                    // Subscription and Star otherwise.
                    return accessState == AccessStateEnum.Subscription ? new GridLength(0) : GridLength.Star;
                }
            }

            // Any other parameter or value type reaches here and returns the integer 0 rather than
            // a GridLength.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();

        }
    }
}
