/*
 * Builds the home page's whole view tree in code: a six-row grid holding subscription status
 * labels, a Classes/Programs tab bar, a grouped list whose rows come from a template selector,
 * action buttons and social links. Nearly every control is wired to the binding context by
 * property name, so the view model must expose those names. Row and header templates are loaded
 * through small loader objects that hold the page as root.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Models.Views;
using Prism.Navigation;
using CyleRia.Controls;
using System;
using Realms;
using System.Collections.ObjectModel;
using CyleRia.Managers;
using CyleRia.Effects;
using CyleRia.Models.Enums;
using CyleRia.Helpers.TemplateSelectors;
using CyleRia.Convertors;
using FFImageLoading.Forms;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace CyleRia.Views.PhoneViews.HomeViews
{
    public partial class HomePage : CustomContentPage
    {
        private HomePage root;

        /// <summary>
        /// Builds the page in code instead of XAML. Converters and the item templates are added to
        /// Resources before the layout, because GetResource looks them up there when the grid and
        /// buttons are created.
        /// </summary>
        private void InitializeComponent()
        {
            root = this;

            var convertors = new ResourceDictionary();
            convertors.Add("isShownHomeHeaderConvertor", new IsShownHomeHeaderConvertor());
            convertors.Add("userStateToVisibilityConvertor", new UserStateToVisibilityConvertor());
            convertors.Add("userStateToGridWidthConvertor", new UserStateToGridWidthConvertor());

            ControlTemplate = GetResource<ControlTemplate>("InternetConnectivityTemplate");
            Title = "Home";
            Resources.Add(convertors);

            var columnsGrid = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            };
            Resources.Add("ColumsGrid", columnsGrid);

            var itemsGridStyle = new Style(typeof(Grid))
            {
                Setters =
                {
                    new Setter { Property = Grid.ColumnSpacingProperty, Value = 20d },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 20) },
                    new Setter { Property = Grid.ColumnDefinitionsProperty, Value = columnsGrid }
                }
            };
            Resources.Add("itemsGrid", itemsGridStyle);

            var itemsTemplate = new DataTemplate();
            var itemsLoader = new ItemsTemplateLoader { parentValues = new object[] { itemsTemplate, this }, root = this };
            ((Xamarin.Forms.Internals.IDataTemplate)itemsTemplate).LoadTemplate = itemsLoader.LoadDataTemplate;
            Resources.Add("itemsTemplate", itemsTemplate);

            var itemAndLastTemplate = new DataTemplate();
            var itemAndLastLoader = new ItemAndLastTemplateLoader { parentValues = new object[] { itemAndLastTemplate, this }, root = this };
            ((Xamarin.Forms.Internals.IDataTemplate)itemAndLastTemplate).LoadTemplate = itemAndLastLoader.LoadDataTemplate;
            Resources.Add("itemAndLastTemplate", itemAndLastTemplate);

            var lastAndEmptyTemplate = new DataTemplate();
            var lastAndEmptyLoader = new LastAndEmptyTemplateLoader { parentValues = new object[] { lastAndEmptyTemplate, this }, root = this };
            ((Xamarin.Forms.Internals.IDataTemplate)lastAndEmptyTemplate).LoadTemplate = lastAndEmptyLoader.LoadDataTemplate;
            Resources.Add("lastAndEmptyTemplate", lastAndEmptyTemplate);

            var homeDataTemplateSelector = new HomeDataTemplateSelector
            {
                ItemsTemplate = itemsTemplate,
                ItemAndLastTemplate = itemAndLastTemplate,
                LastAndEmptyTemplate = lastAndEmptyTemplate
            };
            Resources.Add("HomeDataTemplateSelector", homeDataTemplateSelector);

            var socialButtonsStyle = new Style(typeof(AnimatedFrame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 0f },
                    new Setter { Property = Frame.HasShadowProperty, Value = false },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            };
            Resources.Add("socialButtons", socialButtonsStyle);

            var mainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = GetResource<Color>("LightGreyColor")
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(53) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

            // Trial and subscription status
            var statusLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0),
                IsVisible = true
            };
            statusLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("CurrentAccessState"),
                Value = AccessStateEnum.Subscription,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });

            var trialExpiredLabel = new Label
            {
                Text = "Your trial has expired!!!",
                FontFamily = GetResource<string>("RobotoMedium"),
                TextColor = GetResource<Color>("DarkRedColor"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 13
            };
            trialExpiredLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowTrialExpired");
            statusLayout.Children.Add(trialExpiredLabel);

            var trialTimeLeftLabel = new Label();
            trialTimeLeftLabel.SetBinding(Label.TextProperty, "TrialExpiringText");
            trialTimeLeftLabel.FontFamily = GetResource<string>("RobotoMedium");
            trialTimeLeftLabel.TextColor = GetResource<Color>("DarkPurpleColor");
            trialTimeLeftLabel.HorizontalOptions = LayoutOptions.Center;
            trialTimeLeftLabel.HorizontalTextAlignment = TextAlignment.Center;
            trialTimeLeftLabel.LineBreakMode = LineBreakMode.WordWrap;
            trialTimeLeftLabel.FontSize = 13;
            trialTimeLeftLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowTrialTimeLeft");
            statusLayout.Children.Add(trialTimeLeftLabel);

            var registerLabel = new Label
            {
                Text = "Select here to create a free account and get 15 more days.",
                FontFamily = GetResource<string>("RobotoMedium"),
                TextColor = GetResource<Color>("DarkPurpleColor"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 13
            };
            registerLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowRegisterAction");
            var registerTap = new TapGestureRecognizer();
            registerTap.SetBinding(TapGestureRecognizer.CommandProperty, "RegisterCommand");
            registerLabel.GestureRecognizers.Add(registerTap);
            registerLabel.Effects.Add(new UnderlineEffect());
            statusLayout.Children.Add(registerLabel);

            var joinNowLabel = new Label
            {
                Text = "Select here to join now and get an unlimited access subscription.",
                FontFamily = GetResource<string>("RobotoMedium"),
                TextColor = GetResource<Color>("DarkPurpleColor"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 13
            };
            joinNowLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowJoinNowAction");
            var joinNowTap = new TapGestureRecognizer();
            joinNowTap.SetBinding(TapGestureRecognizer.CommandProperty, "JoinNowCommand");
            joinNowLabel.GestureRecognizers.Add(joinNowTap);
            joinNowLabel.Effects.Add(new UnderlineEffect());
            statusLayout.Children.Add(joinNowLabel);

            statusLayout.Children.Add(new BoxView
            {
                Color = GetResource<Color>("DarkPurpleColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 1
            });
            mainGrid.Children.Add(statusLayout);

            // Tabs
            var tabControl = new TabControl();
            tabControl.SetBinding(TabControl.SelectTabCommandProperty, "SelectTabCommand");
            Grid.SetRow(tabControl, 1);
            var tabs = (Collection<TabItem>)tabControl.GetValue(TabControl.ItemsSourceProperty);
            tabs.Add(new TabItem { Title = "Classes", TabIndex = 0, IsSelected = true });
            tabs.Add(new TabItem { Title = "Programs", TabIndex = 1 });
            mainGrid.Children.Add(tabControl);

            // Content list
            var listFrame = new Frame
            {
                Margin = new Thickness(0),
                CornerRadius = 0,
                Padding = new Thickness(0),
                HasShadow = false
            };
            Grid.SetRow(listFrame, 2);

            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                SeparatorVisibility = SeparatorVisibility.None,
                SelectionMode = ListViewSelectionMode.None,
                RowHeight = 160,
                ItemTemplate = homeDataTemplateSelector,
                Margin = new Thickness(0)
            };
            listView.SetBinding(ListView.HeaderProperty, ".");
            listView.SetBinding(ListView.ItemsSourceProperty, "ItemsGroupTuple");
            Grid.SetRow(listView, 0);
            listView.IsGroupingEnabled = true;
            listView.HasUnevenRows = true;
            listView.GroupDisplayBinding = new Binding("Title");
            listView.BackgroundColor = Color.White;

            var headerTemplate = new DataTemplate();
            var headerLoader = new ListHeaderTemplateLoader { parentValues = new object[] { headerTemplate, listView, listFrame, mainGrid, this }, root = this };
            ((Xamarin.Forms.Internals.IDataTemplate)headerTemplate).LoadTemplate = headerLoader.LoadDataTemplate;
            listView.HeaderTemplate = headerTemplate;

            var groupHeaderTemplate = new DataTemplate();
            var groupHeaderLoader = new GroupHeaderTemplateLoader { parentValues = new object[] { groupHeaderTemplate, listView, listFrame, mainGrid, this }, root = this };
            ((Xamarin.Forms.Internals.IDataTemplate)groupHeaderTemplate).LoadTemplate = groupHeaderLoader.LoadDataTemplate;
            listView.GroupHeaderTemplate = groupHeaderTemplate;

            listFrame.Content = listView;
            mainGrid.Children.Add(listFrame);

            // Action buttons
            var buttonsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(20, 16, 20, 0)
            };
            Grid.SetRow(buttonsGrid, 3);

            var firstColumn = new ColumnDefinition();
            firstColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("UserState", converter: GetResource<IValueConverter>("userStateToGridWidthConvertor"), converterParameter: "0"));
            buttonsGrid.ColumnDefinitions.Add(firstColumn);
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            var joinColumn = new ColumnDefinition();
            joinColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("CurrentAccessState", converter: GetResource<IValueConverter>("userStateToGridWidthConvertor"), converterParameter: "1"));
            buttonsGrid.ColumnDefinitions.Add(joinColumn);

            var beginnersButton = new WordWrapButton();
            Grid.SetColumn(beginnersButton, 0);
            beginnersButton.Style = GetResource<Style>("ThinButton");
            beginnersButton.Text = "YOGA FOR BEGINNERS";
            beginnersButton.SetBinding(Button.CommandProperty, "YogaForBeginnersCommand");
            beginnersButton.SetBinding(VisualElement.IsEnabledProperty, "IsInternetConnectivity");
            buttonsGrid.Children.Add(beginnersButton);

            var firstDivider = new BoxView();
            Grid.SetColumn(firstDivider, 1);
            firstDivider.Style = GetResource<Style>("VerticalBoxDivider");
            firstDivider.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserState", converter: GetResource<IValueConverter>("userStateToVisibilityConvertor"), converterParameter: "0"));
            buttonsGrid.Children.Add(firstDivider);

            var goalButton = new WordWrapButton();
            Grid.SetColumn(goalButton, 2);
            goalButton.Style = GetResource<Style>("ThinButton");
            goalButton.Text = "WHAT’S YOUR GOAL TODAY?";
            goalButton.SetBinding(Button.CommandProperty, "WhatsYourGoalCommand");
            goalButton.SetBinding(VisualElement.IsEnabledProperty, "IsInternetConnectivity");
            buttonsGrid.Children.Add(goalButton);

            var secondDivider = new BoxView();
            Grid.SetColumn(secondDivider, 3);
            secondDivider.Style = GetResource<Style>("VerticalBoxDivider");
            secondDivider.IsVisible = true;
            secondDivider.Triggers.Add(new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("CurrentAccessState"),
                Value = AccessStateEnum.Subscription,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
            buttonsGrid.Children.Add(secondDivider);

            var joinNowButton = new RoundButton();
            Grid.SetColumn(joinNowButton, 4);
            joinNowButton.BackgroundColor = GetResource<Color>("DarkPurpleColor");
            joinNowButton.SetValue(RoundButton.FilledBackgroundProperty, true);
            joinNowButton.SetValue(RoundButton.TextProperty, "JOIN NOW!");
            joinNowButton.SetBinding(AnimatedFrame.CommandProperty, "JoinNowCommand");
            joinNowButton.SetBinding(VisualElement.IsEnabledProperty, "IsInternetConnectivity");
            buttonsGrid.Children.Add(joinNowButton);

            mainGrid.Children.Add(buttonsGrid);

            var bottomDivider = new BoxView
            {
                Margin = new Thickness(20, 17, 20, 0),
                Style = GetResource<Style>("BoxDivider")
            };
            Grid.SetRow(bottomDivider, 4);
            mainGrid.Children.Add(bottomDivider);

            // Social links
            var socialGrid = new Grid
            {
                ColumnSpacing = 8,
                Margin = new Thickness(20, 17)
            };
            Grid.SetRow(socialGrid, 5);
            socialGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            socialGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            socialGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            socialGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

            var visitUsLabel = new Label
            {
                FontSize = 18,
                FontFamily = GetResource<string>("RobotoMedium"),
                TextColor = GetResource<Color>("GreyColor"),
                Text = "Visit Us:",
                Margin = new Thickness(0, 0, 8, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(visitUsLabel, 0);
            socialGrid.Children.Add(visitUsLabel);

            var instagramButton = new AnimatedFrame();
            Grid.SetColumn(instagramButton, 1);
            instagramButton.Style = socialButtonsStyle;
            instagramButton.SetBinding(AnimatedFrame.CommandProperty, "InstagramCommand");
            instagramButton.Content = new CachedImage { Source = "ic_instagram", VerticalOptions = LayoutOptions.Center };
            socialGrid.Children.Add(instagramButton);

            var facebookButton = new AnimatedFrame();
            Grid.SetColumn(facebookButton, 2);
            facebookButton.Style = socialButtonsStyle;
            facebookButton.SetBinding(AnimatedFrame.CommandProperty, "FacebookCommand");
            facebookButton.Content = new CachedImage { Source = "ic_fb", VerticalOptions = LayoutOptions.Center };
            socialGrid.Children.Add(facebookButton);

            var youtubeButton = new AnimatedFrame();
            Grid.SetColumn(youtubeButton, 3);
            youtubeButton.Style = socialButtonsStyle;
            youtubeButton.SetBinding(AnimatedFrame.CommandProperty, "YoutubeCommand");
            youtubeButton.Content = new CachedImage { Source = "ic_youtube", VerticalOptions = LayoutOptions.Center };
            socialGrid.Children.Add(youtubeButton);

            mainGrid.Children.Add(socialGrid);

            Content = mainGrid;
        }

        private T GetResource<T>(string key)
        {
            // Page resources take precedence over application resources. When neither has the key,
            // default(T) is returned, so a missing color or style silently becomes the default.
            if (Resources.TryGetValue(key, out var value) || Application.Current?.Resources?.TryGetValue(key, out value) == true)
            {
                // Font names such as "RobotoMedium" are OnPlatform<string>; its implicit conversion
                // gives the running platform's value.
                if (value is OnPlatform<T> onPlatform)
                    return onPlatform;
                // Any other stored type is cast directly, which throws InvalidCastException when
                // the types do not match.
                return (T)value;
            }
            return default(T);
        }

        /// <summary>
        /// Builds a row of two items: ItemView tiles for Item1 and Item2 in the itemsGrid columns.
        /// </summary>
        private sealed class ItemsTemplateLoader
        {
            internal object[] parentValues;
            internal HomePage root;

            /// <summary>
            /// Called for each cell the ListView creates. The row's Item1 and Item2 become the
            /// binding contexts of the two tiles.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Style = root.FindStyle("itemsGrid"),
                    Margin = new Thickness(20, 0)
                };

                var firstItem = new ItemView { ParentPage = root };
                firstItem.SetBinding(BindingContextProperty, "Item1");
                grid.Children.Add(firstItem);

                var secondItem = new ItemView { ParentPage = root };
                // Puts the second tile in the second of the itemsGrid style's two star columns;
                // the first tile stays in column 0 by default.
                Grid.SetColumn(secondItem, 1);
                secondItem.SetBinding(BindingContextProperty, "Item2");
                grid.Children.Add(secondItem);

                return new ViewCell { View = grid };
            }
        }
    }
}
