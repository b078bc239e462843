using System;
using System.Collections;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    /// <summary>
    /// Tablet home content. Each group of ClassesItemsSource, then of ProgramsItemsSource, gets a
    /// header row made from LabelTemplate (bound to the group) above a row of the group's items
    /// made from ClassItemTemplate or ProgramItemTemplate, scrolling sideways. The rows are rebuilt
    /// whenever one of the five properties is replaced. A Grid, as the page sets RowSpacing and
    /// ColumnSpacing on it.
    /// </summary>
    public class HomePageControl : Grid
    {
        public static readonly BindableProperty ClassesItemsSourceProperty = CreateProperty(nameof(ClassesItemsSource), typeof(IEnumerable));

        public static readonly BindableProperty ProgramsItemsSourceProperty = CreateProperty(nameof(ProgramsItemsSource), typeof(IEnumerable));

        public static readonly BindableProperty ClassItemTemplateProperty = CreateProperty(nameof(ClassItemTemplate), typeof(DataTemplate));

        public static readonly BindableProperty ProgramItemTemplateProperty = CreateProperty(nameof(ProgramItemTemplate), typeof(DataTemplate));

        public static readonly BindableProperty LabelTemplateProperty = CreateProperty(nameof(LabelTemplate), typeof(DataTemplate));

        public IEnumerable ClassesItemsSource
        {
            get => (IEnumerable)GetValue(ClassesItemsSourceProperty);
            set => SetValue(ClassesItemsSourceProperty, value);
        }

        public IEnumerable ProgramsItemsSource
        {
            get => (IEnumerable)GetValue(ProgramsItemsSourceProperty);
            set => SetValue(ProgramsItemsSourceProperty, value);
        }

        public DataTemplate ClassItemTemplate
        {
            get => (DataTemplate)GetValue(ClassItemTemplateProperty);
            set => SetValue(ClassItemTemplateProperty, value);
        }

        public DataTemplate ProgramItemTemplate
        {
            get => (DataTemplate)GetValue(ProgramItemTemplateProperty);
            set => SetValue(ProgramItemTemplateProperty, value);
        }

        public DataTemplate LabelTemplate
        {
            get => (DataTemplate)GetValue(LabelTemplateProperty);
            set => SetValue(LabelTemplateProperty, value);
        }

        private static BindableProperty CreateProperty(string name, Type type)
        {
            return BindableProperty.Create(name, type, typeof(HomePageControl), null,
                propertyChanged: (bindable, oldValue, newValue) => ((HomePageControl)bindable).UpdateRows());
        }

        private void UpdateRows()
        {
            Children.Clear();
            RowDefinitions.Clear();
            AddGroups(ClassesItemsSource, ClassItemTemplate);
            AddGroups(ProgramsItemsSource, ProgramItemTemplate);
        }

        private void AddGroups(IEnumerable groups, DataTemplate itemTemplate)
        {
            if (groups == null || itemTemplate == null)
                return;

            foreach (var group in groups)
            {
                if (LabelTemplate != null)
                    AddRow(CreateView(LabelTemplate, group));

                var items = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20 };
                foreach (var item in (IEnumerable)group)
                {
                    items.Children.Add(CreateView(itemTemplate, item));
                }
                AddRow(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = items });
            }
        }

        private void AddRow(View view)
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SetRow(view, RowDefinitions.Count - 1);
            Children.Add(view);
        }

        /// <summary>
        /// The templates give either a view or a ViewCell; a cell's view is used at the cell's
        /// height.
        /// </summary>
        private static View CreateView(DataTemplate template, object item)
        {
            var content = template.CreateContent();
            var view = content as View;
            if (content is ViewCell cell)
            {
                view = cell.View;
                view.HeightRequest = cell.Height;
            }
            view.BindingContext = item;
            return view;
        }
    }
}
