/*
 * Shows one program in a single list whose content switches among details and reviews, classes,
 * and guide. ContentType decides what the list shows, through UpdateContentType. It places
 * _details, _classes or nothing in ListViewSource. _details holds the Program at index 0 and the
 * reviews after it. The write-review controls may insert a review-entry placeholder at index 1.
 * ReviewCollectionChanged mirrors changes in ReviewAndComments into _details. The handler is
 * attached in Initialize and OnNavigatedTo and removed in OnNavigatedFrom, except when navigating
 * to the write-review page, so that a review posted from there still shows up. Opening a class,
 * opening the guide and subscribing all pass through ValidateAccess first.
 */
using Acr.UserDialogs;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.ViewModels
{
    /// <summary>
    /// Yoga program page view model.
    /// </summary>
    public class ProgramDetailsPageViewModel : BaseContentViewModel
    {
        #region -- Private helpers --

        /// <summary>
        /// Starts true so the write-review button is visible until the entry placeholder is
        /// inserted.
        /// </summary>
        private bool _isWriteReviewButtonVisible = true;
        private ContentEnum _contentType;
        private bool _isLoadingClasses;
        private string _imageUrl;
        /// <summary>
        /// Group keyed 1: the Program followed by its reviews, plus an optional entry placeholder
        /// at index 1.
        /// </summary>
        private GroupedObservableCollection<int, BindableBase> _details;
        /// <summary>
        /// Group keyed 2: the program's classes on phones, or a single BaseContentModel placeholder
        /// on tablets.
        /// </summary>
        private GroupedObservableCollection<int, BindableBase> _classes;
        /// <summary>
        /// Holds the group currently shown. UpdateContentType clears it and adds at most one group.
        /// </summary>
        private ObservableCollection<GroupedObservableCollection<int, BindableBase>> _listViewSource;
        private readonly ITrackerService _trackerService;

        public ObservableCollection<GroupedObservableCollection<int, BindableBase>> ListViewSource
        {
            get => _listViewSource;
            set => SetProperty(ref _listViewSource, value);
        }

        #endregion -- Private helpers --

        public ContentEnum ContentType
        {
            get => _contentType;
            set
            {
                // Reassigning the same value does nothing. Note that this setter never writes
                // _contentType itself; UpdateContentType decides whether the new value is kept.
                if (value != _contentType)
                {
                    UpdateContentType(value);

                    // The classes event is tracked whenever Classes is requested, with the program
                    // name, because switching to Classes has no access check.
                    if (value == ContentEnum.Classes)
                    {
                        var parameters = new Dictionary<string, string>
                        {
                            {  ConstantHelper.TrackerEvents.Parameters.PROGRAM_NAME, Program.Name }
                        };

                        _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_PROGRAM_CLASSES, parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Depends on Program, so the Program setter raises this property's change too.
        /// </summary>
        public bool IsGuideAvailable => Program != null &&
            !string.IsNullOrWhiteSpace(Program.GuidePdfUrl);

        public bool IsLoadingClasses
        {
            get => _isLoadingClasses;
            set
            {
                SetProperty(ref _isLoadingClasses, value);

                // Setting the flag to false hides the loading dialog, including one opened by
                // UpdateContentType while the classes were still loading.
                if (!_isLoadingClasses)
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        public ProgramModel Program
        {
            // Program has no field of its own. It is BaseContent from the base class, cast with
            // as, so it reads null when BaseContent holds another type.
            get => BaseContent as ProgramModel;
            set
            {
                BaseContent = value;
                // Both notifications are raised by hand because BaseContent is stored in the base
                // class.
                RaisePropertyChanged(nameof(Program));
                RaisePropertyChanged(nameof(IsGuideAvailable));
            }
        }

        public ClassModel SelectedItem
        {
            // The getter always returns null, and the setter ends with a change notification, so
            // the list clears its highlight after every tap.
            get => null;
            set
            {
                if (value != null)
                {
                    // Opening a class requires a subscription, a user trial or a device trial. If
                    // access is denied, ValidateAccess shows the NeedTrialOrSubAccessPopup. The
                    // program name is sent along under NavigatedFromProgram.
                    ValidateAccess(new List<AccessStateEnum>
                    {
                        AccessStateEnum.Subscription,
                        AccessStateEnum.UserRegisteredTrial,
                        AccessStateEnum.DeviceRegisteredTrial
                    },
                    ConstantHelper.NeedTrialOrSubAccessPopup, async () =>
                    {
                        var parameters = new NavigationParameters();
                        parameters.Add(ConstantHelper.ClassParameter, value);
                        parameters.Add(ConstantHelper.NavigatedFromProgram, Program.Name);

                        // The connectivity check runs inside the granted callback, so an offline
                        // user who has access simply stays on the page.
                        if (IsInternetConnectivity)
                        {
                            await NavigationService.NavigateAsync<ClassDetailsPageViewModel>(parameters);
                        }
                    });
                }

                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public string ImageUrl
        {
            get => _imageUrl;
            set => SetProperty(ref _imageUrl, value);
        }

        public bool IsWriteReviewButtonVisible
        {
            get => _isWriteReviewButtonVisible;
            set => SetProperty(ref _isWriteReviewButtonVisible, value);
        }

        public ICommand ShowWriteReviewControlCommand => new SingleExecutionCommand(async () =>
        {
            // AccessIsAllowed is called with true, an argument of the base class, and the command
            // stops silently when access is denied.
            var hasAccess = await AccessIsAllowed(true);

            if (!hasAccess)
            {
                return;
            }

            _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_PROGRAM_REVIEW);
            // Hides the button and inserts an empty ReviewModel marked IsReviewEntry at index 1,
            // right after the Program item, so the entry form appears above the existing reviews.
            IsWriteReviewButtonVisible = false;
            _details.Insert(1, new ReviewModel { IsReviewEntry = true });
        });

        public override ICommand WriteReviewCommand => new Command(() =>
        {
            _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_PROGRAM_REVIEW);

            // Tracks the same review event as the button above, then runs the base command read
            // from base.WriteReviewCommand.
            base.WriteReviewCommand.Execute(null);
        });

        public ICommand HideWriteReviewView => new SingleExecutionCommand(() =>
        {
            // Removes index 1 only when it is the review-entry placeholder, so a real review at
            // that position stays.
            if (_details.Count > 1 && _details[1] is ReviewModel review && review.IsReviewEntry)
            {
                _details.RemoveAt(1);
                IsWriteReviewButtonVisible = true;
            }
        });

        public ICommand ItemSelectedCommand => new SingleExecutionCommand<ClassModel>((item) =>
        {
            // Sends the pick through the SelectedItem setter so the access check and the
            // navigation run in one place.
            SelectedItem = item;
        });

        public ICommand SubscribeCommand => new SingleExecutionCommand(async () =>
        {
            // Subscribing accepts a subscription or a user-registered trial but not a device
            // trial, and it shows NeedAccountToProceedPopup when access is denied.
            await ValidateAccess(new List<AccessStateEnum> { AccessStateEnum.Subscription, AccessStateEnum.UserRegisteredTrial },
            ConstantHelper.NeedAccountToProceedPopup, async () =>
            {
                if (IsInternetConnectivity)
                {
                    var param = new NavigationParameters
                    { {
                            ConstantHelper.ProgramParameter, Program
                        }};

                    // Opens the subscription popup with the current Program as its parameter.
                    await NavigationService.ShowPopup<SubscribeForChallengePopupViewModel>(
                        ConstantHelper.SubscribeForChallengePopup, param);
                }
            });
        });

        #region -- Ctor --

        /// <summary>
        /// program view m o d e l.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="dataManager">Data manager.</param>
        public ProgramDetailsPageViewModel(INavigationService navigationService,
                                           IDataManager dataManager,
                                           ITrackerService trackerService)
                                           : base(navigationService, dataManager) 
        {
            _trackerService = trackerService;
        }

        /// <summary>
        /// Initialize the asynchronous.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public async override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // GET PROGRAM
            if (parameters.ContainsKey(ConstantHelper.ProgramParameter))
            {
                // Sets Program from the passed parameter, then copies its ImageUrl for the header.
                Program = parameters[ConstantHelper.ProgramParameter] as ProgramModel;
                ImageUrl = Program.ImageUrl;

                if (Program != null)
                {
                    // Sets YogaClasses to an empty collection and builds _details holding only the
                    // Program.
                    Program.YogaClasses = new ObservableRangeCollection<ClassModel>();
                    _details =
                        new GroupedObservableCollection<int, BindableBase>(1, new List<BindableBase> { Program });
                    _classes = new GroupedObservableCollection<int, BindableBase>();
                    // Goes through the ContentType setter, which does nothing if the current value
                    // is already Details.
                    ContentType = ContentEnum.Details;

                    // GET PROGRAM DETAILS
                    UserDialogs.Instance.ShowLoading("Loading...");
                    // Fetches the full program by Id. A non-null result replaces Program, and its
                    // reviews are copied into _details after index 0.
                    var program = await DataManager.GetProgramDetails(Program.Id);
                    if (program != null)
                    {
                        Program = program;
                        ImageUrl = Program.ImageUrl;
                        FillReviewsAndComments();
                        foreach (var review in ReviewAndComments)
                        {
                            _details.Add(review);
                        }

                        // Detaching before attaching keeps the handler from running twice, because
                        // OnNavigatedTo attaches it as well.
                        ReviewAndComments.CollectionChanged -= ReviewCollectionChanged;
                        ReviewAndComments.CollectionChanged += ReviewCollectionChanged;

                        if (Program.YogaClasses != null)
                        {
                            // On tablets the classes group holds one BaseContentModel instead of
                            // the class list.
                            if (Device.Idiom != TargetIdiom.Tablet)
                            {
                                _classes =
                                    new GroupedObservableCollection<int, BindableBase>(2, Program.YogaClasses);
                            }
                            else
                            {
                                _classes =
                                   new GroupedObservableCollection<int, BindableBase>(2, new List<BindableBase> { new BaseContentModel() });
                            }
                        }

                        // Shows only the details group, whatever ContentType was before.
                        if (ListViewSource == null)
                        {
                            ListViewSource = new ObservableCollection<GroupedObservableCollection<int, BindableBase>>();
                        }

                        _listViewSource.Clear();
                        _listViewSource.Add(_details);

                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        // When the fetch returns null, only the loading dialog is hidden. _details
                        // keeps just the Program, and ListViewSource is left untouched.
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Initialize is async void and may not have filled ListViewSource yet, so this creates
            // it with the details group.
            if (ListViewSource == null)
            {
                ListViewSource = new ObservableCollection<GroupedObservableCollection<int, BindableBase>>();
                _listViewSource.Add(_details);
            }

            if (ReviewAndComments != null)
            {
                ReviewAndComments.CollectionChanged -= ReviewCollectionChanged;
                ReviewAndComments.CollectionChanged += ReviewCollectionChanged;
            }

            // A ReviewModel passed under ReviewsParameter is posted when the user comes back to
            // this page. A 5-star rating also triggers RequestReview. The final notification
            // refreshes anything bound to Program.
            if (parameters.ContainsKey(ConstantHelper.ReviewsParameter))
            {
                var review = parameters[ConstantHelper.ReviewsParameter] as ReviewModel;

                await PostReview(review);

                if (review.Rating == 5)
                {
                    RequestReview();
                }

                RaisePropertyChanged(nameof(Program));
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Keeps the handler attached while the write-review page is open, so the review posted
            // on return is still copied into _details.
            if (parameters.ContainsKey(ConstantHelper.NavigatingToParameter)
                && parameters[ConstantHelper.NavigatingToParameter].Equals("WriteReviewPageViewModel"))
            {
                return;
            }

            ReviewAndComments.CollectionChanged -= ReviewCollectionChanged;
        }

        #endregion

        protected override async System.Threading.Tasks.Task<bool> PostReview(ReviewModel review)
        {
            var result = await base.PostReview(review);

            if (result)
            {
                // After the base post succeeds, the program is fetched again. Its first review's
                // Id is copied onto the first local review, on the assumption that both lists
                // start with the newest review.
                var program = await DataManager.GetProgramDetails(Program.Id);

                if (program != null && program.Reviews != null && program.Reviews.Count > 0 &&
                    ReviewAndComments.Count > 0)
                {
                    ReviewAndComments[0].Id = program.Reviews[0].Id;

                    // Puts the updated review at _details index 1, the first review position after
                    // the Program item.
                    if (_details != null && _details.Count > 1)
                    {
                        _details[1] = ReviewAndComments[0];
                    }
                }
            }

            return result;
        }

        private void ReviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_details == null)
            { return; }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // ReviewAndComments has no Program item, so every index moves up by one. A review
                // added at index 0 lands at _details index 1.
                foreach (ReviewModel item in e.NewItems)
                {
                    var index = ReviewAndComments.IndexOf(item);
                    _details.Insert(index + 1, item);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ReviewModel item in e.OldItems)
                {
                    // Removal is by reference, so the item must be the same object that was
                    // mirrored in.
                    _details.Remove(item);
                }
            }
        }

        private async void UpdateContentType(ContentEnum selectedType)
        {
            // Guide is kept only when ValidateAccess grants a subscription or a trial. Any other
            // value is stored at once.
            if (selectedType == ContentEnum.Guide)
            {
                var accessIsAllowed = await ValidateAccess(new List<AccessStateEnum>
                                                    {
                                                        AccessStateEnum.Subscription,
                                                        AccessStateEnum.UserRegisteredTrial,
                                                        AccessStateEnum.DeviceRegisteredTrial
                                                    }, ConstantHelper.NeedTrialOrSubAccessPopup);

                if (accessIsAllowed)
                {
                    _contentType = selectedType;
                }
            }
            else
            {
                _contentType = selectedType;
            }

            // Raised even when Guide was refused, so the bound selector goes back to the previous
            // value.
            RaisePropertyChanged(nameof(ContentType));

            if (_listViewSource != null)
            {
                // Clears the list and then shows the group for the chosen type. Guide leaves the
                // list empty.
                _listViewSource.Clear();

                switch (ContentType)
                {
                    case ContentEnum.Guide:
                        break;
                    case ContentEnum.Details:
                        _listViewSource.Add(_details);
                        break;
                    case ContentEnum.Classes:
                        _listViewSource.Add(_classes);

                        // Switching to Classes while they are still loading shows the loading
                        // dialog. The IsLoadingClasses setter hides it once the flag turns false.
                        if (_isLoadingClasses)
                        {
                            UserDialogs.Instance.ShowLoading("Loading...");
                        }
                        break;
                }
            }
        }
    }
}
