/*
 * Shows a one-time filter hint: when the page appears and a persisted setting asks for it, an
 * arrow image fades in at the top-right of the root grid, and tapping it clears the setting and
 * fades it out. The two hint fields are shared between adding and removing and stay null until a
 * hint is added. A separate handler opens a sort popup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using CyleRia.Controls;
using CyleRia.Extensions;
using CyleRia.Helpers;

namespace CyleRia.Views.ClassListingViews
{
    public partial class AllClassesPage : CustomContentPage
    {
        View _hintImage;
        GestureRecognizer _hintClickGesture;

        public AllClassesPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The null check keeps repeated appearances from adding a second hint, and the hint
            // shows one second after the page appears.
            if (Settings.ShouldShowFilterHint && _hintImage == null)
            {
                await Task.Delay(1000);
                await AddFilterHint();
            }
            else if (_hintImage != null && !Settings.ShouldShowFilterHint)
            {
                await RemoveFilterHint();
            }
        }

        async Task AddFilterHint()
        {
            if (Content is Grid grid)
            {
                _hintImage = new Image
                {
                    Source = "ic_hint_arrow",
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = Device.Idiom == TargetIdiom.Phone ? new Thickness(0, 0, 10, 0) : new Thickness(0, 0, 20, 0),
                    Opacity = 0
                };

                _hintClickGesture = new TapGestureRecognizer
                {
                    Command = new SingleExecutionCommand(async () =>
                    {
                        await RemoveFilterHint();
                    })
                };

                _hintImage.GestureRecognizers.Add(_hintClickGesture);

                var columnCount = grid.ColumnDefinitions.Count;
                var rowCount = grid.RowDefinitions.Count;

                // The image spans every column and row, for example columns 0 to 3 and rows 0 to 2
                // on a 3×2 grid, or a span of 1 when the grid defines none.
                grid.Children.Add(_hintImage, 0, columnCount > 0 ? columnCount : 1, 0, rowCount > 0 ? rowCount : 1);

                await _hintImage.FadeTo(1, 300, Easing.SinInOut);
            }
        }

        async Task RemoveFilterHint()
        {
            // The setting is cleared before the null check, so the hint stays off even when no
            // image exists.
            Settings.ShouldShowFilterHint = false;

            if (_hintImage != null && _hintClickGesture != null)
            {
                await _hintImage.FadeTo(0, 300, Easing.SinInOut);

                _hintImage.GestureRecognizers.Remove(_hintClickGesture);
                if (Content is Grid grid)
                    grid.Children.Remove(_hintImage);
            }
        }

        public async void SortIconTapped(object sender, EventArgs e)
        {
            // The popup gets this page's binding context and opens with animation.
            await PopupNavigation.Instance.PushAsync(new SortTypePopupPage(BindingContext), true);
        }
    }
}
