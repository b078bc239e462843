/*
 * Turns a list of selected classes into a short English count label, using the singular form for
 * exactly one item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Models.Views;

namespace CyleRia.Convertors
{
    public class CountOfSelectedClassesToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a List<ClassModel> is counted; null or any other collection type reads as "No
            // item selected".
            if (!(value is List<ClassModel> selectedItems))
                return "No item selected";

            switch (selectedItems.Count)
            {
                case 0:
                    return "No item selected";

                case 1:
                    return "1 item selected";

                default:
                    // For example, 3 selected classes give "3 items selected".
                    return string.Format("{0} items selected", selectedItems.Count);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
