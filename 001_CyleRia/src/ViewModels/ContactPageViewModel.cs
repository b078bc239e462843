/*
 * Collects and sends a support message from a name, email, subject, message and a debug-info flag.
 * Initialize creates the message model with debug info on and fills name and email from the stored
 * user info when it exists. SendCommand checks name, email, subject and message in that order,
 * shows a loading indicator while the data manager sends, and on success clears only subject and
 * message so name and email stay filled for the next message.
 */
using System.Windows.Input;
using Prism.Navigation;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Views;
using Acr.UserDialogs;

namespace CyleRia.ViewModels
{
    public class ContactPageViewModel: ViewModelBase
    {
        private readonly IDataManager _dataManager;

        private ContactMessageModel _contactModel;

        public ContactMessageModel ContactModel
        {
            get => _contactModel;
            set => SetProperty(ref _contactModel, value);
        }


        /// <summary>
        /// Flips the flag on the current model; because Initialize starts it at true, the first tap
        /// turns debug info off.
        /// </summary>
        public ICommand IncludeDebugInfoTappedCommand => new SingleExecutionCommand(() => 
        {
            ContactModel.IsIncludeDebugInfo = !ContactModel.IsIncludeDebugInfo;
        });

        /// <summary>
        /// Each failed check shows one alert and returns, so at most one problem is reported per
        /// tap and nothing is sent until all four pass.
        /// </summary>
        public ICommand SendCommand => new SingleExecutionCommand(async () =>
        {
            if (!ContactModel.Name.IsValidName())
            {
                await UserDialogs.Instance.AlertAsync("Name must be at least 1 character");
                return;
            }

            if (!ContactModel.Email.IsValidEmail())
            {
                await UserDialogs.Instance.AlertAsync("Please enter valid email");
                return;
            }

            if (string.IsNullOrEmpty(ContactModel.Subject))
            {
                await UserDialogs.Instance.AlertAsync("Please specify the subject");
                return;
            }

            if (string.IsNullOrEmpty(ContactModel.Message))
            {
                await UserDialogs.Instance.AlertAsync("Please specify the issue or question");
                return;
            }

            // The indicator covers only the send call; the send result decides whether anything
            // more is shown.
            UserDialogs.Instance.ShowLoading(null);
            var messageSent = await _dataManager.SendSupportMessage(ContactModel);
            UserDialogs.Instance.HideLoading();
            // When the send reports false nothing is shown and every field keeps its text.
            if (messageSent)
            {
                UserDialogs.Instance.Toast("Message has sent, you will be contacted by email.");
                ContactModel.Subject = string.Empty;
                ContactModel.Message = string.Empty;
            }
        });

        public ContactPageViewModel(INavigationService navigationService, IDataManager dataManager): base(navigationService)
        {
            _dataManager = dataManager;
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // The model is assigned before the await, so bound fields and commands have a non-null
            // model while user info is still loading.
            ContactModel = new ContactMessageModel();
            ContactModel.IsIncludeDebugInfo = true;
            var userInfo = await _dataManager.GetUserInfo();
            if (userInfo != null)
            {
                ContactModel.Email = userInfo.Email;
                // For first name "Ann" and last name "Lee" this gives "Ann Lee".
                ContactModel.Name = userInfo.FirstName + " " + userInfo.LastName;
            }
        }
    }
}
