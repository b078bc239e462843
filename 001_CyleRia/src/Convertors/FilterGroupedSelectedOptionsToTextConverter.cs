/*
 * Builds a comma-separated list of the titles of the selected options under one filter group. The
 * bound value is the group, and the parameter is the page, whose view model holds a flat list of
 * all focus items linked to their groups by ParentId. When nothing matches, a placeholder dash is
 * shown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using CyleRia.Controls;
using CyleRia.Models.Views;
using CyleRia.ViewModels;

namespace CyleRia.Convertors
{
    public class FilterGroupedSelectedOptionsToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                var group = value as FilterFocusItemModel;
                // The parameter must be a CustomContentPage bound to a
                // FilterGroupedOptionsPageViewModel; any other page gives null and the
                // placeholder.
                var page = (parameter as CustomContentPage)?.BindingContext as FilterGroupedOptionsPageViewModel;

                if (group != null && page?.AllFilterFocusItems != null)
                {
                    // Matching titles keep the order of the flat list, not the order in which they
                    // were picked.
                    var selectedOptions = page?.AllFilterFocusItems.Where(c => c.ParentId == group.Id && c.IsSelected).ToList();
                    if (selectedOptions != null && selectedOptions.Count > 0)
                    {
                        var builder = new StringBuilder();

                        foreach (var option in selectedOptions)
                        {
                            // The separator goes before every title except the first, so titles A
                            // and B give "A, B".
                            if (builder.Length > 0)
                                builder.Append(", ");

                            builder.Append(option.Title);
                        }

                        return builder.ToString();
                    }
                }
            }

            return " —";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
