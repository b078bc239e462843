/*
 * Replaces a page's navigation bar title area with a custom header built from its Title and a list
 * of NavigationBarButton items. Whenever the title, the item list or the secondary flag changes,
 * BuildHeader picks one of two layouts. The main header places the title label beside the
 * non-secondary buttons. The secondary header shows only the secondary buttons. Buttons are copied
 * rather than placed as given, with each command wrapped in SingleExecutionCommand. The first
 * binding context change snapshots the item list, and each OnAppearing assigns a fresh copy of
 * that snapshot, which raises a property change and rebuilds the header.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using CyleRia.Extensions;

namespace CyleRia.Controls
{
    public class CustomContentPage : ContentPage
    {
        #region Variables

        /// <summary>
        /// Title view of the main header when toolbar items exist; a new grid replaces it on every
        /// main build.
        /// </summary>
        private Grid _navigationViewGrid;
        /// <summary>
        /// Title view of the secondary header; a new grid replaces it on every secondary build.
        /// </summary>
        private Grid _navigationSecondaryViewGrid;
        /// <summary>
        /// Last width from OnSizeAllocated. It stays null until the first allocation, and until
        /// then the header grids get no WidthRequest.
        /// </summary>
        private double? _width;
        /// <summary>
        /// Copy of CustomToolbarItems taken at the first binding context change. OnAppearing
        /// restores the bindable property from it, so a list assigned after the snapshot is
        /// replaced when the page appears.
        /// </summary>
        private IList<NavigationBarButton> _customToolbarItems;

        #endregion

        #region Properties

        /// <summary>
        /// Each page that never sets this property gets its own default list, which the
        /// constructor clears.
        /// </summary>
        public static readonly BindableProperty CustomToolbarItemsProperty =
            BindableProperty.Create(
                nameof(CustomToolbarItems),
                typeof(IList<NavigationBarButton>),
                typeof(CustomContentPage),
                null,
                defaultValueCreator: bindable => new List<NavigationBarButton>());

        /// <summary>
        /// Selects the secondary header in BuildHeader; false unless set.
        /// </summary>
        public static readonly BindableProperty IsShownSecondaryToolbalProperty =
            BindableProperty.Create(
                nameof(IsShownSecondaryToolbal),
                typeof(bool),
                typeof(CustomContentPage),
                false);

        public bool IsShownSecondaryToolbal
        {
            get => (bool)GetValue(IsShownSecondaryToolbalProperty);
            set => SetValue(IsShownSecondaryToolbalProperty, value);
        }

        public IList<NavigationBarButton> CustomToolbarItems
        {
            get => (IList<NavigationBarButton>)GetValue(CustomToolbarItemsProperty);
            set => SetValue(CustomToolbarItemsProperty, value);
        }

        #endregion

        #region ctor

        public CustomContentPage()
        {
            this.BackgroundColor = Color.White;
            // Starts this page's default list empty.
            this.CustomToolbarItems.Clear();

            this._navigationViewGrid = null;
            this._navigationSecondaryViewGrid = null;
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Only the first call takes the snapshot, because _customToolbarItems stays non-null
        /// afterwards. Every call rebuilds the header, possibly before any width is known.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (this._customToolbarItems == null)
            {
                this._customToolbarItems = new List<NavigationBarButton>(this.CustomToolbarItems);
            }

            this.BuildHeader();
        }

        /// <summary>
        /// Title, the toolbar items and the secondary flag all change what the header shows, so
        /// any one rebuilds it.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsShownSecondaryToolbal) || propertyName == nameof(Title) ||
                propertyName == nameof(CustomToolbarItems))
            {
                this.BuildHeader();
            }
        }

        /// <summary>
        /// The width is recorded on every platform, but only iOS rebuilds here. Elsewhere the new
        /// width takes effect at the next rebuild caused by a property or binding context change.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            this._width = width;
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.BuildHeader();
            }
        }

        /// <summary>
        /// Assigning a new list instance counts as a property change, so OnPropertyChanged rebuilds
        /// the header from the snapshot each time the page appears. Before the first binding
        /// context change nothing is assigned.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this._customToolbarItems != null)
            {
                this.CustomToolbarItems = new List<NavigationBarButton>(this._customToolbarItems);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each call creates new views and sets them as the title view, replacing whatever was
        /// shown before.
        /// </summary>
        private void BuildHeader()
        {
            if (this.IsShownSecondaryToolbal)
            {
                this.CreateSecondaryHeader();
            }
            else
            {
                this.CreateMainHeader();
            }
        }

        /// <summary>
        /// With no toolbar items the title alone goes into a ContentView. Otherwise the title and
        /// the buttons share a grid whose columns differ by platform.
        /// </summary>
        private void CreateMainHeader()
        {
            var label = new Label
            {
                Text = this.Title,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = Device.RuntimePlatform == Device.Android ? LayoutOptions.Start : LayoutOptions.Center,
                HorizontalTextAlignment = Device.RuntimePlatform == Device.Android ? TextAlignment.Start : TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                FontSize = 18
            };

            if (this.CustomToolbarItems.Count > 0)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Pages whose runtime type name is AllClassesPage shift the centered title 120
                    // units left; other pages shift it 60.
                    if (this.GetType().Name == "AllClassesPage")
                    {
                        label.Margin = new Thickness(-120, 0, 0, 0);
                    }
                    else
                    {
                        label.Margin = new Thickness(-60, 0, 0, 0);
                    }
                }

                this._navigationViewGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                if (this._width.HasValue)
                {
                    this._navigationViewGrid.WidthRequest = this._width.Value;
                }

                var buttonsGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.End,
                    ColumnSpacing = 15,
                    Margin = Device.RuntimePlatform == Device.Android ?
                             new Thickness(0, 0, 15, 0) :
                             new Thickness(0)
                };

                // Column 0 stays empty, because AddButtonsToGrid places buttons from column 1
                // onward and adds one Auto column per button.
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                this.AddButtonsToGrid(buttonsGrid, false);

                // On Android the title sits in an Auto column on the left, and the end-aligned
                // buttons grid sits in the Star column that fills the rest.
                if (Device.RuntimePlatform == Device.Android)
                {
                    this._navigationViewGrid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    };

                    this._navigationViewGrid.Children.Add(label, 0, 0);
                    this._navigationViewGrid.Children.Add(buttonsGrid, 1, 0);
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the title takes the middle Auto column between two Star columns, and
                    // the buttons take the right one.
                    this._navigationViewGrid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    };

                    this._navigationViewGrid.Children.Add(label, 1, 0);
                    this._navigationViewGrid.Children.Add(buttonsGrid, 2, 0);
                }

                NavigationPage.SetTitleView(this, this._navigationViewGrid);
            }
            else
            {
                var view = new ContentView
                {
                    Content = label
                };

                NavigationPage.SetTitleView(this, view);
            }
        }

        /// <summary>
        /// Shows only the secondary buttons, end-aligned, without the title. Column 0 is a Star
        /// column left empty, and the buttons are added after it.
        /// </summary>
        private void CreateSecondaryHeader()
        {
            this._navigationSecondaryViewGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                ColumnSpacing = 15,
                Margin = Device.RuntimePlatform == Device.Android ?
                            new Thickness(0, 0, 15, 0) :
                            new Thickness(0)
            };

            if (this._width.HasValue)
            {
                this._navigationSecondaryViewGrid.WidthRequest = this._width.Value;
            }

            this._navigationSecondaryViewGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star }
            };

            this.AddButtonsToGrid(this._navigationSecondaryViewGrid, true);

            NavigationPage.SetTitleView(this, this._navigationSecondaryViewGrid);
        }

        /// <summary>
        /// Copies the items whose IsSecondary matches the flag into new buttons at column i + 1.
        /// For example, two matching items land in columns 1 and 2, and the grid gains two Auto
        /// columns.
        /// </summary>
        private void AddButtonsToGrid(Grid grid, bool isSecondary)
        {
            var items = this.CustomToolbarItems.Where(c => c.IsSecondary == isSecondary).ToList();

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.IsSecondary == isSecondary)
                {
                    // Each copy's command runs the original item's Command with a null parameter
                    // through SingleExecutionCommand; a null Command does nothing.
                    var newButton = new NavigationBarButton
                    {
                        Text = item.Text,
                        ImageSource = item.ImageSource,
                        Command = new SingleExecutionCommand(() => { item.Command?.Execute(null); }),
                        IsSecondary = item.IsSecondary
                    };

                    // Every gesture recognizer of the original except the first is also added to
                    // the copy, and both buttons share the same instances.
                    foreach (var eventRecognizer in item.GestureRecognizers.Skip(1))
                    {
                        newButton.GestureRecognizers.Add(eventRecognizer);
                    }

                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.Children.Add(newButton, i + 1, 0);
                }
            }
        }

        #endregion
    }
}
