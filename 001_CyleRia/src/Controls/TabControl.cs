/*
 * Draws a horizontal tab strip on a Grid. Each TabItem in ItemsSource becomes a column holding its
 * title label over an underline box. The selected tab uses the dark purple resource color with a
 * 3-unit underline, and the others use grey with a 1-unit underline. Every notification from the
 * collection rebuilds all columns and children from scratch. A tap restyles every built tab
 * through UpdateState, then runs SelectTabCommand with that tab's index when it can execute.
 * _tabItems keeps the built elements so that restyling needs no rebuild.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using CyleRia.Extensions;
using CyleRia.Models.Views;

namespace CyleRia.Controls
{
    public class TabControl : Grid
    {
        public static readonly BindableProperty SelectTabCommandProperty = BindableProperty.Create(nameof(SelectTabCommand),
            typeof(ICommand), typeof(TabControl), default(ICommand), BindingMode.TwoWay);

        public ICommand SelectTabCommand
        {
            get => (ICommand)GetValue(SelectTabCommandProperty);
            set => SetValue(SelectTabCommandProperty, value);
        }

        /// <summary>
        /// The default value creator gives each instance its own empty collection instead of one
        /// shared default.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(ObservableCollection<TabItem>), typeof(TabControl),
            defaultValue: null, BindingMode.TwoWay,
            defaultValueCreator: bindable => new ObservableCollection<TabItem>());

        public ObservableCollection<TabItem> ItemsSource
        {
            get => (ObservableCollection<TabItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private List<TabItemElement> _tabItems;

        public TabControl()
        {
            BackgroundColor = Color.White;
            Padding = 0;
            VerticalOptions = LayoutOptions.Start;
            HeightRequest = 40;
            ColumnSpacing = 0;
            Margin = 0;

            // Runs before the handler is attached, so it causes no rebuild.
            ItemsSource.Clear();
            // Subscribes only to the collection present at construction, which is the one from the
            // default value creator; a collection assigned later is not subscribed here.
            ItemsSource.CollectionChanged += ItemsSourceCollectionChanged;
        }

        private void ItemsSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateTabs();
        }

        /// <summary>
        /// Each tab is placed in the column equal to its TabIndex while one star column is added
        /// per tab; three tabs with indices 0, 1 and 2 get three equal columns.
        /// </summary>
        private void UpdateTabs()
        {
            _tabItems = new List<TabItemElement>();

            ColumnDefinitions.Clear();
            Children.Clear();

            foreach (var tab in ItemsSource)
            {
                // CreateTab also adds the tab's view to the grid's children, not just returning
                // the element.
                _tabItems.Add(CreateTab(tab));
            }

            for (int i = 0; i < _tabItems.Count; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
        }

        private TabItemElement CreateTab(TabItem tab)
        {
            var color = tab.IsSelected ? (Color)App.Current.Resources["DarkPurpleColor"] : (Color)App.Current.Resources["GreyColor"];
            var height = tab.IsSelected ? 3 : 1;
            var label = new Label
            {
                Text = tab.Title,
                FontSize = 14,
                TextColor = color,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var boxView = new BoxView
            {
                BackgroundColor = color,
                HeightRequest = height,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            };
            var tabItem = new TabItemElement
            {
                Label = label,
                BoxView = boxView,
                TabIndex = tab.TabIndex,
                IsSelected = tab.IsSelected
            };

            var container = new Grid();
            // The tap target is the container grid, so a tap anywhere in the column selects it,
            // not only a tap on the text.
            container.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new SingleExecutionCommand(() =>
                {
                    // Restyling first means the strip reflects the tap even when the command is
                    // null or refuses; the TabItem objects in ItemsSource keep their own
                    // IsSelected values.
                    UpdateState(tab.TabIndex);

                    if (SelectTabCommand != null && SelectTabCommand.CanExecute(tab.TabIndex))
                        SelectTabCommand.Execute(tab.TabIndex);
                })
            });
            container.Children.Add(label);
            container.Children.Add(boxView);

            // Places the container at column TabIndex in row 0.
            Children.Add(container, tab.TabIndex, 0);

            return tabItem;
        }

        /// <summary>
        /// Matches tabs by TabIndex, so tabs sharing an index would all be styled as selected.
        /// </summary>
        private void UpdateState(int selectedIndex)
        {
            var unselectedColor = (Color)App.Current.Resources["GreyColor"];
            var selectedColor = (Color)App.Current.Resources["DarkPurpleColor"];

            foreach (var tabItem in _tabItems)
            {
                tabItem.IsSelected = tabItem.TabIndex == selectedIndex;
                tabItem.BoxView.BackgroundColor = tabItem.IsSelected ? selectedColor : unselectedColor;
                tabItem.Label.TextColor = tabItem.IsSelected ? selectedColor : unselectedColor;
                tabItem.BoxView.HeightRequest = tabItem.IsSelected ? 3 : 1;
            }
        }

        /// <summary>
        /// Holds the built label and underline together with a copy of the tab's index and
        /// selection state; UpdateState reads and writes these fields rather than the source
        /// TabItem.
        /// </summary>
        private class TabItemElement
        {
            public Label Label;
            public BoxView BoxView;
            public bool IsSelected;
            public int TabIndex;
        }
    }
}
