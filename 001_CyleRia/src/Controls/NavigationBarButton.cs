/*
 * A tappable navigation bar item, built as a StackLayout holding an image and a label. The layout
 * is horizontal, with the label before the image, when IsSecondary is set or on a tablet;
 * otherwise it is vertical, with the image above the label. BuildItem recreates both children when
 * IsSecondary changes, while Text and ImageSource changes are copied into the existing children.
 * Tapping runs the bound Command with a null parameter, and ClickedDown and ClickedUp fade both
 * children to 0.6 opacity and back for press feedback.
 */
using System.Windows.Input;
using CyleRia.Extensions;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    public class NavigationBarButton : StackLayout
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                propertyName: nameof(Text),
                returnType: typeof(string),
                declaringType: typeof(NavigationBarButton),
                defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                propertyName: nameof(ImageSource),
                returnType: typeof(ImageSource),
                declaringType: typeof(NavigationBarButton),
                defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                propertyName: nameof(Command),
                returnType: typeof(ICommand),
                declaringType: typeof(NavigationBarButton),
                defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IsSecondaryProperty =
            BindableProperty.Create(
                propertyName: nameof(IsSecondary),
                returnType: typeof(bool),
                declaringType: typeof(NavigationBarButton),
                defaultValue: default(bool), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Both are replaced on every BuildItem call. OnPropertyChanged and the fade methods always
        /// act on the current instances.
        /// </summary>
        private Label _label;
        private CachedImage _image;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool IsSecondary
        {
            get => (bool)GetValue(IsSecondaryProperty);
            set => SetValue(IsSecondaryProperty, value);
        }

        public NavigationBarButton()
        {
            // Command is read when the tap happens, so a Command bound later is still used, and a
            // null one does nothing. BuildItem runs here with the defaults: IsSecondary false,
            // empty text and no image.
            this.GestureRecognizers.Add(new TapGestureRecognizer { Command = new SingleExecutionCommand(() => { Command?.Execute(null); }) });
            BuildItem();
        }

        /// <summary>
        /// Bindable property changes arrive here by name. A rebuild for IsSecondary reads the
        /// current Text and ImageSource, so no values are lost when the children are recreated.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsSecondary))
            {
                BuildItem();
            }
            if (propertyName == nameof(Text) && _label != null)
            {
                _label.Text = this.Text;
            }
            if (propertyName == nameof(ImageSource) && _image != null)
            {
                _image.Source = this.ImageSource;
            }
        }
        private void BuildItem()
        {
            // Phone, not secondary: vertical, spacing 2, font size 10. Phone, secondary:
            // horizontal, spacing 7, font size 12. Tablet: always horizontal, spacing 7, font size
            // 16.
            var isHorizontal = IsSecondary || Device.Idiom == TargetIdiom.Tablet;

            Spacing = isHorizontal ? 7 : 2;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.End;
            // Extra top and bottom margin on Android only; other platforms keep their current
            // Margin.
            if (Device.RuntimePlatform == Device.Android)
            {
                Margin = new Thickness(0, 10, 0, 5);
            }

            // Clearing first keeps a rebuild from adding a second image and label.
            Children.Clear();

            this.Orientation = isHorizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
            _label = new Label()
            {
                Text = Text,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = isHorizontal ? Device.Idiom == TargetIdiom.Tablet ? 16 : 12 : 10,
                HorizontalOptions = isHorizontal ? LayoutOptions.End : LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            _image = new CachedImage()
            {
                Source = this.ImageSource,
                VerticalOptions = isHorizontal ? LayoutOptions.Center : LayoutOptions.Start,
                HeightRequest = 17,
                WidthRequest = 17
            };


            if (isHorizontal)
            {
                var frameLabel = new Frame()
                {
                    Padding = 0,
                    Margin = 0,
                    BorderColor = Color.Black,
                    Content = this._label,
                };
                var frameImage = new Frame()
                {
                    Padding = 0,
                    Margin = 0,
                    BorderColor = Color.Black,
                    Content = this._image,
                };
                // In horizontal mode the label comes first and the image sits to its right.
                // Vertical mode below puts the image on top.
                Children.Add(this._label);
                Children.Add(this._image);
                return;
            }
            Children.Add(this._image);
            Children.Add(this._label);
        }

        /// <summary>
        /// Each 20 ms fade starts without being awaited, so this returns immediately. The null
        /// checks cover children that have not been built yet.
        /// </summary>
        public void ClickedDown()
        {
            if (_image != null)
            {
                _image.FadeTo(0.6, 20, Easing.SinIn);
            }
            if (_label != null)
            {
                _label.FadeTo(0.6, 20, Easing.SinIn);
            }
        }
        /// <summary>
        /// Restores full opacity with the same 20 ms fade. It is meant to pair with ClickedDown.
        /// </summary>
        public void ClickedUp()
        {
            if (_image != null)
            {
                _image.FadeTo(1, 20, Easing.SinIn);
            }
            if (_label != null)
            {
                _label.FadeTo(1, 20, Easing.SinIn);
            }
        }
    }
}
