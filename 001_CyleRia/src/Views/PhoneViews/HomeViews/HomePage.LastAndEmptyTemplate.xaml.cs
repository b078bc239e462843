/*
 * Builds a list row holding one cached image that runs the page's phone view-all command when
 * tapped, passing the row item's Item1. The command is bound through the page, so it follows the
 * page's current view model. A trigger switches the picture between classes and programs based on
 * the page's selection flag.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Helpers.TemplateSelectors;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.ViewModels;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    public partial class HomePage : CustomContentPage
    {
        private DataTemplate CreateViewAllItemsTemplate()
        {
            // The factory runs once per created cell, so each row gets its own image, gesture and
            // trigger.
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    Margin = new Thickness(1, 1, 1, 40),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Source = "ic_view_all_classes",
                    Aspect = Aspect.AspectFill
                };
                Grid.SetColumn(image, 0);

                var tapGesture = new TapGestureRecognizer();
                // The source is the page because the row's own binding context is the list item,
                // not the page's view model.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ViewAllItemsCommandPhone", source: this));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                    new Binding("Item1"));
                image.GestureRecognizers.Add(tapGesture);

                // While IsSelectedClasses matches "false", the programs image replaces the classes
                // one; otherwise the original Source stays.
                var programsTrigger = new DataTrigger(typeof(CachedImage))
                {
                    Binding = new Binding("BindingContext.IsSelectedClasses", source: this),
                    Value = "false"
                };
                programsTrigger.Setters.Add(new Setter
                {
                    Property = CachedImage.SourceProperty,
                    Value = (ImageSource)"ic_view_all_programs"
                });
                image.Triggers.Add(programsTrigger);

                var grid = new Grid
                {
                    Style = FindItemsGridStyle(),
                    Margin = new Thickness(20, 0)
                };
                grid.Children.Add(image);

                return new ViewCell { View = grid };
            });
        }

        private Style FindItemsGridStyle()
        {
            // Page resources take precedence over application ones; if neither has "itemsGrid",
            // null leaves the grid's default style.
            if (Resources != null && Resources.TryGetValue("itemsGrid", out var pageStyle))
                return (Style)pageStyle;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("itemsGrid", out var appStyle))
                return (Style)appStyle;

            return null;
        }

        /// <summary>
        /// Builds the last-and-empty row from CreateViewAllItemsTemplate.
        /// </summary>
        private sealed class LastAndEmptyTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

            /// <summary>
            /// root must be set first; each call inflates one cell from a freshly built template.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.CreateViewAllItemsTemplate().CreateContent();
            }
        }
    }
}
