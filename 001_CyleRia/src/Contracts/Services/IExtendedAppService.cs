/*
 * Contract for opening a link given both an app URL and a web URL.
 */
namespace CyleRia.Contracts.Services
{
    public interface IExtendedAppService
    {
        void OpenUrl(string appUrl, string webUrl);
    }
}
