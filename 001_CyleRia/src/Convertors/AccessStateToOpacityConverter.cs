/*
 * Maps an access state to an opacity for binding. Both trial-expired states dim the element to
 * 0.3, and every other state leaves it fully opaque at 1; only one-way conversion is supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Models.Enums;

namespace CyleRia.Convertors
{
    public class AccessStateToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is an unboxing cast, so a null or non-enum value throws instead of falling
            // through to full opacity.
            AccessStateEnum accessState = (AccessStateEnum)value;

            if (accessState == AccessStateEnum.UserRegisteredTrialExpired
                || accessState == AccessStateEnum.DeviceRegisteredTrialExpired)
            {
                return 0.3;
            }

            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
