/*
 * A horizontal row pairing a tinted checkmark image with a label, indented 15 from the left. The
 * label copies Text and LabelStyle at construction and again on each binding-context change.
 */
using Xamarin.Forms;

namespace CyleRia.Controls
{
	public class BenefitsBulletControl : StackLayout
	{
		private readonly Label _label;
		public static readonly BindableProperty TextProperty =
			BindableProperty.Create(nameof(Text), typeof(string), typeof(BenefitsBulletControl), string.Empty, BindingMode.OneWay);

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}
		public static readonly BindableProperty LabelStyleProperty =BindableProperty.Create(nameof(LabelStyle),typeof(Style),typeof(BenefitsBulletControl),null, BindingMode.OneWay);


		public Style LabelStyle
		{
			get => (Style)GetValue(LabelStyleProperty);
			set => SetValue(LabelStyleProperty, value);
		}
		public BenefitsBulletControl()
		{
			Orientation = StackOrientation.Horizontal;
			Spacing = 8;
			Margin = new Thickness(15, 0, 0, 0);
			Padding = new Thickness(5, 3);

			var bulletImage = new TintedCachedImage
			{
				TintColor = (Color)Application.Current.Resources["DarkPurpleColor"],
				Source = "ic_checkmark"
			};

			// At construction both properties still hold their defaults, empty text and a null
			// style, so the label starts blank.
			_label = new Label
			{
				Style = LabelStyle,
				Text = Text
			};

			Children.Add(bulletImage);
			Children.Add(_label);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// The label is refreshed only here, so a Text or LabelStyle change with no
			// binding-context change does not reach it.
			_label.Text = Text;
			_label.Style = LabelStyle;
		}
	}
}
