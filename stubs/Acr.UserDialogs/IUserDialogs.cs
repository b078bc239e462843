// Stand-in for Acr.UserDialogs (not served here): only the members CyleRia calls.
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(string message);

        Task AlertAsync(string message);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        void Toast(string message);

        void ShowLoading(string title = null);

        void HideLoading();
    }
}
