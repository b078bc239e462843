/*
 * Holds the class shown by the audio player and derives the URL to play: the remote download URL
 * while the class is not downloaded, otherwise a local path built from that URL. Initialize reads
 * the class from navigation parameters, logs a stream play for classes that are not downloaded,
 * increments the played-class counter and sends an analytics event with the URL. Connectivity
 * changes drive the no-internet alert, which stays hidden for downloaded classes.
 */
using System.Collections.Generic;
using Prism.Navigation;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.ViewModels
{
    public class AudioPlayerPageViewModel : ViewModelBase
    {
        private ClassModel _class = null;
        private bool _isNoInternetAlertVisible;
        private readonly IDataManager _dataManager;

        public ClassModel Class
        {
            get => _class;
            set
            {
                // Url and IsPdfGuideAvaliable are derived from Class, so their change is raised
                // whenever it is replaced.
                SetProperty(ref _class, value);
                RaisePropertyChanged(nameof(IsPdfGuideAvaliable));
                RaisePropertyChanged(nameof(Url));
            }
        }
        public string Url
        {
            get
            {
                if (Class == null || Class.DownloadUrl == null)
                {
                    return null;
                }

                return Class.DownloadState != DownloadStateEnum.Downloaded ? Class.DownloadUrl : Class.DownloadUrl.GetPathToLocalFileForPlaying();
            }
        }
        public bool IsNoInternetAlertVisible
        {
            // The stored flag is masked for downloaded classes, which play from local storage.
            get => _isNoInternetAlertVisible && (Class == null || (Class.DownloadState != DownloadStateEnum.Downloaded));
            set => SetProperty(ref _isNoInternetAlertVisible, value);
        }

        public bool? IsPdfGuideAvaliable
        {
            get
            {
                // Returns null rather than false when no class is set, so a binding can tell
                // "unknown" from "no guide".
                if (Class == null) return null;
                return !string.IsNullOrWhiteSpace(Class.SupportingMediaUrl);
            }
        }
        public AudioPlayerPageViewModel(INavigationService navigationService, IDataManager dataManager) : base(navigationService)
        {
            _dataManager = dataManager;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            
            if (parameters.ContainsKey(ConstantHelper.ClassParameter))
            {
                Class = parameters[ConstantHelper.ClassParameter] as ClassModel;
            }

            if (Class != null && Class.DownloadState != DownloadStateEnum.Downloaded)
            {
                // Only streamed plays are logged; a downloaded class is played locally.
                _dataManager.LogMedia(Class.Id, ConstantHelper.StreamMediaType);
            }

            // The counter is incremented on every initialization, even when no class was passed.
            Settings.NumPlayedClasses++;

            // Url is null when there is no class or no download URL, and the event is still sent.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(ConstantHelper.NavigatedAudioPlayerEvent, new Dictionary<string, string> { { "url", Url } });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }
       
        protected override void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            base.ConnectivityChanged(sender, e);
            IsNoInternetAlertVisible = !e.IsConnected;
        }
    }
}
