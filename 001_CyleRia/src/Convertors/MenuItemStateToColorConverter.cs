/*
 * Maps a menu item's state to a color looked up by key in the application's resource dictionary,
 * so a bound menu entry is colored by whether it is selected, not selected or unavailable;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Models.Enums;

namespace CyleRia.Convertors
{

    public class MenuItemStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws when value is null or is not a MenuStateEnum.
            MenuStateEnum enumValue = (MenuStateEnum)value;
            switch (enumValue)
            {
                case MenuStateEnum.NotSelected:
                    return (Color)Application.Current.Resources["BlackColor"];    
    
                case MenuStateEnum.Selected:
                    return (Color)Application.Current.Resources["DarkPurpleColor"];    

                case MenuStateEnum.NotAvailable:
                    return (Color)Application.Current.Resources["GreyColor"];

                default:
                    break;
            }

            // Any state not matched above falls through to the same black color as NotSelected.
            return (Color)Application.Current.Resources["BlackColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
