/*
 * Holds one class or program item for a detail page and shows its reviews and comments as a single
 * flat observable list. FillReviewsAndComments builds that list with each review followed by at
 * most two preview comments, and ExpandComments later replaces those previews with the full
 * comment list. AddReplyItem and RemoveReplyItem keep at most one reply-entry placeholder row in
 * the list. SaveReplyCommand uses the index RemoveReplyItem returns to find the review being
 * answered and posts the reply through ReplyToReview. Reviews come from SaveReviewCommand or from
 * a navigation parameter in Initialize; both paths go through PostReview, and a rating of 5 fires
 * a review request.
 */
using Acr.UserDialogs;
using Prism.Ioc;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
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
    public class BaseContentViewModel : ViewModelBase
    {
        #region -- Public properties --

        public BaseContentModel BaseContent
        {
            get => _baseContent;
            set => SetProperty(ref _baseContent, value);
        }

        public ObservableRangeCollection<ReviewModel> ReviewAndComments
        {
            get => _reviewAndComments;
            set => SetProperty(ref _reviewAndComments, value);
        }

        /// <summary>
        /// Computed rather than stored, so Initialize, OnNavigatedTo and ConnectivityChanged raise
        /// its change notification by hand. _loginRequired is set only in Initialize, so before
        /// that this depends on connectivity alone.
        /// </summary>
        public virtual bool IsEditAvailable
        {
            get => IsInternetConnectivity && !_loginRequired;
        }

        public virtual ICommand WriteReviewCommand
        {
            get => new SingleExecutionCommand(async () =>
            {
                // Passing true makes users with an expired trial see the access popup for programs
                // and disabled classes before the account check runs.
                if (await AccessIsAllowed(true))
                {
                    var navigationParams = new NavigationParameters
                    {
                        { ConstantHelper.BaseContentParameter, BaseContent },
                        { ConstantHelper.NavigatingToParameter, nameof(WriteReviewPageViewModel) }
                    };

                    await NavigationService.NavigateAsync<WriteReviewPageViewModel>(navigationParams);
                }
            });
        }

        public ICommand CloseReplyCommand
        {
            get => new SingleExecutionCommand(() =>
            {
                if (_replyItem != null)
                {
                    RemoveReplyItem();
                }
            });
        }

        public ICommand SaveReplyCommand
        {
            get => new SingleExecutionCommand<string>(message =>
            {
                if (_replyItem != null && !string.IsNullOrWhiteSpace(message))
                {
                    // RemoveReplyItem returns the index of the row that sat just above the
                    // placeholder, which is the row the reply was opened on; -1 means there was no
                    // placeholder in the list.
                    var fatherIndex = RemoveReplyItem();

                    if (fatherIndex > -1)
                    {
                        ReplyToReview(new Tuple<ReviewModel, string>(ReviewAndComments[fatherIndex], message));
                    }
                }
            });
        }

        public ICommand ShareCommand
        {
            get => new SingleExecutionCommand(async () =>
            {
                if (BaseContent?.ShareUrl == null)
                {
                    return;
                }

                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = BaseContent.ShareUrl
                });
            });
        }

        public ICommand SaveReviewCommand
        {
            get => new SingleExecutionCommand<ReviewModel>(async review =>
            {
                if (review == null)
                {
                    return;
                }

                // The tracking event is picked by the runtime type name, so subclasses other than
                // the two detail pages post reviews without any event.
                var pageName = GetType().Name;
                var dictionary = new Dictionary<string, string>
                {
                    { ConstantHelper.TrackerEvents.Parameters.RATING_VALUE, review.Rating.ToString() }
                };

                if (pageName == nameof(ClassDetailsPageViewModel))
                {
                    _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_CLASSES_POSTREVIEW, dictionary);
                }
                else if(pageName == nameof(ProgramDetailsPageViewModel))
                {
                    _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_PROGRAM_POSTREVIEW, dictionary);
                }

                // A review with only a rating is posted with an empty message instead of null.
                if (review.Message == null)
                {
                    review.Message = string.Empty;
                }

                review.Date = DateTime.UtcNow;

                // PostReview inserts the posted review at the head of BaseContent.Reviews, so the
                // list has to exist first.
                if (BaseContent != null && BaseContent.Reviews == null)
                {
                    BaseContent.Reviews = new List<ReviewModel>();
                }

                await PostReview(review);

                // The return value of PostReview is ignored, so a 5-star rating triggers the
                // review request even when posting failed.
                if (review.Rating == 5)
                {
                    RequestReview();
                }
            });
        }

        #endregion

        #region -- Public helpers --

        public ICommand ReplyCommand { get; set; }

        public ICommand ViewAllCommentsCommand { get; private set; }

        #endregion

        #region -- Private helpers --

        protected readonly IDataManager DataManager;

        private readonly ITrackerService _trackerService;

        /// <summary>
        /// Raised only after a review has been accepted and inserted, so subclasses can refresh the
        /// page.
        /// </summary>
        protected event EventHandler OnUpdatePage;

        private ObservableRangeCollection<ReviewModel> _reviewAndComments;
        private BaseContentModel _baseContent;
        /// <summary>
        /// The reply-entry placeholder row currently in ReviewAndComments, or null; AddReplyItem
        /// removes any existing one first, so there is never more than one.
        /// </summary>
        private ReviewModel _replyItem;
        private bool _loginRequired;
        /// <summary>
        /// True from Initialize until the first OnNavigatedFrom, so on first arrival OnNavigatedTo
        /// skips the notification Initialize has just raised.
        /// </summary>
        private bool _gotInNavigation;

        #endregion

        public BaseContentViewModel(INavigationService navigationService, IDataManager dataManager) : base(navigationService)
        {
            DataManager = dataManager;
            _trackerService = (Application.Current as App).Container.Resolve<ITrackerService>();

            // To prevent double click 
            ViewAllCommentsCommand = new SingleExecutionCommand<ReviewModel>(item =>
            {
                ExpandComments(item);
            });

            ReplyCommand = new SingleExecutionCommand<Tuple<ReviewModel, string>>(item =>
            {
                ReplyToReview(item);
            });
        }

        #region -- Overrides --

        public async override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            _gotInNavigation = true;

            // With automatic login, login is required when a username is stored but no password;
            // otherwise it is required when there is no private access token.
            if (Settings.LoginAutomatically)
            {
                _loginRequired = !string.IsNullOrWhiteSpace(Settings.Username) &&
                                 string.IsNullOrEmpty(Settings.Password);
            }
            else
            {
                _loginRequired = string.IsNullOrEmpty(Settings.PrivateAccessToken);
            }

            // A review passed in the navigation parameters is posted as soon as the page
            // initializes, with the same 5-star rule as SaveReviewCommand.
            if (parameters.ContainsKey(ConstantHelper.ReviewsParameter))
            {
                var review = parameters[ConstantHelper.ReviewsParameter] as ReviewModel;
                await PostReview(review);

                if (review.Rating == 5)
                {
                    RequestReview();
                }
            }

            RaisePropertyChanged(nameof(IsEditAvailable));
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if(!_gotInNavigation)
                RaisePropertyChanged(nameof(IsEditAvailable));
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            _gotInNavigation = false;
        }

        protected override void ConnectivityChanged(object sender, Contracts.Services.ConnectivityChangedEventArgs e)
        {
            base.ConnectivityChanged(sender, e);

            RaisePropertyChanged(nameof(IsEditAvailable));
        }

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Acts only when the parent review has more than two comments and its show-all flag is
        /// true, and clears that flag so a second call does nothing. For example, with the parent
        /// at index 4 and five comments, the two preview rows at 5 and 6 are removed, clones of all
        /// five are inserted at 5 to 9, and row 9 is marked as the last comment. The flags are also
        /// written onto the original comment objects before they are cloned.
        /// </summary>
        protected virtual void ExpandComments(ReviewModel reviewModel)
        {
            var fatherComment = ReviewAndComments.FirstOrDefault(r => r.Id == reviewModel.Id);

            if (fatherComment != null && fatherComment.Comments != null && fatherComment.Comments.Count > 2 && fatherComment.IsVisibleShowAllButton.Value)
            {
                fatherComment.IsVisibleShowAllButton = false;
                var showAllIndex = ReviewAndComments.IndexOf(fatherComment);

                if (showAllIndex >= 0)
                {
                    ReviewAndComments.RemoveAt(showAllIndex + 1);
                    ReviewAndComments.RemoveAt(showAllIndex + 1);

                    var insertIndex = showAllIndex;

                    foreach (var comment in fatherComment.Comments)
                    {
                        comment.IsComment = true;
                        comment.IsLastComment = false;
                        comment.FatherId = fatherComment.Id;
                        ReviewAndComments.Insert(++insertIndex, comment.Clone() as ReviewModel);
                    }

                    if (ReviewAndComments.Count > insertIndex)
                    {
                        ReviewAndComments[insertIndex].IsLastComment = true;
                    }
                }
            }
        }

        /// <summary>
        /// Expands the parent first, so the new comment goes after the full comment list rather
        /// than after the two previews. The last comment row for the parent is found, or the parent
        /// row itself if it has no comment rows.
        /// </summary>
        protected virtual async void ReplyToReview(Tuple<ReviewModel, string> tuple)
        {
            ExpandComments(tuple.Item1);

            var lastReview = ReviewAndComments.LastOrDefault(r => r.FatherId != 0 && r.FatherId == tuple.Item1.Id) ??
                             ReviewAndComments.FirstOrDefault(r => r.Id == tuple.Item1.Id);
                
            if (lastReview != null)
            {
                UserDialogs.Instance.ShowLoading();

                var user = await DataManager.GetUserInfo();

                if (user?.DisplayName == null)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Your comment can't be saved");
                    return;
                }
                
                var index = ReviewAndComments.IndexOf(lastReview);

                // For example, with the parent at 3 and comments at 4 and 5, row 5 is swapped for
                // a clone with IsLastComment cleared, which makes the collection raise remove and
                // insert notifications. Insert(index++) puts it back at 5, and the new comment
                // goes to 6. For a parent with no comments, the insert position is simply the row
                // after the parent.
                if (lastReview.IsComment)
                {
                    ReviewAndComments.Remove(lastReview);
                    var updatedLastReview = lastReview.Clone() as ReviewModel;
                    updatedLastReview.IsLastComment = false;
                    ReviewAndComments.Insert(index++, updatedLastReview);
                }
                else
                {
                    index++;
                }

                var comment = new ReviewModel
                {
                    Author = user.DisplayName,
                    Message = tuple.Item2,
                    Date = DateTime.Now,
                    FatherId = tuple.Item1.Id,
                    IsLastComment = true,
                    IsComment = true
                };

                // Classes post against their ParentId and other content against its own Id, the
                // same rule PostReview uses.
                var parentId = BaseContent is ClassModel ? BaseContent.ParentId : BaseContent.Id;
                var response = await DataManager.PostComment(comment, parentId);

                // The comment is added to the list only if the server accepted it; on failure the
                // loading indicator is hidden without any message.
                if (response)
                {
                    ReviewAndComments.Insert(index, comment);
                }

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch and adds every row in one AddRange call. Unlike
        /// ExpandComments, it flags the model objects themselves and does not use clones. A review
        /// with three comments yields the review, c1 and c2, with c2 marked as the last comment,
        /// and the review's show-all flag reset to null.
        /// </summary>
        protected void FillReviewsAndComments()
        {
            ReviewAndComments = new ObservableRangeCollection<ReviewModel>();

            var itemsList = new List<ReviewModel>();

            if (BaseContent?.Reviews != null)
            {
                foreach (var item in BaseContent.Reviews)
                {
                    item.IsVisibleShowAllButton = null;
                    itemsList.Add(item);

                    if (item.Comments != null && item.Comments.Count > 0)
                    {
                        foreach (var comment in item.Comments.Take(2))
                        {
                            comment.IsComment = true;
                            comment.IsLastComment = false;
                            comment.FatherId = item.Id;
                            itemsList.Add(comment);
                        }

                        // Comments.Count is greater than 0 here, so Last() is the final comment
                        // that was just added, not the review.
                        itemsList.Last().IsLastComment = true;
                    }
                }
                ReviewAndComments.AddRange(itemsList, NotifyCollectionChangedAction.Add);
            }
        }

        /// <summary>
        /// Returns true only when the user has a display name and the server accepts the review.
        /// The review is then inserted at index 0 of both the visible list and BaseContent.Reviews.
        /// Every path that shows the loading indicator also hides it.
        /// </summary>
        protected virtual async Task<bool> PostReview(ReviewModel review)
        {
            if (review != null)
            {
                UserDialogs.Instance.ShowLoading();

                var user = await DataManager.GetUserInfo();

                if (user?.DisplayName == null)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Your review can't be saved");
                    return false;
                }

                review.Author = user.DisplayName;

                var parentId = BaseContent is ClassModel ? BaseContent.ParentId : BaseContent.Id;
                var reviewIsPosted = await DataManager.PostReview(review, parentId);

                if (reviewIsPosted)
                {
                    ReviewAndComments.Insert(0, review);
                    BaseContent.Reviews.Insert(0, review);

                    OnUpdatePage?.Invoke(this, EventArgs.Empty);

                    UserDialogs.Instance.HideLoading();

                    return true;
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts a fresh placeholder directly after the item, or appends it when the item is the
        /// last row. For example, an item at index 2 in a five-row list gets the placeholder at 3.
        /// The item's reply option is turned off until RemoveReplyItem turns it back on for the row
        /// above the placeholder.
        /// </summary>
        public ReviewModel AddReplyItem(ReviewModel item)
        {
            if (item == null)
            {
                return null;
            }

            if (_replyItem != null)
            {
                RemoveReplyItem();
            }

            _replyItem = new ReviewModel
            {
                IsReplyEntry = true
            };
            var index = ReviewAndComments.IndexOf(item);

            if (ReviewAndComments.Count - 1 <= index)
            {
                ReviewAndComments.Add(_replyItem);
            }
            else
            {
                ReviewAndComments.Insert(index + 1, _replyItem);
            }

            item.IsReplyAvailable = false;

            return _replyItem;
        }

        protected int RemoveReplyItem()
        {
            if (_replyItem == null || ReviewAndComments == null)
            {
                return -1;
            }

            var index = ReviewAndComments.IndexOf(_replyItem);

            // When the placeholder sits at position 0, no row is re-enabled and 0 is returned.
            if (index > 0)
            {
                index--;
                ReviewAndComments[index].IsReplyAvailable = true;
            }

            ReviewAndComments.Remove(_replyItem);
            _replyItem = null;

            return index;
        }

        public async Task<bool> AccessIsAllowed(bool requireSubscription = false)
        {
            // The trial-expired block applies only when requireSubscription is true and the
            // content is a program or a disabled class. Every other case falls through to
            // ValidateAccess with three access states and the account-needed popup key, and
            // returns its result.
            if (requireSubscription && (AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrialExpired || AccessManager.AccessState == AccessStateEnum.UserRegisteredTrialExpired))
            {
                if (BaseContent is ProgramModel || !(BaseContent as ClassModel).IsEnabled)
                {
                    await NavigationService.ShowPopup<AccessPopupPageViewModel>(ConstantHelper.AccessPopupPage,
                    new NavigationParameters
                    {
                        {
                            ConstantHelper.PopupPageTypeParameter, ConstantHelper.NeedTrialOrSubAccessPopup
                        }
                    });

                    return false;
                }
            }

            return await ValidateAccess(new List<AccessStateEnum>
            {
                AccessStateEnum.Subscription,
                AccessStateEnum.UserRegisteredTrial,
                AccessStateEnum.UserRegisteredTrialExpired
            }, ConstantHelper.NeedAccountToAccessPopup);
        }

        protected void RequestReview()
        {
            ReviewRequest.CheckAndFireReviewRequest(NavigationService, true);
        }

        #endregion
    }
}
