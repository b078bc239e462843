/*
 * Wraps a class-listing template chosen by device idiom at construction. A phone gets
 * ClassTemplateView; other idioms get ClassTemplate, with this control sized 220 by 280 and a
 * margin of 5. The chosen view becomes Content and receives this control's binding context
 * whenever it changes.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using CyleRia.Models;
using CyleRia.Models.Enums;
using CyleRia.Services;
using CyleRia.Validators;
using CyleRia.ViewModels;
using CyleRia.Views;
using CyleRia.Views.PhoneViews.ClassListingViews;
using CyleRia.Views.TabletViews.ClassListingViews;

namespace CyleRia.Controls
{
	public class ClassTemplateControl : ContentView
	{
		private View _template;
		public static readonly BindableProperty IsInEditModeProperty = BindableProperty.Create(nameof(IsInEditMode), typeof(bool), typeof(ClassTemplateView), false, BindingMode.OneWay);
		public bool IsInEditMode
		{
			get { return (bool)GetValue(IsInEditModeProperty); }
			set { SetValue(IsInEditModeProperty, value); }
		}

		public static readonly BindableProperty AccessModeProperty = BindableProperty.Create
		(
			propertyName:nameof(AccessMode),
			returnType: typeof(AccessStateEnum),
			declaringType: typeof(ClassTemplateView),
			defaultValue:AccessStateEnum.Unknown,
			defaultBindingMode:BindingMode.OneWay
		);

		public AccessStateEnum AccessMode
		{
			get => (AccessStateEnum)GetValue(AccessModeProperty);
			set => SetValue(AccessModeProperty, value);
		}

		public static readonly BindableProperty PageBindingContextProperty = BindableProperty.Create
		(
			propertyName:nameof(PageBindingContext),
			returnType: typeof(ViewModelBase),
			declaringType: typeof(ClassTemplateView),
			defaultBindingMode:BindingMode.OneWay
		);

		public ViewModelBase PageBindingContext
		{
			get => (ViewModelBase)GetValue(PageBindingContextProperty);
			set => SetValue(PageBindingContextProperty, value);
		}

		public bool IsBlocked { get; set; }

		public ClassTemplateControl()
		{
			// The idiom is read only here, so the template never changes afterwards. Only
			// non-phone idioms fix this control's own size.
			if (Device.Idiom == TargetIdiom.Phone)
			{
				_template = new ClassTemplateView();
			}
			else
			{
				_template = new ClassTemplate()
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
					Margin = 0
				};
				HeightRequest = 280;
				WidthRequest = 220;

				Margin = 5;
			}

			Content = _template;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Copies the context onto the template on each change, so the template's bindings
			// resolve against the same item as this control.
			_template.BindingContext = BindingContext;
		}
	}
}
