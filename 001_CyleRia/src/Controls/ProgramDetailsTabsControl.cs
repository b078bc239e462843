/*
 * Draws a tab strip of equal star-width columns with Details and Classes, plus a third Guide tab
 * that is added when the guide becomes available or is selected. Each tab is a tappable cell
 * holding a label and an underline. Tapping writes the tab's enum value to SelectedContentType,
 * whose change callback restyles every tab through UpdateState. CreateTabs returns the label and
 * underline pairs, which are kept in tuple fields so later calls can recolor them. The guide pair
 * stays null until its tab exists, and each guide access checks for that.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Extensions;
using CyleRia.ViewModels;
namespace CyleRia.Controls
{
    public class ProgramDetailsTabsControl : Grid
    {
        /// <summary>
        /// TwoWay pushes the tapped tab out to the view model and takes its tab back, so a new tab
        /// strip shows the current tab. Every change restyles the tabs through UpdateState.
        /// </summary>
        public static readonly BindableProperty SelectedContentTypeProperty = BindableProperty.Create(nameof(SelectedContentType), typeof(ContentEnum),
            typeof(ProgramDetailsTabsControl), ContentEnum.Details, BindingMode.TwoWay, propertyChanged: OnSelectedContentTypeChanged);

        public ContentEnum SelectedContentType
        {
            get { return (ContentEnum)GetValue(SelectedContentTypeProperty); }
            set
            {
                // The flag is true only while this setter's SetValue runs, so the change callback,
                // which fires synchronously inside that call, sees it set. A binding that calls
                // SetValue directly leaves it false.
                _changedInternal = true;
                SetValue(SelectedContentTypeProperty, value);
                _changedInternal = false;
            }
        }

        public static readonly BindableProperty IsGuideAvailableProperty = BindableProperty.Create(nameof(IsGuideAvailable), typeof(bool),
               typeof(ProgramDetailsTabsControl), false, BindingMode.TwoWay, propertyChanged: OnIsGuideAvailableChanged);

        public bool IsGuideAvailable
        {
            get { return (bool)GetValue(IsGuideAvailableProperty); }
            set { SetValue(IsGuideAvailableProperty, value); }
        }

        public static readonly BindableProperty IsDailyGuideProperty = BindableProperty.Create(nameof(IsDailyGuide), typeof(bool),
               typeof(ProgramDetailsTabsControl), false, BindingMode.TwoWay, propertyChanged: OnIsDailyGuideChanged);

        public bool IsDailyGuide
        {
            get { return (bool)GetValue(IsDailyGuideProperty); }
            set { SetValue(IsDailyGuideProperty, value); }
        }

        /// <summary>
        /// Read when the guide tab is created in OnIsGuideAvailableChanged, so setting IsDailyGuide
        /// first makes that tab start out as "Daily Guide".
        /// </summary>
        private string _guideTabTitle = "Guide";

        public ProgramDetailsTabsControl()
        {
            this.BackgroundColor = Color.White;
            this.Padding = 0;
            this.VerticalOptions = LayoutOptions.Start;
            this.HeightRequest = 40;
            this.ColumnSpacing = 0;
            this.Margin = 0;
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            _detailsControls = CreateTabs("Details", 0, ContentEnum.Details);
            _classesControls = CreateTabs("Classes", 1, ContentEnum.Classes);

            // No binding has been applied yet at this point, so the property holds its default
            // false and the guide tab is normally added later by OnIsGuideAvailableChanged.
            if (IsGuideAvailable)
            {
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _guideControls = CreateTabs(_guideTabTitle, 2, ContentEnum.Guide);
            }
        }

        private static void OnIsGuideAvailableChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ProgramDetailsTabsControl control)
            {
                if (control.IsGuideAvailable)
                {
                    // The column count keeps a second guide column from being added when the
                    // property turns true again; turning it false removes nothing.
                    if (control.ColumnDefinitions.Count < 3)
                    {
                        control.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        control._guideControls = control.CreateTabs(control._guideTabTitle, 2, ContentEnum.Guide);
                    }
                }
            }
        }

        private static void OnIsDailyGuideChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ProgramDetailsTabsControl control)
            {
                if (control.IsDailyGuide)
                {
                    // The title is stored even when no guide tab exists yet, and nothing sets it
                    // back when IsDailyGuide turns false.
                    control._guideTabTitle = "Daily Guide";

                    // Only an existing tab label is retitled, because a default tuple holds null
                    // items.
                    if (control._guideControls.Item1 != null)
                    {
                        control._guideControls.Item1.Text = control._guideTabTitle;
                    }
                }
            }
        }

        private static void OnSelectedContentTypeChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ProgramDetailsTabsControl control)
            {
                control.UpdateState();
            }
        }

        /// <summary>
        /// Each tuple is (label, underline) as returned by CreateTabs; the guide tuple holds nulls
        /// until its tab is created.
        /// </summary>
        private (Label, BoxView) _detailsControls;
        private (Label, BoxView) _classesControls;
        private (Label, BoxView) _guideControls;
        private bool _changedInternal;

        /// <summary>
        /// Builds one tab cell and styles it from the current SelectedContentType, so a tab added
        /// late, such as the guide, matches the selection. The selected tab gets the
        /// DarkPurpleColor resource and a 3-unit underline, and the others get GreyColor and 1
        /// unit. Both colors must exist in the application resources.
        /// </summary>
        private (Label, BoxView) CreateTabs(string title, int column, ContentEnum type)
        {
            var lineColor = SelectedContentType == type
                ? (Color)Application.Current.Resources["DarkPurpleColor"]
                : (Color)Application.Current.Resources["GreyColor"];
            var lineHeight = SelectedContentType == type ? 3 : 1;

            var label = new Label
            {
                Text = title,
                FontSize = 14,
                TextColor = lineColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            var line = new BoxView
            {
                BackgroundColor = lineColor,
                HeightRequest = lineHeight,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill,
            };

            var container = new Grid();
            // A tap writes this tab's value, and SetValue raises the change callback only when the
            // value differs, so tapping the current tab restyles nothing.
            container.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new SingleExecutionCommand(() => { SelectedContentType = type; }),
            });

            container.Children.Add(label);
            // The underline is added after the label with End alignment, so it sits at the bottom
            // of the cell.
            container.Children.Add(line);

            // All tabs go into row 0, and the column index sets their order.
            Children.Add(container, column, 0);

            return (label, line);
        }

        /// <summary>
        /// Resets every existing tab to grey with a 1-unit underline, then highlights only the
        /// selected tab. For example, choosing Classes leaves Details grey at height 1 and turns
        /// Classes purple at height 3.
        /// </summary>
        private void UpdateState()
        {
            var greyColor = (Color)Application.Current.Resources["GreyColor"];
            var purpleColor = (Color)Application.Current.Resources["DarkPurpleColor"];

            _detailsControls.Item1.TextColor = greyColor;
            _detailsControls.Item2.BackgroundColor = greyColor;
            _detailsControls.Item2.HeightRequest = 1;

            _classesControls.Item1.TextColor = greyColor;
            _classesControls.Item2.BackgroundColor = greyColor;
            _classesControls.Item2.HeightRequest = 1;

            if (_guideControls.Item1 != null && _guideControls.Item2 != null)
            {
                _guideControls.Item1.TextColor = greyColor;
                _guideControls.Item2.BackgroundColor = greyColor;
                _guideControls.Item2.HeightRequest = 1;
            }

            switch (SelectedContentType)
            {
                case ContentEnum.Details:
                    _detailsControls.Item1.TextColor = purpleColor;
                    _detailsControls.Item2.BackgroundColor = purpleColor;
                    _detailsControls.Item2.HeightRequest = 3;
                    break;

                case ContentEnum.Classes:
                    _classesControls.Item1.TextColor = purpleColor;
                    _classesControls.Item2.BackgroundColor = purpleColor;
                    _classesControls.Item2.HeightRequest = 3;
                    break;

                case ContentEnum.Guide:
                    // Selecting Guide before its tab exists creates the column and cell here,
                    // titled "Guide", so the three assignments below have targets.
                    if (_guideControls.Item1 == null || _guideControls.Item2 == null)
                    {
                        if (ColumnDefinitions.Count < 3)
                        {
                            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                            _guideControls = CreateTabs("Guide", 2, ContentEnum.Guide);
                        }
                    }

                    _guideControls.Item1.TextColor = purpleColor;
                    _guideControls.Item2.BackgroundColor = purpleColor;
                    _guideControls.Item2.HeightRequest = 3;
                    break;
            }
        }
    }
}
