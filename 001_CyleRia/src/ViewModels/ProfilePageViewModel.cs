/*
 * Lets the user edit a profile that arrives as a navigation parameter, checks the fields, saves
 * the profile and then returns it. Initialize must run first. It stores the Clone of the passed
 * model in UserModel, and both commands work on that property. The accept command checks the
 * fields, saves through the data manager, records a tracking event and hands the model back. The
 * cancel command returns without saving. Either command finishes through the matching callback if
 * one is set, and by navigating back otherwise.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using CyleRia.Models.Views;
using CyleRia.Contracts.Managers;
using CyleRia.Helpers;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;

namespace CyleRia.ViewModels
{
    /// <summary>
    /// Profile page view m o d e l.
    /// </summary>
    public class ProfilePageViewModel : ViewModelBase
    {
        private readonly IUserDialogs _userDialog;
        private readonly IDataManager _datatManager;
        private readonly ITrackerService _trackerService;

        private UserModel _userModel;

        /// <summary>
        /// Optional callbacks set by whoever hosts this view model. When set, they replace the
        /// default back-navigation, so the host receives the result directly.
        /// </summary>
        internal Action<UserModel> AcceptAction;
        internal Action CancelAction;

        /// <summary>
        /// Gets or sets the user model.
        /// </summary>
        /// <value>The user model.</value>
        public UserModel UserModel
        {
            get => _userModel;
            // SetProperty raises the change notification only when a different model is assigned,
            // which refreshes every field bound to it.
            set => SetProperty(ref _userModel, value);
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public SingleExecutionCommand CancelCommand => new SingleExecutionCommand(async () =>
                                                      {
                                                          // Each read of this property builds a new
                                                          // SingleExecutionCommand. A set CancelAction takes
                                                          // priority over navigating back.
                                                          if (CancelAction != null)
                                                          {
                                                              CancelAction();
                                                          }
                                                          else
                                                          {
                                                              // Goes back with only the cancel flag under
                                                              // ConstantHelper.CancelEditingProgileParameter and
                                                              // no user model, so the previous page gets no edited
                                                              // data.
                                                              await NavigationService.GoBackAsync(new NavigationParameters { { ConstantHelper.CancelEditingProgileParameter, true } });
                                                          }
                                                      });

        /// <summary>
        /// Gets the accept command.
        /// </summary>
        /// <value>The accept command.</value>
        public SingleExecutionCommand AcceptCommand => new SingleExecutionCommand(async () =>
        {
            // Whitespace-only values count as empty, so a FirstName of "  " fails here. The check
            // expects Initialize to have set UserModel, because it reads its properties directly.
            if (string.IsNullOrWhiteSpace(UserModel.DisplayName) || string.IsNullOrWhiteSpace(UserModel.Email) 
                || string.IsNullOrWhiteSpace(UserModel.FirstName) || string.IsNullOrWhiteSpace(UserModel.LastName))
            {
                await _userDialog.AlertAsync("All fields must be filled");
                return;
            }

            // A missing field is reported before a bad email, so a user with both problems sees
            // only the first message.
            if (!UserModel.Email.IsValidEmail())
            {
                UserDialogs.Instance.Alert("Email is invalid");
                return;
            }

            if (UserModel.Email.IsValidEmail())
            {
                // The loading dialog covers only the UpdateUserInfo call and is hidden before the
                // result is checked.
                _userDialog.ShowLoading();
                var isUpdated = await _datatManager.UpdateUserInfo(UserModel);
                _userDialog.HideLoading();

                // When the update returns false, no event is tracked and no navigation happens, so
                // the user stays on the page with the edited values.
                if (isUpdated)
                {
                    // The tracking event carries the saved email as its only parameter.
                    var parameters = new Dictionary<string, string> {
                        { ConstantHelper.TrackerEvents.Parameters.EMAIL_ADDRESS, UserModel.Email}
                    };

                    _trackerService.TrackEvent(ConstantHelper.TrackerEvents.AF_ACCOUNT_UPDATEPROFILE, parameters);

                    // On success the host callback receives the edited model. Without a callback,
                    // the model travels back under ConstantHelper.UserModelParameter.
                    if (AcceptAction != null)
                    {
                        AcceptAction(UserModel);
                    }
                    else
                    {
                        await NavigationService.GoBackAsync(new NavigationParameters { { ConstantHelper.UserModelParameter, UserModel } });
                    }
                }
            }
            else
            {
                await _userDialog.AlertAsync("Please enter valid email");
            }
        });

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CyleRia.ViewModels.ProfilePageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="userDialog">User dialog.</param>
        /// <param name="datatManager">Datat manager.</param>
        /// <param name="trackerService">Tracker service.</param>
        public ProfilePageViewModel(INavigationService navigationService, IUserDialogs userDialog, IDataManager datatManager, ITrackerService trackerService) : base(navigationService)
        {
            _userDialog = userDialog;
            _datatManager = datatManager;
            _trackerService = trackerService;
        }

        /// <summary>
        /// Initialize the asynchronous.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without this parameter UserModel keeps its previous value, which is null on a new
            // instance, and the accept command then has no model to read.
            if (parameters.ContainsKey(ConstantHelper.UserModelParameter))
            {
                var model = parameters[ConstantHelper.UserModelParameter] as UserModel;
                // Stores the result of Clone instead of the passed instance.
                UserModel = model.Clone();
            }
        }
    }
}
