/*
 * Plays a class video from a local download or a stream. Initialize takes the class and an
 * optional explicit URL from the navigation parameters, counts the play and records an analytics
 * event with the resolved URL. IsInternet tells the view whether playback is possible and is
 * refreshed on arrival and on connectivity changes. MediaState logs a streamed class once its
 * media loads.
 */
using Microsoft.AppCenter.Analytics;
using Prism.Navigation;
using System.Collections.Generic;
using System.Windows.Input;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Controls.VideoPlayer;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.ViewModels
{
    public class VideoPageViewModel : ViewModelBase
    {
        private readonly IDataManager _dataManager;

        /// <summary>
        /// Starts true so IsInternet reads true until OnNavigatedTo clears this flag, whatever the
        /// connection.
        /// </summary>
        private bool _navigating = true;
        private bool _isBackVisible;
        private string _url;
        private ClassModel _class;
        private MediaStateEnum _mediaState;

        #region bindable properties
        public ClassModel Class
        {
            get => _class;
            set
            {
                SetProperty(ref _class, value);
                // Url and Caption are derived from the class, so both are raised here.
                RaisePropertyChanged(nameof(Url));
                RaisePropertyChanged(nameof(Caption));
            }
        }

        public string Caption
        {
            get
            {
                if (Class != null)
                    return Class.Name;
                return string.Empty;
            }
        }

        public string Url
        {
            get
            {
                // An explicit URL from the parameters wins. Otherwise a class with a DownloadUrl
                // plays the local file when downloaded and its StreamUrl when not. Null is
                // returned when there is no class or no DownloadUrl.
                if (!string.IsNullOrWhiteSpace(_url)) return _url;
                if (Class?.DownloadUrl != null)
                    return Class.DownloadState == DownloadStateEnum.Downloaded
                               ? FileExtension.GetPathToLocalFileForPlaying(Class.DownloadUrl)
                               : Class.StreamUrl;
                return null;
            }
            set => SetProperty(ref _url, value);
        }

        public bool IsBackVisible
        {
            get => _isBackVisible;
            set => SetProperty(ref _isBackVisible, value);
        }

        /// <summary>
        /// Example: offline on arrival, this is true until OnNavigatedTo runs. After that it stays
        /// true offline only for a downloaded class.
        /// </summary>
        public bool IsInternet => _navigating || IsInternetConnectivity || (Class != null && Class.DownloadState == DownloadStateEnum.Downloaded);

        public ICommand DisplayBackCommand =>
            new SingleExecutionCommand(() =>
            {
                IsBackVisible = true;
            });

        public ICommand HideBackCommand =>
            new SingleExecutionCommand(() =>
            {
                IsBackVisible = false;
            });

        public ICommand BackCommand =>
            new SingleExecutionCommand(() =>
            {
                return NavigationService.GoBackAsync();
            });

        public MediaStateEnum MediaState
        {
            get => _mediaState;
            set
            {
                SetProperty(ref _mediaState, value);
                // Only streamed plays are logged, each time the state is set to Loaded. Playing a
                // downloaded file is not logged here.
                if (Class != null && Class.DownloadState != DownloadStateEnum.Downloaded && value == MediaStateEnum.Loaded)
                {
                    _dataManager.LogMedia(Class.Id, ConstantHelper.StreamMediaType);
                }
            }
        }
        #endregion

        public VideoPageViewModel(INavigationService navigationService, IDataManager dataManager)
            : base(navigationService)
        {
            _dataManager = dataManager;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey(ConstantHelper.ClassParameter))
            {
                // Class is set before Url, so an explicit URL, when given, replaces the derived
                // one before the analytics event reads it.
                Class = parameters[ConstantHelper.ClassParameter] as ClassModel;
            }
            if (parameters.ContainsKey(ConstantHelper.MediaUrlParameter))
            {
                Url = parameters[ConstantHelper.MediaUrlParameter] as string;
            }

            // The play count rises on every Initialize, before playback has started.
            Settings.NumPlayedClasses++;
            Analytics.TrackEvent(ConstantHelper.NavigatedVideoPlayerEvent, new Dictionary<string, string> { { "url", Url } });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            _navigating = false;
            RaisePropertyChanged(nameof(IsInternet));
        }

        protected override void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            base.ConnectivityChanged(sender, e);
            RaisePropertyChanged(nameof(IsInternet));
        }
    }
}
