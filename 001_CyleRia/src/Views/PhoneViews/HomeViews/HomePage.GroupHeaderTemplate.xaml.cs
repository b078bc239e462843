/*
 * Builds the home page's group header rows: a factory returns a 50-high ViewCell that holds a
 * padded white ContentView with a label bound to the item's Title. A nested loader creates one
 * such cell on request through its HomePage reference.
 */
using CyleRia.Controls;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    public partial class HomePage : CustomContentPage
    {
        public DataTemplate LoadDataTemplate()
        {
            // The lambda runs each time content is created, so every header row gets its own label
            // and view instead of sharing one instance.
            DataTemplate template = new DataTemplate(() =>
            {
                Label titleLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = (Color)Application.Current.Resources["DarkPurpleColor"],
                    FontSize = 18,
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["RobotoMedium"]
                };
                // The path "Title" resolves against the cell's binding context.
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));

                ContentView view = new ContentView
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(20, 5),
                    Content = titleLabel
                };

                return new ViewCell
                {
                    View = view,
                    Height = 50
                };
            });

            return template;
        }

        /// <summary>
        /// Builds the group header row from LoadDataTemplate.
        /// </summary>
        private sealed class GroupHeaderTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

            internal object LoadDataTemplate()
            {
                // root must be assigned before this call. CreateContent runs the factory lambda
                // above and returns a new ViewCell.
                return root.LoadDataTemplate().CreateContent();
            }
        }
    }
}
