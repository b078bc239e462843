/*
 * Builds the data template for category chips in the class details header. Each item becomes a
 * rounded, bordered, transparent frame holding a label bound to Name. When IsMainCategory is true,
 * triggers switch the chip to a filled dark background with white text and no border. Colors come
 * from resources through GetResourceColor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using CyleRia.Controls;
using Acr.UserDialogs;
using Prism.AppModel;
using CyleRia.Extensions;

namespace CyleRia.Views.TabletViews.ClassDetailsViews
{
    public partial class ClassDetailsHeaderView : Grid
    {
        private DataTemplate CreateCategoryTemplate()
        {
            // The factory lambda runs once per realized item, so each cell gets its own frame,
            // label and triggers.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    CornerRadius = 4f,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(21, 3, 21, 3),
                    HasShadow = false,
                    BorderColor = GetResourceColor("LightPurpleColor"),
                    HeightRequest = 24
                };

                // While the binding equals true, the setters override the frame's base border and
                // background. When the value changes, they revert to those base values.
                var frameTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsMainCategory"),
                    Value = true
                };
                frameTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.Transparent });
                frameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetResourceColor("DarkPurpleColor") });
                frame.Triggers.Add(frameTrigger);

                var label = new Label();
                label.SetBinding(Label.TextProperty, "Name");
                label.TextColor = GetResourceColor("LightPurpleColor");
                label.FontSize = 12;
                label.VerticalOptions = LayoutOptions.Center;

                var labelTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsMainCategory"),
                    Value = true
                };
                labelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
                label.Triggers.Add(labelTrigger);

                frame.Content = label;

                // Wrapping the chip in a ViewCell makes this template usable only by cell-based
                // views such as ListView.
                return new ViewCell { View = frame };
            });
        }

        private Color GetResourceColor(string key)
        {
            // The view's own Resources are checked before the application's. A key whose value is
            // not a Color falls through to the next lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color color)
                return color;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value) && value is Color appColor)
                return appColor;

            // A missing key yields the platform default color instead of throwing.
            return Color.Default;
        }
    }
}
