/*
 * Builds in code a list cell that shows a category's Name inside a rounded, light-purple-bordered
 * frame. When the bound IsMainCategory equals True, the frame turns dark purple with no border and
 * the text turns white. Colours come from FindResource, which checks this view's resources before
 * the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyleRia.Views.PhoneViews.ClassDetailsViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClassDetailsHeaderView : StackLayout
    {
        private object LoadDataTemplate()
        {
            var frame = new Frame
            {
                CornerRadius = 4f,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(21d, 3d, 21d, 3d),
                HasShadow = false,
                BorderColor = (Color)FindResource("LightPurpleColor"),
                HeightRequest = 24d
            };

            // Both triggers watch the same IsMainCategory binding, so the frame and label change
            // together.
            var frameTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsMainCategory"),
                Value = "True"
            };
            frameTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.Transparent });
            frameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("DarkPurpleColor") });
            frame.Triggers.Add(frameTrigger);

            var label = new Label
            {
                TextColor = (Color)FindResource("LightPurpleColor"),
                FontSize = 12d,
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, "Name");

            var labelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsMainCategory"),
                Value = "True"
            };
            labelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            label.Triggers.Add(labelTrigger);

            frame.Content = label;

            return new ViewCell { View = frame };
        }

        private object FindResource(string key)
        {
            object value;
            // Keys defined on this view take precedence over identically named application-wide
            // resources.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            // Null here means neither resource dictionary defines the key.
            return null;
        }
    }
}
