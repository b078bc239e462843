/*
 * Decides whether to ask the user for an app store review, using counters and timestamps kept in
 * Settings. It asks at most five times and never after the user has made a choice. Unless the
 * trigger was a five-star rating, each request must wait longer than the last. On iOS 10.3 and
 * later it alternates between the native store prompt and the app's own rating popup.
 */
using System;
using Plugin.StoreReview;
using Prism.Navigation;
using Xamarin.Forms;
using CyleRia.Extensions;
using CyleRia.ViewModels;
using DeviceInfo = Plugin.DeviceInfo.CrossDeviceInfo;

namespace CyleRia.Helpers
{
    public static class ReviewRequest
    {
        public static async void CheckAndFireReviewRequest(INavigationService navigationService, bool is5Star)
        {
            if (Settings.UserHasSelectedReview)
            {
                return;
            }

            // Zero stored ticks read back as DateTime.MinValue, meaning nothing was stored.
            // Stamping the current time here makes the first five-day wait count from the first
            // call.
            if (Settings.LastTimeRequestedReview == DateTime.MinValue)            
            {
                Settings.LastTimeRequestedReview = DateTime.UtcNow;
            }
            
            // Counts 0 through 4 may proceed, so at most five requests are made.
            if (Settings.RequestedReviewNumber > 4)
            {
                return;
            }

            if (!is5Star)
            {
                if (Settings.RequestedReviewNumber == 0)
                {
                    // First time request
                    if (Settings.NumPlayedClasses < 10 || (DateTime.UtcNow - Settings.LastTimeRequestedReview).TotalDays < 5)
                    {
                        return;
                    }
                }
                else
                {
                    // The wait after the last request grows with the count: 14 days, then 1, 2 and
                    // 4 months. For example, a count of 2 with the last request on the 10th of a
                    // month allows the next request from the 10th of the following month.
                    var diffDate = Settings.LastTimeRequestedReview;
                    switch (Settings.RequestedReviewNumber)
                    {
                        case 1:
                            diffDate = diffDate.AddDays(14);
                            break;
                        case 2:
                            diffDate = diffDate.AddMonths(1);
                            break;
                        case 3:
                            diffDate = diffDate.AddMonths(2);
                            break;
                        case 4:
                            diffDate = diffDate.AddMonths(4);
                            break;
                    }
                    if ((DateTime.UtcNow - diffDate).TotalDays < 0)
                    {
                        return;
                    }
                }
            }

            // The count and timestamp are updated before the prompt is shown, so a dismissed
            // prompt still uses up a slot and restarts the wait.
            Settings.RequestedReviewNumber++;
            Settings.LastTimeRequestedReview = DateTime.UtcNow;

            if (Device.RuntimePlatform == "iOS")
            {
                // && binds tighter than ||, so this reads as version 10.3 or higher.
                if ((DeviceInfo.Current.VersionNumber.Major == 10 && DeviceInfo.Current.VersionNumber.Minor >= 3 || DeviceInfo.Current.VersionNumber.Major > 10))
                {
                    // Type 0 shows the native prompt and switches to 1. The next eligible call
                    // switches back to 0 and falls through to the popup, so the two alternate.
                    if (Settings.LastRequestedReviewType == 0)
                    {
                        Settings.LastRequestedReviewType = 1;
                        CrossStoreReview.Current.RequestReview();
                        return;
                    }

                    Settings.LastRequestedReviewType = 0;
                }
            }
            await navigationService.ShowPopup<RatingRequestPageViewModel>(ConstantHelper.RatingRequestPopupPage, new NavigationParameters { { ConstantHelper.PopupPageTypeParameter, ConstantHelper.RatingRequestAskPopup } });
        }
    }
}
