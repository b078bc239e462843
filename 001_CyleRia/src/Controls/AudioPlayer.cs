/*
 * Shows either a cover image or a PDF viewer for an audio item, chosen by the nullable ShowPdf
 * flag. A shared loading frame is layered on top while audio buffers or the PDF loads. The
 * ShowPdf, ImageUrl, PdfUrl and ClassId callbacks rebuild content through AddImage or
 * AddPdfViewer, and each replaces its previous instance. IsBuffering and the viewer's completion
 * callback share _pdfLoadingCompleted to decide when the frame may leave. UpdateGridMargin
 * recomputes the grid's own margin and padding from _margin after content or size changes.
 */
using System;
using System.Windows.Input;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyleRia.Controls.VideoPlayer;

namespace CyleRia.Controls
{
	public class AudioPlayer : Grid
	{
		/// <summary>
		/// The current viewer; AddPdfViewer removes the previous one first, so at most one is in
		/// Children.
		/// </summary>
		PdfControl _pdfViewer;
		/// <summary>
		/// This is true only while the viewer is being added to Children. A completion callback
		/// fired during that add then leaves the loading frame in place, because the frame is
		/// re-layered right after.
		/// </summary>
		bool _addingControl;
		CachedImage _image;
		Frame _loadingFrame;
		/// <summary>
		/// Null before any viewer exists, false while the newest viewer loads, and true after
		/// PdfLoadingCompleted. While it is false, the frame stays even when buffering ends.
		/// </summary>
		bool? _pdfLoadingCompleted;
		double _width;

		public static readonly BindableProperty IsCastingProperty = BindableProperty.Create
		(
			propertyName:nameof(IsCasting),
			returnType: typeof(bool),
			declaringType: typeof(AudioPlayer),
			defaultValue:false,
			defaultBindingMode:BindingMode.OneWay
		);

		public bool IsCasting
		{
			get { return (bool)GetValue(IsCastingProperty); }
			set
			{ 
				SetValue(IsCastingProperty, value);
			}
		}

		public static readonly BindableProperty MediaStateProperty = BindableProperty.Create
		(
			propertyName:nameof(MediaState),
			returnType: typeof(MediaStateEnum),
			declaringType: typeof(AudioPlayer),
			defaultValue:MediaStateEnum.Unknown,
			defaultBindingMode:BindingMode.OneWayToSource
		);

		public MediaStateEnum MediaState
		{
			get { return (MediaStateEnum)GetValue(MediaStateProperty); }
			set
			{ 
				SetValue(MediaStateProperty, value);
			}
		}

		public static readonly BindableProperty StopCastingCommandProperty = BindableProperty.Create
		(
			propertyName:nameof(StopCastingCommand),
			returnType: typeof(ICommand),
			declaringType: typeof(AudioPlayer),
			defaultBindingMode:BindingMode.OneWay
		);

		public ICommand StopCastingCommand
		{
			get => (ICommand)GetValue(StopCastingCommandProperty);
			set => SetValue(StopCastingCommandProperty, value);
		}

		public static readonly BindableProperty DisposeCommandProperty = BindableProperty.Create
		(
			propertyName:nameof(DisposeCommand),
			returnType: typeof(ICommand),
			declaringType: typeof(AudioPlayer),
			defaultBindingMode:BindingMode.OneWay
		);

		public ICommand DisposeCommand
		{
			get => (ICommand)GetValue(DisposeCommandProperty);
			set => SetValue(DisposeCommandProperty, value);
		}

		public static readonly BindableProperty AudioUrlProperty = BindableProperty.Create
		(
			propertyName:nameof(AudioUrl),
			returnType: typeof(string),
			declaringType: typeof(AudioPlayer),
			defaultBindingMode:BindingMode.OneWay
		);

		public string AudioUrl
		{
			get => (string)GetValue(AudioUrlProperty);
			set => SetValue(AudioUrlProperty, value);
		}

		public static readonly BindableProperty ImageUrlProperty = BindableProperty.Create
		(
			propertyName:nameof(ImageUrl),
			returnType: typeof(string),
			declaringType: typeof(AudioPlayer),
			propertyChanged:OnImageUrlPropertyChanged,
			defaultBindingMode:BindingMode.OneWay
		);

		public string ImageUrl
		{
			get => (string)GetValue(ImageUrlProperty);
			set => SetValue(ImageUrlProperty, value);
		}

		public static readonly BindableProperty PdfUrlProperty = BindableProperty.Create
		(
			propertyName:nameof(PdfUrl),
			returnType: typeof(string),
			declaringType: typeof(AudioPlayer),
			propertyChanged:OnPdfUrlPropertyChanged,
			defaultBindingMode:BindingMode.OneWay
		);

		public string PdfUrl
		{
			get => (string)GetValue(PdfUrlProperty);
			set => SetValue(PdfUrlProperty, value);
		}

		public static readonly BindableProperty TitleProperty = BindableProperty.Create
		(
			propertyName:nameof(Title),
			returnType: typeof(string),
			declaringType: typeof(AudioPlayer),
			defaultBindingMode:BindingMode.OneWay
		);

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public static readonly BindableProperty AuthorProperty = BindableProperty.Create
		(
			propertyName:nameof(Author),
			returnType: typeof(string),
			declaringType: typeof(AudioPlayer),
			defaultBindingMode:BindingMode.OneWay
		);

		public string Author
		{
			get => (string)GetValue(AuthorProperty);
			set => SetValue(AuthorProperty, value);
		}

		/// <summary>
		/// True shows the viewer and false shows the image. With null, the ShowPdf, ImageUrl and
		/// PdfUrl callbacks return early and change nothing.
		/// </summary>
		public static readonly BindableProperty ShowPdfProperty = BindableProperty.Create
		(
			propertyName:nameof(ShowPdf),
			returnType: typeof(bool?),
			declaringType: typeof(AudioPlayer),
			propertyChanged:OnShowPdfChanged,
			defaultBindingMode:BindingMode.OneWay
		);

		public bool? ShowPdf
		{
			get => (bool?)GetValue(ShowPdfProperty);
			set => SetValue(ShowPdfProperty, value);
		}

		public static readonly BindableProperty ClassIdProperty = BindableProperty.Create
		(
			propertyName:nameof(ClassId),
			returnType: typeof(string),
			declaringType: typeof(AudioPlayer),
			propertyChanged:OnClassIdPropertyChanged,
			defaultBindingMode:BindingMode.OneWay
		);

		public string ClassId
		{
			get => (string)GetValue(ClassIdProperty);
			set => SetValue(ClassIdProperty, value);
		}

		/// <summary>
		/// The bottom margin from SetBottomMargin, given to each new image or viewer and used by
		/// UpdateGridMargin.
		/// </summary>
		private Thickness _margin = new Thickness(0);

		/// <summary>
		/// Builds only the loading frame, a spinner above a label. It is not added to Children
		/// here; IsBuffering, AddImage or AddPdfViewer layer it in later.
		/// </summary>
		public AudioPlayer()
		{
			var activityIndicator = new ActivityIndicator
			                        {
				                        IsRunning = true,
				                        IsVisible = true,
				                        VerticalOptions = LayoutOptions.FillAndExpand,
				                        HorizontalOptions = LayoutOptions.Fill,
				                        Color = Color.White
			                        };

			var label = new Label
			            {
				            Text = "Loading...",
				            TextColor = Color.White,
				            FontSize = 13,
				            HorizontalOptions = LayoutOptions.Center
			            };

			var stackLayout = new StackLayout
			                  {
				                  Children =
				                  {
					                  activityIndicator,
					                  label
				                  },
				                  HorizontalOptions = LayoutOptions.Fill,
				                  VerticalOptions = LayoutOptions.Fill,
				                  Spacing = 10
			                  };
			// The colour is looked up by key in application resources, so that key must exist at
			// construction.
			_loadingFrame = new Frame
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Padding = new Thickness(15),
				CornerRadius = 10,
				HasShadow = false,
				BackgroundColor = (Color)Application.Current.Resources["HalfTransparentDarkGreyColor"]
			};

			// iOS gets a 40-high frame and other platforms a 70-high one, both 60 wide.
			if (Device.RuntimePlatform == "iOS")
			{
				_loadingFrame.WidthRequest = 60;
				_loadingFrame.HeightRequest = 40;
			}
			else
			{
				_loadingFrame.WidthRequest = 60;
				_loadingFrame.HeightRequest = 70;
			}

			_loadingFrame.Content = stackLayout;
		}

		public static readonly BindableProperty IsBufferingProperty = BindableProperty.Create
		(
			propertyName:nameof(IsBuffering),
			returnType: typeof(bool),
			declaringType: typeof(AudioPlayer),
			defaultValue:false,
			defaultBindingMode:BindingMode.OneWay
		);

		public bool IsBuffering
		{
			get { return (bool)GetValue(IsBufferingProperty); }
			set
			{
				SetValue(IsBufferingProperty, value);

				// Removing and then re-adding moves the frame to the end of Children, so it draws
				// above the content, and it is never added twice.
				if (value)
				{
					if (_loadingFrame != null)
					{
						Children.Remove(_loadingFrame);
						Children.Add(_loadingFrame);
					}
				}

				else if (_pdfLoadingCompleted == null || (_pdfLoadingCompleted != null && _pdfLoadingCompleted.Value))
				{
					// This is reached only when buffering stops and no PDF load is pending. While
					// a viewer is still loading, PdfLoadingCompleted removes the frame later.
					if (_loadingFrame != null)
					{
						Children.Remove(_loadingFrame);
					}
				}
			}
		}

		public static readonly BindableProperty IsInternetProperty = BindableProperty.Create
			(
				propertyName: nameof(IsInternet),
				returnType: typeof(bool),
				declaringType: typeof(AudioPlayer),
				defaultValue: false,
				defaultBindingMode: BindingMode.OneWay

			);
		public bool IsInternet
		{
			get => (bool)GetValue(IsInternetProperty);
			set => SetValue(IsInternetProperty, value);
		}

		private static void OnShowPdfChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (!(bindable is AudioPlayer audioControl) || !audioControl.ShowPdf.HasValue)
				return;

			if (audioControl.ShowPdf.Value)
				audioControl.AddPdfViewer();
			else
				audioControl.AddImage();
		}

		/// <summary>
		/// Rebuilds the image only while ShowPdf is false. Otherwise the new URL is stored and
		/// shown once ShowPdf becomes false.
		/// </summary>
		private static void OnImageUrlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (!(bindable is AudioPlayer audioControl) || !audioControl.ShowPdf.HasValue)
				return;

			if (!(audioControl.ShowPdf is null) && !audioControl.ShowPdf.Value)
				audioControl.AddImage();
		}

		/// <summary>
		/// Rebuilds the viewer only while ShowPdf is true.
		/// </summary>
		private static void OnPdfUrlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (!(bindable is AudioPlayer audioControl) || audioControl.ShowPdf == null)
				return;

			if (!(audioControl.ShowPdf is null) && audioControl.ShowPdf.Value)
				audioControl.AddPdfViewer();
		}

		/// <summary>
		/// This does not check ShowPdf, but AddPdfViewer still returns unless both PdfUrl and
		/// ClassId are non-blank.
		/// </summary>
		private static void OnClassIdPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (!(bindable is AudioPlayer audioControl))
				return;

			audioControl.AddPdfViewer();
		}

		/// <summary>
		/// For example, a first call with width 375 records it and returns. A later 380 differs by
		/// 5, under the tolerance of 10, and is ignored. A later 768 passes, and unless ShowPdf is
		/// true it is stored, layout is forced and the grid margin is recomputed.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			var widthTolerance = 10d;

			//iOS fires two SizeAllocated events.
			//We ignore the first one which is the initial size, and we also ignore if the width
			//change is below our treshold (this issue only occurs on ios)

			if (Math.Abs(_width) < widthTolerance)
			{
				_width = width;
				return;
			}
			if (Math.Abs(width - _width) < widthTolerance)
				return;

			//If we show image, the control needs to calculate its own size 
			if (ShowPdf == true)
				return;

			// When ShowPdf is true the method returns before this point, so _width keeps the older
			// width for the next comparison.
			_width = width;
			ForceLayout();

			UpdateGridMargin(_margin);
		}

		/// <summary>
		/// A blank ImageUrl leaves any existing image untouched. Otherwise the old image is
		/// replaced by a 200-high CachedImage that fills the width.
		/// </summary>
		private void AddImage()
		{
			if (string.IsNullOrWhiteSpace(ImageUrl))
				return;

			if (_image != null)
				Children.Remove(_image);

			_image = new CachedImage
			{
				Source = ImageUrl,
				Margin = _margin,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 200,
				Aspect = Aspect.AspectFill
			};

			_image.BackgroundColor = Color.Transparent;
			// UpdateGridMargin reads Parent's height, so the control must already have a parent
			// View.
			UpdateGridMargin(_margin);
			Children.Add(_image);

			// The new image was appended after the frame, so the frame is re-layered on top if
			// audio buffers or a PDF load is pending.
			if ((_loadingFrame != null && IsBuffering) || (_pdfLoadingCompleted.HasValue && !_pdfLoadingCompleted.Value))
			{
				Children.Remove(_loadingFrame);
				Children.Add(_loadingFrame);
			}

			BackgroundColor = Color.Black;
		}

		private void AddPdfViewer()
		{
			if (string.IsNullOrWhiteSpace(PdfUrl) || string.IsNullOrWhiteSpace(ClassId))
				return;

			// Only one viewer is kept, as with the image.
			if (_pdfViewer != null)
				Children.Remove(_pdfViewer);

			_pdfViewer = new PdfControl(false, PdfLoadingCompleted)
			{
				Url = PdfUrl,
				Name = ClassId,
				Margin = _margin,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = Device.RuntimePlatform == "iOS" ? Color.White : Color.Black
			};

			_pdfLoadingCompleted = false;

			// If the viewer completes during Children.Add, the flag becomes true but the frame
			// stays, because it is re-layered next.
			_addingControl = true;
			UpdateGridMargin(_margin);
			Children.Add(_pdfViewer);
			_addingControl = false;

			if (_loadingFrame != null)
			{
				Children.Remove(_loadingFrame);
				Children.Add(_loadingFrame);
			}

			// This is true only if completion fired during the add; calling the handler again now
			// removes the frame unless audio is buffering.
			if (_pdfLoadingCompleted.GetValueOrDefault())
				PdfLoadingCompleted();

			// With a viewer, the grid turns transparent and the parent turns white, so Parent must
			// be a View here.
			BackgroundColor = Color.Transparent;
			(Parent as View).BackgroundColor = Color.White;
		}

		/// <summary>
		/// The viewer calls this when loading finishes. The frame is removed unless an add is in
		/// progress or audio is buffering. The load is marked complete in every case, so
		/// IsBuffering can remove the frame later.
		/// </summary>
		private void PdfLoadingCompleted()
		{
			if (!_addingControl && _loadingFrame != null && !IsBuffering)
			{
				Children.Remove(_loadingFrame);
			}

			_pdfLoadingCompleted = true;
		}

		/// <summary>
		/// Stores the margin for future content and applies it to the current viewer, or to the
		/// image if no viewer exists, before recomputing the grid margin.
		/// </summary>
		public void SetBottomMargin(float margin)
		{
			_margin = new Thickness(0, 0, 0, margin);

			if (_pdfViewer != null)
				_pdfViewer.Margin = _margin;
			else if (_image != null)
				_image.Margin = _margin;

			UpdateGridMargin(_margin);
		}

		/// <summary>
		/// With an image, its 200-high box is centred in the parent. For a parent height of 600 and
		/// a bottom margin of 50, space is (600 - 250) / 2 = 175, used as both the bottom margin
		/// and the top padding. An existing image takes precedence over a viewer. A viewer alone
		/// gets a bottom margin of 10 on iOS or a top padding of 60 on Android, and nothing on
		/// other platforms.
		/// </summary>
		private void UpdateGridMargin(Thickness margin)
		{
			if (_image != null)
			{
				var space = ((Parent as View).Height - (200 + margin.Bottom)) / 2;
				Margin = new Thickness(0, 0, 0, space);
				Padding = new Thickness(0, space, 0, 0);
			}
			else if (_pdfViewer != null && Device.RuntimePlatform == "iOS")
			{
				Margin = new Thickness(0, 0, 0, 10);
			}
			else if (_pdfViewer != null && Device.RuntimePlatform == "Android")
			{
				Padding = new Thickness(0, 60, 0, 0);
			}
		}
	}
}
