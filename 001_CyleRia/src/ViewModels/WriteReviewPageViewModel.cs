/*
 * Collects a star rating and a message for a class or program and returns them to the previous
 * page. BaseContent comes from the navigation parameters and drives the title, author and prompt
 * text. DoneCommand checks and completes the Review before passing it back as a navigation
 * parameter.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Resources;

namespace CyleRia.ViewModels
{
    public class WriteReviewPageViewModel : ViewModelBase
    {
        private BaseContentModel _baseContent;
        private ReviewModel _review;

        #region bindable properties
        public BaseContentModel BaseContent
        {
            get => _baseContent;
            set
            {
                // ContentTitle, Authour and RateText are all derived from BaseContent, so each is
                // raised here.
                SetProperty(ref _baseContent, value);
                RaisePropertyChanged(nameof(ContentTitle));
                RaisePropertyChanged(nameof(Authour));
                RaisePropertyChanged(nameof(RateText));
            }
        }

        public string ContentTitle
        {
            get
            {
                if (BaseContent != null)
                    return BaseContent.Name;
                return string.Empty;
            }
        }

        public string Authour
        {
            get
            {
                if ((BaseContent is ClassModel classModel) && classModel != null)
                    return classModel.Authour;
                return string.Empty;
            }
        }

        /// <summary>
        /// Any content that is not a ClassModel, including a null BaseContent, shows the program
        /// prompt.
        /// </summary>
        public string RateText => !(BaseContent is ClassModel) ? "RATE THIS PROGRAM" : "RATE THIS CLASS";

        public ReviewModel Review { get => _review; set => SetProperty(ref _review, value); }
        #endregion

        #region commands
        public ICommand StarTappedCommand =>
            new SingleExecutionCommand<object>((index) =>
            {
                // The command parameter must be a boxed int, since the cast unboxes it; the value
                // becomes the rating directly.
                Review.Rating = (int)index;
            });

        public ICommand DoneCommand =>
            new SingleExecutionCommand(async () =>
            {
                // A rating of 0 means no star was tapped, and saving is refused.
                if (Review.Rating == 0)
                {
                    await Application.Current.MainPage.DisplayAlert(string.Empty, "You need to rate the class to save the review!", "OK");
                    return;
                }
                if (Review.Message == null)
                {
                    Review.Message = string.Empty;
                }
                Review.Date = DateTime.UtcNow;
                // Only makes sure the content has a Reviews list; the review itself reaches the
                // previous page through ReviewsParameter.
                if (BaseContent != null && BaseContent.Reviews == null) BaseContent.Reviews = new List<ReviewModel>();
                await NavigationService.GoBackAsync(new NavigationParameters { { ConstantHelper.ReviewsParameter, Review } });
            });

        public ICommand CancelCommand =>
            new SingleExecutionCommand(() =>
            {
                return NavigationService.GoBackAsync();
            });
        #endregion

        public WriteReviewPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Created here so the star and done commands always have a Review to write to, even
            // before Initialize runs.
            Review = new ReviewModel();
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (parameters.ContainsKey(ConstantHelper.BaseContentParameter))
            {
                BaseContent = parameters[ConstantHelper.BaseContentParameter] as BaseContentModel;
            }
        }
    }
}
