/*
 * Checks the contact-support flow end to end. Each test reaches the Contact page through the menu
 * and the Support page, fills the form by its field labels, taps Send, and then checks the tickets
 * and uploads that the server Store received and the dialogs the app showed. With debug info on,
 * the session log is uploaded and its token is attached to the ticket. When the log is missing, or
 * debug info is off, the ticket goes out without uploads. A logged-in user's name and email are
 * filled in from the account.
 */
using System;
using System.IO;
using System.Linq;
using CyleRia.ViewModels;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// Support / contact: Support page → Contact page → the support desk gets the logs and the
    /// ticket.
    /// </summary>
    public class SupportJobTests : AppTest
    {
        /// <summary>
        /// The first-start answer that takes the app to Home.
        /// </summary>
        private const string Experience = "I have a lot or some experience";

        private void StartAtHome()
        {
            StartApp();
            Sees(Experience);
            Tap(Experience);
            Shown<HomePageViewModel>();
        }

        private ContactPageViewModel OpenContactPage()
        {
            Host.OpenMenu();
            Settle();
            Tap("Support");
            Shown<SupportPageViewModel>();
            Tap("Contact Support");
            return Shown<ContactPageViewModel>();
        }

        private void TapSendAndSee(string alert)
        {
            // Clears the recorded dialogs so the wait only matches an alert raised by this tap,
            // because the same message is expected twice in a row below.
            Acr.UserDialogs.UserDialogs.ClearEntries();
            Tap("Send");
            Assert.True(Host.WaitUntil(() => Dialogs("alert").Contains(alert), Timeout), $"No \"{alert}\": {string.Join(" | ", Dialogs("alert"))}");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Contact_support_sends_the_ticket_with_the_logs_when_asked(bool includeDebugInfo)
        {
            StartAtHome();
            var contact = OpenContactPage();
            if (!includeDebugInfo)
            {
                // Debug info starts switched on, so it is toggled off only for the false case.
                Host.Toggle("Include debug info to help resolve your issue");
            }
            Type("Name (*)", "Anna Field");
            Type("Email (*)", "anna@example.com");
            Type("Subject (*)", "Playback");
            Type("Message (*)", "The video stops.");

            Tap("Send");

            Assert.True(Host.WaitUntil(() => Dialogs("toast").Contains("Message has sent, you will be contacted by email."), Timeout), Output.ToString());
            var ticket = Assert.Single(Store.Tickets);
            Assert.Equal(("Playback", "The video stops.", "Anna Field", "anna@example.com"),
                (ticket.subject, ticket.comment.body, ticket.requester.name, ticket.requester.email));
            if (includeDebugInfo)
            {
                // The session log must be uploaded with some content.
                Assert.Contains(Store.Uploads, u => u.FileName == "CurrentSessionLoger.log" && u.Bytes.Length > 0);
                // All uploads share a single token, and the ticket lists exactly that token.
                var token = Assert.Single(Store.Uploads.Select(u => u.Token).Distinct());
                Assert.Equal(new[] { token }, ticket.comment.uploads);
            }
            else
            {
                Assert.Empty(Store.Uploads);
                // Without debug info, the ticket carries no uploads list at all.
                Assert.Null(ticket.comment.uploads);
            }
            // Name and email stay for the next message; subject and message are cleared.
            Assert.Equal(("Anna Field", ""), Host.Invoke(() => (contact.ContactModel.Name, contact.ContactModel.Subject)));
            // A device has no user to fill in: the server's empty answer shows no alert.
            Assert.Empty(Dialogs("alert"));
        }

        [Fact]
        public void Contact_support_without_the_current_log_sends_the_ticket_and_shows_no_error()
        {
            StartAtHome();
            OpenContactPage();
            Type("Name (*)", "Anna Field");
            Type("Email (*)", "anna@example.com");
            Type("Subject (*)", "Playback");
            Type("Message (*)", "The video stops.");
            // The log folder of this test run (TestSetup); the other logs join the current one's upload.
            File.Delete(Path.Combine(Path.GetTempPath(), "cyleria-tests-" + Environment.ProcessId, "CurrentSessionLog.log"));

            // The current session log has just been deleted, so Send has no current log to upload.
            Tap("Send");

            Assert.True(Host.WaitUntil(() => Dialogs("toast").Contains("Message has sent, you will be contacted by email."), Timeout), Output.ToString());
            // The ticket is still sent, with no uploads attached.
            Assert.Null(Assert.Single(Store.Tickets).comment.uploads);
            Assert.Empty(Dialogs("alert"));
        }

        [Fact]
        public void A_logged_in_users_name_and_email_are_filled_in()
        {
            AddUser("anna1", "Secret12");
            lock (Store.Lock)
            {
                // Gives the account an email, which the form is expected to take as the
                // requester's email.
                Store.Data.Users.Last().Email = "anna1@example.com";
            }
            StartAtHome();
            Host.OpenMenu();
            Settle();
            Tap("Login or Create Account");
            Shown<LoginPageViewModel>();
            Type("User Name", "anna1");
            Type("Password", "Secret12");
            Tap("Login");
            Shown<AccountPageViewModel>();
            OpenContactPage();
            Type("Subject (*)", "Billing");
            Type("Message (*)", "A question.");

            Tap("Send");

            Assert.True(Host.WaitUntil(() => Store.Tickets.Count == 1, Timeout), Output.ToString());
            // The requester name comes from the account, not from the login name that was typed.
            Assert.Equal(("First Last", "anna1@example.com"), (Store.Tickets[0].requester.name, Store.Tickets[0].requester.email));
        }

        [Fact]
        public void Send_checks_the_fields_in_form_order_and_sends_nothing_until_all_are_valid()
        {
            StartAtHome();
            OpenContactPage();

            // Fields are checked in form order. A name of a single space fails like an empty one,
            // and an address with nothing after the @ is rejected.
            TapSendAndSee("Name must be at least 1 character");
            Type("Name (*)", " ");
            TapSendAndSee("Name must be at least 1 character");
            Type("Name (*)", "Anna");
            TapSendAndSee("Please enter valid email");
            Type("Email (*)", "anna@");
            TapSendAndSee("Please enter valid email");
            Type("Email (*)", "anna@example.com");
            TapSendAndSee("Please specify the subject");
            Type("Subject (*)", "Playback");
            TapSendAndSee("Please specify the issue or question");

            // No ticket or upload was sent while any field was invalid.
            Assert.Empty(Store.Tickets);
            Assert.Empty(Store.Uploads);
        }
    }
}
