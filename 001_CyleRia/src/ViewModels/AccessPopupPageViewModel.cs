/*
 * Drives a reusable access popup whose wording and visible buttons are chosen once, in Initialize,
 * from a popup-type navigation parameter. Initialize maps each known type to a fixed set of title,
 * body, create-account, sign-up and login texts and flags that the view binds to. An unknown or
 * missing type leaves every property at its default. The login, register and join commands await
 * the popup's close before starting menu navigation, and the close command only dismisses the
 * popup.
 */
using System;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Navigation;
using CyleRia.Extensions;
using CyleRia.Helpers;

namespace CyleRia.ViewModels
{
    public class AccessPopupPageViewModel : BindableBase, INavigationAware, IInitialize
    {
        #region -- Public properties --

        public bool ShowTitle
        {
            get => _showTitle;
            set => SetProperty(ref _showTitle, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public bool ShowCreateAccount
        {
            get => _showCreateAccount;
            set => SetProperty(ref _showCreateAccount, value);
        }

        public string CreateAccountText
        {
            get => _createAccountText;
            set => SetProperty(ref _createAccountText, value);
        }

        public bool ShowSignUp
        {
            get => _showSignUp;
            set => SetProperty(ref _showSignUp, value);
        }

        public string SignUpText
        {
            get => _signUpText;
            set => SetProperty(ref _signUpText, value);
        }

        public bool ShowLogin
        {
            get => _showLogin;
            set => SetProperty(ref _showLogin, value);
        }

        public string LoginText
        {
            get => _loginText;
            set => SetProperty(ref _loginText, value);
        }

        public bool HideMaybeLater
        {
            get => _hideMaybeLater;
            set => SetProperty(ref _hideMaybeLater, value);
        }

        /// <summary>
        /// Awaits ClosePopup before navigating, then passes the MenuPageViewModel type under the
        /// NavigatedFrom key as the origin of this navigation.
        /// </summary>
        public ICommand LoginCommand => new SingleExecutionCommand(async () =>
        {
            await _navigationService.ClosePopup();

            var navParams = new NavigationParameters();
            navParams.Add(ConstantHelper.NavigatedFromParameter, typeof(MenuPageViewModel));

            await _navigationService.NavigateFromMenuAsync<NavigationPageViewModel, LoginPageViewModel>(navParams);
        });

        /// <summary>
        /// Same sequence as LoginCommand, differing only in the destination page.
        /// </summary>
        public ICommand RegisterCommand => new SingleExecutionCommand(async () =>
        {
            await _navigationService.ClosePopup();

            var navParams = new NavigationParameters();
            navParams.Add(ConstantHelper.NavigatedFromParameter, typeof(MenuPageViewModel));

            await _navigationService.NavigateFromMenuAsync<NavigationPageViewModel, RegisterPageViewModel>(navParams);
        });

        /// <summary>
        /// Unlike the login and register commands, no origin parameter is passed here.
        /// </summary>
        public ICommand JoinNowCommand => new SingleExecutionCommand(async () =>
        {
            await _navigationService.ClosePopup();
            await _navigationService.NavigateFromMenuAsync<NavigationPageViewModel, JoinPageViewModel>();
        });

        public ICommand CloseCommand => new SingleExecutionCommand(async () =>
        {
            await _navigationService.ClosePopup();
        });

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Kept from the constructor; every command uses it to close the popup, and all but
        /// CloseCommand also navigate with it.
        /// </summary>
        private readonly INavigationService _navigationService;        

        private bool _showTitle;
        private string _title;

        private string _text;

        private bool _showCreateAccount;
        private string _createAccountText;

        private bool _showSignUp;
        private string _signUpText;

        private bool _showLogin;
        private string _loginText;

        private bool _hideMaybeLater;

        /// <summary>
        /// Fixed wording for the popup variants; Initialize picks among these constants by popup
        /// type, and several of them are shared by more than one variant.
        /// </summary>
        private const string _titleCantAccess = "Can't Access";
        private const string _titleNeedAnAccount = "Need an Account";
        private const string _titleTrialExpired = "Trial Expired";
        private const string _titleCantDownload = "Can't Download";
        private const string _titleThankYou = "Thank you!";

        private const string _textInitialTrialExpired = "Oh no! Your trial has come to an end!";
        private const string _textFullTrialExpired = "We hope you enjoyed your free trial! It’s now time to sign up for full access!";
        private const string _textCantAccessWithoutAcccount = "You can’t access this functionality without an account.";
        private const string _textNeedAccountToProceed = "You need a FenvaNex account to proceed.";
        private const string _textDownloadLimit = "You have reached the limit of downloads for your trial. To get more downloads, please subscribe to our service.";
        private const string _textEnjoyedTrial = "We hope you enjoyed your free trial! It’s now time to sign up for full access!";
        private const string _textWelcome = "Welcome to our community of 250,000+ global members!\n\nYou now have 15 more days of full access.";

        private const string _createAccountTextDontWorry = "Don’t worry! You can extend it for another 15 days by creating your FREE account.";
        private const string _createAccountTextSimple = "You can create a free account now.";

        private const string _signUpTextReadyNow = "Already in love with FenvaNex? Sign up to LOCK IN full access to all content on the app!";
        private const string _signUpTextMarketingBullets = "• Gain full unlimited access to ALL content.\n\n• Become happy, healthy, calm, and centered - in the comfort of your own home or ANYWHERE.";

        private const string _loginTextAlreadySub = "If you're already a subscriber, go ahead and login.";
        private const string _loginTextAlreadyAccount = "If you already have an account, login now.";

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Stores only the navigation service; the popup content stays at its defaults until
        /// Initialize runs.
        /// </summary>
        public AccessPopupPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            
        }

        /// <summary>
        /// Runs with the parameters the popup was opened with; without the popup-type key it sets
        /// nothing, leaving the flags false and the texts null.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            if(parameters.ContainsKey(ConstantHelper.PopupPageTypeParameter))
            {
                // A value that isn't a string becomes null through the as cast instead of
                // throwing.
                var popupType = parameters[ConstantHelper.PopupPageTypeParameter] as string;

                // Branches are tested in order and at most one applies; each sets ShowTitle true,
                // a Title and a Text, then sets all three action-section flags.
                if(popupType == ConstantHelper.NeedAccountToAccessPopup)
                {
                    ShowTitle = true;
                    Title = _titleCantAccess;
                    Text = _textCantAccessWithoutAcccount;
                    ShowCreateAccount = true;
                    CreateAccountText = _createAccountTextSimple;
                    // When a section is hidden its text is not assigned, so it keeps whatever
                    // value it had before, which is null on a fresh instance.
                    ShowSignUp = false;
                    ShowLogin = true;
                    LoginText = _loginTextAlreadyAccount;
                }
                else if(popupType == ConstantHelper.NeedTrialOrSubAccessPopup)
                {
                    ShowTitle = true;
                    Title = _titleCantAccess;

                    // A Username that is null or only whitespace picks the first wording: the
                    // trial-ended text with the create-account offer, sign-up and login. A stored
                    // name hides the create-account section and shows the marketing bullets
                    // instead.
                    if(string.IsNullOrWhiteSpace(Settings.Username))
                    {
                        Text = _textInitialTrialExpired;
                        ShowCreateAccount = true;
                        CreateAccountText = _createAccountTextDontWorry;
                        ShowSignUp = true;
                        SignUpText = _signUpTextReadyNow;
                        ShowLogin = true;
                        LoginText = _loginTextAlreadySub;
                    }
                    else
                    {
                        Text = _textEnjoyedTrial;
                        ShowCreateAccount = false;
                        ShowSignUp = true;
                        SignUpText = _signUpTextMarketingBullets;
                        ShowLogin = true;
                        LoginText = _loginTextAlreadySub;
                    }                    
                }
                else if(popupType == ConstantHelper.NeedAccountToProceedPopup)
                {
                    // Same buttons and texts as the can't-access account case, but with the
                    // need-an-account title and body.
                    ShowTitle = true;
                    Title = _titleNeedAnAccount;
                    Text = _textNeedAccountToProceed;
                    ShowCreateAccount = true;
                    CreateAccountText = _createAccountTextSimple;
                    ShowSignUp = false;
                    ShowLogin = true;
                    LoginText = _loginTextAlreadyAccount;
                }                
                else if(popupType == ConstantHelper.JoinNowPopup)
                {
                    // Identical to the signed-in branch of the trial case except for the
                    // trial-expired title.
                    ShowTitle = true;
                    Title = _titleTrialExpired;
                    Text = _textEnjoyedTrial;
                    ShowCreateAccount = false;
                    ShowSignUp = true;
                    SignUpText = _signUpTextMarketingBullets;
                    ShowLogin = true;
                    LoginText = _loginTextAlreadySub;
                }
                else if(popupType == ConstantHelper.DownloadsLimitPopup)
                {
                    // Same buttons as the join-now case; only the title and body differ.
                    ShowTitle = true;
                    Title = _titleCantDownload;
                    Text = _textDownloadLimit;
                    ShowCreateAccount = false;
                    ShowSignUp = true;
                    SignUpText = _signUpTextMarketingBullets;
                    ShowLogin = true;
                    LoginText = _loginTextAlreadySub;
                }
                else if(popupType == ConstantHelper.RegistrationCompletePopup)
                {
                    // After registration only the sign-up section stays visible; ShowLogin is
                    // false and LoginText is left unset.
                    ShowTitle = true;
                    Title = _titleThankYou;
                    Text = _textWelcome;
                    ShowCreateAccount = false;
                    ShowSignUp = true;
                    SignUpText = _signUpTextReadyNow;
                    ShowLogin = false;
                }
            }
        }

        #endregion
    }
}
