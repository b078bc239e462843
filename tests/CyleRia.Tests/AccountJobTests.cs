/*
 * xUnit tests that run the whole app through the AppTest host, tapping and typing by visible text,
 * and check both what the screens show and what Store holds for users, devices and sessions. Most
 * tests begin with StartAsDevice, which reaches Home as a device trial. They then log in,
 * register, use the menu, change user or press back, and many call Restart to test what a later
 * start does. Store's data and sessions are read or changed only inside lock (Store.Lock), and app
 * state such as Settings, the main page and its elements only through Host.Invoke. Session counts
 * per user name, from SessionsOf, show whether a start or login really logged someone in.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using CyleRia.Helpers;
using CyleRia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// Start sequence after the first start, log in, register, the menu, change user and the
    /// Android back button.
    /// </summary>
    public class AccountJobTests : AppTest
    {
        /// <summary>
        /// The answer tapped on the first start; the first test uses its absence on a restart to
        /// tell a later start from a first one.
        /// </summary>
        private const string Experience = "I have a lot or some experience";

        /// <summary>
        /// First start: the experience question answered, Home as a device trial.
        /// </summary>
        private void StartAsDevice()
        {
            StartApp();
            Sees(Experience);
            Tap(Experience);
            // Waiting for Home here means every caller continues from a settled Home page with no
            // user logged in.
            Shown<HomePageViewModel>();
        }

        private void OpenMenuAndTap(string item)
        {
            Host.OpenMenu();
            // Settle sits between opening the menu and tapping, so the item is looked for only
            // after the opened menu has settled.
            Settle();
            Tap(item);
        }

        private void LogIn(string username, string password)
        {
            // The login page must be shown first, so that Type finds the fields by their labels.
            Shown<LoginPageViewModel>();
            Type("User Name", username);
            Type("Password", password);
            Tap("Login");
        }

        private void ExpireDevice()
        {
            lock (Store.Lock)
            {
                // Moving every device's registration ten days back is enough for the next start to
                // treat the device trial as expired, as
                // Device_whose_trial_expired_starts_on_the_login_page expects.
                Store.Data.Devices.ForEach(d => d.Registered = DateTime.UtcNow.AddDays(-10));
            }
        }

        private int SessionsOf(string username)
        {
            lock (Store.Lock)
            {
                // A device session has a null User, so the ?. keeps those sessions from throwing
                // and never counts them for a name.
                return Store.Sessions.Values.Count(s => s.User?.Username == username);
            }
        }

        // ---- start sequence ----

        [Fact]
        public void Later_start_logs_the_device_in_and_goes_home_without_the_question()
        {
            StartAsDevice();
            // Counts the sessions with no user, under the same lock as SessionsOf.
            int deviceSessions() { lock (Store.Lock) { return Store.Sessions.Values.Count(s => s.User == null); } }
            var before = deviceSessions();

            Restart();

            Shown<HomePageViewModel>();
            Assert.DoesNotContain(Texts, t => t.Contains(Experience));
            // A later start opens exactly one new device session: with 3 before the restart, 4 are
            // expected after it.
            Assert.Equal(before + 1, deviceSessions());
        }

        [Fact]
        public void Device_whose_trial_expired_starts_on_the_login_page()
        {
            StartAsDevice();
            ExpireDevice();

            Restart();

            Shown<LoginPageViewModel>();
            Sees("Your trial has expired.");
        }

        [Theory]
        [InlineData(true, "Account")]
        [InlineData(false, "Login or Create Account")]
        public void Stay_logged_in_decides_whether_the_next_start_logs_the_user_in(bool stay, string accountItem)
        {
            AddUser("anna1", "Secret12");
            StartAsDevice();
            OpenMenuAndTap("Login or Create Account");
            Shown<LoginPageViewModel>();
            if (!stay)
            {
                // Leaving the toggle alone keeps Stay logged in on, so a single toggle turns it
                // off.
                Host.Toggle("Stay logged in");
            }
            LogIn("anna1", "Secret12");
            Shown<AccountPageViewModel>();

            Restart();

            Shown<HomePageViewModel>();
            // With stay on, the restart logs anna1 in again: 1 session from the login plus 1 from
            // the start gives 2, and the menu shows Account. With it off, only the login's session
            // exists and the menu still offers Login or Create Account.
            Assert.Equal(stay ? 2 : 1, SessionsOf("anna1"));
            Host.OpenMenu();
            Sees(accountItem);
        }

        // ---- log in ----

        [Theory]
        [InlineData(0, null, "You have 15 days remaining on your trial.")]
        [InlineData(20, "Trial Expired", "Your trial has expired!!!")]
        public void Login_from_the_start_reaches_home_with_the_servers_access_mode(int registeredDaysAgo, string popup, string strip)
        {
            AddUser("anna1", "Secret12");
            lock (Store.Lock)
            {
                // AddUser appends, so Last() is anna1. 0 days ago gives the 15-day strip, while 20
                // days ago gives the expired popup and strip.
                Store.Data.Users.Last().Registered = DateTime.UtcNow.AddDays(-registeredDaysAgo);
            }
            StartAsDevice();
            // The device trial is expired before the restart, so the start lands on the login page
            // and the access mode then comes only from anna1's own registration date.
            ExpireDevice();
            Restart();

            LogIn("anna1", "Secret12");

            if (popup != null)
            {
                Sees(popup);
                // The expired-trial popup is dismissed before Home is checked.
                Tap("MAYBE LATER");
            }
            Shown<HomePageViewModel>();
            Sees(strip);
            Assert.Equal(1, SessionsOf("anna1"));
        }

        [Theory]
        [InlineData("", "", "Username and Password can not be empty")]
        [InlineData("anna1", "Wrong123", "Username or Password is incorrect")]
        public void Login_refuses_empty_or_wrong_credentials(string username, string password, string alert)
        {
            AddUser("anna1", "Secret12");
            StartAsDevice();
            OpenMenuAndTap("Login or Create Account");

            LogIn(username, password);

            // Polls until the alert appears instead of checking once; on failure it prints every
            // alert that did appear.
            Assert.True(Host.WaitUntil(() => Dialogs("alert").Contains(alert), Timeout), string.Join(" | ", Dialogs("alert")));
            Shown<LoginPageViewModel>();
            // No session for anna1 shows that the refused login never logged in.
            Assert.Equal(0, SessionsOf("anna1"));
        }

        // ---- register ----

        private void FillRegistration(string username, string displayName = "Anna", string email = "anna@mail.example.com",
            string firstName = "Anna", string lastName = "Lee", string password = "Secret12", string confirmation = "Secret12")
        {
            Shown<RegisterPageViewModel>();
            Type("User Name *", username);
            Type("Display Name *", displayName);
            Type("Email Address *", email);
            Type("First Name *", firstName);
            Type("Last Name *", lastName);
            Type("Password *", password);
            Type("Confirm password *", confirmation);
            Tap("Register");
        }

        [Fact]
        public void Register_from_the_access_popup_logs_in_and_welcomes_on_home()
        {
            StartAsDevice();
            OpenMenuAndTap("My Favorites");
            Sees("You can’t access this functionality without an account.");
            Tap("CREATE FREE ACCOUNT");
            // Queued before Register is tapped, so a confirm dialog shown after registration is
            // answered yes.
            UserDialogs.ConfirmAnswers.Enqueue(true);

            FillRegistration("newuser1");

            Sees("Welcome to our community");
            Assert.Contains(Store.Data.Users, u => u.Username == "newuser1" && u.Email == "anna@mail.example.com");
            Assert.Equal(1, SessionsOf("newuser1"));
            // Registration must leave automatic login switched on.
            Assert.True(Host.Invoke(() => Settings.LoginAutomatically));
            Tap("MAYBE LATER");
            Shown<HomePageViewModel>();
            Sees("You have 15 days remaining on your trial.");
        }

        [Theory]
        [InlineData("anna", "Anna", "anna@mail.example.com", "Anna", "Lee", "Secret12", "Username must contain at least 5 symbols")]
        [InlineData("anna1", " ", "bad", "Anna", "Lee", "Secret12", "DisplayName can not be empty")]
        [InlineData("anna1", "An<na", "bad", "Anna", "Lee", "Secret12", "DisplayName can not contain symbols '<' or '>'")]
        [InlineData("anna1", "Anna", "anna.mail.example", "", "Lee", "Secret12", "Email is invalid")]
        [InlineData("anna1", "Anna", "anna@mail.example.com", "", "Lee", "Secret12", "FirstName can not be empty")]
        [InlineData("anna1", "Anna", "anna@mail.example.com", "Anna", "Le>e", "Secret12", "LastName can not contain symbols '<' or '>'")]
        public void Register_shows_only_the_first_failing_rule(string username, string displayName, string email,
            string firstName, string lastName, string confirmation, string alert)
        {
            StartAsDevice();
            OpenMenuAndTap("Login or Create Account");
            Shown<LoginPageViewModel>();
            Tap("CREATE FREE ACCOUNT");

            FillRegistration(username, displayName, email, firstName, lastName, "Secret12", confirmation);

            Assert.True(Host.WaitUntil(() => Dialogs("alert").Any(), Timeout));
            // After the first alert appears, Settle gives any further alerts time to show, so the
            // comparison with one expected alert catches extras.
            Settle();
            Assert.Equal(new[] { alert }, Dialogs("alert"));
            Shown<RegisterPageViewModel>();
            Assert.DoesNotContain(Store.Data.Users, u => u.Username == username);
        }

        [Fact]
        public void Register_with_a_used_name_shows_the_servers_refusal()
        {
            AddUser("anna1", "Other123");
            StartAsDevice();
            OpenMenuAndTap("Login or Create Account");
            Shown<LoginPageViewModel>();
            Tap("CREATE FREE ACCOUNT");

            FillRegistration("anna1");

            Assert.True(Host.WaitUntil(() => Dialogs("alert").Contains("This username is already used"), Timeout), string.Join(" | ", Dialogs("alert")));
            Shown<RegisterPageViewModel>();
            // The refused registration must not add a second anna1.
            Assert.Single(Store.Data.Users, u => u.Username == "anna1");
            Assert.Equal(0, SessionsOf("anna1"));
        }

        // ---- menu navigation ----

        private string[] MenuTitles() => Host.Invoke(() => ((MenuPageViewModel)((MasterDetailPage)Host.App.MainPage).Master.BindingContext).MenuItems.Select(i => i.Title).ToArray());

        [Fact]
        public void Menu_items_follow_the_access_state()
        {
            AddUser("anna1", "Secret12");
            StartAsDevice();
            Assert.Equal(new[] { "Home", "All Classes", "All Programs", "My Favorites", "My Downloads", "Login or Create Account", "Join Now", "Support", "About" }, MenuTitles());

            OpenMenuAndTap("Login or Create Account");
            LogIn("anna1", "Secret12");
            Shown<AccountPageViewModel>();

            // Logging in changes only the sixth item, to Account; the order of the rest stays.
            Assert.Equal(new[] { "Home", "All Classes", "All Programs", "My Favorites", "My Downloads", "Account", "Join Now", "Support", "About" }, MenuTitles());
        }

        [Theory]
        [InlineData("My Favorites")]
        [InlineData("My Downloads")]
        public void Gated_menu_items_ask_a_device_trial_for_an_account(string item)
        {
            StartAsDevice();

            OpenMenuAndTap(item);

            Sees("You can’t access this functionality without an account.");
            Tap("LOGIN");
            Shown<LoginPageViewModel>();
        }

        [Theory]
        [InlineData("My Favorites", typeof(FavoritesPageViewModel))]
        [InlineData("My Downloads", typeof(DownloadsPageViewModel))]
        public void Gated_menu_items_open_for_a_user(string item, Type page)
        {
            AddUser("anna1", "Secret12");
            StartAsDevice();
            OpenMenuAndTap("Login or Create Account");
            LogIn("anna1", "Secret12");
            Shown<AccountPageViewModel>();

            OpenMenuAndTap(item);

            // The page type arrives as a Type argument, so the BindingContext is tested with
            // IsInstanceOfType rather than Shown<T>.
            Assert.True(Host.WaitUntil(() => page.IsInstanceOfType(Host.CurrentPage?.BindingContext), Timeout), Host.CurrentPage?.GetType().Name);
        }

        [Fact]
        public void Offline_only_the_offline_menu_items_stay_enabled()
        {
            StartAsDevice();

            Host.Network(NetworkAccess.None);
            Settle();
            Host.OpenMenu();
            Settle();

            // The grey comes from the app's resources, and labels with that TextColor count as the
            // disabled items.
            var grey = (Color)Host.Invoke(() => Application.Current.Resources["GreyColor"]);
            var greyed = Host.Invoke(() => Host.Elements().OfType<Label>().Where(l => l.TextColor == grey).Select(l => l.Text).ToArray());
            // Offline, only Home, My Downloads and About keep their normal colour.
            Assert.Equal(new[] { "All Classes", "All Programs", "My Favorites", "Login or Create Account", "Join Now", "Support" }, greyed);
        }

        // ---- change user ----

        [Fact]
        public void Change_user_logs_in_another_user_and_drops_the_previous_subscription()
        {
            AddUser("anna1", "Secret12");
            AddUser("berta1", "Secret34");
            StartAsDevice();
            OpenMenuAndTap("Login or Create Account");
            LogIn("anna1", "Secret12");
            Shown<AccountPageViewModel>();
            // Gives anna1 a subscription token, so the end of the test can see that changing user
            // clears it.
            Host.Invoke(() => Settings.SubscriptionToken = "anna-subscription");

            Tap("Change User");
            var login = Shown<LoginPageViewModel>();
            // The login page opened by Change User must start with an empty user name.
            Assert.True(string.IsNullOrEmpty(login.Username));
            LogIn("berta1", "Secret34");

            Shown<HomePageViewModel>();
            Assert.Equal(1, SessionsOf("berta1"));
            Assert.True(string.IsNullOrEmpty(Host.Invoke(() => Settings.SubscriptionToken)));
            Assert.Equal("berta1", Host.Invoke(() => Settings.Username));
        }

        // ---- Android back ----

        [Fact]
        public void Back_on_home_asks_first_then_quits_on_a_second_press()
        {
            StartAsDevice();

            Host.Back();
            Assert.True(Host.WaitUntil(() => Dialogs("toast").Contains("Click again if you want to quit application"), Timeout));
            // The first press only shows the toast; nothing about closing is written to Output
            // yet.
            Assert.DoesNotContain("the activity closes", Output.ToString());

            Host.Back();
            // The second press is what writes that the activity closes.
            Assert.Contains("the activity closes", Output.ToString());
        }
    }
}
