/*
 * Drives the whole app through the AppTest host against the server-side Store to check how
 * connectivity changes, failing server calls and expiring tokens are handled. Each test starts a
 * fresh app and usually answers the experience question to reach the home page. It then flips the
 * simulated network or changes the server data under Store.Lock, and calls a manager directly
 * through Await. Results are checked against server sessions and records, the recorded alert
 * dialogs, and Settings values read on the main loop.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CyleRia.ApiServer;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Services;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.ViewModels;
using Prism.Ioc;
using Refit;
using Xamarin.Essentials;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// Connectivity and the server-call rules every job rests on: ApiService's offline, 401
    /// and retry paths, the access state kept offline, and DataManager's token refresh.
    /// </summary>
    public class ServiceRuleTests : AppTest
    {
        /// <summary>
        /// Exact text of the home page's offline banner. The first test expects it to appear when
        /// the network drops and to be gone from every visible text once the network returns.
        /// </summary>
        private const string OfflineNotice = "You don't have an Internet connection right now";

        /// <summary>
        /// A fresh device sees the experience question on first start, and answering it lands on
        /// the home page, so callers begin as a device the server has registered.
        /// </summary>
        private void StartAtHome()
        {
            StartApp();
            Sees("I have a lot or some experience");
            Tap("I have a lot or some experience");
            Shown<HomePageViewModel>();
        }

        /// <summary>
        /// The container lookup goes through Host.Invoke so it runs on the app's main loop, like
        /// every other access to app state in these tests.
        /// </summary>
        private T Resolve<T>() => Host.Invoke(() => Host.App.Container.Resolve<T>());

        /// <summary>
        /// Starts the app's call on the main loop and waits for its result, then for the alerts it posted.
        /// </summary>
        private T Await<T>(Func<Task<T>> call)
        {
            // Host.Invoke only starts the call and hands back its task. The test thread waits with
            // the shared Timeout, so a hung call fails the test with the app's output instead of
            // blocking forever.
            var task = Host.Invoke(call);
            Assert.True(task.Wait(Timeout), "The call did not finish:\n" + Output);
            // Without Settle, an alert shown just before the task completed might not be recorded
            // yet when the caller reads Dialogs.
            Settle();
            // Result cannot block here because Wait already returned true; a faulted call rethrows
            // its exception wrapped in an AggregateException.
            return task.Result;
        }

        /// <summary>
        /// The first class in the server's seed data, used by calls that only need a valid id.
        /// </summary>
        private int ClassId => Store.Data.Classes[0].ID;

        private Session[] Sessions()
        {
            // Sessions is copied under Store.Lock, so callers count or search a snapshot while the
            // server side may still be writing to it.
            lock (Store.Lock)
            {
                return Store.Sessions.Values.ToArray();
            }
        }

        private void LogInUser(bool stayLoggedIn)
        {
            // Logs in straight through DataManager rather than the login page, and checks only
            // that a non-empty token came back. Callers must add the user with AddUser first.
            var token = Await(() => Resolve<IDataManager>().Login(stayLoggedIn, "anna1", "Secret12"));
            Assert.False(string.IsNullOrEmpty(token));
        }

        // ---- connectivity ----

        [Fact]
        public void Offline_shows_the_red_notice_and_back_online_an_unknown_access_state_is_read_again()
        {
            StartAtHome();
            var home = Shown<HomePageViewModel>();
            // Unknown makes the app ask the server again once it is back online. The final wait
            // proves that re-read happened by seeing the registered-device trial state.
            Host.Invoke(() => Settings.AccessState = AccessStateEnum.Unknown);

            Host.Network(NetworkAccess.None);

            Sees(OfflineNotice);
            Assert.False(Host.Invoke(() => home.IsInternetConnectivity));

            Host.Network(NetworkAccess.Internet, ConnectionProfile.WiFi);

            // Both conditions are polled together, because the access state only leaves Unknown
            // after a server call made after reconnecting.
            Assert.True(Host.WaitUntil(() => home.IsInternetConnectivity && Settings.AccessState == AccessStateEnum.DeviceRegisteredTrial, Timeout), Output.ToString());
            Assert.DoesNotContain(Texts, t => t.Contains(OfflineNotice));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Resume_goes_home_only_when_the_trial_expired_meanwhile(bool expired)
        {
            StartAtHome();
            Host.OpenMenu();
            Settle();
            Tap("Support");
            Shown<SupportPageViewModel>();
            // Moving every device's registration ten days back makes the next check report the
            // trial as expired. The false case leaves the data untouched.
            if (expired)
            {
                lock (Store.Lock)
                {
                    Store.Data.Devices.ForEach(d => d.Registered = DateTime.UtcNow.AddDays(-10));
                }
            }

            // Sleep then Resume replays the app lifecycle. Resume should navigate home only when
            // the access state has changed to expired.
            Host.Sleep();
            Host.Resume();

            if (expired)
            {
                Shown<HomePageViewModel>();
                Assert.Equal(AccessStateEnum.DeviceRegisteredTrialExpired, Host.Invoke(() => Settings.AccessState));
            }
            else
            {
                // Settle lets any navigation started by the resume finish first, so staying on
                // Support is a real result and not a race.
                Settle();
                Assert.IsType<SupportPageViewModel>(Host.Invoke(() => Host.CurrentPage.BindingContext));
            }
        }

        // ---- ApiService ----

        [Fact]
        public void Offline_calls_alert_no_connection_and_return_nothing()
        {
            StartAtHome();
            var dataManager = Resolve<IDataManager>();
            // Dialogs recorded during start-up are cleared, so only the alerts from these two
            // calls are counted.
            Acr.UserDialogs.UserDialogs.ClearEntries();

            Host.Network(NetworkAccess.None);

            // Each offline call shows one alert and returns its type's default value: null for the
            // details and false for the media log.
            Assert.Null(Await(() => dataManager.GetClassDetails(ClassId)));
            Assert.False(Await(() => dataManager.LogMedia(ClassId, "Stream")));
            Assert.Equal(new[] { "No Internet connection", "No Internet connection" }, Dialogs("alert"));
            // No media log reached the server, so the offline path stops before any request is
            // sent.
            Assert.Empty(Store.MediaLogs);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_401_gets_one_forced_relogin_and_one_retry(bool deviceStillKnown)
        {
            StartAtHome();
            var dataManager = Resolve<IDataManager>();
            Acr.UserDialogs.UserDialogs.ClearEntries();
            lock (Store.Lock)
            {
                // The server forgot its tokens; the app's token still looks valid for a day.
                Store.Sessions.Clear();
                // Without its device record the server cannot log the app back in. The single
                // retry then also fails, and one Unauthorized alert is shown.
                if (!deviceStillKnown)
                {
                    Store.Data.Devices.Clear();
                }
            }

            var details = Await(() => dataManager.GetClassDetails(ClassId));

            // With the device still known, there is exactly one session: the one from the forced
            // relogin. The retry used it without showing an alert.
            if (deviceStillKnown)
            {
                Assert.Equal(ClassId, details.Id);
                Assert.Single(Sessions());
                Assert.Empty(Dialogs("alert"));
            }
            else
            {
                Assert.Null(details);
                Assert.Contains("Unauthorized", Assert.Single(Dialogs("alert")));
            }
        }

        /// <summary>
        /// A 500 that fails twice succeeds on the third call. A 502 that fails nine times stops
        /// after four calls, one try plus three retries, and returns null. A 404 is never retried.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.InternalServerError, 2, "ok", 3)]
        [InlineData(HttpStatusCode.BadGateway, 9, null, 4)]
        [InlineData(HttpStatusCode.NotFound, 1, null, 1)]
        public void Server_errors_are_retried_three_times_other_errors_not(HttpStatusCode status, int failures, string expected, int expectedCalls)
        {
            StartAtHome();
            var apiService = Resolve<IApiService>();
            Acr.UserDialogs.UserDialogs.ClearEntries();
            var calls = 0;

            // The lambda counts every attempt and throws a real Refit ApiException for the chosen
            // status until `failures` attempts have been made. The number of calls ApiService
            // makes can then be read straight from `calls`.
            var result = Await(() => apiService.Request(async () =>
            {
                if (++calls > failures)
                {
                    return "ok";
                }
                var request = new HttpRequestMessage(HttpMethod.Get, ApiUrl + "/api/Utility");
                throw await ApiException.Create(request, HttpMethod.Get, new HttpResponseMessage(status) { RequestMessage = request }, new RefitSettings());
            }));

            Assert.Equal(expected, result);
            Assert.Equal(expectedCalls, calls);
            // Only a call that finally fails shows an alert, and exactly one; a call that
            // eventually succeeds is silent.
            Assert.Equal(expected == null ? 1 : 0, Dialogs("alert").Count());
        }

        /// <summary>
        /// The first name is added before start, so registering it again returns false and shows
        /// the alert. A fresh name succeeds with no alert.
        /// </summary>
        [Theory]
        [InlineData("anna1", false, "This username is already used")]
        [InlineData("bob22", true, null)]
        public void Registering_a_taken_user_name_alerts_it_is_already_used(string username, bool registered, string alert)
        {
            AddUser("anna1", "Secret12");
            StartAtHome();
            var dataManager = Resolve<IDataManager>();
            Acr.UserDialogs.UserDialogs.ClearEntries();
            var user = new UserModel
            {
                Username = username, Password = "Secret12", Email = username + "@mail.example.com",
                DisplayName = username, FirstName = "First", LastName = "Last"
            };

            Assert.Equal(registered, Await(() => dataManager.Register(user)));

            Assert.Equal(alert == null ? new string[0] : new[] { alert }, Dialogs("alert"));
            // Counts both names together: 1 means only the pre-added user exists, and 2 means the
            // new registration was stored.
            Assert.Equal(registered ? 2 : 1, Store.Data.Users.Count(u => u.Username == "anna1" || u.Username == "bob22"));
        }

        [Fact]
        public void A_stay_logged_in_user_keeps_access_and_login_across_an_offline_restart()
        {
            AddUser("anna1", "Secret12");
            StartAtHome();
            LogInUser(true);
            // Updating the access state after login stores the user-trial state locally, which the
            // offline restart below must read back.
            Await(() => Resolve<IAccessManager>().UpdateAccessState());

            // Disposing the host and starting again with the network already off simulates a cold
            // start with no reachable server.
            Host.Dispose();
            Connectivity.SetState(NetworkAccess.None);
            StartApp();

            // An offline start with a stored user trial opens on Downloads. The user registered
            // today, so the full user-trial day count remains.
            Shown<DownloadsPageViewModel>();
            Assert.Equal(AccessStateEnum.UserRegisteredTrial, Resolve<IAccessManager>().AccessState);
            Assert.Equal(ApiStore.UserTrialDays, Resolve<IAccessManager>().DaysRemaining);

            // Back online with the stored token about to expire: renewed for the same user.
            Host.Network(NetworkAccess.Internet, ConnectionProfile.WiFi);
            Settle();
            // Thirty minutes left is inside the renewal window, so the next call renews the token
            // first, and the new session must still belong to the logged-in user.
            Host.Invoke(() => Settings.TokenExpirationDate = DateTime.UtcNow.AddMinutes(30));
            Acr.UserDialogs.UserDialogs.ClearEntries();
            var dataManager = Resolve<IDataManager>();

            Assert.NotNull(Await(() => dataManager.GetClassDetails(ClassId)));
            // The stored private token identifies which server session the app is now using.
            Assert.Equal("anna1", Sessions().Single(s => s.Token == Host.Invoke(() => Settings.PrivateAccessToken)).User?.Username);
            Assert.Empty(Dialogs("alert"));
        }

        // ---- DataManager.RefreshToken ----

        [Theory]
        [InlineData(null, 30, true)]
        [InlineData(null, 120, false)]
        [InlineData(true, 30, true)]
        [InlineData(false, 30, true)]
        public void A_token_expiring_within_an_hour_is_renewed_for_the_same_account(bool? stayLoggedIn, int minutesLeft, bool renewed)
        {
            // A null stayLoggedIn means nobody logs in, so the app uses a device token. 30 and 120
            // minutes sit on either side of the one-hour window, and both stay-logged-in choices
            // are renewed.
            AddUser("anna1", "Secret12");
            StartAtHome();
            if (stayLoggedIn != null)
            {
                LogInUser(stayLoggedIn.Value);
            }
            var dataManager = Resolve<IDataManager>();
            // Session count before the call. A renewal adds exactly one session on the server.
            var before = Sessions().Length;
            Host.Invoke(() => Settings.TokenExpirationDate = DateTime.UtcNow.AddMinutes(minutesLeft));

            Assert.NotNull(Await(() => dataManager.GetClassDetails(ClassId)));

            Assert.Equal(before + (renewed ? 1 : 0), Sessions().Length);
            var used = Sessions().Single(s => s.Token == Host.Invoke(() => Settings.PrivateAccessToken));
            // A device token carries no user, so the session in use has a null user when nobody
            // logged in.
            Assert.Equal(stayLoggedIn == null ? null : "anna1", used.User?.Username);
        }
    }
}
