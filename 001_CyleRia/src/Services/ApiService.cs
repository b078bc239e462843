/*
 * Wraps remote calls so that failures become user alerts instead of exceptions. Each request
 * checks connectivity, optionally runs a token-refresh callback, then runs the call through a
 * Polly retry policy. Errors are logged, shown in an alert on the main thread, and turned into a
 * default result. The generic overload returns the call's value, and the other reports success as
 * a bool. Both retry once with a forced token refresh when the server answers 401 and a refresh
 * callback was supplied.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Polly;
using Polly.Retry;
using Refit;
using CyleRia.Contracts.Services;
using CyleRia.Helpers;
using Xamarin.Forms;

namespace CyleRia.Services
{
    public class ApiService : IApiService
    {
        private readonly IConnectivityService _connectivityService;

        public ApiService(
             IConnectivityService connectivityService)
        {
            _connectivityService = connectivityService;
        }

        /// <summary>
        /// Every failure path alerts the user and returns default(T), which is null for reference
        /// types; attempt counts Unauthorized retries and is normally left at 0.
        /// </summary>
        public async Task<T> Request<T>(Func<Task<T>> call, Func<bool, Task> refreshToken = null, bool notLog = false, int attempt = 0, bool forceTokenUpdate = false)
        {
            try
            {
                if (!_connectivityService.IsConnected)
                {
                    ShowUserDialog("No Internet connection");
                    return default;
                }
                // forceTokenUpdate is false on a first call and true on the single 401 retry
                // below.
                if(refreshToken != null)
                {
                    await refreshToken(forceTokenUpdate);
                }
                // Transient failures are retried inside the policy before they reach the catch
                // blocks below.
                var validApiResponse =  await RetryPolicy.ExecuteAsync(call);
                if (notLog is false)
                {
                    LogHelper.Debug($"{typeof(T)} {validApiResponse}");
                }
                return validApiResponse;
            }
            catch (TaskCanceledException canceEx)
            {
                //Timeout
                LogHelper.Error(canceEx);
                ShowUserDialog("Server is temporarily not available. Please try later.");
                return default;
            }
            catch (ApiException ex)
            {
                LogHelper.Error(ex, ex.ReasonPhrase + ": " + ex.Content + ", deviceid=" + DeviceInfoHelper.DeviceId);
                // attempt < 1 limits this to one retry: the recursive call passes attempt 1, so a
                // second 401 falls through to the alert.
                if(refreshToken != null && ex.StatusCode == HttpStatusCode.Unauthorized && attempt < 1)
                {
                    attempt++;
                    return await Request(call, refreshToken, notLog, attempt, true);
                }
                ShowUserDialog(ex.ReasonPhrase + ": " + ex.Content);
                return default;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                ShowUserDialog(ex.Message);
                return default;
            }

        }
        public async Task<bool> Request(Func<Task> call, Func<bool, Task> refreshToken = null, bool notLog = false, int attempt = 0, bool forceTokenUpdate = false)
        {
            try
            {
                if (!_connectivityService.IsConnected)
                {
                    ShowUserDialog("No Internet connection");
                    return false;
                }
                if (refreshToken != null)
                {
                    await refreshToken(forceTokenUpdate);
                }
                await RetryPolicy.ExecuteAsync(call);
                
                return true;
            }
            catch (TaskCanceledException canceEx)
            {
                //Timeout
                LogHelper.Error(canceEx);
                ShowUserDialog("Server is temporarily not responding.");
                return false;
            }
            catch (ApiException ex)
            {
                LogHelper.Error(ex, ex.ReasonPhrase + ": " + ex.Content);
                // Checked before the 401 branch, so a duplicate-name rejection gets its own
                // message and never triggers a retry.
                if(ex.StatusCode == HttpStatusCode.BadRequest && ex.Content == "DuplicateUserName")
                {
                    ShowUserDialog("This username is already used");
                    return false;
                }
                if (refreshToken != null && ex.StatusCode  == HttpStatusCode.Unauthorized  && attempt < 1)
                {
                    attempt++;
                    return await Request(call, refreshToken, notLog, attempt, true);
                }
                ShowUserDialog(ex.ReasonPhrase + ": " + ex.Content);
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                ShowUserDialog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Built anew on each access. It retries network-level failures and 5xx responses three
        /// times, after waits of 0, 0.5 and 1 second, so a call runs at most four times. 4xx
        /// responses go straight to the caller's catch blocks. Each retry is logged with its wait.
        /// </summary>
        private AsyncRetryPolicy RetryPolicy =>
            Polly.Policy.Handle<HttpRequestException>()
                        .Or<ApiException>(ex => (int)ex.StatusCode >= 500)
                        .WaitAndRetryAsync(new[] {
                        TimeSpan.FromSeconds(0),
                        TimeSpan.FromSeconds(.5),
                        TimeSpan.FromSeconds(1)
            }, (ex, span) => LogHelper.Error(ex, "span time: "+ span.ToString()));

        private void ShowUserDialog(string message)
        {
            // Requests may complete on a background thread, and Xamarin.Forms UI such as this
            // alert must be shown on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Alert(message);
            });

        }
    }
}
