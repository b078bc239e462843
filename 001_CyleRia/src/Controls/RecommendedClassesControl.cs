/*
 * Lays out four fixed class slots in either two rows of two or one row of four. Each slot is a
 * grey placeholder box under a cached thumbnail, with a title label below. Initialize builds the
 * grid lazily on the first change of RowsCount or RecomendedClasses. After that, each assignment
 * of RecomendedClasses copies the ids, thumbnails and names of up to four items into the slots.
 * Tapping a thumbnail runs Command with that slot's stored id; a slot holds -1 until filled and
 * ignores taps.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using CyleRia.Extensions;
using CyleRia.Models.Views;

namespace CyleRia.Controls
{
    public class RecommendedClassesControl : Grid
    {
        /// <summary>
        /// Only assigning a new collection raises OnPropertyChanged, so items added to the same
        /// collection do not refresh the slots.
        /// </summary>
        public static readonly BindableProperty RecomendedClassesProperty =
            BindableProperty.Create(nameof(RecomendedClasses), typeof(ObservableRangeCollection<BaseContentModel>), typeof(RecommendedClassesControl), null, BindingMode.TwoWay);

        public ObservableRangeCollection<BaseContentModel> RecomendedClasses
        {
            get { return (ObservableRangeCollection<BaseContentModel>)GetValue(RecomendedClassesProperty); }
            set { SetValue(RecomendedClassesProperty, value); }
        }

        /// <summary>
        /// The values laid out are 1 and 2; the default of 2 does not raise a change by itself, so
        /// the layout waits for a bound value.
        /// </summary>
        public static readonly BindableProperty RowsCountProperty =
               BindableProperty.Create(nameof(RowsCount), typeof(int), typeof(RecommendedClassesControl), 2, BindingMode.TwoWay);

        public int RowsCount
        {
            get { return (int)GetValue(RowsCountProperty); }
            set { SetValue(RowsCountProperty, value); }
        }

        public static readonly BindableProperty CommandProperty =
                BindableProperty.Create(nameof(Command), typeof(SingleExecutionCommand<int?>), typeof(RecommendedClassesControl), null, BindingMode.TwoWay);

        public SingleExecutionCommand<int?> Command
        {
            get { return (SingleExecutionCommand<int?>)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// These three lists run in parallel, indexed by slot 0 to 3, and Initialize fills them
        /// together.
        /// </summary>
        private List<Label> _titlesList = new List<Label>();
        private List<CachedImage> _imagesList = new List<CachedImage>();
        private List<int> _ids = new List<int>();

        public RecommendedClassesControl()
        {

        }

        /// <summary>
        /// Each row pair is a 110-unit image row plus an auto-height title row, and 4 / RowsCount
        /// columns share the width. RowsCount 2 gives 4 rows and 2 columns, and RowsCount 1 gives 2
        /// rows and 4 columns. Other positive counts still create rows and columns but place no
        /// children.
        /// </summary>
        private void Initialize()
        {
            if (RowsCount > 0)
            {
                for (var i = 0; i < RowsCount; i++)
                {
                    RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });
                    RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                for (var i = 0; i < 4 / RowsCount; i++)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }
            }

            ColumnSpacing = 22;
            RowSpacing = 0;

            for (var i = 0; i < 4; i++)
            {
                _imagesList.Add(CreateImage(i));
                _titlesList.Add(CreateLabel());
                _ids.Add(-1);
            }

            // Boxes are added before images, so each image draws on top of its box; titles go in
            // the odd rows under their images.
            if (RowsCount == 2)
            {
                Children.Add(CreateBox(), 0, 0);
                Children.Add(CreateBox(), 1, 0);
                Children.Add(CreateBox(), 0, 2);
                Children.Add(CreateBox(), 1, 2);

                Children.Add(_imagesList[0], 0, 0);
                Children.Add(_imagesList[1], 1, 0);
                Children.Add(_imagesList[2], 0, 2);
                Children.Add(_imagesList[3], 1, 2);

                Children.Add(_titlesList[0], 0, 1);
                Children.Add(_titlesList[1], 1, 1);
                Children.Add(_titlesList[2], 0, 3);
                Children.Add(_titlesList[3], 1, 3);
            }
            else if (RowsCount == 1)
            {
                Children.Add(CreateBox(), 0, 0);
                Children.Add(CreateBox(), 1, 0);
                Children.Add(CreateBox(), 2, 0);
                Children.Add(CreateBox(), 3, 0);

                Children.Add(_imagesList[0], 0, 0);
                Children.Add(_imagesList[1], 1, 0);
                Children.Add(_imagesList[2], 2, 0);
                Children.Add(_imagesList[3], 3, 0);

                Children.Add(_titlesList[0], 0, 1);
                Children.Add(_titlesList[1], 1, 1);
                Children.Add(_titlesList[2], 2, 1);
                Children.Add(_titlesList[3], 3, 1);
            }
        }

        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {

        }

        public Label CreateLabel()
        {
            var label = new Label();

            label.Margin = new Thickness(0, 10, 0, 0);
            label.FontSize = 12;
            label.TextColor = (Color)Application.Current.Resources["BlackColor"];

            return label;
        }

        public CachedImage CreateImage(int i)
        {
            var image = new CachedImage();

            // The box's top margin is 15 and the image's is 16, with 1 on the other sides, which
            // leaves a 1-unit strip of grey box visible around the image.
            image.Margin = new Thickness(1, 16, 1, 1);
            image.Aspect = Aspect.AspectFill;
            image.BackgroundColor = Color.Gray;
            image.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new SingleExecutionCommand(() =>
                {
                    // i is the slot captured when the image was created, and the id is read at tap
                    // time, so a tap uses the latest fill; -1 marks an empty slot.
                    if (_ids.Count > i && _ids[i] != -1 && Command.CanExecute(_ids[i]))
                    {
                        Command.Execute(_ids[i]);
                    }
                }),
            });

            return image;
        }

        public BoxView CreateBox()
        {
            var box = new BoxView();

            box.Margin = new Thickness(0, 15, 0, 0);
            box.VerticalOptions = LayoutOptions.Fill;
            box.HorizontalOptions = LayoutOptions.Fill;
            box.BackgroundColor = (Color)Application.Current.Resources["GreyColor"];
            box.Opacity = 0.5f;

            return box;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(RowsCount) || propertyName == nameof(RecomendedClasses))
            {
                // With fewer than two rows and fewer than two columns the grid is still unbuilt,
                // so Initialize runs only once. It must run before the loop below, which indexes
                // the lists it fills.
                if (ColumnDefinitions.Count < 2 && RowDefinitions.Count < 2)
                {
                    Initialize();
                }
            }

            if (propertyName == nameof(RecomendedClasses))
            {
                if (RecomendedClasses == null)
                {
                    return;
                }
                // Items after the fourth are ignored, and with fewer than four items the remaining
                // slots keep whatever they held before.
                for (var i = 0; i < RecomendedClasses.Count && i < 4; i++)
                {
                    _ids[i] = RecomendedClasses[i].Id;
                    _imagesList[i].Source = RecomendedClasses[i].ImageUrlThumb;
                    _titlesList[i].Text = RecomendedClasses[i].Name;
                }
            }
        }
    }
}
