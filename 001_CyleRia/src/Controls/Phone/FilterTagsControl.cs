using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using Xamarin.Forms;
using CyleRia.Convertors;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Controls.Phone
{
    /// <summary>
    /// Read-only summary of the active filter: one tag per filter kind, wrapped over as many rows
    /// as needed. Unlike the tablet control the tags cannot be cleared one by one; the owner adds
    /// a tap gesture that opens the filter page, and the tags let taps through to it.
    /// </summary>
    public class FilterTagsControl : TagsLayout
    {
        public static readonly BindableProperty FilterProperty =
            BindableProperty.Create(
                nameof(Filter),
                typeof(FilterModel),
                typeof(FilterTagsControl),
                null,
                propertyChanged: (bindable, oldValue, newValue) => ((FilterTagsControl)bindable).UpdateTags());

        public FilterModel Filter
        {
            get => (FilterModel)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        public FilterTagsControl()
        {
            Padding = new Thickness(15, 10);
            ItemTemplate = new DataTemplate(() => new TagView());
        }

        private void UpdateTags()
        {
            ItemsSource = GetTags(Filter);
        }

        /// <summary>
        /// Tags in the tablet's order: length, intensity, level, style, teacher, focus, media. The
        /// texts come from the filter model; the options of a kind are joined, e.g. "Gentle,
        /// Strong". With nothing active a single tag reads "All Classes", or names the keyword
        /// search when there is one.
        /// </summary>
        private static List<Tuple<FilterType, string>> GetTags(FilterModel filter)
        {
            var tags = new List<Tuple<FilterType, string>>();

            if (filter == null)
                return tags;

            if (filter.MinLength != -1 || filter.MaxLength != -1)
                tags.Add(Tuple.Create(FilterType.Length, filter.LengthString));

            foreach (var type in new[] { FilterType.Intensity, FilterType.Level, FilterType.Style, FilterType.Teacher })
            {
                // Only the first category of each type counts, as on the tablet.
                var options = filter.FilterCategories?.FirstOrDefault(c => c.Type == type)?.FilterOptions;
                AddOptionsTag(tags, type, options);
            }

            AddOptionsTag(tags, FilterType.Focus, filter.FilterFocuseGroups?.Where(g => g.FilterOptions != null).SelectMany(g => g.FilterOptions).ToList());

            // Media is a filter only when at least one of the three kinds is left out.
            if (!filter.IncludeAudio || !filter.IncludeAudioWithSlides || !filter.IncludeVideo)
                tags.Add(Tuple.Create(FilterType.Media, filter.MediaString));

            if (tags.Count == 0)
            {
                tags.Add(Tuple.Create(FilterType.None, string.IsNullOrEmpty(filter.KeywordSearch)
                    ? "All Classes"
                    : $"Search by keywords: {filter.KeywordSearch}"));
            }

            return tags;
        }

        private static void AddOptionsTag(List<Tuple<FilterType, string>> tags, FilterType type, List<FilterOptionItemModel> options)
        {
            if (options != null && options.Count > 0)
                tags.Add(Tuple.Create(type, string.Join(", ", options.Select(o => o.Title))));
        }

        /// <summary>
        /// Grey tag with the filter kind's icon (none for the placeholder tag) and its text.
        /// </summary>
        private class TagView : Frame
        {
            private readonly CachedImage _image;
            private readonly Label _label;

            public TagView()
            {
                Padding = new Thickness(6, 3);
                HasShadow = false;
                CornerRadius = 2;
                BackgroundColor = GetColor("LightGreyColor", Color.LightGray);
                InputTransparent = true;

                _image = new CachedImage
                {
                    WidthRequest = 16,
                    HeightRequest = 16,
                    VerticalOptions = LayoutOptions.Center
                };

                _label = new Label
                {
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = GetColor("DarkGreyColor", Color.DimGray)
                };

                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 6,
                    Children = { _image, _label }
                };
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                if (!(BindingContext is Tuple<FilterType, string> tag))
                    return;

                _image.IsVisible = tag.Item1 != FilterType.None;
                _image.Source = _image.IsVisible
                    ? (ImageSource)(string)new FilterTypeToSquareImageSourceConverter().Convert(tag.Item1, null, null, null)
                    : null;
                _label.Text = tag.Item2;
            }

            private static Color GetColor(string key, Color fallback)
            {
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color)
                    return color;

                return fallback;
            }
        }
    }
}
