/*
 * Decides whether a class overlay is visible, using the view passed as the converter parameter for
 * context. On a program details page with an expired trial the overlay is forced on; otherwise it
 * shows the inverse of the bound boolean.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CyleRia.Controls;
using CyleRia.Models.Enums;
using CyleRia.ViewModels;

namespace CyleRia.Convertors
{
    public class ClassHalfTransparentOverlayVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //check program access
            if (parameter is View view && view.Parent != null 
                && view.Parent is ClassTemplateControl templateControl 
                && templateControl != null 
                && templateControl.PageBindingContext is ProgramDetailsPageViewModel)
            {
                // Reached only when the parameter view sits directly inside a ClassTemplateControl
                // whose page binding context is a ProgramDetailsPageViewModel; on other pages the
                // access mode is ignored.
                if (templateControl.AccessMode == AccessStateEnum.DeviceRegisteredTrialExpired
                    || templateControl.AccessMode == AccessStateEnum.UserRegisteredTrialExpired)
                {
                    return true;
                }
            }

            // A bound true gives false and false gives true; a null or non-bool value throws on
            // the cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
