/*
 * Drives the All Classes list, its filter, keyword search and sort, the class details page and
 * favorites through the phone host against a local ApiServer. Each test checks both what the pages
 * show and what the server's store holds. Each test starts the app as a device, by answering the
 * experience question, or as a registered user, then reaches pages through the side menu. Server
 * data is read or changed under Store.Lock, and view-model collections are read through
 * Host.Invoke so they are touched on the app's main loop. Network loss is simulated with
 * Host.Network, and Settle lets the app react before the next tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleRia.ApiServer;
using CyleRia.Models.Views;
using CyleRia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// All classes (paging, filter, keyword search, sort), class details and favorites.
    /// </summary>
    public class ClassJobTests : AppTest
    {
        /// <summary>
        /// The first-run question whose answer leads to Home; tapping it is how each test gets past
        /// the start screen.
        /// </summary>
        private const string Experience = "I have a lot or some experience";

        private void StartAsDevice(bool tablet = false)
        {
            StartApp(tablet);
            Sees(Experience);
            Tap(Experience);
            Shown<HomePageViewModel>();
        }

        private T OpenFromMenu<T>(string item) where T : class
        {
            // Settled after opening so the menu item is tapped only once the app is idle.
            Host.OpenMenu();
            Settle();
            Tap(item);
            return Shown<T>();
        }

        private AllClassesPageViewModel OpenAllClasses() => OpenFromMenu<AllClassesPageViewModel>("All Classes");

        private void StartAsUser()
        {
            // The user must exist on the server before the login is typed; AddUser dates it today,
            // so it is in the user trial.
            AddUser("yogi1", "Secret12");
            StartAsDevice();
            OpenFromMenu<LoginPageViewModel>("Login or Create Account");
            Type("User Name", "yogi1");
            Type("Password", "Secret12");
            Tap("Login");
            // Login leads to some page other than Login, so the test waits for any other view
            // model rather than a particular one.
            Assert.True(Host.WaitUntil(() => !(Host.CurrentPage?.BindingContext is LoginPageViewModel), Timeout), Output.ToString());
            Settle();
        }

        /// <summary>
        /// Taps the last label showing the text (an expanded option, below its row's summary).
        /// </summary>
        private void TapOption(string text)
        {
            Host.Invoke(() =>
            {
                // Last, not First: an expanded option repeats the text of the summary above it, so
                // the later label in element order is the option.
                Element target = Host.Elements().OfType<Label>().Last(l => l.Text == text);
                // Climbs from the label to the nearest ancestor that carries a tap recognizer,
                // since the label itself may not be tappable; the label must lie inside such a
                // view.
                while (!(target is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                {
                    target = target.Parent;
                }
                ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped((View)target);
            });
            Settle();
        }

        /// <summary>
        /// Copied to a list on the main loop, so the test compares a fixed snapshot rather than a
        /// collection the app may still be changing.
        /// </summary>
        private List<string> Names(AllClassesPageViewModel vm) => Host.Invoke(() => vm.YogaClasses.Select(c => c.Name).ToList());

        private ClassModel Row(AllClassesPageViewModel vm, string name) => Host.Invoke(() => vm.YogaClasses.First(c => c.Name == name));

        private ClassDetailsPageViewModel OpenClass(AllClassesPageViewModel vm, string name)
        {
            Tap(name);
            var details = Shown<ClassDetailsPageViewModel>();
            Sees(name);
            return details;
        }

        private HashSet<int> ServerFavorites()
        {
            lock (Store.Lock)
            {
                // Copied under the store lock; a user with no entry gives an empty set, so tests
                // can assert Empty instead of handling a missing key.
                return Store.Favorites.TryGetValue("yogi1", out var favs) ? new HashSet<int>(favs) : new HashSet<int>();
            }
        }

        private void AddClasses(int count)
        {
            lock (Store.Lock)
            {
                // Extra i gets ID 500+i, ParentID 1500+i and a date i days before 2020-01-01, so
                // with count 30 the titles run Extra 01 to Extra 30 with Extra 01 the newest; the
                // two-digit format gives names like Extra 09.
                for (var i = 1; i <= count; i++)
                {
                    Store.Data.Classes.Add(new ClassRecord
                    {
                        ID = 500 + i, ParentID = 1500 + i, Title = $"Extra {i:00}", Description = "More", MediaType = "VIDEO",
                        Styles = new List<string> { "31" }, Teacher = "301", Level = "Beginner", Intensity = "1",
                        LengthInMins = 30, Added = new DateTime(2020, 1, 1).AddDays(-i), IsEnabled = true
                    });
                }
            }
        }

        // ---- browse ----

        [Fact]
        public void All_classes_shows_the_count_and_loads_the_next_page_when_scrolled_to_the_end()
        {
            // With the 30 extras the test expects 42 classes, so the server starts with 12.
            AddClasses(30);
            StartAsDevice();

            var vm = OpenAllClasses();

            Sees("Classes (42)");
            // A page holds 20 rows: scrolling to the end loads 20 more (40), then the last 2 (42),
            // and a third scroll adds nothing.
            Assert.Equal(20, Names(vm).Count);
            Assert.Equal("Power Sweat Intervals", Names(vm)[0]);
            Host.Scroll();
            Assert.True(Host.WaitUntil(() => vm.YogaClasses.Count == 40, Timeout));
            Settle();
            Host.Scroll();
            Assert.True(Host.WaitUntil(() => vm.YogaClasses.Count == 42, Timeout));
            Settle();
            Host.Scroll();
            Settle();
            // Forty-two distinct names show that no page was appended twice.
            Assert.Equal(42, Names(vm).Distinct().Count());
        }

        [Fact]
        public void Tablet_page_buttons_move_through_the_pages()
        {
            AddClasses(30);
            StartAsDevice(tablet: true);
            var vm = OpenAllClasses();
            Sees("Classes (42)");

            Tap("Next");
            // Page two starts at Extra 09: page one holds the 12 seeded classes plus Extra 01 to
            // Extra 08 (12 + 8 = 20), which fits the extras being listed newest first after them.
            Assert.Equal("Extra 09", Names(vm)[0]);
            Tap("Last Page");
            // The last page holds only the 42 - 40 = 2 remaining classes.
            Assert.Equal(new[] { "Extra 29", "Extra 30" }, Names(vm));
            Tap("Previous");
            Assert.Equal("Extra 09", Names(vm)[0]);
            Tap("First Page");
            Assert.Equal("Power Sweat Intervals", Names(vm)[0]);
        }

        [Fact]
        public void Offline_a_class_that_is_not_downloaded_does_not_open()
        {
            StartAsDevice();
            var vm = OpenAllClasses();
            Host.Network(NetworkAccess.None);
            Settle();

            Tap("Core Fire");

            // Same instance as before the tap, so no details page was pushed while offline.
            Assert.Same(vm, Host.Invoke(() => Host.CurrentPage.BindingContext));
        }

        // ---- filter ----

        [Fact]
        public void Filter_applied_narrows_the_list_on_the_server_and_survives_a_restart()
        {
            StartAsDevice();
            var vm = OpenAllClasses();
            Tap("Filter");
            Shown<FilterPageViewModel>();
            Tap("Level");
            Tap("Advanced");
            Tap("Apply");

            // The view model is fetched again after Apply rather than reusing the earlier
            // reference.
            vm = Shown<AllClassesPageViewModel>();
            Sees("Classes (2)");
            Assert.Equal(new[] { "Power Sweat Intervals", "Core Fire" }, Names(vm));

            // Restarting on the same data folder must keep the Advanced filter applied and its
            // label shown.
            Restart();
            Shown<HomePageViewModel>();
            vm = OpenAllClasses();
            Sees("Classes (2)");
            Assert.Contains("Advanced", Texts);
        }

        [Fact]
        public void Filter_with_no_media_type_is_refused_and_stays_open()
        {
            StartAsDevice();
            OpenAllClasses();
            Tap("Filter");
            Shown<FilterPageViewModel>();
            Tap("Media");
            // Each media option is tapped once to switch it off; all three off is the case Apply
            // must refuse.
            TapOption("Audio");
            TapOption("Audio w/ Slides");
            TapOption("Video");

            Tap("Apply");

            Assert.Contains("Please select at least one media type!", Dialogs("alert"));
            // The filter page is still shown after the alert.
            Shown<FilterPageViewModel>();
        }

        [Fact]
        public void Filter_length_keeps_the_minimum_when_the_maximum_is_emptied()
        {
            StartAsDevice();
            OpenAllClasses();
            Tap("Filter");
            Shown<FilterPageViewModel>();
            Tap("Length");
            Type("Minimum Time", "20");
            Type("Maximum Time", "40");
            Sees("from 20 min — till 40 min");

            // With 20 and 40 typed the range text shows both ends; emptying only the maximum
            // leaves an open-ended minimum rather than clearing both.
            Type("Maximum Time", "");

            Sees("At least 20 min");
        }

        [Fact]
        public void Filter_of_all_classes_is_kept_apart_from_the_favorites_filter()
        {
            StartAsUser();
            lock (Store.Lock)
            {
                // Two favorites set straight on the server; 1104 is the id the add-favorite test
                // finds for Core Fire.
                Store.Favorites["yogi1"] = new HashSet<int> { 1104, 1102 };
            }
            OpenAllClasses();
            Tap("Filter");
            Shown<FilterPageViewModel>();
            Tap("Level");
            Tap("Advanced");
            Tap("Apply");
            Sees("Classes (2)");

            var favorites = OpenFromMenu<FavoritesPageViewModel>("My Favorites");

            // Both favorites are listed although only Advanced classes passed the All Classes
            // filter, and no option of the favorites filter is selected, so the two filters are
            // stored apart.
            Assert.Equal(new[] { "Core Fire", "First Steps on the Mat" }, Names(favorites));
            Tap("Filter");
            var filter = Shown<FilterPageViewModel>();
            // A category may have null FilterOptions; it then counts as having no options.
            Assert.DoesNotContain(Host.Invoke(() => filter.Filter.FilterCategories.SelectMany(c => c.FilterOptions ?? new List<FilterOptionItemModel>())), o => o.IsSelected);
        }

        // ---- keyword search ----

        [Fact]
        public void Keyword_search_reloads_the_list_and_the_keyword_is_kept()
        {
            StartAsDevice();
            OpenAllClasses();
            Tap("Search");
            Shown<KeywordSearchPageViewModel>();
            Type("Search", "breath");

            Tap("Apply");

            var vm = Shown<AllClassesPageViewModel>();
            Sees("Classes (3)");
            // The keyword narrows the list to three classes, in the order the server returns them.
            Assert.Equal(new[] { "Beginner Breathing", "First Steps on the Mat", "Breath and Stillness" }, Names(vm));
            Tap("Search");
            // Reopening search shows the keyword that was applied.
            Assert.Equal("breath", Shown<KeywordSearchPageViewModel>().SearchText);

            // After a restart the list is still narrowed by the kept keyword.
            Restart();
            Shown<HomePageViewModel>();
            OpenAllClasses();
            Sees("Classes (3)");
        }

        // ---- sort ----

        [Fact]
        public void Sort_chosen_reloads_the_list_and_survives_a_filter_refresh_and_a_restart()
        {
            StartAsDevice();
            var vm = OpenAllClasses();
            Tap("Sorting");
            Sees("Title A-Z");

            Tap("Title A-Z");

            // Waits for the reload: Balance Lab comes first in title order.
            Assert.True(Host.WaitUntil(() => vm.YogaClasses[0].Name == "Balance Lab", Timeout));
            Tap("Filter");
            Shown<FilterPageViewModel>();
            // Opening and leaving the filter page without applying must not reset the sort.
            Host.Back();
            Shown<AllClassesPageViewModel>();

            Restart();
            Shown<HomePageViewModel>();
            vm = OpenAllClasses();
            Assert.Equal("Balance Lab", Names(vm)[0]);
            // The chosen sort is restored by its SortType after the restart.
            Assert.Equal("Title", Host.Invoke(() => vm.SelectedSortItem.SortType));
        }

        [Fact]
        public void Offline_the_sort_popup_closes_and_keeps_the_sort()
        {
            StartAsDevice();
            var vm = OpenAllClasses();
            Host.Network(NetworkAccess.None);
            Tap("Sorting");
            Sees("Title A-Z");

            Tap("Title A-Z");

            // Offline the choice is dropped: the popup closes, the list keeps its first row and no
            // sort item is selected.
            Shown<AllClassesPageViewModel>();
            Assert.Equal("Power Sweat Intervals", Names(vm)[0]);
            Assert.Null(Host.Invoke(() => vm.SelectedSortItem));
        }

        // ---- class details ----

        [Fact]
        public void Class_details_show_the_servers_texts_and_a_related_class_opens_its_details()
        {
            StartAsDevice();
            var vm = OpenAllClasses();

            OpenClass(vm, "Balance Lab");

            Sees("Audio with slides: balance poses step by step.");
            Sees("Mat, wall");
            Sees("People who took this class also took:");
            var shared = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(shared);
            try
            {
                Tap("ic_share");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[share] https://www.classes.example/class/108", shared.ToString());

            // 101-thumb names the related class's picture; tapping it opens a new details view
            // model for class 101.
            Tap("101-thumb");
            var related = Shown<ClassDetailsPageViewModel>();
            Sees("A steady flow to wake the whole body.");
            Assert.Equal(101, Host.Invoke(() => related.Class.Id));
        }

        [Fact]
        public void Class_details_that_failed_to_load_keep_the_class_and_load_when_the_connection_returns()
        {
            StartAsDevice();
            var vm = OpenAllClasses();
            ClassRecord balance;
            lock (Store.Lock)
            {
                // Removing Balance Lab from the server makes its details request fail while its
                // list row is still on screen.
                balance = Store.Data.Classes.First(c => c.Title == "Balance Lab");
                Store.Data.Classes.Remove(balance);
            }

            var details = OpenClass(vm, "Balance Lab");

            // The page keeps the class it was opened with (108) although loading failed.
            Assert.Equal(108, Host.Invoke(() => details.Class.Id));
            lock (Store.Lock)
            {
                Store.Data.Classes.Add(balance);
            }
            // Switching the network off and on again is the connection return that should make the
            // page load, now that the class is back on the server.
            Host.Network(NetworkAccess.None);
            Host.Network(NetworkAccess.Internet, ConnectionProfile.WiFi);
            Sees("Audio with slides: balance poses step by step.");
        }

        // ---- favorites ----

        [Fact]
        public void User_adds_a_favorite_sees_it_in_my_favorites_and_removes_it_in_edit_mode()
        {
            StartAsUser();
            var vm = OpenAllClasses();
            OpenClass(vm, "Core Fire");

            Tap("Add to favorites");

            // The add is sent to the server; waiting on the store confirms it arrived as 1104.
            Assert.True(Host.WaitUntil(() => ServerFavorites().Contains(1104), Timeout));
            var favorites = OpenFromMenu<FavoritesPageViewModel>("My Favorites");
            Assert.Equal(new[] { "Core Fire" }, Names(favorites));

            // A long press on the row enters edit mode; the tap then selects the row for removal.
            Host.Hold("Core Fire");
            Tap("Core Fire");
            Tap("Remove from Favorites");

            // The row leaves the list and the server's favorites are empty too.
            Assert.True(Host.WaitUntil(() => favorites.YogaClasses.Count == 0, Timeout));
            Assert.Empty(ServerFavorites());
        }

        [Fact]
        public void Device_trial_asked_to_favorite_gets_the_need_an_account_popup()
        {
            StartAsDevice();
            var vm = OpenAllClasses();
            OpenClass(vm, "Core Fire");

            Tap("Add to favorites");

            // A device trial gets the need-an-account popup, and nothing reaches the server's
            // favorites.
            Shown<AccessPopupPageViewModel>();
            lock (Store.Lock)
            {
                Assert.Empty(Store.Favorites);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Offline_favorites_edit_mode_and_swipe_delete_are_refused(bool swipeDelete)
        {
            StartAsUser();
            lock (Store.Lock)
            {
                Store.Favorites["yogi1"] = new HashSet<int> { 1104 };
            }
            var favorites = OpenFromMenu<FavoritesPageViewModel>("My Favorites");
            var row = Row(favorites, "Core Fire");
            Host.Network(NetworkAccess.None);
            Settle();

            // Run reaches the commands directly because the host cannot swipe or hold a list row;
            // the row is the parameter, and both commands must be refused offline.
            Run(v => swipeDelete ? ((FavoritesPageViewModel)v).RemoveItemFromFavoriteCommand : ((FavoritesPageViewModel)v).EnableEditModeCommand, row);

            Assert.Contains("This option isn't available in offline mode", Dialogs("alert"));
            Assert.False(Host.Invoke(() => favorites.IsInEditMode));
            // The server still holds 1104, so nothing was removed.
            Assert.Equal(new[] { 1104 }, ServerFavorites());
        }
    }
}
