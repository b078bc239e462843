/*
 * Backs the about screen with a version label, which the constructor builds once, and bindable
 * commands. The commands copy the device id, open the site and privacy policy links, open the
 * platform's store review page and share the app link. Each command property is expression-bodied,
 * so every read builds a new command instance.
 */
using System;
using System.Windows.Input;
using Plugin.StoreReview;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyleRia.Extensions;
using CyleRia.Helpers;

namespace CyleRia.ViewModels
{
    public class AboutPageViewModel : ViewModelBase
    {
        #region -- Public properties --

        public string VersionNumber
        {
            get => _versionNumber;
            set => SetProperty(ref _versionNumber, value);
        }

        /// <summary>
        /// Read from ConstantHelper on each access, so this view model holds no state that sets the
        /// button's visibility.
        /// </summary>
        public bool ShowCopyDeviceIdButton => ConstantHelper.ShowCopyDeviceIdButton;     

        public ICommand CopyIdCommand => new SingleExecutionCommand(() =>
        {
            Clipboard.SetTextAsync(DeviceInfoHelper.DeviceId);
        });

        public ICommand GoToSiteCommand => new SingleExecutionCommand(() =>
        {
            Device.OpenUri(new Uri(ConstantHelper.YogaAboutWebSite));
        });

        public ICommand GoToPolicyCommand => new SingleExecutionCommand(() =>
        {
            Device.OpenUri(new Uri(ConstantHelper.PrivacyPolicyWebSite));
        });

        public ICommand WriteReviewCommand => new SingleExecutionCommand(() =>
        {
            var storeId = string.Empty;

            // Picks the store id by the runtime platform string; on any platform other than iOS or
            // Android it stays at its initial empty value.
            if (Device.RuntimePlatform == "iOS")
            {
                storeId = ConstantHelper.iOSStoreId;
            }
            else if (Device.RuntimePlatform == "Android")
            {
                storeId = ConstantHelper.AndroidStoreId;
            }

            CrossStoreReview.Current.OpenStoreReviewPage(storeId);
        });

        public ICommand ShareAppCommand => new SingleExecutionCommand(async () =>
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = ConstantHelper.YogaShareApp
            });
        });

        #endregion

        #region -- Private helpers --

        private readonly INavigationService _navigationService;
        private string _versionNumber;      

        #endregion

        #region -- Overrides --

        public AboutPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            // For an AppVersion of "2.1" the bound label reads "Version: 2.1".
            VersionNumber = "Version: " + DeviceInfoHelper.AppVersion;
        }

        #endregion
    }
}
