/*
 * Chooses the caption of a group's see-all button from the type of items the group holds.
 */
using System;
using Xamarin.Forms;
using CyleRia.Controls;
using CyleRia.Extensions;

namespace CyleRia.Convertors
{
    public class GroupItemToButtonTitleConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = value as BaseItemsGroup;

            if (val != null)
            {
                // Only the Class and Program types have captions. Any other type, null, or a value
                // that is not a BaseItemsGroup gives an empty string.
                switch (val.Type)
                {
                    case BaseItemType.Class:
                        return "All Classes";
                    case BaseItemType.Program:
                        return "All Programs";
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
