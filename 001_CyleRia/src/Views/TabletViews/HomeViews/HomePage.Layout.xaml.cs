/*
 * Builds the tablet home page in code as a four-row grid: a trial banner, a row of duration
 * filters, a scrolling list of classes and programs, and a footer of buttons. Almost every control
 * binds by property name to the page's binding context. Colors, fonts and the control template
 * come from application resources through GetResource.
 */
#pragma warning disable 1591

using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CyleRia.Controls;
using CyleRia.Controls.Tablet;
using CyleRia.Convertors;
using CyleRia.Effects;
using CyleRia.Models.Enums;

namespace CyleRia.Views.TabletViews.HomeViews {
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/TabletViews/HomeViews/HomePage.xaml")]
    public partial class HomePage : global::CyleRia.Controls.CustomContentPage {
        /// <summary>
        /// These fields are assigned only at the end of InitializeComponent, so they stay null
        /// until the whole tree has been built.
        /// </summary>
        private HomePage root;
        private ColumnDefinition beginnerButtonWidth;
        private ColumnDefinition goalButtonWidth;
        private ColumnDefinition joinButtonWidth;
        private RoundButton begginerButton;
        private RoundButton goalButton;
        private RoundButton joinButton;

        private void InitializeComponent() {
            var userStateToVisibilityConvertor = new UserStateToVisibilityConvertor();
            Resources = new ResourceDictionary
            {
                { "inverseBooleanConverter", new InverseBooleanConverter() },
                { "groupItemToButtonTitleConvertor", new GroupItemToButtonTitleConvertor() },
                { "stringCaseConverter", new StringCaseConverter() },
                { "intensityStringToImagesCountConverter", new IntensityStringToImagesCountConverter() },
                { "userStateToVisibilityConvertor", userStateToVisibilityConvertor }
            };

            ControlTemplate = GetResource<ControlTemplate>("InternetConnectivityTemplate");
            Title = "Home";

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75) });

            // Trial banner
            var trialStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10),
                IsVisible = true
            };
            trialStack.Triggers.Add(new DataTrigger(typeof(StackLayout))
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
                FontSize = 15
            };
            trialExpiredLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowTrialExpired");
            trialStack.Children.Add(trialExpiredLabel);

            var trialTimeLeftLabel = new Label
            {
                FontFamily = GetResource<string>("RobotoMedium"),
                TextColor = GetResource<Color>("DarkPurpleColor"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 15
            };
            trialTimeLeftLabel.SetBinding(Label.TextProperty, "TrialExpiringText");
            trialTimeLeftLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowTrialTimeLeft");
            trialStack.Children.Add(trialTimeLeftLabel);

            var registerLabel = new Label
            {
                Text = "Select here to create a free account and get 15 more days.",
                FontFamily = GetResource<string>("RobotoMedium"),
                TextColor = GetResource<Color>("DarkPurpleColor"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 15,
                Margin = new Thickness(5, 0, 0, 0)
            };
            registerLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowRegisterAction");
            var registerTap = new TapGestureRecognizer();
            registerTap.SetBinding(TapGestureRecognizer.CommandProperty, "RegisterCommand");
            registerLabel.GestureRecognizers.Add(registerTap);
            registerLabel.Effects.Add(new UnderlineEffect());
            trialStack.Children.Add(registerLabel);

            var joinNowLabel = new Label
            {
                Text = "Select here to join now and get an unlimited access subscription.",
                FontFamily = GetResource<string>("RobotoMedium"),
                TextColor = GetResource<Color>("DarkPurpleColor"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 15,
                Margin = new Thickness(5, 0, 0, 0)
            };
            joinNowLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowJoinNowAction");
            var joinNowTap = new TapGestureRecognizer();
            joinNowTap.SetBinding(TapGestureRecognizer.CommandProperty, "JoinNowCommand");
            joinNowLabel.GestureRecognizers.Add(joinNowTap);
            joinNowLabel.Effects.Add(new UnderlineEffect());
            trialStack.Children.Add(joinNowLabel);

            mainGrid.Children.Add(trialStack);

            // Time filter bar
            var filterFrameStyle = new Style(typeof(AnimatedFrame))
            {
                Setters =
                {
                    new Setter { Property = Frame.HasShadowProperty, Value = false },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 5f },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = Frame.BorderColorProperty, Value = GetResource<Color>("DarkGreyColor") },
                    new Setter { Property = Grid.RowProperty, Value = 0 },
                    new Setter { Property = Grid.RowSpanProperty, Value = 2 }
                }
            };
            var filterLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.FontSizeProperty, Value = 16d },
                    new Setter { Property = Label.TextColorProperty, Value = GetResource<Color>("DarkGreyColor") }
                }
            };

            var filterGrid = new Grid
            {
                Padding = new Thickness(26, 17),
                RowSpacing = 0,
                ColumnSpacing = 17,
                BackgroundColor = GetResource<Color>("LightGreyColor"),
                Resources = new ResourceDictionary
                {
                    filterFrameStyle,
                    { "filterLbl", filterLabelStyle }
                }
            };
            Grid.SetRow(filterGrid, 1);
            filterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            filterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (int column = 0; column < 5; column++)
            {
                filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            var findClassLabel = new Label
            {
                Text = "Get Started Now - Find a Class",
                TextColor = GetResource<Color>("BlackColor"),
                FontSize = 18,
                FontFamily = GetResource<string>("RobotoMedium"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, -3)
            };
            Grid.SetRow(findClassLabel, 0);
            Grid.SetColumn(findClassLabel, 0);
            filterGrid.Children.Add(findClassLabel);

            var pickLengthLabel = new Label
            {
                Text = "Pick a Length",
                FontSize = 14,
                TextColor = GetResource<Color>("DarkGreyColor"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, -2)
            };
            Grid.SetRow(pickLengthLabel, 1);
            Grid.SetColumn(pickLengthLabel, 0);
            filterGrid.Children.Add(pickLengthLabel);

            AnimatedFrame CreateTimeFilter(string parameter, int column, string text)
            {
                var frame = new AnimatedFrame();
                frame.SetBinding(AnimatedFrame.CommandProperty, "SelectTimeFilterCommand");
                frame.SetValue(AnimatedFrame.CommandParameterProperty, parameter);
                Grid.SetColumn(frame, column);
                frame.Content = new Label { Style = filterLabelStyle, Text = text };
                return frame;
            }

            filterGrid.Children.Add(CreateTimeFilter("-20", 1, "< 20 mins"));
            filterGrid.Children.Add(CreateTimeFilter("20-30", 2, "20-30 mins"));
            filterGrid.Children.Add(CreateTimeFilter("30-45", 3, "30-45 mins"));
            filterGrid.Children.Add(CreateTimeFilter("45-60", 4, "45-60 mins"));
            filterGrid.Children.Add(CreateTimeFilter("60-", 5, "> 1 hour"));

            mainGrid.Children.Add(filterGrid);

            // Classes and programs
            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 2);

            var homePageControl = new HomePageControl
            {
                Margin = new Thickness(25, 0),
                Padding = new Thickness(0, 0, 0, 20)
            };
            homePageControl.SetBinding(HomePageControl.ClassesItemsSourceProperty, "ClassesGroup");
            homePageControl.SetBinding(HomePageControl.ProgramsItemsSourceProperty, "ProgramsGroup");
            homePageControl.SetValue(Grid.RowSpacingProperty, 0d);
            homePageControl.SetValue(Grid.ColumnSpacingProperty, 0d);

            var classItemTemplate = new DataTemplate();
            var classItemLoader = new ClassItemTemplateLoader { root = this };
            classItemLoader.parentValues = new object[] { classItemTemplate, homePageControl, scrollView, mainGrid, this };
            ((IDataTemplate)classItemTemplate).LoadTemplate = classItemLoader.LoadDataTemplate;
            homePageControl.SetValue(HomePageControl.ClassItemTemplateProperty, classItemTemplate);

            var programItemTemplate = new DataTemplate();
            var programItemLoader = new ProgramItemTemplateLoader { root = this };
            programItemLoader.parentValues = new object[] { programItemTemplate, homePageControl, scrollView, mainGrid, this };
            ((IDataTemplate)programItemTemplate).LoadTemplate = programItemLoader.LoadDataTemplate;
            homePageControl.SetValue(HomePageControl.ProgramItemTemplateProperty, programItemTemplate);

            var labelTemplate = new DataTemplate();
            var labelLoader = new LabelTemplateLoader { root = this };
            labelLoader.parentValues = new object[] { labelTemplate, homePageControl, scrollView, mainGrid, this };
            ((IDataTemplate)labelTemplate).LoadTemplate = labelLoader.LoadDataTemplate;
            homePageControl.SetValue(HomePageControl.LabelTemplateProperty, labelTemplate);

            scrollView.Content = homePageControl;
            mainGrid.Children.Add(scrollView);

            // Footer
            var socialButtonStyle = new Style(typeof(AnimatedFrame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 0f },
                    new Setter { Property = Frame.HasShadowProperty, Value = false },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 35d }
                }
            };

            var footerGrid = new Grid
            {
                BackgroundColor = GetResource<Color>("LightGreyColor"),
                Padding = new Thickness(26, 17),
                ColumnSpacing = 10,
                Resources = new ResourceDictionary
                {
                    { "socialButtons", socialButtonStyle }
                }
            };
            Grid.SetRow(footerGrid, 3);

            var beginnerColumn = new ColumnDefinition { Width = GridLength.Auto };
            var goalColumn = new ColumnDefinition { Width = GridLength.Auto };
            var joinColumn = new ColumnDefinition { Width = GridLength.Auto };
            footerGrid.ColumnDefinitions.Add(beginnerColumn);
            footerGrid.ColumnDefinitions.Add(goalColumn);
            footerGrid.ColumnDefinitions.Add(joinColumn);
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });

            var beginnerButton = new RoundButton
            {
                Padding = new Thickness(15, 0),
                BackgroundColor = GetResource<Color>("DarkPurpleColor")
            };
            Grid.SetColumn(beginnerButton, 0);
            beginnerButton.SetValue(RoundButton.TextProperty, "Yoga for beginners");
            beginnerButton.SetValue(RoundButton.FilledBackgroundProperty, false);
            beginnerButton.SetBinding(AnimatedFrame.CommandProperty, "YogaForBeginnersCommand");
            beginnerButton.SetBinding(VisualElement.IsEnabledProperty, "IsInternetConnectivity");
            beginnerButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserState", converter: userStateToVisibilityConvertor, converterParameter: "0"));
            footerGrid.Children.Add(beginnerButton);

            var goalTodayButton = new RoundButton
            {
                Padding = new Thickness(15, 0),
                BackgroundColor = GetResource<Color>("DarkPurpleColor")
            };
            Grid.SetColumn(goalTodayButton, 1);
            goalTodayButton.SetValue(RoundButton.FilledBackgroundProperty, false);
            goalTodayButton.SetValue(RoundButton.TextProperty, "What’s your goal today?");
            goalTodayButton.SetBinding(AnimatedFrame.CommandProperty, "WhatsYourGoalCommand");
            goalTodayButton.SetBinding(VisualElement.IsEnabledProperty, "IsInternetConnectivity");
            footerGrid.Children.Add(goalTodayButton);

            var joinNowButton = new RoundButton
            {
                BackgroundColor = GetResource<Color>("DarkPurpleColor"),
                Padding = new Thickness(15, 0),
                IsVisible = true
            };
            Grid.SetColumn(joinNowButton, 2);
            joinNowButton.SetValue(RoundButton.TextProperty, "Join now");
            joinNowButton.SetValue(RoundButton.FilledBackgroundProperty, true);
            joinNowButton.SetBinding(AnimatedFrame.CommandProperty, "JoinNowCommand");
            joinNowButton.SetBinding(VisualElement.IsEnabledProperty, "IsInternetConnectivity");
            joinNowButton.Triggers.Add(new DataTrigger(typeof(RoundButton))
            {
                Binding = new Binding("CurrentAccessState"),
                Value = AccessStateEnum.Subscription,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
            footerGrid.Children.Add(joinNowButton);

            var visitUsLabel = new Label
            {
                Text = "Visit Us:",
                FontSize = 18,
                TextColor = GetResource<Color>("GreyColor"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(visitUsLabel, 4);
            footerGrid.Children.Add(visitUsLabel);

            AnimatedFrame CreateSocialButton(int column, string commandPath, string image)
            {
                var frame = new AnimatedFrame { Style = socialButtonStyle };
                Grid.SetColumn(frame, column);
                frame.SetBinding(AnimatedFrame.CommandProperty, commandPath);
                frame.Content = new CachedImage
                {
                    Source = ImageSource.FromFile(image),
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };
                return frame;
            }

            footerGrid.Children.Add(CreateSocialButton(5, "InstagramCommand", "ic_instagram"));
            footerGrid.Children.Add(CreateSocialButton(6, "FacebookCommand", "ic_fb"));
            footerGrid.Children.Add(CreateSocialButton(7, "YoutubeCommand", "ic_youtube"));

            mainGrid.Children.Add(footerGrid);

            Content = mainGrid;

            root = this;
            beginnerButtonWidth = beginnerColumn;
            goalButtonWidth = goalColumn;
            joinButtonWidth = joinColumn;
            begginerButton = beginnerButton;
            goalButton = goalTodayButton;
            joinButton = joinNowButton;
        }

        private static T GetResource<T>(string key)
        {
            // Throws if the key is missing from the application resources.
            object value = Application.Current.Resources[key];
            if (value is OnPlatform<T> onPlatform)
            {
                // OnPlatform<T> converts implicitly to T, yielding the value for the running
                // platform; a plain cast would throw.
                return onPlatform;
            }
            // Throws InvalidCastException when the stored value is neither T nor OnPlatform<T>.
            return (T)value;
        }
    }
}
