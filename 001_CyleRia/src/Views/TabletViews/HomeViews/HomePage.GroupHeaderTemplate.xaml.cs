/*
 * Builds, in code, the header view for a group: a grid with a title label at the start and an
 * outlined button at the end. The label and button text bind to the group item through converters.
 * The button's command and enabled state bind to the page's view model through `root`, so `root`
 * and `parentValues` must be set before `LoadDataTemplate` runs. Resources resolve from the parent
 * elements first, then from the application.
 */
namespace CyleRia.Views.TabletViews.HomeViews
{
    using Xamarin.Forms;
    using CyleRia.Controls;

    public partial class HomePage : CyleRia.Controls.CustomContentPage
    {
        private sealed partial class LabelTemplateLoader
        {
            /// <summary>
            /// Searched in array order by `FindResource`, so an earlier element's resource hides
            /// the same key further on.
            /// </summary>
            internal object[] parentValues;
            internal HomePage root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    HeightRequest = 84d,
                    Margin = new Thickness(0d, 22d),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start
                };
                // Binds relative to the group item that is the header's binding context.
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title", converter: (IValueConverter)FindResource("stringCaseConverter")));
                titleLabel.FontSize = 20d;
                titleLabel.FontFamily = GetResource<string>("RobotoMedium");
                titleLabel.VerticalOptions = LayoutOptions.Center;
                titleLabel.VerticalTextAlignment = TextAlignment.End;
                titleLabel.TextColor = (Color)FindResource("DarkPurpleColor");
                grid.Children.Add(titleLabel);

                var viewAllButton = new RoundButton
                {
                    HorizontalOptions = LayoutOptions.End
                };
                viewAllButton.SetValue(RoundButton.FilledBackgroundProperty, false);
                viewAllButton.WidthRequest = 160d;
                viewAllButton.HeightRequest = 40d;
                viewAllButton.SetBinding(RoundButton.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("groupItemToButtonTitleConvertor")));
                viewAllButton.VerticalOptions = LayoutOptions.Center;
                // Setting `root` as the source makes the path resolve against the page's view
                // model rather than the group item.
                viewAllButton.SetBinding(AnimatedFrame.CommandProperty, new Binding("BindingContext.ViewAllItemsCommandTablet", source: root));
                // The whole group item is passed as the parameter, so the command knows which
                // group to show in full.
                viewAllButton.SetBinding(AnimatedFrame.CommandParameterProperty, new Binding("."));
                viewAllButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsInternetConnectivity", source: root));
                grid.Children.Add(viewAllButton);

                return grid;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                // Reached when `parentValues` is null or no `VisualElement` in it holds the key.
                return Application.Current.Resources[key];
            }
        }
    }
}
