/*
 * Drives the app end to end through the shared AppTest host to check playing, previewing and
 * downloading classes and the My Downloads pages. Each test starts at Home or logs in through the
 * private helpers, taps through the screens by their visible text, and then checks three things:
 * the view model shown, the test server's Store (media logs, media paths) and the files written
 * under the data folder. View-model properties are read through Host.Invoke. Results that arrive
 * later, such as logs, alerts and finished downloads, are polled with Host.WaitUntil and Timeout.
 * The helpers take Store.Lock around the Store reads and changes they make.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyleRia.Controls;
using CyleRia.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// Playing classes (video, audio, preview), downloading them for offline use, and managing
    /// the downloads and their settings.
    /// </summary>
    public class MediaJobTests : AppTest
    {
        /// <summary>
        /// Every user made by LogIn gets this password, and LogIn types it again on the login page,
        /// so the two must stay the same.
        /// </summary>
        private const string Password = "Secret#123";

        /// <summary>
        /// Downloads are saved here under names that start with the class id and an underscore,
        /// which is why the tests match files with "101_*.mp4".
        /// </summary>
        private string MediaDir => Path.Combine(DataDir, "YogaMedia");

        /// <summary>
        /// Builds the expected media URL from ApiUrl. TrimEnd keeps a single slash whether or not
        /// ApiUrl ends in '/', so "video/101.mp4" becomes ApiUrl plus "/media/video/101.mp4".
        /// </summary>
        private string Media(string path) => ApiUrl.TrimEnd('/') + "/media/" + path;

        [Fact]
        public void Play_streams_the_video_logs_the_stream_and_closes_when_finished()
        {
            StartAtHome();
            OpenClass("Morning Sun Flow");

            Tap("Play");

            var video = Shown<VideoPageViewModel>();
            // A streamed video URL carries the "(format=m3u8-aapl)" suffix after the file name.
            Assert.Equal(Media("video/101.mp4(format=m3u8-aapl)"), Host.Invoke(() => video.Url));
            // The stream log reaches the server after playback starts, so it is polled rather than
            // checked once.
            Assert.True(Host.WaitUntil(() => Logged(101, "Stream"), Timeout), "No stream log reached the server:\n" + Output);

            // Simulates the player finishing; the test then expects the class details page to come
            // back.
            Host.EndPlayback();
            Shown<ClassDetailsPageViewModel>();
        }

        [Fact]
        public void Play_on_an_audio_class_with_slides_opens_the_audio_player_with_the_slides_and_logs_the_stream()
        {
            StartAtHome();
            OpenClass("Balance Lab");

            Tap("Play");

            var audio = Shown<AudioPlayerPageViewModel>();
            Assert.Equal(Media("audio/108.mp3"), Host.Invoke(() => audio.Url));
            // The slides must appear as exactly one PdfControl, since Single fails on none or on
            // more than one.
            Assert.Equal(Media("slides/108.pdf"), Host.Invoke(() => Host.Elements().OfType<PdfControl>().Single().Url));
            Assert.True(Host.WaitUntil(() => Logged(108, "Stream"), Timeout), "No stream log reached the server:\n" + Output);
        }

        [Fact]
        public void Play_of_a_disabled_class_after_the_trial_asks_for_a_trial_or_subscription()
        {
            // A user registered 30 days ago is past the trial, which lets the disabled class hit
            // the access check.
            LogIn("expired", registeredDaysAgo: 30);
            OpenClass("Core Fire");

            Tap("Play");

            Shown<AccessPopupPageViewModel>();
            Sees("Can't Access");
            Sees("enjoyed your free trial");
            // An empty log list shows that the popup stopped playback before any stream was
            // logged.
            Assert.Empty(Store.MediaLogs);
        }

        [Fact]
        public void Preview_plays_without_an_access_check()
        {
            LogIn("expired", registeredDaysAgo: 30);
            OpenClass("Core Fire");

            Tap("Preview");

            var video = Shown<VideoPageViewModel>();
            // A preview plays the "-preview" file, even for a user who was refused Play in the
            // test above.
            Assert.Equal(Media("video/104-preview.mp4(format=m3u8-aapl)"), Host.Invoke(() => video.Url));
        }

        [Fact]
        public void Download_saves_the_class_in_the_data_folder_and_tells_the_user()
        {
            LogIn("learner");
            var details = OpenClass("Morning Sun Flow");
            var titles = new List<string>();
            // The handler is attached on the host's UI side and records every DownloadTitle
            // change, so the steps in between can be checked once the download is done.
            Host.Invoke(() => details.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(details.DownloadTitle)) titles.Add(details.DownloadTitle);
            });

            Tap("Download");

            WaitForAlert("Class has been downloaded");
            Assert.Equal("Downloaded", Host.Invoke(() => details.DownloadTitle));
            // The first recorded title is "Queued", and at least one later title is a percentage.
            Assert.Equal("Queued", titles.First());
            Assert.Contains(titles, t => t.EndsWith("%"));
            // Exactly one file must exist for class 101, and it must be 192 * 1024 = 196,608 bytes
            // long.
            Assert.Equal(192 * 1024, Assert.Single(Directory.GetFiles(MediaDir, "101_*.mp4").Select(f => new FileInfo(f).Length)));
            Assert.True(Logged(101, "Download"));
        }

        [Fact]
        public void Review_written_on_a_downloaded_class_keeps_playing_the_copy_on_the_device()
        {
            LogIn("learner");
            OpenClass("Morning Sun Flow");
            Tap("Download");
            WaitForAlert("Class has been downloaded");

            Tap("WRITE A REVIEW");
            Shown<WriteReviewPageViewModel>();
            // Runs the star command with 4 as its parameter, the same as tapping the fourth star.
            Run(vm => ((WriteReviewPageViewModel)vm).StarTappedCommand, 4);
            Type("Type your review...", "Calm start");
            Tap("POST REVIEW");
            Shown<ClassDetailsPageViewModel>();
            Sees("Calm start");
            Tap("Play");

            var video = Shown<VideoPageViewModel>();
            // A local file path as the URL shows that the downloaded copy plays; the URL is also
            // the failure message.
            Assert.True(File.Exists(Host.Invoke(() => video.Url)), Host.Invoke(() => video.Url));
        }

        [Fact]
        public void Fifth_download_without_a_subscription_shows_the_downloads_limit()
        {
            LogIn("learner");
            // Four downloads succeed without a subscription; the fifth, below, is refused.
            foreach (var name in new[] { "Morning Sun Flow", "First Steps on the Mat", "Core Fire", "Evening Unwind" })
            {
                OpenClass(name);
                Tap("Download");
                WaitForAlert("Class has been downloaded");
                Host.Back();
                Shown<HomePageViewModel>();
            }

            OpenClass("Power Sweat Intervals");
            Tap("Download");

            Shown<AccessPopupPageViewModel>();
            Sees("Can't Download");
            // Still four files, so the refused download wrote nothing.
            Assert.Equal(4, Directory.GetFiles(MediaDir).Length);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Download_on_cellular_asks_before_using_it(bool useCellular)
        {
            LogIn("learner");
            OpenClass("Morning Sun Flow");
            // Switches to cellular after the class has opened, and sets the answer to the next
            // confirm dialog before tapping.
            Host.Network(NetworkAccess.Internet, ConnectionProfile.Cellular);
            Host.Confirm(useCellular);

            Tap("Download");

            Assert.True(Host.WaitUntil(() => Dialogs("confirm").Contains("WiFi is not available, use cellular connection?"), Timeout), Output.ToString());
            if (useCellular)
            {
                WaitForAlert("Class has been downloaded");
            }
            // Settle lets the app finish its work after a declined confirm. Directory.Exists
            // guards the check, because the folder may never have been made.
            Settle();
            Assert.Equal(useCellular, Directory.Exists(MediaDir) && Directory.GetFiles(MediaDir, "101_*.mp4").Length == 1);
        }

        [Fact]
        public void Downloaded_classes_open_offline_from_my_downloads_and_are_deleted_on_confirm()
        {
            LogIn("learner");
            foreach (var name in new[] { "Evening Unwind", "Balance Lab" })
            {
                OpenClass(name);
                Tap("Download");
                WaitForAlert("Class has been downloaded");
                Host.Back();
                Shown<HomePageViewModel>();
            }
            // Two classes leave three files, so one download saves more than one file.
            Assert.Equal(3, Directory.GetFiles(MediaDir).Length);

            // Disposes the host and drops the network before starting again, so the app comes back
            // offline and opens on My Downloads.
            Host.Dispose();
            Connectivity.SetState(NetworkAccess.None);
            StartApp();

            Shown<DownloadsPageViewModel>();
            Tap("Evening Unwind");
            Shown<ClassDetailsPageViewModel>();
            Tap("Play");
            var audio = Shown<AudioPlayerPageViewModel>();
            Assert.True(File.Exists(Host.Invoke(() => audio.Url)));

            Host.Back();
            Shown<ClassDetailsPageViewModel>();
            Host.Back();
            Shown<DownloadsPageViewModel>();
            // Holding starts selection; after the taps, the confirm text below expects two classes
            // to be selected.
            Host.Hold("Evening Unwind");
            Tap("Evening Unwind");
            Tap("Balance Lab");
            Host.Confirm(true);
            Tap("Delete");

            Assert.Contains("Do you really want to delete 2 classes?", Dialogs("confirm"));
            Sees("You don't have downloaded classes");
            Assert.Empty(Directory.GetFiles(MediaDir));
        }

        [Fact]
        public void Download_settings_show_the_storage_used_and_clear_all_deletes_the_files()
        {
            LogIn("learner");
            foreach (var name in new[] { "Morning Sun Flow", "First Steps on the Mat", "Core Fire" })
            {
                OpenClass(name);
                Tap("Download");
                WaitForAlert("Class has been downloaded");
                Host.Back();
                Shown<HomePageViewModel>();
            }
            OpenDownloadSettings();
            // The three downloads are expected to show as "1 MB".
            Sees("1 MB");

            Host.Confirm(true);
            Tap("Clear all");

            Assert.Contains("Are you sure you want to clear all downloaded content? This cannot be undone.", Dialogs("confirm"));
            Sees("0 MB");
            Assert.Empty(Directory.GetFiles(MediaDir));
            Host.Back();
            Shown<DownloadsPageViewModel>();
            Sees("You don't have downloaded classes");
        }

        [Fact]
        public void Turning_off_wifi_only_downloads_on_cellular_without_asking()
        {
            LogIn("learner");
            var settings = OpenDownloadSettings();
            // Wi-Fi-only downloading starts switched on.
            Assert.True(Host.Invoke(() => settings.DownloadOnlyWifi));
            Host.Toggle("Download only via Wi-Fi");
            Settle();
            Assert.False(Host.Invoke(() => settings.DownloadOnlyWifi));
            Host.Network(NetworkAccess.Internet, ConnectionProfile.Cellular);

            Host.OpenMenu();
            Settle();
            Tap("Home");
            Shown<HomePageViewModel>();
            OpenClass("Morning Sun Flow");
            Tap("Download");

            WaitForAlert("Class has been downloaded");
            // No confirm dialog appeared, so cellular was used without asking.
            Assert.Empty(Dialogs("confirm"));
        }

        [Fact]
        public void Storage_switched_to_the_sd_card_shows_no_error_back_at_home()
        {
            LogIn("learner");
            var settings = OpenDownloadSettings();

            Host.Toggle("Store downloads on SD card storage");
            Settle();
            // Moving storage to the SD card asks for confirmation first.
            Assert.Contains("All data will be transferred to external storage", Dialogs("confirm"));
            Assert.True(Host.Invoke(() => settings.StoreOnCd));

            Host.OpenMenu();
            Settle();
            Tap("Home");
            Shown<HomePageViewModel>();
            Settle();
            // Going back to Home after the switch must raise no alert.
            Assert.Empty(Dialogs("alert"));
        }

        [Fact]
        public void Download_that_failed_resumes_after_a_restart()
        {
            LogIn("learner");
            var failed = OpenClass("Morning Sun Flow");
            // Removing the path makes the server fail the download, so the class stays "Queued".
            lock (Store.Lock)
            {
                Store.MediaPaths.Remove("video/101.mp4");
            }
            Tap("Download");
            Assert.Equal("Queued", Host.Invoke(() => failed.DownloadTitle));
            lock (Store.Lock)
            {
                // The path is restored before Restart, so the resumed download can succeed.
                Store.MediaPaths.Add("video/101.mp4");
            }

            Restart();

            // Waits for a full-size file rather than just any file for class 101.
            Assert.True(Host.WaitUntil(() => Directory.Exists(MediaDir) && Directory.GetFiles(MediaDir, "101_*.mp4").Any(f => new FileInfo(f).Length == 192 * 1024), Timeout), Output.ToString());
            Shown<HomePageViewModel>();
            var details = OpenClass("Morning Sun Flow");
            Assert.Equal("Downloaded", Host.Invoke(() => details.DownloadTitle));
        }

        /// <summary>
        /// My Downloads from the menu, then its settings page.
        /// </summary>
        private DownloadsSettingsPageViewModel OpenDownloadSettings()
        {
            Host.OpenMenu();
            // Settle lets the menu open before its item is tapped; the same pattern appears in the
            // other helpers.
            Settle();
            Tap("My Downloads");
            Shown<DownloadsPageViewModel>();
            Tap("Settings");
            return Shown<DownloadsSettingsPageViewModel>();
        }

        private void StartAtHome()
        {
            StartApp();
            // On a fresh start the app asks for the user's experience, and picking this answer
            // lands on Home.
            Sees("I have a lot or some experience");
            Tap("I have a lot or some experience");
            Shown<HomePageViewModel>();
        }

        /// <summary>
        /// Logs a new user in through the menu's login page ("Stay logged in" is on) and goes back
        /// to Home.
        /// </summary>
        private void LogIn(string name, int registeredDaysAgo = 0)
        {
            AddUser(name, Password);
            lock (Store.Lock)
            {
                // Backdates the newest user's registration by the given days; 0 leaves the user
                // just registered.
                Store.Data.Users.Last().Registered = DateTime.UtcNow.AddDays(-registeredDaysAgo);
            }
            StartAtHome();
            Host.OpenMenu();
            Settle();
            Tap("Login or Create Account");
            Shown<LoginPageViewModel>();
            Type("User Name", name);
            Type("Password", Password);
            Tap("Login");
            // A successful login opens the Account page, so the helper goes back to Home through
            // the menu.
            Shown<AccountPageViewModel>();
            Host.OpenMenu();
            Settle();
            Tap("Home");
            Shown<HomePageViewModel>();
        }

        /// <summary>
        /// Taps the class tile on Home (its picture takes the tap) and waits for the details.
        /// </summary>
        private ClassDetailsPageViewModel OpenClass(string name)
        {
            string picture;
            lock (Store.Lock)
            {
                // Finds the tile by the file name of the class's thumbnail URL; First throws if no
                // class has that title.
                picture = Path.GetFileName(Store.Data.Classes.First(c => c.Title == name).ThumbnailUrl);
            }
            Tap(picture);
            var details = Shown<ClassDetailsPageViewModel>();
            // The details page counts as loaded once IsEditAvailable turns true.
            Assert.True(Host.WaitUntil(() => details.IsEditAvailable, Timeout), "The class details did not load:\n" + Output);
            return details;
        }

        private bool Logged(int classId, string mediaType)
        {
            lock (Store.Lock)
            {
                // Matches both the class id and the log type, for example "Stream" or "Download".
                return Store.MediaLogs.Any(l => l.ClassId == classId && l.MediaType == mediaType);
            }
        }

        private void WaitForAlert(string message)
        {
            // Polls the recorded alerts until the exact message appears or Timeout passes.
            Assert.True(Host.WaitUntil(() => Dialogs("alert").Contains(message), Timeout), $"No alert \"{message}\":\n{Output}");
        }
    }
}
