/*
 * Shows and changes the download settings: how much storage downloads use, whether downloads may
 * use cellular data, and whether data is kept on external storage. Each toggle property first
 * stores its new value and then calls a private handler. The handler compares the value with the
 * persisted Settings value, writes the setting, and stops or restarts the download manager. The
 * storage switch asks the user to confirm, moves the data in the background, and rolls both the
 * setting and the toggle back if the user declines or the transfer fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Navigation;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;

namespace CyleRia.ViewModels
{
    public class DownloadsSettingsPageViewModel: ViewModelBase
    {
        /// <summary>
        /// Source of the storage total and of the stop, resume and delete operations that the
        /// settings changes trigger.
        /// </summary>
        private readonly IDownloadManager _downloadManager;
        /// <summary>
        /// The page shows the inverse of the persisted cellular permission, so true here means
        /// cellular is not allowed.
        /// </summary>
        private bool _downloadOnlyWifi = !Settings.CanUseCellularForDownloading;
        private bool _storeOnCd = Settings.StoreDateOnCd;
        private string _storageUsed;

        public string StorageUsed
        {
            get => _storageUsed;
            set => SetProperty(ref _storageUsed, value);
        }

        public bool DownloadOnlyWifi
        {
            get => _downloadOnlyWifi;
            set
            {
                // The backing field is updated before the handler runs, so the switch already
                // shows the new state while ChangeWifiSetting applies it.
                SetProperty(ref _downloadOnlyWifi, value); 
                ChangeWifiSetting(value);
            }
        }

        public bool StoreOnCd
        {
            get => _storeOnCd;
            set
            {
                // When ChangeStorage reverts this property, the setter runs again, but that nested
                // call returns at ChangeStorage's guard.
                SetProperty(ref _storeOnCd, value);
                ChangeStorage(value);
            }
        }

        public SingleExecutionCommand ClearAllCommand => new SingleExecutionCommand(async () =>
        {
            if(await UserDialogs.Instance.ConfirmAsync("Are you sure you want to clear all downloaded content? This cannot be undone.", null, "Yes", "No"))
            {
                // The display is set to zero before the files are deleted, without querying the
                // manager again.
                StorageUsed = 0L.ToMemoryString();
                _downloadManager.DeleteAllFiles();
            }
        });

        public DownloadsSettingsPageViewModel(INavigationService navigationService, IDownloadManager downloadManager)
            :base(navigationService)
        {
            _downloadManager = downloadManager;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // The total is read only once, when the page is initialized; later downloads do not
            // refresh it.
            StorageUsed = _downloadManager.GetTotalSizeOfFiles().ToMemoryString();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        private async void ChangeStorage(bool storeOnCd)
        {
            // Only a real change from the persisted value goes on, so the nested calls made by the
            // rollbacks below stop here.
            if(storeOnCd == Settings.StoreDateOnCd)
            {
                return;
            }

            if (!await UserDialogs.Instance.ConfirmAsync("All data will be transferred to " + (storeOnCd ? "external storage" : "internal storage"), null, "Switch", "Stop"))
            {
                // The user declined, so the toggle is flipped back; the setting was never changed,
                // so the nested ChangeStorage call returns at the guard.
                StoreOnCd = !StoreOnCd;
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                UserDialogs.Instance.ShowLoading("Transferring all data to " + (storeOnCd ? "external storage" : "internal storage"));
                // The setting is written and downloads are stopped before the transfer begins, and
                // both happen on the main thread while the loading overlay is shown.
                Settings.StoreDateOnCd = storeOnCd;
                _downloadManager.StopDownloading();
                await Task.Run(async () =>
                {
                    if (!await FileExtension.TransferData())
                    {
                        // On a failed transfer the setting is restored first, so the toggle
                        // rollback on the next line re-enters ChangeStorage with a value equal to
                        // the setting and does nothing.
                        Settings.StoreDateOnCd = !storeOnCd;
                        StoreOnCd = !StoreOnCd;
                    }
                });
                // Downloads are resumed after the transfer whether it succeeded or failed.
                _downloadManager.StartOrResumeDownloading();
                UserDialogs.Instance.HideLoading();
            });
        }

        private void ChangeWifiSetting(bool downloadOnlyWifi)
        {
            // Returns when the setting already agrees, for example wifi-only true with cellular
            // already false.
            if(downloadOnlyWifi != Settings.CanUseCellularForDownloading)
            {
                return;
            }

            Settings.CanUseCellularForDownloading = !downloadOnlyWifi;

            // Example: the user turns wifi-only on while the connection types contain only
            // cellular, so downloads stop; in every other case they resume under the new rule.
            if (downloadOnlyWifi && !ConnectivityService.ConnectionTypes.Contains(ConnectionType.WiFi))
            {
                  _downloadManager.StopDownloading();
            }
            else
            {
                 _downloadManager.StartOrResumeDownloading();
            } 
        }
    }
}
