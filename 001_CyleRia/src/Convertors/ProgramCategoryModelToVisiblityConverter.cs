/*
 * Turns a program category or program model into a bool for visibility: false when its Id is -1,
 * true for any other Id.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Models.Views;

namespace CyleRia.Convertors
{
    public class ProgramCategoryModelToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ProgramCategoryModel model)
            {
                // Example: Id 5 gives true, Id -1 gives false.
                return model.Id != -1;
            }
            else if (value is ProgramModel programModel)
            {
                return programModel.Id != -1;
            }
            // Any other value, null included, gives false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
