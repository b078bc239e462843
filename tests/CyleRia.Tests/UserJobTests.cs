/*
 * Drives user-facing jobs through the UI, then reads the server store to confirm each change
 * landed: reviews, replies and class notes, profile and password edits, subscription details and
 * purchases. Most tests start with StartAsUser, which adds a user, registers a fresh device and
 * logs in from the menu. StartAsDevice stops at the home page with only a device trial, which the
 * access-popup tests rely on. Store reads go through Store.Lock. The billing plugin's queued
 * purchase is reset after the purchase test so it cannot leak into later tests.
 */
using System;
using System.Linq;
using CyleRia.ApiServer;
using CyleRia.Controls;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.ViewModels;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// Reviews, replies and notes on a class; the account page, profile and password; the
    /// subscription details and the join page.
    /// </summary>
    public class UserJobTests : AppTest
    {
        private const string Experience = "I have a lot or some experience";
        /// <summary>
        /// The apostrophe here is typographic, so the text must match the popup exactly.
        /// </summary>
        private const string NoAccount = "You can’t access this functionality without an account.";

        private void StartAsDevice()
        {
            StartApp();
            Sees(Experience);
            Tap(Experience);
            Shown<HomePageViewModel>();
        }

        private void Menu(string item)
        {
            Host.OpenMenu();
            Settle();
            Tap(item);
        }

        /// <summary>
        /// A new device, then the user logs in from the menu and lands on the account page.
        /// </summary>
        private void StartAsUser(int registeredDaysAgo = 0)
        {
            // registeredDaysAgo moves the user's registration back so a test can end the user
            // trial. With the default 0, the user registered just now and is inside the trial.
            AddUser("anna1", "Secret12");
            lock (Store.Lock)
            {
                Store.Data.Users.Single(u => u.Username == "anna1").Registered = DateTime.UtcNow.AddDays(-registeredDaysAgo);
            }

            StartAsDevice();
            Menu("Login or Create Account");
            Shown<LoginPageViewModel>();
            Type("User Name", "anna1");
            Type("Password", "Secret12");
            // Ends right after tapping Login; callers assert the page they expect next, usually
            // the account page.
            Tap("Login");
        }

        /// <summary>
        /// All Classes, then the row of the class.
        /// </summary>
        private void OpenClass(string name)
        {
            Menu("All Classes");
            Shown<AllClassesPageViewModel>();
            Sees(name);
            Tap(name);
            Shown<ClassDetailsPageViewModel>();
            // WRITE A REVIEW shows that the details have finished loading, so callers can tap the
            // page's buttons straight away.
            Sees("WRITE A REVIEW");
        }

        private UserRecord Anna()
        {
            lock (Store.Lock)
            {
                return Store.Data.Users.Single(u => u.Username == "anna1");
            }
        }

        private Review[] ReviewsOf(int parentId)
        {
            lock (Store.Lock)
            {
                return Store.Data.Reviews.Where(r => r.ParentID == parentId).ToArray();
            }
        }

        /// <summary>
        /// Takes the first RoundButton on the current screen with exactly this text, and throws if
        /// none is shown.
        /// </summary>
        private bool Enabled(string text) => Host.Invoke(() => Host.Elements().OfType<RoundButton>().First(b => b.Text == text).IsEnabled);

        // ---- write review, reply, notes ----

        [Fact]
        public void Written_review_reaches_the_server_shows_in_the_details_and_takes_a_reply()
        {
            StartAsUser();
            Shown<AccountPageViewModel>();
            OpenClass("First Steps on the Mat");

            Tap("WRITE A REVIEW");
            Shown<WriteReviewPageViewModel>();
            Tap("POST REVIEW");
            // Posting without a star rating shows an alert and writes nothing to the server.
            Assert.True(Host.WaitUntil(() => Host.Alerts.Contains("You need to rate the class to save the review!"), Timeout));
            Assert.Empty(ReviewsOf(1102));

            // The stars have no text to tap, so the page's star command is run directly with a
            // rating of 4.
            Run(vm => ((WriteReviewPageViewModel)vm).StarTappedCommand, 4);
            Type("Type your review...", "Lovely calm class");
            Tap("POST REVIEW");

            Shown<ClassDetailsPageViewModel>();
            Sees("Lovely calm class");
            var review = Assert.Single(ReviewsOf(1102));
            Assert.Equal((4, "Lovely calm class", "anna1"), (review.Rating, review.ReviewText, review.DisplayName));

            // The page reloads the class, so the new review carries its server id.
            Tap("REPLY");
            Type("Type your comment...", "Thanks all");
            Tap("Post comment");
            Sees("Thanks all");
            // The reply lands under the only review of the class, the one just written.
            Assert.Equal("Thanks all", Assert.Single(ReviewsOf(1102)[0].ReviewComments).CommentText);
            Assert.Empty(Dialogs("alert"));
        }

        [Fact]
        public void Reply_needs_five_characters_then_posts_the_comment_under_the_review()
        {
            StartAsUser();
            Shown<AccountPageViewModel>();
            OpenClass("Morning Sun Flow");
            Sees("A bit fast for me.");

            Tap("REPLY");
            // The hint shows before typing. "Yes!" has four characters and keeps Post comment
            // disabled; "Me too, daily" has thirteen and enables it.
            Sees("Must have at least five characters");
            Type("Type your comment...", "Yes!");
            Assert.False(Enabled("Post comment"));
            Type("Type your comment...", "Me too, daily");
            Assert.True(Enabled("Post comment"));
            Tap("Post comment");

            Shown<ClassDetailsPageViewModel>();
            Sees("Me too, daily");
            // The newest review (Chris P's, without replies) is listed first.
            var comment = Assert.Single(ReviewsOf(1101).Single(r => r.ReviewID == 2).ReviewComments);
            // The comment is stored with the logged-in user's display name.
            Assert.Equal(("Me too, daily", "anna1"), (comment.CommentText, comment.DisplayName));
        }

        [Fact]
        public void Class_notes_are_saved_to_the_server_and_shown_in_the_details()
        {
            StartAsUser();
            Shown<AccountPageViewModel>();
            OpenClass("First Steps on the Mat");

            Tap("ADD NOTES");
            Type("editor", "Keep the knees soft");
            Tap("Save my note");

            Shown<ClassDetailsPageViewModel>();
            Sees("Keep the knees soft");
            Sees("EDIT NOTES");
            lock (Store.Lock)
            {
                // The server keys notes by username, then by class id.
                Assert.Equal("Keep the knees soft", Store.Notes["anna1"][1102]);
            }

            // Leaving the page and opening the class again must still show the saved note.
            Host.Back();
            OpenClass("First Steps on the Mat");
            Sees("Keep the knees soft");
        }

        [Theory]
        [InlineData("WRITE A REVIEW")]
        [InlineData("REPLY")]
        [InlineData("ADD NOTES")]
        public void Device_trial_gets_the_account_popup_instead_of_writing(string button)
        {
            StartAsDevice();
            OpenClass("Morning Sun Flow");

            Tap(button);

            Shown<AccessPopupPageViewModel>();
            Sees(NoAccount);
            // The first review keeps its single reply and the class keeps its two reviews, so the
            // popup stopped every write.
            Assert.Single(ReviewsOf(1101)[0].ReviewComments);
            Assert.Equal(2, ReviewsOf(1101).Length);
        }

        [Theory]
        [InlineData("Core Fire", false)]
        [InlineData("Morning Sun Flow", true)]
        public void Expired_user_trial_reviews_only_classes_still_enabled(string name, bool allowed)
        {
            // Twenty days back puts the user trial past its end. Settle lets the access state
            // update before the class is opened.
            StartAsUser(registeredDaysAgo: 20);
            Settle();
            OpenClass(name);

            Tap("WRITE A REVIEW");

            // With the trial expired, one class still allows writing a review while the other
            // shows the sign-up popup.
            if (allowed)
            {
                Shown<WriteReviewPageViewModel>();
            }
            else
            {
                Shown<AccessPopupPageViewModel>();
                Sees("It’s now time to sign up for full access!");
            }
        }

        // ---- account and profile ----

        [Fact]
        public void Edited_profile_reaches_the_server_and_shows_on_the_account_page()
        {
            StartAsUser();
            Shown<AccountPageViewModel>();
            Sees("Hello, anna1!");

            Tap("EDIT PROFILE");
            Shown<ProfilePageViewModel>();
            Type("Display Name *", "Anna Lee");
            Type("Email Address *", "anna.lee@mail.org");
            Tap("Accept");

            Shown<AccountPageViewModel>();
            Sees("Hello, Anna Lee!");
            Sees("anna.lee@mail.org");
            Assert.Equal(("Anna Lee", "anna.lee@mail.org"), (Anna().DisplayName, Anna().Email));
        }

        [Theory]
        [InlineData("Display Name *", " ", "All fields must be filled")]
        [InlineData("Email Address *", "anna@mail", "Email is invalid")]
        public void Profile_with_a_wrong_field_is_not_saved(string field, string value, string message)
        {
            StartAsUser();
            Shown<AccountPageViewModel>();
            Tap("EDIT PROFILE");
            Shown<ProfilePageViewModel>();

            Type(field, value);
            Tap("Accept");

            Assert.Contains(message, Dialogs("alert"));
            Shown<ProfilePageViewModel>();
            // All three server fields keep their original values, so a failed check saved nothing.
            Assert.Equal(("anna1", "anna1@mail.example", "Last"), (Anna().DisplayName, Anna().Email, Anna().LastName));
        }

        // ---- change password ----

        private void ChangePassword(string current, string next, string confirmation)
        {
            Tap("CHANGE PASSWORD");
            Shown<ChangePasswordPopupPageViewModel>();
            Type("Current Password", current);
            Type("New Password", next);
            Type("Confirm New Password", confirmation);
            Tap("Apply");
        }

        [Fact]
        public void Changed_password_reaches_the_server_and_the_new_one_logs_in()
        {
            StartAsUser();
            Shown<AccountPageViewModel>();

            ChangePassword("Secret12", "Newpass34", "Newpass34");

            Shown<AccountPageViewModel>();
            // The server record holds the new password.
            Assert.Equal("Newpass34", Anna().Password);

            Tap("CHANGE USER");
            Shown<LoginPageViewModel>();
            Type("User Name", "anna1");
            Type("Password", "Newpass34");
            Tap("Login");
            // After a fresh login the app lands on Home, not on the account page.
            Shown<HomePageViewModel>();
            Menu("Account");
            Shown<AccountPageViewModel>();
            Sees("Hello, anna1!");
        }

        [Fact]
        public void Password_change_with_a_wrong_current_password_is_refused_with_a_message()
        {
            StartAsUser();
            Shown<AccountPageViewModel>();

            ChangePassword("Wrong123", "Newpass34", "Newpass34");

            Assert.Contains("Current Password is incorrect", Dialogs("alert"));
            Shown<ChangePasswordPopupPageViewModel>();
            // The refusal keeps the popup open and leaves the server password unchanged.
            Assert.Equal("Secret12", Anna().Password);
        }

        // ---- subscription details ----

        [Theory]
        [InlineData("Google", true, "")]
        [InlineData("Apple", false, "purchased through the Apple App Store")]
        [InlineData("Web", false, "website")]
        public void Subscription_details_show_the_servers_subscription_and_where_to_manage_it(string payType, bool manage, string message)
        {
            // Only the first pay type is managed inside the app; the other two show a message
            // naming where to manage the subscription. The record is added before login, started a
            // day ago and due in eleven months, so the details page shows it as active.
            lock (Store.Lock)
            {
                Store.Subscriptions["anna1"] = new SubscriptionRecord
                {
                    Info = new CyleRia.ApiServer.SubscriptionInfoApiModel { StoreSubscriptionPayType = payType, StoreSubscriptionId = "YOUR_YEARLY_SUBSCRIPTION_ID", SubscriptionName = "Yearly" },
                    Started = DateTime.UtcNow.AddDays(-1),
                    NextDue = DateTime.UtcNow.AddMonths(11)
                };
            }

            StartAsUser();
            Shown<AccountPageViewModel>();
            Tap("SUBSCRIPTION DETAILS");

            Shown<SubscriptionDetailsPageViewModel>();
            Sees("Yearly");
            Sees("Active");
            Assert.Equal(manage, Texts.Contains("MANAGE"));
            // The MANAGE button and the where-to-manage text are mutually exclusive.
            Assert.Equal(manage, !Texts.Any(t => t.Contains("use the") || t.Contains("log in to the website")));
            if (!manage)
            {
                Sees(message);
            }
        }

        // ---- join ----

        private void OpenJoin()
        {
            Menu("Join Now");
            Shown<JoinPageViewModel>();
            Sees("Save 25%");
        }

        [Fact]
        public void Join_page_shows_the_two_offers_and_a_device_trial_needs_an_account()
        {
            StartAsDevice();
            // OpenJoin waits for the yearly offer's saving label, so both offers are on screen
            // before the texts are joined with single spaces for the price check.
            OpenJoin();
            // Monthly $9.99; yearly $89.99 struck through, introductory $59.99.
            Assert.Contains("$ 9 99 JOIN NOW Save 25% $89 .99 $ 59 99 JOIN NOW", string.Join(" ", Texts));

            Tap("JOIN NOW");

            Shown<AccessPopupPageViewModel>();
            Sees("account to proceed.");
        }

        [Fact]
        public void Unpaid_purchase_is_cancelled_and_nothing_changes()
        {
            StartAsUser();
            Shown<AccountPageViewModel>();
            OpenJoin();

            // No purchase is queued on the billing plugin. The result is a silent cancel: no
            // alert, no server subscription, and the user trial stays in place.
            Tap("JOIN NOW");

            Shown<JoinPageViewModel>();
            Assert.Empty(Dialogs("alert"));
            lock (Store.Lock)
            {
                Assert.Empty(Store.Subscriptions);
            }
            Assert.Equal(AccessStateEnum.UserRegisteredTrial, Host.Invoke(() => Settings.AccessState));
        }

        [Fact]
        public void Paid_purchase_is_posted_and_the_subscription_details_show()
        {
            StartAsUser();
            Shown<AccountPageViewModel>();
            OpenJoin();
            try
            {
                // Queues the purchase that the next store request returns, so tapping JOIN NOW
                // completes as paid.
                CrossInAppBilling.Current.SetNextPurchase(new InAppBillingPurchase
                {
                    Id = "order-1", ProductId = "YOUR_MONTHLY_SUBSCRIPTION_ID", PurchaseToken = "token-1",
                    State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow
                });

                Tap("JOIN NOW");

                Shown<SubscriptionDetailsPageViewModel>();
                Sees("Monthly");
                lock (Store.Lock)
                {
                    var info = Store.Subscriptions["anna1"].Info;
                    // The server record holds the purchased product id and its purchase token,
                    // with the expected pay type.
                    Assert.Equal(("Google", "YOUR_MONTHLY_SUBSCRIPTION_ID", "token-1"), (info.StoreSubscriptionPayType, info.StoreSubscriptionId, info.StoreSubscriptionToken));
                }
                Assert.Equal(AccessStateEnum.Subscription, Host.Invoke(() => Settings.AccessState));

                Host.Back();
                Shown<AccountPageViewModel>();
                Sees("SUBSCRIPTION DETAILS");
            }
            finally
            {
                // Runs in finally so later tests start with no queued purchase and an empty
                // purchase list.
                CrossInAppBilling.Current.SetNextPurchase(null);
                CrossInAppBilling.Current.SetPurchases();
            }
        }
    }
}
