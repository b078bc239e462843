/*
 * Builds its own content as a frame-based button. The content is an uppercased label, optionally
 * preceded by a 15 by 15 tinted image, and its colors are chosen from IsEnabled and
 * FilledBackground. SetBindableProperties recreates the label and content when the binding
 * context, IsEnabled or ImageSource changes, while Text and FontSize changes only patch the
 * existing label. The first BackgroundColor assigned is remembered and reapplied when an enabled,
 * filled button is rebuilt. The corner radius follows half the allocated height, which rounds the
 * ends fully.
 */
using System;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    public class RoundButton : AnimatedFrame
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RoundButton),
            defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(RoundButton),
            defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// A null default on a bool property resolves to the type's default, so FilledBackground
        /// reads false until set, which selects the outlined style.
        /// </summary>
        public static readonly BindableProperty FilledBackgroundProperty = BindableProperty.Create(nameof(FilledBackground), typeof(bool), typeof(RoundButton),
            defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The null default resolves to 0 for an int, and the label builder turns any non-positive
        /// size into 14.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(int), typeof(RoundButton),
            defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnFontSizePropertyChanged);

        private static void OnFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is RoundButton view)
                view.UpdateFontSize();
        }

        /// <summary>
        /// Only patches a label that already exists; before the first build the value is picked up
        /// by SetBindableProperties. This path assigns FontSize as is, without the fallback to 14
        /// that the builder applies.
        /// </summary>
        private void UpdateFontSize()
        {
            if (_label != null)
                _label.FontSize = FontSize;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public bool FilledBackground
        {
            get { return (bool)GetValue(FilledBackgroundProperty); }
            set { SetValue(FilledBackgroundProperty, value); }
        }

        public int FontSize
        {
            get { return (int)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Remembers the first background color seen so that a filled button can get it back after
        /// other writes; it stays null until any BackgroundColor change occurs.
        /// </summary>
        private Color? _backgroundColor;
        /// <summary>
        /// Current label, replaced on every rebuild; Text and FontSize updates write to whichever
        /// instance is current.
        /// </summary>
        private Label _label;

        public RoundButton()
        {
            Initialize();
        }

        /// <summary>
        /// Content is built only here and from IsEnabled or ImageSource changes; the constructor
        /// sets the frame's shape but no content.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            SetBindableProperties();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsEnabled) ||
                propertyName == nameof(ImageSource))
            {
                SetBindableProperties();
            }
            else if (propertyName == nameof(Text))
            {
                if (_label != null)
                    _label.Text = Text?.ToUpper();
            }
            else if (propertyName == nameof(BackgroundColor))
            {
                // Keeping only the first value means later writes made by the rebuild itself, such
                // as Transparent or grey, do not replace the remembered color.
                if (!_backgroundColor.HasValue)
                    _backgroundColor = this.BackgroundColor;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A zero height during early layout is skipped; a height of 40 gives a radius of 20,
            // the same as the starting value.
            if (height > 0)
                CornerRadius = (float)(height / 2);
        }

        private void Initialize()
        {
            // Starting radius used until the first real size allocation replaces it.
            CornerRadius = 20;
            Padding = new Thickness(5, 10);
            HasShadow = false;
        }

        private void SetBindableProperties()
        {
            // One color drives both the label text and the image tint, so the two always match.
            Color color;

            if (IsEnabled)
            {
                if (FilledBackground)
                {
                    // Restores the remembered color when one exists; otherwise whatever background
                    // is current stays.
                    if (_backgroundColor.HasValue)
                        BackgroundColor = _backgroundColor.Value;

                    color = Color.White;
                }
                else
                {
                    // Outlined style: transparent fill, with the border and text in the same
                    // resource color; the resource keys must exist in the application resources.
                    BackgroundColor = Color.Transparent;
                    BorderColor = (Color)App.Current.Resources["LightPurpleColor"];
                    color = (Color)App.Current.Resources["LightPurpleColor"];
                }
            }
            else
            {
                if (FilledBackground)
                {
                    BackgroundColor = (Color)App.Current.Resources["GreyColor"];
                    color = Color.White;
                }
                else
                {
                    BackgroundColor = Color.Transparent;
                    BorderColor = (Color)App.Current.Resources["GreyColor"];
                    color = (Color)App.Current.Resources["GreyColor"];
                }
            }

            // A fresh label is created on each rebuild, and a non-positive FontSize falls back to
            // 14, so a FontSize of 0 renders at 14 and 18 renders at 18.
            _label = new Label
            {
                Text = Text?.ToUpper(),
                FontSize = (FontSize > 0) ? FontSize : 14,
                TextColor = color,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            if (ImageSource != null)
            {
                // With an image, the icon and label sit centered in a horizontal row 10 units
                // apart; without one, the label itself is centered.
                var container = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
                    new TintedCachedImage
                    {
                        Source = ImageSource,
                        WidthRequest = 15,
                        HeightRequest = 15,
                        TintColor = color
                    },
                    _label
                }
                };

                Content = container;
            }
            else
            {
                _label.HorizontalOptions = LayoutOptions.Center;
                _label.HorizontalTextAlignment = TextAlignment.Center;

                Content = _label;
            }
        }
    }
}
