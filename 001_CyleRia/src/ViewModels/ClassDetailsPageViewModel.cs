/*
 * Backs the detail page of one class item. It loads the item from the navigation parameters, then
 * replaces it with the API version when online or with the stored download when offline. It
 * exposes commands for favorite, preview, play, download, notes and related items. Download state
 * always goes through CurrentDownloadState, which copies it onto the current Class and sets the
 * button title, while progress reports reach DownloadProgress through a Progress<double>. The
 * page-update handler is added in Initialize, removed in OnNavigatedFrom and added again in
 * OnNavigatedTo; _gotInNavigating keeps the first appearance from adding it twice. Tracker events
 * are chosen by whether _programName is set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Linq;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Helpers;

namespace CyleRia.ViewModels
{
    public class ClassDetailsPageViewModel : BaseContentViewModel
    {
        readonly IDownloadManager _downloadManager;
        readonly ITrackerService _trackerService;
        /// <summary>
        /// Starts with the same title that CurrentDownloadState gives to NotDownloaded.
        /// </summary>
        string _downloadTitle = "Download";

        DownloadStateEnum _downloadState;
        Progress<double> _progress;
        /// <summary>
        /// Keeps AttachDownloadingProgress from attaching a second reporter and
        /// DetachDownloadingProgress from detaching one that was never attached.
        /// </summary>
        bool _attachedDownloadingProgress;
        /// <summary>
        /// True from Initialize until the first OnNavigatedFrom, so OnNavigatedTo can tell a first
        /// appearance (handler already added) from a return to the page.
        /// </summary>
        bool _gotInNavigating;
        /// <summary>
        /// Set once an API request for the details succeeds; it enables editing and stops
        /// ConnectivityChanged from asking again.
        /// </summary>
        bool _gotApiResponse;
        /// <summary>
        /// Set when the favorite is toggled here or a page opened from here reports a change; it is
        /// passed back to the previous page in OnNavigatedFrom.
        /// </summary>
        bool _changedFavorites;
        /// <summary>
        /// Set only when the page is opened from a program; a null or empty value selects the
        /// classes variants of the tracker events.
        /// </summary>
        string _programName;

        public ClassModel Class
        {
            // Reads the shared base content and gives null when that content is not a ClassModel.
            get => BaseContent as ClassModel;
            set
            {
                BaseContent = value;
                RaisePropertyChanged(nameof(Class));
                // Both derived flags read Class, so they are raised on every replacement of the
                // object.
                RaisePropertyChanged(nameof(IsNotesAvailable));
                RaisePropertyChanged(nameof(IsPreviewAvailable));
            }
        }

        public bool IsNotesAvailable => !string.IsNullOrWhiteSpace(Class?.Notes);

        /// <summary>
        /// Needs the editing rights of the base class, a successful API response and a stream URL
        /// that is not blank.
        /// </summary>
        public bool IsPreviewAvailable => IsEditAvailable && !string.IsNullOrWhiteSpace(Class?.PreviewStreamURL);

        public override bool IsEditAvailable => base.IsEditAvailable && _gotApiResponse;

        public string DownloadTitle
        {
            get => _downloadTitle;
            set => SetProperty(ref _downloadTitle, value);
        }

        DownloadStateEnum CurrentDownloadState
        {
            get => _downloadState;
            // Class must be set before this setter runs, because the value is copied onto it so a
            // later replacement can read it back.
            set
            {
                _downloadState = value;
                Class.DownloadState = value;

                // Queued and Downloading share one title; the percentage during a download is
                // written to DownloadTitle directly by DownloadProgress and does not change the
                // state. Values not listed leave the title as it was.
                switch (_downloadState)
                {
                    case DownloadStateEnum.NotDownloaded:
                        DownloadTitle = "Download";
                        break;
                    case DownloadStateEnum.Queued:
                    case DownloadStateEnum.Downloading:
                        DownloadTitle = "Queued";
                        break;
                    case DownloadStateEnum.Downloaded:
                        DownloadTitle = "Downloaded";
                        break;
                }
            }
        }

        public BaseContentModel SelectedRelatedClassItem
        {
            // The getter returns null, so every tap counts as a new selection, and the change
            // raised below pushes the cleared selection back to the list.
            get => null;
            set
            {
                // Offline taps are ignored.
                if (value != null && IsInternetConnectivity)
                {

                    var parameters = new NavigationParameters
                    {
                        { ConstantHelper.ClassParameter, value }
                    };

                    RaisePropertyChanged(nameof(SelectedRelatedClassItem));
                    // Opens another instance of this view model; Initialize takes the item as a
                    // ClassModel or builds one from its Id and Name.
                    NavigationService.NavigateAsync<ClassDetailsPageViewModel>(parameters);

                }
            }
        }

        public ICommand FavoriteCommand => new SingleExecutionCommand(async () =>
        {
            await ValidateAccess(new List<AccessStateEnum>() { AccessStateEnum.Subscription, AccessStateEnum.UserRegisteredTrial, AccessStateEnum.UserRegisteredTrialExpired }, ConstantHelper.NeedAccountToAccessPopup, async () =>
            {
                if (IsInternetConnectivity && Class != null)
                {
                    _changedFavorites = true;

                    // The flag is flipped locally before the server call, and the favorite is
                    // stored under ParentId rather than Id.
                    Class.IsFavorite = !Class.IsFavorite;

                    await DataManager.PostIsFavorite(Class.ParentId, Class.IsFavorite);
                }
            });
        });

        public ICommand PreviewCommand => new SingleExecutionCommand(async () =>
        {

            // Passes only the preview stream URL, while PlayClass passes the whole class.
            var parameters = new NavigationParameters
            {
                { ConstantHelper.MediaUrlParameter, Class.PreviewStreamURL }
            };

            await NavigationService.NavigateAsync<VideoPageViewModel>(parameters);
        });

        public ICommand DownloadCommand => new SingleExecutionCommand(async () =>
        {
            // The first check admits an expired trial; the second refuses it with the
            // trial-or-subscription popup. For UserRegisteredTrialExpired the first check passes,
            // the second shows NeedTrialOrSubAccessPopup and no download starts.
            if (!await ValidateAccess(new List<AccessStateEnum>() { AccessStateEnum.Subscription, AccessStateEnum.UserRegisteredTrial, AccessStateEnum.UserRegisteredTrialExpired }, ConstantHelper.NeedAccountToAccessPopup))
            {
                return;
            }

            if (!await ValidateAccess(new List<AccessStateEnum>() { AccessStateEnum.Subscription, AccessStateEnum.UserRegisteredTrial }, ConstantHelper.NeedTrialOrSubAccessPopup))
            {
                return;
            }

            if (Class == null)
            {
                return;
            }

            // Disabled classes go through the callback form of ValidateAccess with the same two
            // allowed states.
            if (Class.IsEnabled)
            {
                await DownloadClass();
            }
            else
            {
                await ValidateAccess(new List<AccessStateEnum>() { AccessStateEnum.Subscription, AccessStateEnum.UserRegisteredTrial }, ConstantHelper.NeedTrialOrSubAccessPopup, async () =>
                {
                    await DownloadClass();
                });
            }
        });

        public override ICommand WriteReviewCommand => new Xamarin.Forms.Command(() =>
        {
            // The event is tracked before the base command opens the review flow.
            TrackReviewStart();
            base.WriteReviewCommand.Execute(null);
        });

        public void TrackReviewStart()
        {
            if (string.IsNullOrEmpty(_programName))
            {
                _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_CLASSES_REVIEW);
            }
            else
            {
                _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_PROGRAM_REVIEW);
            }
        }

        public ICommand PlayCommand => new SingleExecutionCommand(async () =>
        {
            if (Class == null)
            {
                return;
            }

            // There is nothing to play unless the class is downloaded or has a stream or download
            // URL; for example, a class that is not downloaded and has both URLs null is ignored.
            if (Class.DownloadState != DownloadStateEnum.Downloaded && Class.StreamUrl == null && Class.DownloadUrl == null)
            {
                return;
            }

            // A downloaded copy plays even when the class is disabled; otherwise the check also
            // admits DeviceRegisteredTrial, which the download command does not.
            if (Class.IsEnabled || Class.DownloadState == DownloadStateEnum.Downloaded)
            {
                await PlayClass();
            }
            else
            {
                await ValidateAccess(new List<AccessStateEnum>() { AccessStateEnum.Subscription, AccessStateEnum.UserRegisteredTrial, AccessStateEnum.DeviceRegisteredTrial }, ConstantHelper.NeedTrialOrSubAccessPopup, async () =>
                {
                    await PlayClass();
                });
            }
        });

        public ICommand RecomendationCommand => new SingleExecutionCommand<int?>(async (id) =>
        {
            if (IsInternetConnectivity)
            {
                // Takes the first related item whose Id matches; with no match or when offline
                // nothing happens.
                var selectedItem = Class?.RelatedItems.FirstOrDefault(c => c.Id == id);
                if (selectedItem != null)
                {
                    var parameters = new NavigationParameters
                    {
                        { ConstantHelper.ClassParameter, selectedItem }
                    };

                    await NavigationService.NavigateAsync<ClassDetailsPageViewModel>(parameters);
                }
            }
        });

        public ICommand SaveNotesCommand => new SingleExecutionCommand<string>(async notes =>
        {
            if (Class != null)
            {
                // The note is stored under ParentId, and IsNotesAvailable is raised only after the
                // save finishes.
                Class.Notes = notes;
                await DataManager.SaveNotes(Class.ParentId, notes);
                RaisePropertyChanged(nameof(IsNotesAvailable));
            }
        });

        public ClassDetailsPageViewModel(INavigationService navigationService, IDataManager dataManager, IDownloadManager downloadManager, ITrackerService trackerService)
            : base(navigationService, dataManager)
        {
            _downloadManager = downloadManager;
            _trackerService = trackerService;
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Tells the first OnNavigatedTo that the handler below is already added.
            _gotInNavigating = true;

            OnUpdatePage += UpdatePage;

            if (parameters.ContainsKey(ConstantHelper.ClassParameter))
            {
                // The parameter may be a full ClassModel or a more general BaseContentModel; in
                // the second case only Id and Name are carried over.
                Class = parameters[ConstantHelper.ClassParameter] as ClassModel;

                if (Class == null && parameters[ConstantHelper.ClassParameter] is BaseContentModel content)
                {
                    Class = new ClassModel()
                    {
                        Id = content.Id,
                        Name = content.Name
                    };
                }

                if (Class != null)
                {

                    // Class is replaced below by the API or stored object, so the thumbnail from
                    // the calling page is kept here and put back afterwards.
                    var thumbUrl = Class.ImageUrlThumb;

                    // The local state is set before the fetch, because GetClassDetailsFromApi
                    // reads it from Class.DownloadState and writes it onto the new object.
                    CurrentDownloadState = _downloadManager.GetDownloadClassState(Class, true);

                    //Internet connectivity
                    if (ConnectivityService.IsConnected)
                    {
                        await GetClassDetailsFromApi();
                    }
                    else
                    {
                        //get detais from database
                        Class = _downloadManager.GetDownloadedClass(Class.Id);
                    }

                    if (Class != null)
                    {

                        Class.ImageUrlThumb = thumbUrl;
                    }
                    else
                    {
                        // An empty model keeps the bindings and the null checks in the commands
                        // working when the class is not stored for offline use.
                        Class = new ClassModel();
                    }
                }
            }

            if (parameters.ContainsKey(ConstantHelper.NavigatedFromProgram))
            {
                _programName = parameters[ConstantHelper.NavigatedFromProgram] as string;
            }

            // Raised after loading because the flag also depends on _gotApiResponse, which the
            // fetch may have set.
            RaisePropertyChanged("IsPreviewAvailable");
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // On a return to the page the handler was removed in OnNavigatedFrom, so it and the
            // progress reporter are attached again.
            if (!_gotInNavigating)
            {
                OnUpdatePage += UpdatePage;
                AttachDownloadingProgress();
            }

            // A page opened from here changed a favorite; the flag is passed on to the previous
            // page in OnNavigatedFrom.
            if (parameters.ContainsKey(ConstantHelper.UpdateFavoriteParameter))
            {
                _changedFavorites = true;
            }

            if (parameters.ContainsKey(ConstantHelper.ReviewsParameter))
            {
                var review = parameters[ConstantHelper.ReviewsParameter] as ReviewModel;

                await PostReview(review);

                // The rating goes to the tracker as a string, and the program or classes event is
                // chosen by _programName.
                var parameterReview = new Dictionary<string, string>
                    {
                       { ConstantHelper.TrackerEvents.Parameters.RATING_VALUE, review.Rating.ToString() }
                    };

                if (string.IsNullOrEmpty(_programName))
                {
                    _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_CLASSES_POSTREVIEW, parameterReview);
                }
                else
                {
                    _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_PROGRAM_POSTREVIEW, parameterReview);
                }

                // Only a five-star rating leads to the request for a store review.
                if (review.Rating == 5)
                {
                    RequestReview();
                }

                RaisePropertyChanged(nameof(Class));
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            _gotInNavigating = false;
            // The handler is removed here and added in Initialize and again on return, so the page
            // receives updates only while it is shown.
            OnUpdatePage -= UpdatePage;
            DetachDownloadingProgress();


            if (_changedFavorites)
            {
                // Added to the outgoing parameters, so the page navigated to sees
                // UpdateFavoriteParameter in its own OnNavigatedTo.
                parameters.Add(ConstantHelper.UpdateFavoriteParameter, true);
            }
        }

        public void NotesClicked()
        {
            // Notes are tracked only for classes opened from a program.
            if (!string.IsNullOrEmpty(_programName))
            {
                var paramaters = new Dictionary<string, string>
                {
                    { ConstantHelper.TrackerEvents.Parameters.PROGRAM_NAME, _programName },
                    { ConstantHelper.TrackerEvents.Parameters.CLASS_NAME, Class.Name },


                };

                _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_PROGRAM_NOTES, paramaters);
            }
        }

        async void UpdatePage(object sender, EventArgs e)
        {
            // Fetches the same class again by Id; a null result leaves the page unchanged.
            var newData = await DataManager.GetClassDetails(Class.Id);
            if (newData != null)
            {
                _gotApiResponse = true;
                RaisePropertyChanged(nameof(IsEditAvailable));
                Class = newData;
                // As on the first load, the new object takes the local download state and, for a
                // downloaded class, the copy on the device.
                CurrentDownloadState = _downloadState;
                if (CurrentDownloadState == DownloadStateEnum.Downloaded)
                {
                    var dbClass = _downloadManager.GetDownloadedClass(Class.Id);
                    if (dbClass != null)
                    {
                        Class.StreamUrl = dbClass.StreamUrl;
                        Class.DownloadUrl = dbClass.DownloadUrl;
                    }
                }
                // Reviews and comments are rebuilt on every update, while GetClassDetailsFromApi
                // fills them only when they are still null.
                FillReviewsAndComments();
            }
        }

        void AttachDownloadingProgress()
        {
            // Progress can only be followed once the class has a download URL, which comes from
            // the API or the stored copy; the URL is the key for the download manager.
            if (_attachedDownloadingProgress || Class == null || string.IsNullOrEmpty(Class.DownloadUrl))
            {
                return;
            }

            _attachedDownloadingProgress = true;

            // Progress<double> raises ProgressChanged on the synchronization context captured when
            // it is created here.
            _progress = new Progress<double>();
            _progress.ProgressChanged += DownloadProgress;

            _downloadManager.AttachProgressIfDownloading(Class.DownloadUrl, _progress);
        }

        void DetachDownloadingProgress()
        {
            if (!_attachedDownloadingProgress)
            {
                return;
            }

            // The flag is cleared first, so a second call returns at once.
            _attachedDownloadingProgress = false;

            if (_progress != null)
            {
                _progress.ProgressChanged -= DownloadProgress;
                // Detaches by the same URL used when attaching; that only works while Class still
                // has that DownloadUrl.
                _downloadManager.DetachProgressIfDownloading(Class.DownloadUrl);
                _progress = null;
            }
        }

        void DownloadProgress(object sender, double e)
        {
            // A negative report means the item waits in the queue, a value from 0 up to 1 is the
            // fraction done, and 1 or more means finished. For example, 0.456 gives 45.6 and the
            // title "46%".
            if (e < 0.0)
            {
                CurrentDownloadState = DownloadStateEnum.Queued;
            }
            else if (e < 1.0)
            {
                DownloadTitle = (e * 100).ToString("0") + "%";
            }
            else
            {
                // When the download finishes the user is told, the state becomes Downloaded and
                // the reporter is removed so no more reports arrive.
                UserDialogs.Instance.Alert("Class has been downloaded");
                CurrentDownloadState = DownloadStateEnum.Downloaded;
                DetachDownloadingProgress();
            }
        }

        protected override async void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            base.ConnectivityChanged(sender, e);

            // Retries the fetch only if no API response has come yet.
            if (!_gotApiResponse && e.IsConnected)
            {
                await GetClassDetailsFromApi();
            }

            RaisePropertyChanged("IsPreviewAvailable");

        }

        async Task GetClassDetailsFromApi()
        {
            // The API object does not carry the local download state, so the state is taken from
            // the current Class before it is replaced and written back below.
            DownloadStateEnum downloadState = CurrentDownloadState;
            if (Class != null)
            {
                downloadState = Class.DownloadState;

                // A failed request keeps the class shown so far, with its id for a later retry.
                var apiClass = await DataManager.GetClassDetails(Class.Id);

                if (apiClass != null)
                {
                    Class = apiClass;
                    _gotApiResponse = true;
                    RaisePropertyChanged(nameof(IsEditAvailable));
                    CurrentDownloadState = downloadState;

                    // A downloaded class takes its stream and download URLs from the stored copy,
                    // so playback uses the local files.
                    if (CurrentDownloadState == DownloadStateEnum.Downloaded)
                    {
                        var dbClass = _downloadManager.GetDownloadedClass(Class.Id);
                        if (dbClass != null)
                        {
                            Class.StreamUrl = dbClass.StreamUrl;
                            Class.DownloadUrl = dbClass.DownloadUrl;
                        }
                    }

                    if (ReviewAndComments == null)
                    {
                        FillReviewsAndComments();
                    }

                    // On the first successful load this is where progress gets attached, once the
                    // download URL is known.
                    AttachDownloadingProgress();
                }
            }
        }

        async Task PlayClass()
        {

            // Offline playback is possible only for a downloaded class; otherwise the method
            // returns without a message.
            if (!IsInternetConnectivity && Class.DownloadState != DownloadStateEnum.Downloaded)
            {
                return;
            }

            if (string.IsNullOrEmpty(_programName))
            {
                var parameter = new Dictionary<string, string>
                {
                    { ConstantHelper.TrackerEvents.Parameters.CLASSES_NAME, Class.Name }
                };

                _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_CLASSES_PLAYVIDEO, parameter);
            }
            else
            {
                var parameter = new Dictionary<string, string>
                {
                    { ConstantHelper.TrackerEvents.Parameters.PROGRAM_NAME, _programName }
                };

                _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_PROGRAM_PLAYVIDEO, parameter);
            }

            // Audio and audio-with-slides open the audio player; every other media type opens the
            // video page.
            if (Class.IsAudio || Class.MediaType == MediaTypeEnum.AudioWithSlides)
            {

                var parameters = new NavigationParameters
                {
                    { ConstantHelper.ClassParameter, Class }
                };

                await NavigationService.NavigateAsync<AudioPlayerPageViewModel>(parameters);
            }
            else
            {

                var parameters = new NavigationParameters
                {
                    { ConstantHelper.ClassParameter, Class }
                };

                await NavigationService.NavigateAsync<VideoPageViewModel>(parameters);
            }
        }

        async Task DownloadClass()
        {
            // Users without a subscription get at most four downloads: with three stored the
            // download goes on, with four the limit popup appears. A null list compares as false
            // and does not block.
            if (AccessManager.AccessState != AccessStateEnum.Subscription)
            {
                var downloadedClasses = _downloadManager.GetDownalodedClasses(new FilterModel());
                if (downloadedClasses?.Count >= 4)
                {
                    await NavigationService.ShowPopup<AccessPopupPageViewModel>(ConstantHelper.AccessPopupPage, new NavigationParameters
                    {
                        { ConstantHelper.PopupPageTypeParameter,  ConstantHelper.DownloadsLimitPopup }
                    });

                    return;
                }
            }

            // Only a class that is not yet downloaded starts a download; queued, running or
            // finished ones are ignored.
            if (CurrentDownloadState == DownloadStateEnum.NotDownloaded)
            {
                CurrentDownloadState = DownloadStateEnum.Queued;

                if (_progress != null)
                {
                    // The download is started with the reporter that this page receives its
                    // progress from, and the media log follows once it has started.
                    _downloadManager.Download(Class, _progress);
                    await DataManager.LogMedia(Class.Id, ConstantHelper.DownloadMediaType);
                }
            }
        }
    }
}
