/*
 * An item template for a program list. When the info icon is tapped, it finds the icon's on-screen
 * position by adding up offsets up the visual tree. It then opens a details popup sized to half
 * the page, placed below or above and right or left of the icon. If the popup fits on neither
 * side, it is shrunk to the remaining space. The icon shows "ic_info" while the popup is open, and
 * both popup callbacks restore the transparent icon; the second one also closes the popup and runs
 * the parent view model's select command on this item.
 */
using System;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Helpers;
using CyleRia.ViewModels;

namespace CyleRia.Views.TabletViews.ProgramListViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramItemTemplateView : Grid
    {
        public ProgramItemTemplateView()
        {
            InitializeComponent();
        }

        async void InfoClicked(object sender, EventArgs e)
        {
            if (sender is VisualElement view)
            {
                infoIconImage.Source = "ic_info";

                var viewCoordinates = GetScreenCoordinates(view);

                var x = viewCoordinates.x;
                var y = viewCoordinates.y;

                var pageSizeW = App.Current.MainPage.Width;
                var pageSizeH = App.Current.MainPage.Height - ConstantHelper.NavigationBarHeight;

                var desiredSizeW = pageSizeW / 2;
                var desiredSizeH = pageSizeH / 2;

                y += ConstantHelper.NavigationBarHeight;

                double outX;
                double outY;

                var width = infoIcon.Width;
                var bottomMargin = infoIcon.Margin.Bottom;

                var offset = 20;

                // The popup goes below the icon when its height plus the icon and a 20-unit gap
                // fits; otherwise above. Example: pageSizeH 700, desiredSizeH 350, y 500, width
                // 30, margin 0 gives 900 > 700, then 500-400 = 100 > 0, so the popup sits above at
                // outY 150.
                if (y + desiredSizeH + width + bottomMargin + offset < pageSizeH)
                {
                    outY = y + width + bottomMargin;
                }
                else if (y - desiredSizeH - width - bottomMargin - offset > 0)
                {
                    outY = y - desiredSizeH - bottomMargin;
                }
                else
                {
                    outY = y + width + bottomMargin;
                    // Neither side fits, so the popup stays below and its height is cut to the
                    // space left under the icon.
                    desiredSizeH = pageSizeH - y - width - bottomMargin;
                }

                if (x + desiredSizeW + offset < pageSizeW)
                {
                    outX = x;
                }
                else if (x - desiredSizeW - offset > 0)
                {
                    // Shifts the popup left so its right edge lines up with the icon's right edge.
                    outX = x - desiredSizeW + width;
                }
                else
                {
                    outX = x;
                    // Too wide on both sides, so the popup is anchored at x and narrowed to the
                    // width left on the right, minus the gap.
                    desiredSizeW = pageSizeW - x - offset;
                }

                await PopupNavigation.Instance.PushAsync(new ProgramDetailsPopupPage(BindingContext, (outX,
                    outY, desiredSizeW, desiredSizeH), () =>
                    {
                        infoIconImage.Source = "ic_info_transparent";
                    }, () =>
                    {
                        infoIconImage.Source = "ic_info_transparent";
                        PopupNavigation.Instance.PopAsync();

                        var programsPageViewModel = ((Parent.BindingContext) as ProgramsPageViewModel);

                        programsPageViewModel.SelectProgramCommand.Execute(BindingContext);
                    }));
            }
        }

        /// <summary>
        /// Sums X and Y of the view and each VisualElement ancestor, subtracting the ProgramsPage
        /// scroll offset. It stops once the next ancestor is a MasterDetailPage, so that page's own
        /// offset is not added.
        /// </summary>
        public (double x, double y) GetScreenCoordinates(VisualElement view)
        {
            var absoluteX = view.X;
            var absoluteY = view.Y;

            if (view.Parent.GetType() != typeof(App))
            {
                var parent = (VisualElement)view.Parent;

                while (parent != null)
                {
                    absoluteX += parent.X;
                    absoluteY += parent.Y;
                    if (parent is ProgramsPage progPage)
                    {
                        absoluteY -= progPage.ScrollView.ScrollY;
                    }

                    parent = parent.Parent as VisualElement;

                    if (parent is MasterDetailPage)
                    {
                        break;
                    }
                }
            }

            return (absoluteX, absoluteY);
        }
    }
}
