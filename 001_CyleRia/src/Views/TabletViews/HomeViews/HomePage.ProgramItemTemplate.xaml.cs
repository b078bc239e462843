/*
 * Builds the visual template for program items on the tablet home page, and a small loader that
 * instantiates it. Each item becomes a fixed-height cell holding a grid with a thumbnail image
 * above a name label, all bound to the item's properties. Tapping a cell runs the page's
 * SelectItemCommand with that item. Label colors come from resource dictionaries, looking at the
 * page first and then the application.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Convertors;

namespace CyleRia.Views.TabletViews.HomeViews
{
    public partial class HomePage : CustomContentPage
    {
        private DataTemplate CreateItemTemplate()
        {
            // The factory lambda runs once per created cell, so every item gets its own grid,
            // image, label and tap recognizer.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell
                {
                    Height = 190d
                };

                var grid = new Grid
                {
                    WidthRequest = 230d
                };
                // The rows add up to 140 + 40 = 180, leaving 10 of the cell's 190 height unused by
                // the grid rows.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(140) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var tapGesture = new TapGestureRecognizer();
                // With the page as source, the command comes from the page's BindingContext rather
                // than from the item's.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectItemCommand", source: this));
                // The "." path passes the bound item itself as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var image = new CachedImage
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    LoadingPlaceholder = "ic_placeholder_preview",
                    ErrorPlaceholder = "ic_placeholder_preview",
                    Aspect = Aspect.AspectFill
                };
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrlThumb"));
                image.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
                Grid.SetRow(image, 0);
                grid.Children.Add(image);

                var nameLabel = new Label
                {
                    TextColor = GetStaticColor("BlackColor"),
                    FontSize = 14d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                Grid.SetRow(nameLabel, 1);
                grid.Children.Add(nameLabel);

                cell.View = grid;
                return cell;
            });
        }

        private Color GetStaticColor(string key)
        {
            object value;
            // Page resources are checked before application resources, so a page-level key hides
            // an application one. A found value that is not a Color makes the cast throw.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return (Color)value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (Color)value;
            }
            // Color.Default is used when neither dictionary has the key.
            return Color.Default;
        }

        /// <summary>
        /// Builds one program card for HomePageControl from CreateItemTemplate.
        /// </summary>
        private sealed class ProgramItemTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

            internal object LoadDataTemplate()
            {
                // Requires root to be set. Each call builds a fresh template and returns one new
                // cell.
                return root.CreateItemTemplate().CreateContent();
            }
        }
    }
}
