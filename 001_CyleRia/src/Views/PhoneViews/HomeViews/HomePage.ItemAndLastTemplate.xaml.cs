/*
 * Builds the home page's list row template, which shows one item beside a tappable "view all"
 * image, with styles looked up first in page resources and then in application resources. Each row
 * binds to its own context's Item1 and Item2, while the tap command and the image-swapping trigger
 * bind back to the page's view model. A nested loader produces the row content on demand through
 * its root page.
 */
using System.Diagnostics.CodeAnalysis;
using FFImageLoading.Forms;
using CyleRia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Events;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class HomePage : CustomContentPage
    {
        private DataTemplate CreateViewAllItemTemplate()
        {
            // The factory runs for each realized cell, so every row gets its own grid, item view
            // and gesture recognizer.
            return new DataTemplate(() =>
            {
                var itemsGrid = new Grid
                {
                    Style = FindStyle("itemsGrid"),
                    Margin = new Thickness(20, 0)
                };

                var itemView = new ItemView();
                Grid.SetColumn(itemView, 0);
                itemView.SetBinding(BindingContextProperty, "Item1");
                // Gives the item view a reference to this page.
                itemView.ParentPage = this;
                itemsGrid.Children.Add(itemView);

                var viewAllImage = new CachedImage
                {
                    Margin = new Thickness(1, 1, 1, 40),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Source = ImageSource.FromFile("ic_view_all_classes"),
                    Aspect = Aspect.AspectFill
                };
                Grid.SetColumn(viewAllImage, 1);

                var viewAllTap = new TapGestureRecognizer();
                // Binding with source: this reaches the page's view model; the row's context only
                // supplies Item1 and Item2.
                viewAllTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ViewAllItemsCommandPhone", source: this));
                viewAllTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item2");
                viewAllImage.GestureRecognizers.Add(viewAllTap);

                // When the page's IsSelectedClasses is false, the setter replaces the classes
                // image with the programs image; otherwise the Source set above stays.
                var programsTrigger = new DataTrigger(typeof(CachedImage))
                {
                    Binding = new Binding("BindingContext.IsSelectedClasses", source: this),
                    Value = "false"
                };
                programsTrigger.Setters.Add(new Setter
                {
                    Property = CachedImage.SourceProperty,
                    Value = ImageSource.FromFile("ic_view_all_programs")
                });
                viewAllImage.Triggers.Add(programsTrigger);

                itemsGrid.Children.Add(viewAllImage);

                return new ViewCell { View = itemsGrid };
            });
        }

        private Style FindStyle(string key)
        {
            // Page resources win. A key found here that holds a non-Style returns null rather than
            // falling through to application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value as Style;

            return null;
        }

        /// <summary>
        /// Builds the item-and-last row from CreateViewAllItemTemplate.
        /// </summary>
        private sealed class ItemAndLastTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

            /// <summary>
            /// Requires root to be set; builds a new template on every call and returns its created
            /// content.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.CreateViewAllItemTemplate().CreateContent();
            }
        }
    }
}
