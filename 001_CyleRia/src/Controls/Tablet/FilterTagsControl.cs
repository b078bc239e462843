/*
 * Shows the active filter as a wrapping row of tags, one per length range, option category or
 * media selection, each with a clear icon. Setting Filter, or a width change of more than 50,
 * calls UpdateTags, which rebuilds Children from scratch. A tag's clear tap changes the filter
 * model or its option list, calls ApplyFilter and removes or rebuilds only that tag.
 * OnMeasure/DoMeasurements size the control as a flow of children that wraps onto extra rows,
 * caching child sizes per constraint pair; LayoutChildren places the children with the same
 * wrapping rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FFImageLoading.Forms;
using Prism.Ioc;
using Xamarin.Forms;
using CyleRia.Contracts.Helpers;
using CyleRia.Convertors;
using CyleRia.Extensions;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Controls.Tablet
{
    public class FilterTagsControl : Layout<View>
    {
        /// <summary>
        /// Most option labels a category tag shows before it collapses the rest into a "+N more"
        /// label.
        /// </summary>
        private const int DISPLAYED_FILTER_OPTION_COUNT = 4;
        /// <summary>
        /// Tolerance used to treat a running row width or x offset as zero, i.e. "at the start of a
        /// row".
        /// </summary>
        private const double EPSILON = 0.001;
        /// <summary>
        /// Measured sizes per child, reused across measure passes with the same constraints.
        /// Cleared whenever spacing or the constraints change or a measure is invalidated, so
        /// entries never outlive a layout change.
        /// </summary>
        private readonly Dictionary<View, SizeRequest> measureCache = new Dictionary<View, SizeRequest>();
        /// <summary>
        /// NaN until the first measure, so the first pass with real constraints resets the cache
        /// and records them; DoMeasurements compares against these two values on every pass.
        /// </summary>
        private double _cachedWidthConstraint = double.NaN;
        private double _cachedHeightConstraint = double.NaN;
        /// <summary>
        /// Width seen by the last OnSizeAllocated; a new width must differ from it by more than 50
        /// to trigger a rebuild.
        /// </summary>
        private double _width;
        private double _height;
        /// <summary>
        /// Set while UpdateTags is running, so a nested call returns at once instead of clearing
        /// Children mid-build.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Resolved once from the application's container and used only to estimate tag widths in
        /// ProcessFilterCategory.
        /// </summary>
        private ITextWidthCalculator _textWidthCalculator;

        /// <summary>
        /// Default 6; any change clears the measure cache so the next pass recomputes row heights.
        /// </summary>
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(FilterTagsControl), 6.0, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((FilterTagsControl)bindable).measureCache.Clear());

        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(FilterTagsControl), 6.0, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((FilterTagsControl)bindable).measureCache.Clear());

        /// <summary>
        /// Changing Filter runs OnItemsChanged, which rebuilds the tags.
        /// </summary>
        public static readonly BindableProperty FilterProperty =
            BindableProperty.Create("Filter", typeof(FilterModel), typeof(FilterTagsControl), null, BindingMode.TwoWay, null, OnItemsChanged);

        public static readonly BindableProperty ApplyFilterProperty =
            BindableProperty.Create("ApplyFilter", typeof(ICommand), typeof(AnimatedFrame), null, BindingMode.TwoWay);


        public double ColumnSpacing
        {
            get { return (double)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }

        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }

        public FilterModel Filter
        {
            get { return (FilterModel)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public ICommand ApplyFilter
        {
            get { return (ICommand)GetValue(ApplyFilterProperty); }
            set { SetValue(ApplyFilterProperty, value); }
        }

        public FilterTagsControl()
        {
            var app = Xamarin.Forms.Application.Current as App;
            var container = app?.Container;
            _textWidthCalculator = container.Resolve(typeof(ITextWidthCalculator)) as ITextWidthCalculator;
        }

        /// <summary>
        /// Rebuilds only once the control has a width, because tag fitting compares estimated
        /// widths against Width; before that, the first OnSizeAllocated builds the tags.
        /// </summary>
        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var filterTagsControl = bindable as FilterTagsControl;

            if (filterTagsControl.Width > 0)
                filterTagsControl.UpdateTags();
        }

        /// <summary>
        /// Clears every child and rebuilds tags in a fixed order: length, then Intensity, Level,
        /// Style and Teacher categories, then focus, then media. Wherever it returns, _updating is
        /// reset.
        /// </summary>
        void UpdateTags()
        {
            if (_updating)
                return;
            _updating = true;

            Children.Clear();
            if (Filter == null)
            {
                _updating = false;
                return;
            }

            // A value of -1 means that bound is unset; both set gives a range, one set gives "Up
            // to" or "At least", and neither set adds no length tag.
            if (Filter.MinLength != -1 && Filter.MaxLength != -1)
                AddLengthTag($"{Filter.MinLength} - {Filter.MaxLength} mins");

            if (Filter.MinLength == -1 && Filter.MaxLength != -1)
                AddLengthTag($"Up to {Filter.MaxLength} mins");

            if (Filter.MinLength != -1 && Filter.MaxLength == -1)
                AddLengthTag($"At least {Filter.MinLength} mins");

            if (Filter.FilterCategories != null)
            {
                ProcessFilterCategory(FilterType.Intensity);
                ProcessFilterCategory(FilterType.Level);
                ProcessFilterCategory(FilterType.Style);
                ProcessFilterCategory(FilterType.Teacher);
            }

            if (Filter.FilterFocuseGroups != null)
            {
                // All focus groups' options are flattened into one new list, so they share a
                // single tag, and removing an option later changes this list rather than the
                // groups' own lists.
                var items = Filter.FilterFocuseGroups?.SelectMany(o => o.FilterOptions).ToList();
                if (items != null && items.Count > 0)
                    ProcessFilterCategory(FilterType.Focus, items);
            }

            // The media tag appears only when at least one of the three media types is excluded;
            // with all three included there is nothing to show.
            if (!Filter.IncludeAudio || !Filter.IncludeAudioWithSlides || !Filter.IncludeVideo)
            {
                AddMediaTag();
            }

            // With no tags built, a single placeholder frame is shown: "All Classes", or the
            // keyword text when KeywordSearch is set.
            if (Children.Count == 0)
            {
                var frame = CreateFrame();
                var label = string.IsNullOrEmpty(Filter.KeywordSearch)
                    ? CreateLabel("All Classes", false)
                    : CreateLabel($"Search by keywords: {Filter.KeywordSearch}", false);
                frame.Content = label;
                Children.Add(frame);
            }

            _updating = false;
        }

        /// <summary>
        /// Uses the first category of the given type, and skips the tag when that category is
        /// missing or has no options.
        /// </summary>
        void ProcessFilterCategory(FilterType type)
        {
            var category = Filter.FilterCategories.FirstOrDefault(c => c.Type == type);

            if (category?.FilterOptions != null && category.FilterOptions.Count > 0)
                ProcessFilterCategory(type, category.FilterOptions);
        }

        /// <summary>
        /// Builds one tag for a list of options, or rebuilds it inside prevFrame after a clear.
        /// Labels are added while an estimate fits the width: 24 to start, plus text width and 40
        /// per label. A non-last label must fit within Width - 50, leaving room for the "+N more"
        /// label. Example: Width 300 with text widths 80, 90, 70 gives 144, then 274, which exceeds
        /// 250, so the tag shows the first label and "+2 more".
        /// </summary>
        void ProcessFilterCategory(FilterType type, List<FilterOptionItemModel> items, Frame prevFrame = null)
        {
            var stackLayout = CreateStackLayout();
            var typeImage = CreateTypeImage(type);
            var frame = prevFrame == null ? CreateFrame() : prevFrame;
            stackLayout.Children.Add(typeImage);

            var estimatedTagWidth = 24.0;
            int index = 0;
            foreach (var item in items)
            {
                // At the fifth option the rest collapse; six options give "+2 more".
                if (index == DISPLAYED_FILTER_OPTION_COUNT)
                {
                    stackLayout.Children.Add(CreateLabel($"+{items.Count - DISPLAYED_FILTER_OPTION_COUNT} more", true));
                    break;
                }
                var label = CreateLabel(item.Title);
                estimatedTagWidth += _textWidthCalculator.GetWidth(item.Title) + 40;
                if ((items.Last() == item && estimatedTagWidth > Width) ||
                    (items.Last() != item && estimatedTagWidth > Width - 50))
                {
                    // The option being tested is not shown, so the count includes it: index
                    // options are shown and Count - index are hidden.
                    stackLayout.Children.Add(CreateLabel($"+{items.Count - index} more", true));
                    break;
                }
                // Passing null adds no gesture here; the per-item command is attached below, once
                // the item and frame it captures are known.
                var clear = CreateClearImage(null);
                stackLayout.Children.Add(label);
                stackLayout.Children.Add(clear);
                BoxView boxView = null;
                if (items.Last() != item)
                {
                    boxView = CreateSeparator();
                    stackLayout.Children.Add(boxView);
                }

                // A clear runs ApplyFilter with the option and its type, removes the option from
                // the same list and rebuilds the tag in the same frame. For a category that list
                // is the category's own FilterOptions, so the filter model loses the option too. A
                // hidden option moves up into view after a clear.
                SingleExecutionCommand command = new SingleExecutionCommand(
                    () =>
                    {
                        ApplyFilter?.Execute(new Tuple<FilterOptionItemModel, FilterType>(item, type));

                        items.Remove(item);
                        ProcessFilterCategory(type, items, frame);
                    });
                clear.GestureRecognizers.Add(new TapGestureRecognizer() { Command = command });
                index++;
            }

            frame.Content = stackLayout;
            // A first build adds the frame; a rebuild reuses the frame already in Children and
            // drops it only when the last option was cleared.
            if (prevFrame == null)
                Children.Add(frame);
            else if (items.Count == 0)
                Children.Remove(frame);

            // When clearing left no tags at all, the emptied frame comes back holding the "All
            // Classes" placeholder.
            if (Children.Count == 0)
            {
                var defaultLabel = CreateLabel("All Classes");
                frame.Content = defaultLabel;
                Children.Add(frame);
            }
        }

        /// <summary>
        /// The clear action resets both bounds to -1, the unset value, and removes only this frame
        /// before calling ApplyFilter with null.
        /// </summary>
        void AddLengthTag(string title)
        {
            var frame = CreateFrame();
            var typeImage = CreateTypeImage(FilterType.Length);
            var label = CreateLabel(title);
            var clear = CreateClearImage(new SingleExecutionCommand(
                () =>
                {
                    Filter.MaxLength = -1;
                    Filter.MinLength = -1;
                    Children.Remove(frame);
                    ApplyFilter?.Execute(null);
                })
            );
            var stackLayout = CreateStackLayout();
            stackLayout.Children.Add(typeImage);
            stackLayout.Children.Add(label);
            stackLayout.Children.Add(clear);
            frame.Content = stackLayout;
            Children.Add(frame);
        }

        /// <summary>
        /// Labels only the included media types, with separators between them. The children count
        /// starts at 1 for the type image, so the first label gets no separator: with audio
        /// excluded it shows "Audio w/ Slides", separator, "Video". Clearing includes all three
        /// types again and shows the placeholder if no other tag remains.
        /// </summary>
        void AddMediaTag()
        {
            var frame = CreateFrame();
            var typeImage = CreateTypeImage(FilterType.Media);
            var clear = CreateClearImage(new SingleExecutionCommand(
                () =>
                {
                    Filter.IncludeAudio = true;
                    Filter.IncludeVideo = true;
                    Filter.IncludeAudioWithSlides = true;
                    Children.Remove(frame);
                    ApplyFilter?.Execute(null);
                    if (Children.Count == 0)
                    {
                        var defaultFrame = CreateFrame();
                        var defaultLabel = CreateLabel("All Classes");
                        defaultFrame.Content = defaultLabel;
                        Children.Add(defaultFrame);
                    }
                })
            );
            var stackLayout = CreateStackLayout();
            stackLayout.Children.Add(typeImage);
            if (Filter.IncludeAudio)
                stackLayout.Children.Add(CreateLabel("Audio"));
            if (Filter.IncludeAudioWithSlides)
            {
                if (stackLayout.Children.Count > 1)
                    stackLayout.Children.Add(CreateSeparator());
                stackLayout.Children.Add(CreateLabel("Audio w/ Slides"));
            }

            if (Filter.IncludeVideo)
            {
                if (stackLayout.Children.Count > 1)
                    stackLayout.Children.Add(CreateSeparator());
                stackLayout.Children.Add(CreateLabel("Video"));
            }

            stackLayout.Children.Add(clear);
            frame.Content = stackLayout;
            Children.Add(frame);
        }

        Frame CreateFrame()
        {
            var frame = new Frame();
            frame.Padding = new Thickness(4, 2);
            frame.BackgroundColor = (Color)Application.Current.Resources["LightGreyColor"];
            frame.HeightRequest = 20;
            frame.HasShadow = false;
            frame.CornerRadius = 2;
            frame.Margin = new Thickness(0, 0);
            return frame;
        }

        StackLayout CreateStackLayout()
        {
            return new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        CachedImage CreateTypeImage(FilterType type)
        {
            return new CachedImage()
            {
                Source = (string)new FilterTypeToSquareImageSourceConverter().Convert(type, null, null, null),
                WidthRequest = 16,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// addMinWidthRequest is passed true only for "+N more" labels. The bottom margin is 2 on
        /// Android and -2 on other platforms.
        /// </summary>
        Label CreateLabel(string title, bool addMinWidthRequest = false)
        {
            var label = new Label()
            {
                Text = title,
                FontSize = 13,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["DarkGreyColor"]
            };
            if (addMinWidthRequest)
                label.MinimumWidthRequest = 1000;
            if(Device.RuntimePlatform == "Android")
                label.Margin = new Thickness(0, 0, 0, 2);
            else
                label.Margin = new Thickness(0, 0, 0, -2);
            return label;
        }

        BoxView CreateSeparator()
        {
            var boxView = new BoxView();
            boxView.VerticalOptions = LayoutOptions.Fill;
            boxView.HorizontalOptions = LayoutOptions.Start;
            boxView.WidthRequest = 1;
            boxView.BackgroundColor = (Color)Application.Current.Resources["DarkGreyColor"];
            return boxView;
        }

        /// <summary>
        /// The 10-wide icon sits in a transparent 50-wide ContentView that takes the tap. Its -30
        /// left margin pulls it back over the item before it, so the tap area is wider than the
        /// icon.
        /// </summary>
        ContentView CreateClearImage(ICommand command)
        {
            var clear = new TintedCachedImage()
            {
                Source = "ic_cancel",
                WidthRequest = 10,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TintColor = (Color)Application.Current.Resources["DarkGreyColor"]
            };
            var clearContentView = new ContentView()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(-30, 0, -10, 0),
                WidthRequest = 50,
                BackgroundColor = Color.Transparent,
                Content = clear
            };
            if (command != null)
                clearContentView.GestureRecognizers.Add(new TapGestureRecognizer() { Command = command });
            return clearContentView;
        }

        /// <summary>
        /// Removes padding from the constraints, caps them at WidthRequest or HeightRequest when
        /// those are positive, and clamps negative results to 0; infinite constraints stay
        /// infinite.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            widthConstraint -= Padding.Left + Padding.Right;
            heightConstraint -= Padding.Top + Padding.Bottom;

            if (WidthRequest > 0)
                widthConstraint = Math.Min(widthConstraint, WidthRequest);
            if (HeightRequest > 0)
                heightConstraint = Math.Min(heightConstraint, HeightRequest);
            var finalWidthConstraint = double.IsPositiveInfinity(widthConstraint)
                ? float.PositiveInfinity
                : Math.Max(0, widthConstraint);
            var finalHeightConstraint = double.IsPositiveInfinity(heightConstraint)
                ? float.PositiveInfinity
                : Math.Max(0, heightConstraint);

            return DoMeasurements(finalWidthConstraint, finalHeightConstraint);
        }

        /// <summary>
        /// Measures the children as a flow layout: widths add up along a row with ColumnSpacing
        /// between them and wrap when they pass widthConstraint. The returned height is the tallest
        /// child across all rows times the row count, plus spacing. Example: 3 rows, tallest child
        /// 20, RowSpacing 6 gives (20 + 6) * 3 - 6 = 72.
        /// </summary>
        private SizeRequest DoMeasurements(double widthConstraint, double heightConstraint)
        {
            int numberOfRow = 1;
            double currentWidth = 0.0;
            double currentHeight = 0.0;
            double minWidth = 0.0, minHeight = 0.0;
            double maxWidth = 0.0;

            // Cached sizes are valid only for one constraint pair, so any change empties the cache
            // before children are measured.
            if (!widthConstraint.Equals(_cachedWidthConstraint) || !heightConstraint.Equals(_cachedHeightConstraint))
            {
                measureCache.Clear();
                _cachedWidthConstraint = widthConstraint;
                _cachedHeightConstraint = heightConstraint;
            }

            foreach (var child in Children.Where(c => c.IsVisible))
            {
                if (!measureCache.TryGetValue(child, out var sizeRequest))
                    measureCache[child] = sizeRequest = child.Measure(widthConstraint, heightConstraint);

                currentHeight = Math.Max(currentHeight, sizeRequest.Request.Height);
                var fullChidWidth = sizeRequest.Request.Width + child.Margin.Left + child.Margin.Right;
                var newWidth = Math.Abs(currentWidth) < EPSILON
                    ? fullChidWidth
                    : currentWidth + ColumnSpacing + sizeRequest.Request.Width;

                if (newWidth > widthConstraint)
                {
                    // A child too wide for an empty row stays on it, and the row width is clamped
                    // to the constraint; the next child then wraps because the row is already
                    // full.
                    if (Math.Abs(currentWidth) < EPSILON)
                    {
                        currentWidth = widthConstraint;
                        maxWidth = currentWidth;
                    }
                    else
                    {
                        // Wrapping records the finished row's width and starts the new row with
                        // this child's full width, margins included.
                        numberOfRow++;
                        maxWidth = Math.Max(currentWidth, maxWidth);
                        currentWidth = fullChidWidth;
                    }
                }
                else
                    currentWidth = newWidth;

                minHeight = Math.Max(minHeight, sizeRequest.Minimum.Height);
                minWidth = Math.Max(minWidth, sizeRequest.Minimum.Width);
            }

            // The single-row case keeps the row's width and height unchanged; with several rows
            // the width becomes the widest row.
            if (numberOfRow > 1)
            {
                currentWidth = Math.Max(currentWidth, maxWidth);
                currentHeight = (currentHeight + RowSpacing) * numberOfRow - RowSpacing;
                minHeight = (minHeight + RowSpacing) * numberOfRow - RowSpacing;
            }

            return new SizeRequest(new Size(currentWidth, currentHeight), new Size(minWidth, minHeight));
        }

        /// <summary>
        /// Any invalidation, of this control or a child, discards cached sizes so the next measure
        /// takes new requests.
        /// </summary>
        protected override void InvalidateMeasure()
        {
            measureCache.Clear();
            base.InvalidateMeasure();
        }

        protected override void OnChildMeasureInvalidated()
        {
            measureCache.Clear();
            base.OnChildMeasureInvalidated();
        }

        /// <summary>
        /// Width starts at 0, so the first allocation wider than 50 builds the tags. Example: 0 to
        /// 800 rebuilds, 800 to 830 does not, 800 to 700 does.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && Math.Abs(width - _width) > 50 && Filter != null)
                UpdateTags();
            _width = width;
        }

        /// <summary>
        /// Places visible children left to right, measuring each again with the allocated size
        /// rather than the cache. A child wider than the area is narrowed to its width. A child
        /// that overflows moves to a new row, unless it is first on its row.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var childHeight = 0.0;
            var currentY = y;
            var currentX = x;

            foreach (var child in Children.Where(c => c.IsVisible))
            {
                var request = child.Measure(width, height);
                var childWidth = request.Request.Width + child.Margin.Left + child.Margin.Right;
                var childRequestHeight = request.Request.Height;

                childHeight = Math.Max(childHeight, childRequestHeight);
                if (childWidth > width)
                    childWidth = width;

                // The row advance uses the running maximum height, which already includes the
                // child that is wrapping; it then restarts from 0 for the new row.
                if (currentX + childWidth > width && Math.Abs(currentX - x) > EPSILON)
                {
                    currentX = x;
                    currentY += childHeight + RowSpacing;
                    childHeight = 0;
                }

                var destination = new Rectangle(currentX, currentY, childWidth, childRequestHeight);
                LayoutChildIntoBoundingRegion(child, destination);

                currentX += destination.Width + ColumnSpacing;
            }
        }
    }
}
