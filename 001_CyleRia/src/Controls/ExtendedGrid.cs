/*
 * Lays out one view per item of ItemsSource, each made from ItemTemplate, in a grid of fixed-width
 * columns that is filled row by row. Changes to the source, the template, ItemsPerRow or
 * ParentWidth clear the children and rebuild the whole layout through AddItemsToParent. So do
 * changes inside an observable source and large size changes. UpdateColumnSpacing derives the
 * column count and spacing from the current Width, or from ParentWidth minus margins before
 * layout, together with the template's requested size or ItemsPerRow. A rebuild happens only once
 * a source, a template and a width above 1 are all present.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    public class ExtendedGrid : Grid
    {
        /// <summary>
        /// Width at the last layout, set in UpdateColumnSpacing; Handle_SizeChanged compares the
        /// current Width against it.
        /// </summary>
        private double width;

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
               typeof(IEnumerable),
               typeof(ExtendedGrid),
               null,
               propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                nameof(ItemTemplate),
                typeof(DataTemplate),
                typeof(ExtendedGrid),
                null,
                propertyChanged: OnItemTemplateChanged);

        /// <summary>
        /// Width used before the grid has one of its own; OnParentWidthChanged filters and delays
        /// its changes.
        /// </summary>
        public static readonly BindableProperty ParentWidthProperty =
            BindableProperty.Create(
               nameof(ParentWidth),
               typeof(double),
               typeof(ExtendedGrid),
               (double)0,
               propertyChanged: OnParentWidthChanged);

        /// <summary>
        /// At -1, column width comes from the template's WidthRequest plus horizontal margins. A
        /// positive value sets item width to (width - 20) / ItemsPerRow.
        /// </summary>
        public static readonly BindableProperty ItemsPerRowProperty =
            BindableProperty.Create(
                nameof(ItemsPerRow),
                typeof(int),
                typeof(ExtendedGrid),
                -1,
                propertyChanged: OnItemsPerRowChanged);

        /// <summary>
        /// Raised after each completed layout pass, with null event args.
        /// </summary>
        public event EventHandler ItemUpdated;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public double ParentWidth
        {
            get => (double)GetValue(ParentWidthProperty);
            set => SetValue(ParentWidthProperty, value);
        }

        public int ItemsPerRow
        {
            get => (int)GetValue(ItemsPerRowProperty);
            set => SetValue(ItemsPerRowProperty, value);
        }

        public ExtendedGrid()
        {
            SizeChanged += Handle_SizeChanged;
        }

        /// <summary>
        /// Rebuilds only when the width moved more than 100 from the last layout and now exceeds
        /// 500. For example, 400 to 800 rebuilds, but 800 to 850 does not.
        /// </summary>
        private void Handle_SizeChanged(object sender, EventArgs e)
        {
            if (Math.Abs(this.Width - this.width) > 100 && this.Width > 500)
            {
                this.Children.Clear();
                AddItemsToParent(ItemsSource);
            }
        }

        /// <summary>
        /// Moves the collection-change subscription from the old source to the new one, then
        /// rebuilds; a null source just leaves the grid empty.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldVal, object newVal)
        {
            var newValue = newVal as IEnumerable;
            var control = (ExtendedGrid)bindable;

            if (oldVal is INotifyCollectionChanged oldValueObservable)
            {
                oldValueObservable.CollectionChanged -= control.OnItemsSourceCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newValueObservable)
            {
                newValueObservable.CollectionChanged += control.OnItemsSourceCollectionChanged;
            }

            control.Children.Clear();
            control.AddItemsToParent(newValue);
        }

        /// <summary>
        /// Ignores new widths under 1 and changes smaller than 1, so going from 360 to 360.5 does
        /// nothing.
        /// </summary>
        private static async void OnParentWidthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            double allowedDelta = 1;
            if (Math.Abs((double)newValue) < allowedDelta || Math.Abs((double)oldValue - (double)newValue) < allowedDelta)
            {
                return;
            }

            var control = bindable as ExtendedGrid;

            if (control.ParentWidth > 1)
            {
                // The rebuild runs after half a second; the children are removed then, so items
                // added meanwhile are not added twice.
                await Task.Delay(500);
                control.Children.Clear();
                control.AddItemsToParent(control.ItemsSource);
            }
        }

        /// <summary>
        /// Rebuilds only when both source and template are set; setting the template to null keeps
        /// the current children.
        /// </summary>
        private static void OnItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ExtendedGrid)bindable;
            if (control.ItemsSource != null && control.ItemTemplate != null)
            {
                control.Children.Clear();
                control.AddItemsToParent(control.ItemsSource);
            }
        }

        /// <summary>
        /// Returns the row height, which is the template's HeightRequest plus its vertical margins,
        /// after setting the columns, ColumnSpacing and Padding. A separate view created from the
        /// template supplies these sizes.
        /// </summary>
        private double UpdateColumnSpacing()
        {
            this.width = this.Width;

            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            var width = Width > 0 ? Width : ParentWidth - Margin.Left - Margin.Right;

            int itemWidth = 0;
            var child = (View)ItemTemplate.CreateContent();
            if (ItemsPerRow == -1)
            {
                itemWidth = (int)(child.WidthRequest + child.Margin.Left + child.Margin.Right);
            }
            else
            {
                itemWidth = (int)((width - 20) / ItemsPerRow);
            }

            // Example with ItemsPerRow -1, item width 150 and width 400: 2 columns, diff 100.
            // Since 100 / 1 exceeds 150 / 3 (integer 50), spacing is 50 and padding 25 per side,
            // and 2*150 + 50 + 50 = 400. With item width 110 and width 360: 3 columns, diff 30,
            // spacing 15, no padding.
            int columns = (int)width / itemWidth;
            var diff = width - columns * itemWidth;
            double space = 0;
            if (columns < 3 && diff / (columns - 1) > itemWidth / 3)
            {
                space = diff / columns;
                this.Padding = new Thickness((space / 2), 0);
            }
            else
            {
                space = diff / (columns - 1);
                this.Padding = 0;
            }

            this.ColumnSpacing = space;

            for (int i = 0; i < columns; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)itemWidth });
            }

            return child.HeightRequest + child.Margin.Top + child.Margin.Bottom;
        }

        /// <summary>
        /// Callers clear Children first, and this method only adds. Items are placed row by row:
        /// with 3 columns, 7 items fill rows 0 and 1 plus one cell of row 2, and three row
        /// definitions are added.
        /// </summary>
        private void AddItemsToParent(IEnumerable newValue)
        {
            if (newValue != null && ItemTemplate != null)
            {
                if (this.Width > 1 || this.ParentWidth > 1)
                {
                    var itemHeight = UpdateColumnSpacing();
                    int columns = this.ColumnDefinitions.Count;
                    int column = 0;
                    int row = 0;

                    foreach (var item in newValue)
                    {
                        // A row definition is added each time a new line of items starts.
                        if (column == 0)
                        {
                            RowDefinitions.Add(new RowDefinition { Height = (GridLength)itemHeight });
                        }

                        Children.Add(CreateChildView(item), column, row);
                        if (column + 1 == columns)
                        {
                            column = 0;
                            row++;
                        }
                        else
                        {
                            column++;
                        }
                    }

                    ItemUpdated?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The item is stored on the template as its binding context value, which the template
        /// applies to the view it creates next.
        /// </summary>
        private View CreateChildView(object item)
        {
            ItemTemplate.SetValue(BindableObject.BindingContextProperty, item);
            return (View)ItemTemplate.CreateContent();
        }

        /// <summary>
        /// A Reset empties the grid without rebuilding. Any other change rebuilds all children from
        /// the current ItemsSource.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.Children.Clear();
                return;
            }

            if (e.OldItems != null)
            {
                this.Children.Clear();
            }

            if (e.NewItems != null)
            {
                this.Children.Clear();
            }

            AddItemsToParent(ItemsSource);
        }

        /// <summary>
        /// Only positive values rebuild, so switching back to -1 keeps the current layout until
        /// another change.
        /// </summary>
        private static void OnItemsPerRowChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ExtendedGrid;
            if (control.ItemsPerRow > 0)
            {
                control.Children.Clear();
                control.AddItemsToParent(control.ItemsSource);
            }
        }
    }
}
