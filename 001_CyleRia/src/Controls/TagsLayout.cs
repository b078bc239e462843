using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    /// <summary>
    /// Builds one view per ItemsSource entry from ItemTemplate and lays them out left to right,
    /// wrapping onto a new row when the next one does not fit the width. Children are rebuilt when
    /// either property is replaced or a bound collection changes.
    /// </summary>
    public class TagsLayout : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable),
                typeof(TagsLayout),
                null,
                propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                nameof(ItemTemplate),
                typeof(DataTemplate),
                typeof(TagsLayout),
                null,
                propertyChanged: (bindable, oldValue, newValue) => ((TagsLayout)bindable).UpdateItems());

        public static readonly BindableProperty ColumnSpacingProperty =
            BindableProperty.Create(
                nameof(ColumnSpacing),
                typeof(double),
                typeof(TagsLayout),
                6.0,
                propertyChanged: (bindable, oldValue, newValue) => ((TagsLayout)bindable).InvalidateLayout());

        public static readonly BindableProperty RowSpacingProperty =
            BindableProperty.Create(
                nameof(RowSpacing),
                typeof(double),
                typeof(TagsLayout),
                6.0,
                propertyChanged: (bindable, oldValue, newValue) => ((TagsLayout)bindable).InvalidateLayout());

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

        /// <summary>
        /// Horizontal gap between two views of a row.
        /// </summary>
        public double ColumnSpacing
        {
            get => (double)GetValue(ColumnSpacingProperty);
            set => SetValue(ColumnSpacingProperty, value);
        }

        /// <summary>
        /// Vertical gap between two rows.
        /// </summary>
        public double RowSpacing
        {
            get => (double)GetValue(RowSpacingProperty);
            set => SetValue(RowSpacingProperty, value);
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (TagsLayout)bindable;

            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= layout.OnCollectionChanged;

            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += layout.OnCollectionChanged;

            layout.UpdateItems();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateItems();
        }

        private void UpdateItems()
        {
            Children.Clear();

            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                var view = (View)ItemTemplate.CreateContent();
                view.BindingContext = item;
                Children.Add(view);
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Layout.Measure has already taken the padding off the constraints and adds it back
            // to the result.
            return new SizeRequest(ArrangeRows(widthConstraint, heightConstraint, null));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            ArrangeRows(width, height, (child, bounds) =>
                LayoutChildIntoBoundingRegion(child, new Rectangle(x + bounds.X, y + bounds.Y, bounds.Width, bounds.Height)));
        }

        /// <summary>
        /// Places the visible children in rows within width and returns the size they take. A view
        /// moves to a new row only when the current row already holds one, so a view wider than
        /// the layout gets a row of its own, cut to the width. Example: width 100, spacing 6 and
        /// views 50, 40, 30 wide give rows [50, 40] and [30], 96 wide.
        /// </summary>
        private Size ArrangeRows(double width, double height, Action<View, Rectangle> place)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;
            var rowStarted = false;

            foreach (var child in Children.Where(c => c.IsVisible))
            {
                var request = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                var childWidth = Math.Min(request.Width, width);

                if (rowStarted && rowX + ColumnSpacing + childWidth > width)
                {
                    rowY += rowHeight + RowSpacing;
                    rowX = 0;
                    rowHeight = 0;
                    rowStarted = false;
                }

                if (rowStarted)
                    rowX += ColumnSpacing;

                place?.Invoke(child, new Rectangle(rowX, rowY, childWidth, request.Height));

                rowX += childWidth;
                rowStarted = true;
                rowHeight = Math.Max(rowHeight, request.Height);
                usedWidth = Math.Max(usedWidth, rowX);
            }

            return new Size(usedWidth, rowY + rowHeight);
        }
    }
}
