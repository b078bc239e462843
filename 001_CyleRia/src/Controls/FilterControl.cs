/*
 * Shows a filter panel as a one-column grid, with one 72-unit row for each non-null category of
 * the bound FilterModel and a row view picked by the category type. Setting Filter clears the grid
 * and rebuilds every row. Each row's tap runs ItemSelectedCommand and then ProcessItemClick.
 * Style, Teacher and Focus rows pass their model to NotExpandableItemSelectedCommand. Length,
 * Level, Intensity and Media rows toggle an extension view that shares the header's grid row, and
 * _extendViewsDictionary tracks which rows are open. MediaSelectedCommand and
 * IntensitySelectedCommand flip flags on the filter model.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CyleRia.Extensions;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Views.FilterViews.FilterItemViews;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    public class FilterControl : Grid
    {

        /// <summary>
        /// Any change of value goes to OnFilterPropertyChanged, which rebuilds the whole grid
        /// rather than updating rows in place.
        /// </summary>
        public static readonly BindableProperty FilterProperty =
            BindableProperty.Create(nameof(Filter),
                typeof(FilterModel),
                typeof(FilterControl),
                defaultBindingMode: BindingMode.OneWay,
                defaultValue: null,
                propertyChanged: OnFilterPropertyChanged);

        /// <summary>
        /// Receives the FilterItemModel of a tapped Style, Teacher or Focus row. While this is
        /// null, taps on those rows have no effect.
        /// </summary>
        public static readonly BindableProperty NotExpandableItemSelectedCommandProperty =
            BindableProperty.Create(nameof(NotExpandableItemSelectedCommand),
                typeof(ICommand),
                typeof(FilterControl),
                defaultBindingMode: BindingMode.OneWay,
                defaultValue: null);


        /// <summary>
        /// Maps a row's header view to the extension view shown under it. A key is present only
        /// while that row is expanded, so ExpandItem uses ContainsKey to know whether to add or
        /// remove.
        /// </summary>
        private Dictionary<View, View> _extendViewsDictionary = new Dictionary<View, View>();
        /// <summary>
        /// Height of a collapsed row. CreateExtendView also uses it as the top margin of extension
        /// views, so they start just below the header they share a row with.
        /// </summary>
        private readonly int ROW_HEIGHT = 72;

        public FilterControl()
        {
            VerticalOptions = LayoutOptions.Fill;
            HorizontalOptions = LayoutOptions.Fill;
            RowSpacing = 0;
        }
        private static void OnFilterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The "as" cast lets a bindable of another type fall through the null-conditional call
            // without effect.
            var control = bindable as FilterControl;

            control?.CreateOrUpdateItems();
        }

        public FilterModel Filter
        {
            get
            {
                return (FilterModel)GetValue(FilterProperty);
            }
            set
            {
                SetValue(FilterProperty, value);
            }
        }
        public ICommand NotExpandableItemSelectedCommand
        {
            get
            {
                return (ICommand)GetValue(NotExpandableItemSelectedCommandProperty);
            }
            set
            {
                SetValue(NotExpandableItemSelectedCommandProperty, value);
            }
        }

        /// <summary>
        /// Each read of the property returns a new SingleExecutionCommand. Its parameter is the row
        /// view itself, which CreateOrUpdateItems sets as the CommandParameter.
        /// </summary>
        public ICommand ItemSelectedCommand { get => new SingleExecutionCommand<Grid>(view =>
        {
            if (view != null)
            {
                ProcessItemClick(view);
            }
        }); }
        public ICommand MediaSelectedCommand
        {
            // Toggles the include flag that matches the media type. A parameter that is not a
            // MediaTypeEnum, or an enum value with no case, leaves Filter unchanged. Filter must
            // be set when this runs.
            get => new SingleExecutionCommand<object>(param =>
            {
                if (param is MediaTypeEnum mediaType)
                {
                    switch (mediaType)
                    {
                        case MediaTypeEnum.Audio:
                            Filter.IncludeAudio = !Filter.IncludeAudio;
                            break;
                        case MediaTypeEnum.AudioWithSlides:
                            Filter.IncludeAudioWithSlides = !Filter.IncludeAudioWithSlides;
                            break;
                        case MediaTypeEnum.Video:
                            Filter.IncludeVideo = !Filter.IncludeVideo;
                            break;
                    }
                }
            });
        }
        public ICommand IntensitySelectedCommand { get => new SingleExecutionCommand<FilterOptionItemModel>(item =>
            {
                // Flips the selection of whichever option item the caller passes in.
                item.IsSelected = !item.IsSelected;
            }); }
        private void CreateOrUpdateItems()
        {
            // Clearing children and rows first means a rebuild never leaves rows from the previous
            // filter. A null or empty category list then leaves the grid empty.
            Children.Clear();
            RowDefinitions.Clear();
            if (Filter == null || Filter.FilterCategories == null || Filter.FilterCategories.Count == 0)
            {
                return;
            }
            foreach (var model in Filter.FilterCategories)
            {
                if (model != null)
                {
                    // The new row's index is RowDefinitions.Count - 1, which the Children.Add
                    // below uses. For example, the third non-null category lands in row 2.
                    RowDefinitions.Add(new RowDefinition { Height = ROW_HEIGHT });
                    Grid view = null;
                    switch (model.Type)
                    {
                        case FilterType.Media:
                            view = new MediaDefaultItemView { BindingContext = model };
                            break;
                        case FilterType.Focus:
                            view = new FocuseItemView { BindingContext = model }; ;
                            break;
                        case FilterType.Length:
                            view = new LengthDefaultView { BindingContext = model };
                            break;
                        case FilterType.Style:
                        case FilterType.Teacher:
                        case FilterType.Level:
                        case FilterType.Intensity:
                            view = new DefaultItemView { BindingContext = model };
                            break;
                    }

                    if (view != null)
                    {
                        // Passing the view as the parameter lets ProcessItemClick read both its
                        // model and its position in Children.
                        view.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = ItemSelectedCommand,
                            CommandParameter = view
                        });
                        // Header views are added here, in row order, before any extension view
                        // exists. ExpandItem appends extension views after them, so a header's
                        // index in Children matches its row index.
                        Children.Add(view, 0, RowDefinitions.Count - 1);
                    }
                }
            }
        }
        private void ProcessItemClick(Xamarin.Forms.Grid view)
        {
            // The tapped grid's BindingContext is the category model set in CreateOrUpdateItems.
            // Anything that is not a FilterItemModel is ignored.
            if (!(view.BindingContext is FilterItemModel model))
            {
                return;
            }
            switch (model.Type)
            {
                case FilterType.Style:
                case FilterType.Teacher:
                case FilterType.Focus:
                    if (NotExpandableItemSelectedCommand != null)
                    {
                        NotExpandableItemSelectedCommand.Execute(model);
                    }
                    break;
                case FilterType.Length:
                case FilterType.Level:
                case FilterType.Intensity:
                case FilterType.Media:
                    ExpandItem(model, view);
                    break;
            }

        }
        /// <summary>
        /// ShouldDisplayOptions holds the current expanded state. True means collapse and false
        /// means expand. It is flipped at the end, whether or not a view was actually added or
        /// removed.
        /// </summary>
        private void ExpandItem(FilterItemModel item, View view)
        {
            if (item == null)
            {
                return;
            }

            var index = Children.IndexOf(view);

            if (item.ShouldDisplayOptions)
            {
                // Collapsing: the length view's focus is cleared, the row returns to 72 units, and
                // both the extension view and its dictionary entry are removed.
                if (index > -1 && _extendViewsDictionary.ContainsKey(view))
                {
                    var secondView = _extendViewsDictionary[view];

                    if (secondView is LengthExtendItemView lengthExtendItemView)
                    {
                        lengthExtendItemView.ClearFocus();
                    }

                    this.RowDefinitions[index].Height = ROW_HEIGHT;
                    Children.Remove(secondView);
                    _extendViewsDictionary.Remove(view);
                    item.TriggerPropertyChanged(nameof(FilterItemModel.FilterOptions));
                }
            }
            else if (index > -1 && !_extendViewsDictionary.ContainsKey(view))
            {
                // An Auto height lets the row grow to fit the extension view. That view's 72-unit
                // top margin keeps the header visible above it in the same cell.
                this.RowDefinitions[index].Height = GridLength.Auto;
                var extendView = CreateExtendView(item);
                _extendViewsDictionary.Add(view, extendView);

                Children.Add(extendView, 0, index);
            }
            item.ShouldDisplayOptions = !item.ShouldDisplayOptions;
        }

        /// <summary>
        /// Only the four expandable types reach this method from ProcessItemClick, and each of them
        /// has a case here.
        /// </summary>
        private View CreateExtendView(FilterItemModel item)
        {
            View view = null;
            switch (item.Type)
            {
                case FilterType.Length:
                    view = new LengthExtendItemView { BindingContext = item };
                    break;
                case FilterType.Level:
                    view = new ExtendItemView { BindingContext = item };
                    break;
                case FilterType.Intensity:
                    view = new IntensityExtendItemView { BindingContext = item };
                    break;
                case FilterType.Media:
                    view = new MediaExtendItemView { BindingContext = item };
                    break;
            }
            // The top margin pushes the extension view below the header in the row they share.
            view.Margin = new Thickness(0, ROW_HEIGHT, 0, 0);
            return view;
        }
    }
}
