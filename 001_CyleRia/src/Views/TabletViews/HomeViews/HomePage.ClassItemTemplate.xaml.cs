/*
 * Builds, in code, the card cell that shows one class item: a 230-wide grid with four rows holding
 * a layered thumbnail band, a details strip, a one-unit divider, and a rating row. Every visual is
 * bound to properties of the cell's item, and a tap on the card sends that item to
 * SelectItemCommand on the page's own BindingContext. Colors, styles and converters come through
 * GetTemplateResource, which looks in the page's resources before the application's.
 * ClassItemTemplateLoader hands out a fresh cell on each call by delegating to CreateClassItemCell
 * on the page it holds.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Helpers;

namespace CyleRia.Views.TabletViews.HomeViews {
    public partial class HomePage : CustomContentPage {

        /// <summary>
        /// Each call builds a new, unshared view tree, so two cells never share controls. The rows
        /// sum to 171 units (120 + 30 + 1 + 20) inside a cell whose Height is set to 190.
        /// </summary>
        private ViewCell CreateClassItemCell()
        {
            var grid = new Grid { WidthRequest = 230 };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            var tap = new TapGestureRecognizer();
            // The binding source is the page, not the cell, so the command comes from the page's
            // view model while the parameter on the next line is the cell's own item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectItemCommand", source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            var thumbnail = new CachedImage
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                LoadingPlaceholder = "ic_placeholder_preview",
                ErrorPlaceholder = "ic_placeholder_preview",
                Aspect = Aspect.AspectFill
            };
            thumbnail.SetBinding(CachedImage.SourceProperty, "ImageUrlThumb");
            thumbnail.SetBinding(VisualElement.OpacityProperty, "Opacity");
            Grid.SetRow(thumbnail, 0);
            grid.Children.Add(thumbnail);

            // A vertical margin of 25 narrows this tint to the middle 70 units of the 120-unit
            // image row (25 + 70 + 25), giving the name and author text a band to sit on.
            var shade = new BoxView
            {
                Margin = new Thickness(0, 25),
                Color = (Color)GetTemplateResource("LightBrownColor"),
                Opacity = 0.8,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(shade, 0);
            grid.Children.Add(shade);

            var nameLabel = new Label
            {
                Margin = new Thickness(14, 36),
                TextColor = Color.White,
                FontFamily = GetResource<string>("RobotoMedium"),
                FontSize = 12,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)GetTemplateResource("stringCaseConverter")));
            Grid.SetRow(nameLabel, 0);
            grid.Children.Add(nameLabel);

            // The avatar's 14 left margin lines up with nameLabel, and its top margin of 65 puts
            // it just under the name, which starts at 36.
            var avatar = new CachedImage
            {
                Source = "ic_avatar",
                HeightRequest = 20,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(14, 65, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(avatar, 0);
            grid.Children.Add(avatar);

            // Children added later in a Grid draw above earlier ones. This white wash therefore
            // covers the thumbnail, tint, name and avatar whenever IsEnabled is false after the
            // inverseBooleanConverter resource is applied.
            var disabledOverlay = new BoxView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Opacity = 0.7,
                BackgroundColor = Color.White
            };
            disabledOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", converter: (IValueConverter)GetTemplateResource("inverseBooleanConverter")));
            Grid.SetRow(disabledOverlay, 0);
            grid.Children.Add(disabledOverlay);

            // The text is added after the overlay, so it stays readable on top of it, and it shows
            // and hides with the overlay because both bindings are the same.
            var noAccessLabel = new Label
            {
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#98278F"),
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center
            };
            noAccessLabel.SetBinding(Label.TextProperty, new Binding(".", source: BindingHelper.NoAccessMessage));
            noAccessLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEnabled", converter: (IValueConverter)GetTemplateResource("inverseBooleanConverter")));
            Grid.SetRow(noAccessLabel, 0);
            grid.Children.Add(noAccessLabel);

            // The left margin of 34 equals the avatar's 14 left margin plus its 20 height request.
            // This label is added after the overlay, so the overlay does not cover it.
            var authorLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(34, 68, 0, 0),
                TextColor = Color.White,
                FontSize = 12
            };
            authorLabel.SetBinding(Label.TextProperty, "Authour");
            Grid.SetRow(authorLabel, 0);
            grid.Children.Add(authorLabel);

            var detailsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 5,
                VerticalOptions = LayoutOptions.Center
            };
            // The columns are: level text sized to fit, a 1-unit divider, 50 units for the
            // intensity images, a star column that nothing is placed in, 15 units for the clock,
            // and 45 units for the duration. The empty star column takes the spare width and
            // pushes the clock and duration to the right edge.
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });

            var levelLabel = new Label
            {
                FontSize = 12,
                TextColor = (Color)GetTemplateResource("BlackColor"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            levelLabel.SetBinding(Label.TextProperty, "Level");
            Grid.SetColumn(levelLabel, 0);
            detailsGrid.Children.Add(levelLabel);

            var levelDivider = new BoxView
            {
                Style = (Style)GetTemplateResource("VerticalBoxDivider"),
                Margin = new Thickness(0, 5)
            };
            Grid.SetColumn(levelDivider, 1);
            detailsGrid.Children.Add(levelDivider);

            var intensityImages = new RepeatedImage
            {
                Margin = new Thickness(3, 5, 0, 5),
                VerticalOptions = LayoutOptions.Center
            };
            // The intensityStringToImagesCountConverter resource turns the item's Intensity into
            // the number of drop images that RepeatedImage repeats.
            intensityImages.SetBinding(RepeatedImage.NumberOfImagesProperty, new Binding("Intensity", converter: (IValueConverter)GetTemplateResource("intensityStringToImagesCountConverter")));
            intensityImages.SetValue(RepeatedImage.ImageSourceProperty, "ic_drop");
            Grid.SetColumn(intensityImages, 2);
            detailsGrid.Children.Add(intensityImages);

            var clockImage = new CachedImage
            {
                Source = "ic_clock",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 25,
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(clockImage, 4);
            detailsGrid.Children.Add(clockImage);

            var durationLabel = new Label
            {
                FontSize = 12,
                Margin = new Thickness(0, -2, 0, -1),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)GetTemplateResource("BlackColor")
            };
            // TotalMinutes is a double, and N0 rounds it to a whole number, so a Duration of 44.6
            // minutes shows "45 min". Larger values get the culture's group separator, as in
            // "1,200 min".
            durationLabel.SetBinding(Label.TextProperty, new Binding("Duration.TotalMinutes", stringFormat: "{0:N0} min"));
            Grid.SetColumn(durationLabel, 5);
            detailsGrid.Children.Add(durationLabel);

            Grid.SetRow(detailsGrid, 1);
            grid.Children.Add(detailsGrid);

            var divider = new BoxView
            {
                Style = (Style)GetTemplateResource("BoxDivider"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetRow(divider, 2);
            grid.Children.Add(divider);

            var stars = new RepeatedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 2)
            };
            stars.SetValue(RepeatedImage.ImageSourceProperty, "ic_star");
            // RatedStars is bound directly as the count, so the row shows that many ic_star images
            // with no converter between them.
            stars.SetBinding(RepeatedImage.NumberOfImagesProperty, "RatedStars");
            Grid.SetRow(stars, 3);
            grid.Children.Add(stars);

            // It shares row 3 with the stars but is aligned to the End, so the category sits at
            // the right and the stars at the left.
            var categoryLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = (Color)GetTemplateResource("DarkPurpleColor")
            };
            categoryLabel.SetBinding(Label.TextProperty, "MainCategory");
            Grid.SetRow(categoryLabel, 3);
            grid.Children.Add(categoryLabel);

            return new ViewCell
            {
                Height = 190,
                View = grid
            };
        }

        /// <summary>
        /// A key found in the page's own Resources wins over the application-wide one. When the
        /// page has no dictionary or the key is absent there, the application dictionary is read
        /// through its indexer with no existence check.
        /// </summary>
        private object GetTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds one class card for HomePageControl from CreateClassItemCell.
        /// </summary>
        private sealed class ClassItemTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

            internal object LoadDataTemplate()
            {
                // root must be assigned before this is called, because the cell is built by that
                // page instance. Each call returns a new ViewCell, so every item in the list gets
                // its own controls.
                return root.CreateClassItemCell();
            }
        }
    }
}
