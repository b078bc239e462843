/*
 * Maps a filter type to the name of its circular icon image for an image source binding. None and
 * any value without a case give an empty string; only one-way conversion is supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Models.Enums;

namespace CyleRia.Convertors
{
    public class FilterTypeToCircleImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is an unboxing cast, so the value must be a boxed FilterType; null throws.
            var type = (FilterType)value;
            switch (type)
            {
                case FilterType.Focus:
                    // Names follow the pattern ic_filter_<type>_crl, and the square converter uses
                    // the same pattern with _sqr, so a new FilterType needs a case in both
                    // converters.
                    return "ic_filter_focus_crl";
                case FilterType.Intensity:
                    return "ic_filter_intensity_crl";
                case FilterType.Length:
                    return "ic_filter_length_crl";
                case FilterType.Level:
                    return "ic_filter_level_crl";
                case FilterType.Media:
                    return "ic_filter_media_crl";
                case FilterType.Style:
                    return "ic_filter_style_crl";
                case FilterType.Teacher:
                    return "ic_filter_teacher_crl";
                case FilterType.None:
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
