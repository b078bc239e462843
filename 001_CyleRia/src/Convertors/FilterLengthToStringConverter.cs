using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyleRia.Convertors
{
    public class FilterLengthToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed int.
            var val = (int)value;

            // -1 stands for no length set and shows as empty text.
            if (val == -1)
                return string.Empty;

            return val.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = -1;

            int.TryParse(value as string, out val);

            return val;
        }
    }
}
