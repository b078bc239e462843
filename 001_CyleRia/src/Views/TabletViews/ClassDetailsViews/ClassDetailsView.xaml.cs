/*
 * Switches the class details grid between a portrait and a landscape layout as its size changes,
 * and opens reply items from reviews. In landscape, RootViewSizeChanged adds a second 370-wide
 * column holding a recommended-classes panel and puts the list header in landscape mode. In
 * portrait, it removes that panel and column and puts the header in portrait mode.
 * OpenReplyCommand asks the view model to add a reply item and scrolls the list to it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Extensions;
using CyleRia.Models.Views;
using CyleRia.ViewModels;

namespace CyleRia.Views.TabletViews.ClassDetailsViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClassDetailsView : Grid
    {
        /// <summary>
        /// Last size the layout was switched for, compared against the current size in
        /// RootViewSizeChanged.
        /// </summary>
        private double _width;
        private double _height;
        /// <summary>
        /// Holds the 370-wide side column between rotations so portrait removal and landscape
        /// restore reuse one definition.
        /// </summary>
        private ColumnDefinition _column;
        /// <summary>
        /// Created on the first landscape pass, with the BindingContext current at that moment, and
        /// reused afterwards.
        /// </summary>
        private RecomendedClassesLandscapeView _recomendedClassesView;

        public ICommand OpenReplyCommand => new SingleExecutionCommand<ReviewModel>(async (ReviewModel item) =>
        {
            // A null review is ignored; the view model must also be a BaseContentViewModel that
            // grants access.
            if (item != null)
            {
                var vm = BindingContext as BaseContentViewModel;
                if (vm == null || !await vm.AccessIsAllowed(true))
                {
                    return;
                }

                var newItem = vm.AddReplyItem(item);

                if (newItem != null)
                {
                    detailsList.ScrollTo(newItem, ScrollToPosition.MakeVisible, true);
                    detailsList.ScrollTo(detailsList.Header, ScrollToPosition.MakeVisible, false);
                }
            }
        });

        public ClassDetailsView()
        {
            InitializeComponent();
        }
        private void RootViewSizeChanged(object sender, EventArgs e)
        {
            var space = 1;
            // Both dimensions must differ by more than 1 from the last handled size: 1024x768 to
            // 768x1024 passes, but a change in height alone does not.
            if (Width > 0 && Height > 0 && Math.Abs(Width - _width) > space && Math.Abs(Height - _height) > space)
            {
                _width = Width;
                _height = Height;

                var details = detailsList.HeaderElement as ClassDetailsHeaderView;
                if (_width > _height)
                {
                    if (ColumnDefinitions.Count < 2)
                    {
                        if (_column == null)
                        {
                            // On the first landscape pass the grid gets a star column for the list
                            // before the fixed side column.
                            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            _column = new ColumnDefinition { Width = 370 };
                        }

                        ColumnDefinitions.Add(_column);

                        if (_recomendedClassesView == null)
                        {
                            _recomendedClassesView = new RecomendedClassesLandscapeView
                            {
                                BindingContext = BindingContext,
                                Margin = new Thickness(0, 20, 0, 0)
                            };
                        }

                        // The panel goes into column 1, row 0, beside the list.
                        Children.Add(_recomendedClassesView, 1, 0);
                    }

                    details.EnableLandscapeMode();
                }
                else
                {
                    // The side column is saved into _column before removal so the next landscape
                    // pass can add it back.
                    if (_recomendedClassesView != null && ColumnDefinitions.Count > 1)
                    {
                        Children.Remove(_recomendedClassesView);
                        _column = ColumnDefinitions[1];
                        ColumnDefinitions.Remove(_column);
                    }

                    details.EnablePortretMode();
                }
            }
        }
    }
}
