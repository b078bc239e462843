/*
 * Builds the registration form entirely in code: page-local styles, a two-column grid of labelled,
 * framed entries bound to the binding context's User properties, and login and register buttons
 * bound to commands. Length-limited entries get a counter label bound to the same path through the
 * length converter. Size changes cap the form's width, email text recolors its frame border, and
 * tapping Register unfocuses all seven entries.
 */
using Xamarin.Forms;
using CyleRia.Controls;
using CyleRia.Convertors;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Validators;

namespace CyleRia.Views.Account
{
    public partial class RegisterPage : CustomContentPage
    {
        /// <summary>
        /// Seventeen rows: fifteen fixed heights, a star filler row, then a 90-high button row at
        /// index 16.
        /// </summary>
        private Grid rootGrid;
        private Entry userNameEntry;
        private Entry displayNameEntry;
        private Entry emailEntry;
        private Entry firstNameEntry;
        private Entry lastNameEntry;
        private Entry passwordEntry;
        private Entry passwordConfirmationEntry;
        private Frame emailFrame;
        private RoundButton goToLoginButton;
        private RoundButton registerButton;

        public RegisterPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            object AppResource(string key) => Application.Current.Resources[key];

            var entryStyle = new Style(typeof(Entry));
            entryStyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 14d });
            entryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = AppResource("BlackColor") });
            entryStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, -5, 0, -5) });

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("DarkGreyColor") });
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            labelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 10, 0, 0) });

            var counterLabelStyle = new Style(typeof(Label));
            counterLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("GreyColor") });
            counterLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 11d });
            counterLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });
            counterLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });

            Thickness framePadding = default(Thickness);
            if (Device.RuntimePlatform == Device.Android)
                framePadding = new Thickness(8, 4, 8, 0);
            else if (Device.RuntimePlatform == Device.iOS)
                framePadding = new Thickness(8, 0);

            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 4f });
            frameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = framePadding });
            frameStyle.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = AppResource("GreyColor") });
            frameStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            frameStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 14) });

            var lengthConverter = new StringToTextLengthStringConverter();

            Resources = new ResourceDictionary
            {
                { "EntryStyle", entryStyle },
                { "LabelStyle", labelStyle },
                { "CounterLabelStyle", counterLabelStyle },
                { "FrameStyle", frameStyle },
                { "stringToTextLengthStringConverter", lengthConverter }
            };

            ControlTemplate = (ControlTemplate)AppResource("InternetConnectivityTemplate");
            Title = "Create Free Account";
            SizeChanged += Handle_SizeChanged;

            rootGrid = new Grid
            {
                Margin = new Thickness(20, 0),
                RowSpacing = 0,
                WidthRequest = 500,
                HorizontalOptions = Device.Idiom == TargetIdiom.Phone
                    ? LayoutOptions.Fill
                    : Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.Center : default(LayoutOptions)
            };

            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            foreach (var height in new[] { 80, 40, 50, 30, 50, 30, 50, 30, 50, 30, 50, 30, 50, 30, 50 })
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90) });

            void AddSpanning(View view, int row)
            {
                Grid.SetRow(view, row);
                Grid.SetColumnSpan(view, 2);
                rootGrid.Children.Add(view);
            }

            Label RequiredLabel(string text)
            {
                return new Label
                {
                    Style = labelStyle,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span { Text = text },
                            new Span { Text = " *", TextColor = Color.Red }
                        }
                    }
                };
            }

            Frame EntryFrame(Entry entry)
            {
                entry.Style = entryStyle;
                return new Frame { Style = frameStyle, Content = entry };
            }

            Label CounterLabel(string path, int maxLength)
            {
                var label = new Label { Style = counterLabelStyle };
                label.SetBinding(Label.TextProperty, new Binding(path, converter: lengthConverter, converterParameter: maxLength));
                return label;
            }

            var trialOfferLabel = new Label
            {
                Style = labelStyle,
                Margin = new Thickness(0, 20, 0, 5),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Get an extra " },
                        new Span { Text = "15 days", FontAttributes = FontAttributes.Bold },
                        new Span { Text = " of full access to all content by creating your FREE account now" }
                    }
                }
            };
            trialOfferLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", source: BindingHelper.ShowTrialRegistrationOffer));
            AddSpanning(trialOfferLabel, 0);

            var userNameLabel = RequiredLabel("User Name");
            userNameLabel.Margin = new Thickness(0, 20, 0, 5);
            AddSpanning(userNameLabel, 1);

            var userNameCaption = RequiredLabel("User Name");
            userNameCaption.Margin = new Thickness(0, 20, 0, 5);
            AddSpanning(userNameCaption, 1);

            userNameEntry = new Entry();
            userNameEntry.SetBinding(Entry.TextProperty, "User.Username");
            userNameEntry.Behaviors.Add(new SymbolsCountValidationBehavior { MaxLength = ConstantHelper.MaxUsernameLength });
            userNameEntry.Behaviors.Add(new EntryValidationBehavior());
            AddSpanning(EntryFrame(userNameEntry), 2);
            AddSpanning(CounterLabel("User.Username", ConstantHelper.MaxUsernameLength), 2);

            AddSpanning(RequiredLabel("Display Name"), 3);

            displayNameEntry = new Entry();
            displayNameEntry.SetBinding(Entry.TextProperty, "User.DisplayName");
            displayNameEntry.Behaviors.Add(new SymbolsCountValidationBehavior { MaxLength = ConstantHelper.MaxDisplayNameLength });
            AddSpanning(EntryFrame(displayNameEntry), 4);
            AddSpanning(CounterLabel("User.DisplayName", ConstantHelper.MaxDisplayNameLength), 4);

            AddSpanning(RequiredLabel("Email Address"), 5);

            emailEntry = new Entry { Keyboard = Keyboard.Email };
            emailEntry.SetBinding(Entry.TextProperty, "User.Email");
            emailEntry.TextChanged += EmailTextChanged;
            emailFrame = EntryFrame(emailEntry);
            AddSpanning(emailFrame, 6);

            AddSpanning(RequiredLabel("First Name"), 7);

            firstNameEntry = new Entry();
            firstNameEntry.SetBinding(Entry.TextProperty, "User.FirstName");
            firstNameEntry.Behaviors.Add(new SymbolsCountValidationBehavior { MaxLength = ConstantHelper.MaxFirstLastNameLength });
            AddSpanning(EntryFrame(firstNameEntry), 8);
            AddSpanning(CounterLabel("User.FirstName", ConstantHelper.MaxFirstLastNameLength), 8);

            AddSpanning(RequiredLabel("Last Name"), 9);

            lastNameEntry = new Entry();
            lastNameEntry.SetBinding(Entry.TextProperty, "User.LastName");
            lastNameEntry.Behaviors.Add(new SymbolsCountValidationBehavior { MaxLength = ConstantHelper.MaxFirstLastNameLength });
            AddSpanning(EntryFrame(lastNameEntry), 10);
            AddSpanning(CounterLabel("User.LastName", ConstantHelper.MaxFirstLastNameLength), 10);

            AddSpanning(RequiredLabel("Password"), 11);

            passwordEntry = new Entry { IsPassword = true };
            passwordEntry.SetBinding(Entry.TextProperty, "User.Password");
            AddSpanning(EntryFrame(passwordEntry), 12);

            AddSpanning(RequiredLabel("Confirm password"), 13);

            passwordConfirmationEntry = new Entry { IsPassword = true };
            passwordConfirmationEntry.SetBinding(Entry.TextProperty, "PasswordConfirmation");
            AddSpanning(EntryFrame(passwordConfirmationEntry), 14);

            goToLoginButton = new RoundButton
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 25, 0, 0),
                Padding = new Thickness(10, 10)
            };
            goToLoginButton.SetValue(RoundButton.TextProperty, "I already have an account");
            goToLoginButton.SetValue(RoundButton.FilledBackgroundProperty, false);
            goToLoginButton.SetBinding(AnimatedFrame.CommandProperty, "GoToLoginCommand");
            Grid.SetRow(goToLoginButton, 16);
            Grid.SetColumn(goToLoginButton, 0);
            rootGrid.Children.Add(goToLoginButton);

            registerButton = new RoundButton
            {
                BackgroundColor = (Color)AppResource("DarkPurpleColor"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 25, 0, 0)
            };
            registerButton.SetValue(RoundButton.FilledBackgroundProperty, true);
            registerButton.SetValue(RoundButton.TextProperty, "Register");
            registerButton.SetBinding(AnimatedFrame.CommandProperty, "RegisterCommand");
            registerButton.SetBinding(VisualElement.IsEnabledProperty, "IsInternetConnectivity");
            var registerTap = new TapGestureRecognizer();
            registerTap.Tapped += RegisterTapped;
            registerButton.GestureRecognizers.Add(registerTap);
            Grid.SetRow(registerButton, 16);
            Grid.SetColumn(registerButton, 1);
            rootGrid.Children.Add(registerButton);

            Content = new ScrollView { Content = rootGrid };
        }

        private void Handle_SizeChanged(object sender, System.EventArgs e)
        {
            // The form keeps its 500 width while the page has room for it and its margins, and
            // narrows with a smaller page.
            if (Width > rootGrid.Margin.HorizontalThickness)
            {
                // Example: Width 300 with margins 20+20 gives 260; Width 700 gives 500.
                rootGrid.WidthRequest = System.Math.Min(500, Width - rootGrid.Margin.HorizontalThickness);
            }
        }

        private void EmailTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text leaves the border color unchanged.
            if (e.NewTextValue != null)
            {
                emailFrame.BorderColor = e.NewTextValue.IsValidEmail() ? Color.Green : Color.Red;
            }
        }

        /// <summary>
        /// Runs from the Register button's tap recognizer, alongside RegisterCommand; unfocusing
        /// the entries dismisses the on-screen keyboard.
        /// </summary>
        private void RegisterTapped(object sender, System.EventArgs e)
        {
            userNameEntry.Unfocus();
            displayNameEntry.Unfocus();
            emailEntry.Unfocus();
            firstNameEntry.Unfocus();
            lastNameEntry.Unfocus();
            passwordEntry.Unfocus();
            passwordConfirmationEntry.Unfocus();
        }
    }
}
