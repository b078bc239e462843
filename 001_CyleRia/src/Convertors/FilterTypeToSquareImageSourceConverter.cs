/*
 * Maps a filter type to the name of its square icon image for an image source binding, returning
 * an empty string for None and for any value without a case.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Models.Enums;

namespace CyleRia.Convertors
{
    public class FilterTypeToSquareImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is an unboxing cast, so a null or non-FilterType value throws rather than
            // reaching the default case.
            var type = (FilterType)value;
            switch (type)
            {
                case FilterType.Focus:
                    // Names follow ic_filter_<type>_sqr, matching the circular set's
                    // ic_filter_<type>_crl; a new FilterType without a case here shows no image.
                    return "ic_filter_focus_sqr";
                case FilterType.Intensity:
                    return "ic_filter_intensity_sqr";
                case FilterType.Length:
                    return "ic_filter_length_sqr";
                case FilterType.Level:
                    return "ic_filter_level_sqr";
                case FilterType.Media:
                    return "ic_filter_media_sqr";
                case FilterType.Style:
                    return "ic_filter_style_sqr";
                case FilterType.Teacher:
                    return "ic_filter_teacher_sqr";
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
