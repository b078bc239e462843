using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyleRia.ApiServer;
using CyleRia.Helpers;
using CyleRia.Models.Views;
using CyleRia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// Home sections and length filters, the goal page, yoga for beginners, programs by category,
    /// program details and the challenge signup, About and the rating request.
    /// </summary>
    public class HomeJobTests : AppTest, IDisposable
    {
        private const string Experience = "I have a lot or some experience";
        private const string SignupField = "Sign up to receive an email each day for this challenge";
        /// <summary>
        /// Kept so the interface Dispose below can restore the console the test runner had.
        /// </summary>
        private readonly TextWriter _previousConsole = Console.Out;
        private readonly StringWriter _console = new StringWriter();

        public HomeJobTests()
        {
            // The share sheet, the store and the clipboard stand-ins print to the console.
            Console.SetOut(TextWriter.Synchronized(_console));
        }

        /// <summary>
        /// Re-implementing IDisposable routes the runner's Dispose here; the console is restored
        /// first because the base Dispose checks for app errors and can throw.
        /// </summary>
        void IDisposable.Dispose()
        {
            Console.SetOut(_previousConsole);
            Dispose();
        }

        private void StartAtHome(bool tablet = false)
        {
            StartApp(tablet);
            Sees(Experience);
            Tap(Experience);
            Shown<HomePageViewModel>();
        }

        private void OpenMenuAndTap(string item)
        {
            Host.OpenMenu();
            Settle();
            Tap(item);
        }

        private void LogInAsNewUser()
        {
            // maya1 is registered today, so login lands on the account page, and the menu then
            // takes the test back Home.
            AddUser("maya1", "Secret12");
            OpenMenuAndTap("Login or Create Account");
            Shown<LoginPageViewModel>();
            Type("User Name", "maya1");
            Type("Password", "Secret12");
            Tap("Login");
            Shown<AccountPageViewModel>();
            OpenMenuAndTap("Home");
            Shown<HomePageViewModel>();
        }

        /// <summary>
        /// Taps a picture (or what holds it) as a finger would: the first shown image with a tap
        /// whose item (the tap's parameter, else the picture's binding context) or file matches.
        /// </summary>
        private void TapPicture(Func<Image, object, bool> matches)
        {
            // Retried until a match appears, since pictures and their taps can arrive after the
            // page is shown.
            Assert.True(Host.WaitUntil(() =>
            {
                foreach (var image in Host.Elements().OfType<Image>())
                {
                    // Climbs from the picture through its parent views, passing over views that
                    // carry no tap.
                    for (Element e = image; e is View view; e = e.Parent)
                    {
                        var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                        if (tap == null)
                        {
                            continue;
                        }

                        // The nearest tap decides: if its item does not match, the climb stops, so
                        // an outer container's tap is never used for this picture.
                        if (!matches(image, tap.CommandParameter ?? image.BindingContext))
                        {
                            break;
                        }

                        tap.SendTapped(view);
                        return true;
                    }
                }

                return false;
            }, Timeout), "No such picture on " + Host.CurrentPage?.GetType().Name);
            Settle();
        }

        /// <summary>
        /// The "Navigated to" page views tracked for the page.
        /// </summary>
        private int PageViews(string viewModel) => _console.ToString().Split('\n').Count(l => l.StartsWith("[analytics] Navigated to: " + viewModel + " "));

        private int ClassesWhere(Func<ClassRecord, bool> predicate)
        {
            // Counted under the lock, so the expected Classes (n) number comes from the data the
            // server serves.
            lock (Store.Lock)
            {
                return Store.Data.Classes.Count(predicate);
            }
        }

        private string[] ProgramTitles(int categoryId)
        {
            lock (Store.Lock)
            {
                return Store.Data.Programs.Where(p => p.CategoryID == categoryId).Select(p => p.Title).ToArray();
            }
        }

        // ---- Home ----

        [Fact]
        public void Home_shows_the_servers_sections_and_view_all_opens_that_sections_media()
        {
            StartAtHome();
            // Every class section title of the first served page must show.
            foreach (var section in Store.Data.Pages[0].ClassSections)
            {
                Sees(section.CategoryTitle);
            }

            // The Audio Classes section leaves video out.
            TapPicture((image, item) => item is ClassModel c && c.Id == -1 && !c.MediaFilterCategory.FilterIncludeVideo);

            Shown<AllClassesPageViewModel>();
            // The count is taken over classes whose media type is not VIDEO, matching that
            // section's filter.
            Sees($"Classes ({ClassesWhere(c => c.MediaType != "VIDEO")})");
        }

        /// <summary>
        /// Bounds are inclusive, and int.MaxValue leaves the longest button without an upper limit;
        /// for example 30-45 mins counts classes from 30 up to and including 45 minutes.
        /// </summary>
        [Theory]
        [InlineData("< 20 mins", 0, 20)]
        [InlineData("30-45 mins", 30, 45)]
        [InlineData("> 1 hour", 60, int.MaxValue)]
        public void Length_filter_opens_all_classes_of_that_length(string button, int min, int max)
        {
            StartAtHome();

            Tap(button);

            Shown<AllClassesPageViewModel>();
            Sees($"Classes ({ClassesWhere(c => c.LengthInMins >= min && c.LengthInMins <= max)})");
        }

        [Fact]
        public void Trial_strips_offer_an_account_to_a_device_and_joining_to_a_user()
        {
            StartAtHome();
            // A device trial reports 5 days, and the strip's account offer leads to registration.
            Sees("You have 5 days remaining on your trial.");
            Tap("Select here to create a free account and get 15 more days.");
            Shown<RegisterPageViewModel>();

            LogInAsNewUser();
            // A user registered today gets 15 days; the account offer is gone and the strip offers
            // joining instead.
            Sees("You have 15 days remaining on your trial.");
            Assert.DoesNotContain(Texts, t => t.StartsWith("Select here to create"));
            Tap("Select here to join now and get an unlimited access subscription.");
            Shown<JoinPageViewModel>();
        }

        [Fact]
        public void Tablet_home_shows_class_and_program_rows()
        {
            StartAtHome(tablet: true);

            var page = Store.Data.Pages[0];
            foreach (var title in page.ClassSections.Select(s => s.CategoryTitle).Concat(page.ProgramSections.Select(s => s.CategoryTitle)))
            {
                // The tablet shows class and program section titles in upper case.
                Sees(title.ToUpperInvariant());
            }

            // The first program of the first program section must appear by its title.
            Sees(Store.Data.Programs.First(p => p.Id == page.ProgramSections[0].ProgramIds[0]).Title);
        }

        // ---- Goal page ----

        [Fact]
        public void Beginner_goal_opens_yoga_for_beginners()
        {
            StartAtHome();
            Tap("WHAT’S YOUR GOAL TODAY?");
            Shown<GoalPageViewModel>();

            Tap("LEARN THE BASICS");

            Shown<YogaForBeginnersPageViewModel>();
        }

        [Fact]
        public void Other_goal_opens_all_classes_filtered_by_its_option_and_is_ignored_offline()
        {
            StartAtHome();
            Tap("WHAT’S YOUR GOAL TODAY?");
            Shown<GoalPageViewModel>();

            Host.Network(NetworkAccess.None);
            Settle();
            Tap("LOSE WEIGHT");
            // Offline the goal tap is ignored and the goal page stays.
            Assert.IsType<GoalPageViewModel>(Host.Invoke(() => Host.CurrentPage.BindingContext));

            Host.Network(NetworkAccess.Internet, ConnectionProfile.WiFi);
            Settle();
            Tap("LOSE WEIGHT");

            Shown<AllClassesPageViewModel>();
            Sees("Yoga for Weight Loss");
            // The list is narrowed to the goal's focus, so the count is taken over classes whose
            // Focuses hold it.
            Sees($"Classes ({ClassesWhere(c => c.Focuses.Contains("47"))})");
        }

        // ---- Yoga for beginners ----

        [Fact]
        public void Yoga_for_beginners_lists_beginner_programs_and_opens_beginner_classes()
        {
            StartAtHome();
            Tap("YOGA FOR BEGINNERS");
            Shown<YogaForBeginnersPageViewModel>();
            foreach (var title in ProgramTitles(ConstantHelper.BeginnersProgramsId))
            {
                Sees(title);
            }

            // The program grid rebuilds half a second after it gets its width: each program stays listed once.
            Thread.Sleep(600);
            // Settled after the rebuild, so any program listed a second time by the new layout
            // would be visible.
            Settle();
            foreach (var title in ProgramTitles(ConstantHelper.BeginnersProgramsId))
            {
                Assert.Single(Texts, t => t == title);
            }
            // A program from category 167 must not appear among the beginner programs.
            Assert.DoesNotContain(ProgramTitles(167)[0], Texts);
            // The page view is tracked once even though the grid rebuilt.
            Assert.Equal(1, PageViews("YogaForBeginnersPageViewModel"));

            Tap("VIEW BEGINNER YOGA CLASSES");

            Shown<AllClassesPageViewModel>();
            Sees($"Classes ({ClassesWhere(c => c.Level == "Beginner")})");
        }

        [Fact]
        public void Yoga_for_beginners_play_opens_the_styles_video()
        {
            StartAtHome();
            Tap("YOGA FOR BEGINNERS");
            Shown<YogaForBeginnersPageViewModel>();

            Tap("ic_play");

            var video = Shown<VideoPageViewModel>();
            // The video URL is built on the API base without its trailing slash.
            Assert.Equal(ApiUrl.TrimEnd('/') + "/media/video/styles-of-yoga.mp4", video.Url);
            Assert.Equal(1, PageViews("VideoPageViewModel"));
        }

        // ---- Programs by category, program details ----

        [Fact]
        public void Programs_page_opens_a_category_and_its_programs_details()
        {
            StartAtHome();
            OpenMenuAndTap("All Programs");
            Shown<ProgramsPageViewModel>();

            TapPicture((image, item) => item is ProgramCategoryModel c && c.Id == 167);

            Shown<ProgramCategoryPageViewModel>();
            // Category 167 holds exactly one program, so Single gives its title; its details carry
            // id 504.
            var title = ProgramTitles(167).Single();
            Sees(title);
            TapPicture((image, item) => item is ProgramModel p && p.Name == title);

            var details = Shown<ProgramDetailsPageViewModel>();
            Assert.Equal(504, details.Program.Id);
            Sees("Evening classes for better sleep.");
        }

        private ProgramDetailsPageViewModel OpenProgramFromHome(int programId)
        {
            // The Programs tab on Home exposes the program pictures that TapPicture looks for.
            Tap("Programs");
            TapPicture((image, item) => item is ProgramModel p && p.Id == programId);
            var details = Shown<ProgramDetailsPageViewModel>();
            // This heading marks the Details tab as loaded.
            Sees("Who is this for?");
            return details;
        }

        [Fact]
        public void Program_tabs_show_classes_and_the_guide_for_a_device_trial()
        {
            StartAtHome();
            OpenProgramFromHome(501);

            Tap("Classes");
            Sees("First Steps on the Mat");
            Tap("First Steps on the Mat");
            Shown<ClassDetailsPageViewModel>();
            Host.Back();
            Shown<ProgramDetailsPageViewModel>();

            Tap("Guide");
            // The Guide tab shows a PdfControl, and switching back to Details removes it.
            Assert.True(Host.WaitUntil(() => Host.Elements().Any(e => e is Controls.PdfControl), Timeout));
            Tap("Details");
            Sees("Who is this for?");
            Assert.DoesNotContain(Host.Elements(), e => e is Controls.PdfControl);
        }

        [Fact]
        public void Program_guide_cut_off_mid_download_leaves_no_part_written_file()
        {
            // The guide's server promises 1000 bytes, sends a few and hangs up, as when the network drops.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 took a free port; the guide URL below points at it.
            listener.Start();
            var serving = Task.Run(() =>
            {
                // using closes the connection once the short reply is written, cutting the body
                // after a few of the 1000 promised bytes.
                using var client = listener.AcceptTcpClient();
                var stream = client.GetStream();
                // The request is read before answering, so the reply follows the app's request.
                stream.Read(new byte[4096]);
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\n\r\n%PDF-1.4\n"));
            });
            lock (Store.Lock)
            {
                // Set before the app starts, so program 501's guide is fetched from this listener.
                Store.Data.Programs.First(p => p.Id == 501).GuideURL = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/guide-501.pdf";
            }
            StartAtHome();
            OpenProgramFromHome(501);

            Tap("Guide");

            // Waits until the reply was sent and the connection closed, then lets the app handle
            // the failure before checking.
            Assert.True(serving.Wait(Timeout));
            listener.Stop();
            Settle();
            // No guide-501_* file in YogaMedia: the half-received download was not kept.
            Assert.Empty(Directory.GetFiles(Path.Combine(DataDir, "YogaMedia"), "guide-501_*"));
        }

        [Fact]
        public void Program_review_written_after_opening_one_of_its_classes_shows_in_the_details()
        {
            StartAtHome();
            LogInAsNewUser();
            OpenProgramFromHome(501);
            Tap("Classes");
            Tap("First Steps on the Mat");
            Shown<ClassDetailsPageViewModel>();
            Host.Back();
            Shown<ProgramDetailsPageViewModel>();
            Tap("Details");

            Tap("WRITE A REVIEW");
            Shown<WriteReviewPageViewModel>();
            // Four stars are set through Run, with 4 as the command parameter.
            Run(vm => ((WriteReviewPageViewModel)vm).StarTappedCommand, 4);
            Type("Type your review...", "Lovely program");
            Tap("POST REVIEW");

            Shown<ProgramDetailsPageViewModel>();
            // The posted review shows on the program's details.
            Sees("Lovely program");
        }

        [Fact]
        public void Program_guide_is_closed_to_an_expired_trial()
        {
            StartAtHome();
            lock (Store.Lock)
            {
                // Moving every device's registration 10 days back puts it past the 5 days a new
                // device trial reports.
                Store.Data.Devices.ForEach(d => d.Registered = DateTime.UtcNow.AddDays(-10));
            }

            // Restarted so the app reads the expired trial; it then offers login first.
            Restart();
            Shown<LoginPageViewModel>();
            Tap("NOT NOW");
            Shown<HomePageViewModel>();
            var details = OpenProgramFromHome(501);

            Tap("Guide");

            Shown<AccessPopupPageViewModel>();
            Sees("Oh no! Your trial has come to an end!");
            // The refused tap leaves the program on its Details tab.
            Assert.Equal(ContentEnum.Details, details.ContentType);
        }

        [Fact]
        public void Challenge_signup_needs_an_account_on_a_device_trial()
        {
            StartAtHome();
            OpenProgramFromHome(503);
            Tap("Daily Guide");

            Tap("Sign Up to Receive Daily Emails");

            Shown<AccessPopupPageViewModel>();
            Sees("You need a FenvaNex account to proceed.");
            // No signup reached the server.
            Assert.Empty(Store.ChallengeSignups);
        }

        [Fact]
        public void Challenge_signup_checks_the_email_and_reaches_the_server_for_a_user()
        {
            StartAtHome();
            LogInAsNewUser();
            OpenProgramFromHome(503);
            Tap("Daily Guide");
            Tap("Sign Up to Receive Daily Emails");
            Shown<SubscribeForChallengePopupViewModel>();

            Type(SignupField, "maya.mail.example");
            Tap("OK");
            // An address without an @ is refused with an alert, and nothing is sent.
            Assert.Contains("Email is invalid", Dialogs("alert"));
            Assert.Empty(Store.ChallengeSignups);

            Type(SignupField, "maya@mail.test");
            Tap("OK");

            Assert.True(Host.WaitUntil(() => Store.ChallengeSignups.Count == 1, Timeout), Output.ToString());
            var signup = Store.ChallengeSignups.Single();
            // The signup records program 503, the typed email and the logged-in user name.
            Assert.Equal((503, "maya@mail.test", "maya1"), (signup.ProgramId, signup.Email, signup.Username));
            Shown<ProgramDetailsPageViewModel>();
        }

        // ---- About ----

        [Fact]
        public void About_shows_the_version_and_opens_site_policy_store_and_share()
        {
            StartAtHome();
            OpenMenuAndTap("About");
            Shown<AboutPageViewModel>();
            Sees("Version: " + DeviceInfoHelper.AppVersion);

            Tap("VISIT OUR WEBSITE");
            Tap("Privacy Policy");
            Tap("WRITE A REVIEW");
            Tap("SHARE THE APP");

            Assert.Contains("[open-uri] " + ConstantHelper.YogaAboutWebSite, Output.ToString());
            Assert.Contains("[open-uri] " + ConstantHelper.PrivacyPolicyWebSite, Output.ToString());
            Assert.Contains("[store-review] open the store page of " + ConstantHelper.AndroidStoreId, _console.ToString());
            Assert.Contains("[share] " + ConstantHelper.YogaShareApp, _console.ToString());
        }

        [Fact]
        public void About_copies_the_device_id_when_the_button_is_on()
        {
            // The switch is static and would outlive this test, so finally turns it back off.
            ConstantHelper.ShowCopyDeviceIdButton = true;
            try
            {
                StartAtHome();
                OpenMenuAndTap("About");
                Shown<AboutPageViewModel>();

                Tap("COPY DEVICE ID");

                // The copied text must equal the device id, read on the main loop.
                Assert.Contains("[clipboard] " + Host.Invoke(() => DeviceInfoHelper.DeviceId), _console.ToString());
            }
            finally
            {
                ConstantHelper.ShowCopyDeviceIdButton = false;
            }
        }

        // ---- Rating request ----

        private void GoHomeWithReviewState(int plays, int asked, double daysSinceLastAsk, bool selected = false)
        {
            // Settings are written on the main loop; going Home then runs the review check with
            // them.
            Host.Invoke(() =>
            {
                Settings.NumPlayedClasses = plays;
                Settings.RequestedReviewNumber = asked;
                Settings.LastTimeRequestedReview = DateTime.UtcNow.AddDays(-daysSinceLastAsk);
                Settings.UserHasSelectedReview = selected;
            });
            OpenMenuAndTap("Home");
        }

        /// <summary>
        /// Rows sit on each side of the edges: 10 plays and 5 days for a first ask, 14 days after
        /// one ask; 27 days is not enough after two asks, 125 days is enough after four, five asks
        /// end it, and a user who chose to review is not asked.
        /// </summary>
        [Theory]
        [InlineData(10, 0, 5.1, false, true)]
        [InlineData(9, 0, 30, false, false)]
        [InlineData(10, 0, 4.9, false, false)]
        [InlineData(0, 1, 14.1, false, true)]
        [InlineData(0, 1, 13.9, false, false)]
        [InlineData(0, 2, 27, false, false)]
        [InlineData(0, 4, 125, false, true)]
        [InlineData(0, 5, 400, false, false)]
        [InlineData(50, 0, 30, true, false)]
        public void Review_request_asks_by_plays_days_and_asks_so_far(int plays, int asked, double days, bool selected, bool asks)
        {
            StartAtHome();

            GoHomeWithReviewState(plays, asked, days, selected);

            if (asks)
            {
                Shown<RatingRequestPageViewModel>();
                Sees("Do you love our app?");
            }
            else
            {
                Shown<HomePageViewModel>();
            }

            // Each ask counts itself; for example, one ask becomes two when the popup shows at
            // 14.1 days.
            Assert.Equal(asks ? asked + 1 : asked, Host.Invoke(() => Settings.RequestedReviewNumber));
        }

        [Fact]
        public void Review_popup_yes_then_rate_opens_the_store_and_stops_asking()
        {
            StartAtHome();
            // 10 plays, never asked, 6 days: past both edges of a first ask.
            GoHomeWithReviewState(10, 0, 6);
            Shown<RatingRequestPageViewModel>();

            Tap("YES");
            Sees("RATE OUR APP");
            Tap("RATE OUR APP");

            Assert.Contains("[store-review] open the store page of " + ConstantHelper.AndroidStoreId, _console.ToString());
            // The choice to rate is stored; the theory above shows a stored choice stops later
            // asks.
            Assert.True(Host.Invoke(() => Settings.UserHasSelectedReview));
        }

        [Fact]
        public void Review_popup_no_then_yes_opens_support()
        {
            StartAtHome();
            GoHomeWithReviewState(10, 0, 6);
            Shown<RatingRequestPageViewModel>();

            // NO leads to a support question, and its YES opens the contact page.
            Tap("NO");
            Sees("Would you like to get support or give us feedback to make our app better?");
            Tap("YES");

            Shown<ContactPageViewModel>();
        }
    }
}
