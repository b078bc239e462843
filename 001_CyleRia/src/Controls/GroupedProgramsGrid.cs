/*
 * Lays out grouped program categories in a grid. Each category that has programs gets a header row
 * spanning every column, and its programs then fill fixed-width columns row by row. The column
 * count, column spacing and item row height come from building ItemTemplate once and measuring its
 * WidthRequest, HeightRequest and margins against the grid's width. A new ItemsSource, an item
 * added to or removed from the collection, or a width change of more than 10 units each clears all
 * children and rebuilds through AddItemsToParent. ItemTemplate and HeaderTemplate are instantiated
 * during every rebuild, so they need to be set before items arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using CyleRia.Models.Views;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    public class GroupedProgramsGrid : Grid
    {
        /// <summary>
        /// A new value rebuilds the grid at once and, if the collection raises change
        /// notifications, subscribes to them.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource),
                typeof(IEnumerable<ProgramCategoryModel>),
                typeof(GroupedProgramsGrid),
                defaultBindingMode: BindingMode.OneWay,
                defaultValue: default(IEnumerable<ProgramCategoryModel>),
                propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate),
                typeof(DataTemplate),
                typeof(GroupedProgramsGrid),
                defaultBindingMode: BindingMode.OneWay,
                defaultValue: default(DataTemplate));

        public static readonly BindableProperty HeaderTemplateProperty =
            BindableProperty.Create(nameof(HeaderTemplate),
                typeof(DataTemplate),
                typeof(GroupedProgramsGrid),
                defaultBindingMode: BindingMode.OneWay,
                defaultValue: default(DataTemplate));

        /// <summary>
        /// Width seen at the last column calculation, set in UpdateColumnSpacing and compared in
        /// OnSizeChanged. It starts at 0, so the first measured width above 10 triggers a layout.
        /// </summary>
        private double width;
        /// <summary>
        /// Private, yet still bindable through ItemsSourceProperty, which is how values reach it.
        /// </summary>
        private IEnumerable<ProgramCategoryModel> ItemsSource
        {
            get => (IEnumerable<ProgramCategoryModel>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        public GroupedProgramsGrid()
        {
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Relayout only after a width change of more than 10 units to a measured width, which
        /// skips small jitter and unmeasured size passes.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            var treshold = 10;
            if (Math.Abs(Width - width) > treshold && Width > 0)
            {
                Children.Clear();
                AddItemsToParent(ItemsSource);
            }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldVal, object newVal)
        {
            // A null or non-matching value becomes null, and AddItemsToParent then leaves the grid
            // cleared and empty.
            var viewModels = newVal as IEnumerable<ProgramCategoryModel>;
            var gridView = (GroupedProgramsGrid)bindable;
            if (viewModels is INotifyCollectionChanged dataSource)
            {
                dataSource.CollectionChanged += gridView.OnItemsSourceCollectionChanged;
            }
            gridView.Children.Clear();
            gridView.AddItemsToParent(viewModels);
        }

        /// <summary>
        /// Worked example: Width 400 with padding 10 on each side gives 380. A template 100 wide
        /// with margins 5 and 5 gives 110. That yields 380/110 = 3 columns, 380 - 330 = 50 free,
        /// and a spacing of 25. The method returns the template height plus its vertical margins,
        /// which becomes the height of each item row.
        /// </summary>
        private double UpdateColumnSpacing()
        {
            width = Width;
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            var elementView = (View)ItemTemplate.CreateContent();
            var totalRowWidth = Width - Padding.Left - Padding.Right;
            var widthTemplate = elementView.WidthRequest + elementView.Margin.Left + elementView.Margin.Right;

            // Integer division floors the count, kept at one column at least; a single column
            // gets no spacing.
            var columnCount = Math.Max(1, (int)totalRowWidth / (int)widthTemplate);
            var free = totalRowWidth - columnCount * widthTemplate;
            ColumnSpacing = columnCount > 1 ? free / (columnCount - 1) : 0;

            for (var i = 0; i < columnCount; i++)
            {
                // Every column is exactly one template wide. The leftover width goes into
                // ColumnSpacing, so the columns span the full inner width.
                ColumnDefinitions.Add(new ColumnDefinition { Width = elementView.WidthRequest + elementView.Margin.Left + elementView.Margin.Right });
            }
            return elementView.HeightRequest + elementView.Margin.Top + elementView.Margin.Bottom;
        }

        /// <summary>
        /// Returns the header height including its margins, or null when HeightRequest is not
        /// positive (it is -1 if unset). In that case header rows use Auto height.
        /// </summary>
        private double? GetSizeOfTemplate(DataTemplate template)
        {
            var elementView = (View)template.CreateContent();

            return elementView.HeightRequest > 0 ? (double?)(elementView.HeightRequest + elementView.Margin.Top + elementView.Margin.Bottom) : null;
        }

        /// <summary>
        /// Trace with 3 columns: category A has 4 programs, so its header goes in row 0, programs
        /// in row 1 columns 0 to 2, and one more in row 2 column 0. Because columnIndex is then 1,
        /// category B starts by moving to row 3. Categories with null or empty Programs get no
        /// header at all.
        /// </summary>
        private void AddItemsToParent(IEnumerable<ProgramCategoryModel> newValue)
        {
            if (newValue != null)
            {
                var rowHeight = UpdateColumnSpacing();
                var headerHeight = GetSizeOfTemplate(HeaderTemplate);
                var columnCount = ColumnDefinitions.Count;
                var rowIndex = 0;
                var columnIndex = 0;

                foreach (var item in newValue)
                {
                    if (item.Programs != null && item.Programs.Count > 0)
                    {
                        // Closes a partly filled row left by the previous category, so every
                        // header starts on a fresh row.
                        if (columnIndex > 0)
                        {
                            columnIndex = 0;
                            rowIndex++;
                        }
                        if (headerHeight != null)
                        {
                            RowDefinitions.Add(new RowDefinition { Height = (double)headerHeight });
                        }
                        else
                        {
                            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        }
                        // The header spans column 0 through columnCount, one row tall.
                        Children.Add(CreateChildView(HeaderTemplate, item), 0, columnCount, rowIndex, rowIndex + 1);
                        rowIndex++;

                        foreach (var program in item.Programs)
                        {
                            // A new item row is added only at the first column, so row definitions
                            // match the number of rows actually used.
                            if (columnIndex == 0)
                            {
                                RowDefinitions.Add(new RowDefinition { Height = rowHeight });
                            }

                            Children.Add(CreateChildView(ItemTemplate, program), columnIndex, rowIndex);
                            if (columnIndex + 1 == columnCount)
                            {
                                columnIndex = 0;
                                rowIndex++;
                            }
                            else
                            {
                                columnIndex++;
                            }
                        }
                    }

                }
            }

        }

        /// <summary>
        /// The BindingContext is recorded on the shared template just before CreateContent, so the
        /// created view gets this item. The next call overwrites it.
        /// </summary>
        private View CreateChildView(DataTemplate template, object item)
        {
            template.SetValue(BindingContextProperty, item);
            return (View)template.CreateContent();
        }
        /// <summary>
        /// Any added or removed item triggers a full rebuild, since headers and programs occupy
        /// several children per category.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset only clears. It rebuilds only if it carries OldItems or NewItems, so a Reset
            // without them leaves the grid empty. A change that has both lists rebuilds twice.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                Children.Clear();
            }
            if (e.OldItems != null)
            {
                Children.Clear();
                AddItemsToParent(ItemsSource);
            }

            if (e.NewItems != null)
            {
                Children.Clear();
                AddItemsToParent(ItemsSource);
            }
        }
    }
}
