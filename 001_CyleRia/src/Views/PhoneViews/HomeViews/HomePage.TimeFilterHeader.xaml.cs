/*
 * Builds, in code, the header shown above the home page's list: a grid with a title row and a row
 * of five time-range buttons, visible only while IsSelectedClasses is true. LoadTimeFilterHeader
 * puts shared styles into the grid's resources, places the title, then calls AddTimeFilter once
 * per column. Each button sends its range string to SelectTimeFilterCommand. FindStaticResource
 * supplies the colours and converter, looking in page resources before application resources, and
 * ListHeaderTemplateLoader lets a template build the header through its page.
 */
using Xamarin.Forms;
using CyleRia.Controls;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    public partial class HomePage
    {
        #region Templates

        private object LoadTimeFilterHeader()
        {
            var grid = new Grid
            {
                ColumnSpacing = 5d,
                Padding = new Thickness(20d, 0d)
            };
            grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelectedClasses"));

            // Filter buttons are greyed out while offline
            var offlineTrigger = new DataTrigger(typeof(AnimatedFrame))
            {
                Binding = new Binding("IsInternetConnectivity"),
                Value = "False"
            };
            offlineTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindStaticResource("GreyColor") });

            // The style has no key, so it applies implicitly to every AnimatedFrame inside this
            // grid. Its Grid.Row setter is what puts each filter button in row 1, since
            // AddTimeFilter sets only the column.
            var filterFrameStyle = new Style(typeof(AnimatedFrame));
            filterFrameStyle.Triggers.Add(offlineTrigger);
            filterFrameStyle.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
            filterFrameStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindStaticResource("LightPurpleColor") });
            filterFrameStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 20f });
            filterFrameStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            filterFrameStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d) });
            filterFrameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(4d, 0d) });
            // A Binding given as a setter value is applied as a binding, so each button is
            // disabled while IsInternetConnectivity is false, alongside the grey background from
            // the trigger.
            filterFrameStyle.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = new Binding("IsInternetConnectivity") });
            grid.Resources.Add(filterFrameStyle);

            var filterLabelStyle = new Style(typeof(Label));
            filterLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            filterLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            filterLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            filterLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            filterLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            filterLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            // Stored under a key as well, though AddTimeFilter receives this style object directly
            // and assigns it to each label.
            grid.Resources.Add("filterLabel", filterLabelStyle);

            var titleRow = new RowDefinition();
            // Both rows take their height from IsSelectedClasses through the same converter, so
            // they change together with the grid's visibility.
            titleRow.SetBinding(RowDefinition.HeightProperty, new Binding("IsSelectedClasses", converter: (IValueConverter)FindStaticResource("isShownHomeHeaderConvertor")));
            grid.RowDefinitions.Add(titleRow);

            var filterRow = new RowDefinition();
            filterRow.SetBinding(RowDefinition.HeightProperty, new Binding("IsSelectedClasses", converter: (IValueConverter)FindStaticResource("isShownHomeHeaderConvertor")));
            grid.RowDefinitions.Add(filterRow);

            // Five equal star columns, one per filter button. The title spans all five.
            for (int column = 0; column < 5; column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Text = "Get Started Now – Select a Length",
                Margin = new Thickness(0d, 15d, 0d, 0d),
                FontSize = 14d,
                TextColor = (Color)FindStaticResource("DarkPurpleColor")
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            Grid.SetColumnSpan(titleLabel, 5);
            grid.Children.Add(titleLabel);

            // Each call places one button. For example, column 2 with "30-45" puts a button
            // labelled 30-45 mins in the third column, and tapping it runs SelectTimeFilterCommand
            // with the string "30-45".
            AddTimeFilter(grid, 0, "-20", "< 20 mins", filterLabelStyle);
            AddTimeFilter(grid, 1, "20-30", "20-30 mins", filterLabelStyle);
            AddTimeFilter(grid, 2, "30-45", "30-45 mins", filterLabelStyle);
            AddTimeFilter(grid, 3, "45-60", "45-60 mins", filterLabelStyle);
            AddTimeFilter(grid, 4, "60-", "> 1 hour", filterLabelStyle);

            return grid;
        }

        /// <summary>
        /// The frame gets no row here; the implicit style from LoadTimeFilterHeader places it in
        /// row 1, so it must be added to a grid carrying that style. The command is a binding
        /// resolved through the frame's binding context, while the parameter is a fixed string.
        /// </summary>
        private static void AddTimeFilter(Grid grid, int column, string parameter, string text, Style labelStyle)
        {
            var filterFrame = new AnimatedFrame();
            Grid.SetColumn(filterFrame, column);
            filterFrame.SetBinding(AnimatedFrame.CommandProperty, new Binding("SelectTimeFilterCommand"));
            filterFrame.SetValue(AnimatedFrame.CommandParameterProperty, parameter);
            filterFrame.Content = new Label
            {
                Style = labelStyle,
                Text = text
            };
            grid.Children.Add(filterFrame);
        }

        /// <summary>
        /// Looks the key up in the page's own resources first, then in the application's, and
        /// returns null when neither holds it.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Builds the list header, the time filter buttons, from LoadTimeFilterHeader.
        /// </summary>
        private sealed class ListHeaderTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

            /// <summary>
            /// root must be assigned before this runs, because the header is built by calling
            /// LoadTimeFilterHeader on that page.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.LoadTimeFilterHeader();
            }
        }

        #endregion
    }
}
