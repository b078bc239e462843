/*
 * Tests FilterRepository, DownloadRepository and DownloadsFilterRepository directly, without UI.
 * Each instance points XDG_DATA_HOME at a fresh temp folder, so the repositories start from an
 * empty data folder, and Dispose restores the variable and deletes every folder it created.
 * Builders make API filter sets and class models; Selecting maps a set to the filter screen model
 * with chosen options ticked, and SelectedIds reads ticked ids back per target. The tests check
 * that state is kept apart per target, that it survives option rebuilds by id, and that download
 * records are updated by URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyleRia.Helpers;
using CyleRia.Helpers.Mappers;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Repositories;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// The app's repositories on the Realm stand-in; each test has its own data folder.
    /// </summary>
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the earlier value back; if it was unset, setting null removes
        /// the variable again.
        /// </summary>
        private readonly string _oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// Every folder made by UseNewDataFolder is deleted recursively in Dispose.
        /// </summary>
        private readonly List<string> _folders = new List<string>();

        public RepositoryTests()
        {
            // The app's logger fixes its folder at first use (LogHelper's static paths) and would recreate a
            // deleted test folder: start it before switching to the per-test folder.
            LogHelper.Debug();
            UseNewDataFolder();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldDataHome);
            foreach (var folder in _folders)
            {
                Directory.Delete(folder, true);
            }
        }

        private string UseNewDataFolder()
        {
            // The "N" format gives 32 hex digits without dashes, so every call gets its own folder
            // name.
            var folder = Path.Combine(Path.GetTempPath(), "cyleria-repo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            _folders.Add(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            return folder;
        }

        private static List<FilterItemApiModel> Items(params string[] ids)
        {
            // Each id becomes an item named "name " plus the id, for example "s1" becomes "name
            // s1".
            return ids.Select(id => new FilterItemApiModel { ID = id, FilterItemName = "name " + id }).ToList();
        }

        private static FilterSetApiModel Set(List<FilterItemApiModel> styles, string focusGroup, params string[] focusIds)
        {
            // Teachers, levels and intensities are always t1, l1 and i1, so a set has its styles,
            // three fixed options and its focus ids: Set(Items("s1", "s2"), "Back", "f1") has 6
            // options.
            return new FilterSetApiModel
            {
                Styles = styles,
                Teachers = Items("t1"),
                Levels = Items("l1"),
                Intensities = Items("i1"),
                Focuses = new List<FilterFocusApiModel> { new FilterFocusApiModel { CategoryName = focusGroup, FilterItems = Items(focusIds) } }
            };
        }

        /// <summary>
        /// The filter screen's model for the set, with the given options ticked.
        /// </summary>
        private static FilterModel Selecting(FilterSetApiModel set, params string[] ids)
        {
            var filter = set.FilterSetModelApiToFilterModel();
            // Category options and focus-group options are flattened together so that one id list
            // ticks both kinds.
            var options = filter.FilterCategories.SelectMany(c => c.FilterOptions).Concat(filter.FilterFocuseGroups.SelectMany(g => g.FilterOptions));
            foreach (var option in options)
            {
                // Every option is assigned, so any id not listed ends up unticked.
                option.IsSelected = ids.Contains(option.Id);
            }

            return filter;
        }

        private static string[] SelectedIds(FilterTargetTypeEnum target)
        {
            // Sorted so the assertions do not depend on the order in which the store returns
            // options.
            return new FilterRepository().GetFilterOptions(target, true).Select(o => o.Id).OrderBy(id => id).ToArray();
        }

        private static ClassDbModel ClassDb(int id, params string[] categories)
        {
            // DownloadUrl and Duration derive from id (id 2 gives 20 minutes), and the first
            // category given is the main one.
            var model = new ClassModel
            {
                Id = id,
                Name = "class " + id,
                DownloadUrl = $"https://cdn.example/{id}.mp4",
                Duration = TimeSpan.FromMinutes(id * 10),
                MediaType = MediaTypeEnum.Audio,
                DownloadState = DownloadStateEnum.Queued,
                ClassCatetories = categories.Select((c, i) => new ClassCategory { Name = c, IsMainCategory = i == 0 }).ToList()
            };
            return model.ClassModelToClassDbModel();
        }

        [Fact]
        public void Filter_state_is_kept_per_target()
        {
            var repository = new FilterRepository();
            var set = Set(Items("s1", "s2"), "Back", "f1");
            repository.InsertOrUpdateFilterOptions(set);
            var all = Selecting(set, "s1", "f1");
            all.MinLength = 10;
            all.KeywordSearch = "yin";
            var favorites = Selecting(set, "s2");
            favorites.MaxLength = 30;
            favorites.IncludeVideo = false;

            repository.SaveFilterState(all, FilterTargetTypeEnum.AllClasses);
            repository.SaveFilterState(favorites, FilterTargetTypeEnum.Favorites);
            all.MinLength = 20;
            // A second save for the same target replaces the earlier one, so MinLength 20 is the
            // value read back.
            repository.SaveFilterState(all, FilterTargetTypeEnum.AllClasses);

            Assert.Equal(new[] { "f1", "s1" }, SelectedIds(FilterTargetTypeEnum.AllClasses));
            Assert.Equal(new[] { "s2" }, SelectedIds(FilterTargetTypeEnum.Favorites));
            var allParameters = repository.GetFilterParameters(FilterTargetTypeEnum.AllClasses);
            // -1 stands for a length that was never set; Favorites below also gets null for
            // KeywordSearch because none was set.
            Assert.Equal((20, -1, true, "yin"), (allParameters.MinimumLength, allParameters.MaximumLength, allParameters.IncludeVideo, allParameters.KeywordSearch));
            var favoritesParameters = repository.GetFilterParameters(FilterTargetTypeEnum.Favorites);
            Assert.Equal((-1, 30, false, null), (favoritesParameters.MinimumLength, favoritesParameters.MaximumLength, favoritesParameters.IncludeVideo, favoritesParameters.KeywordSearch));
        }

        [Fact]
        public void Options_rebuilt_from_the_server_keep_their_selection_by_id()
        {
            var repository = new FilterRepository();
            var first = Set(Items("s1", "s2"), "Back", "f1");
            repository.InsertOrUpdateFilterOptions(first);
            repository.SaveFilterState(Selecting(first, "s1", "s2", "f1"), FilterTargetTypeEnum.AllClasses);
            repository.SaveFilterState(Selecting(first, "t1"), FilterTargetTypeEnum.Favorites);

            var renamed = new FilterItemApiModel { ID = "s1", FilterItemName = "Hatha" };
            // In the rebuild, s1 is renamed, s2 is dropped, s3 is new, and f1 moves to the focus
            // group "Spine".
            repository.InsertOrUpdateFilterOptions(Set(new List<FilterItemApiModel> { renamed, Items("s3")[0] }, "Spine", "f1"));

            // s2 is gone, s3 is new and unticked, s1 and f1 keep their ticks with the server's new names.
            Assert.Equal(new[] { "f1", "s1" }, SelectedIds(FilterTargetTypeEnum.AllClasses));
            Assert.Equal(new[] { "t1" }, SelectedIds(FilterTargetTypeEnum.Favorites));
            var options = repository.GetFilterOptions(FilterTargetTypeEnum.AllClasses);
            Assert.Equal(new[] { "f1", "i1", "l1", "s1", "s3", "t1" }, options.Select(o => o.Id).OrderBy(id => id));
            Assert.Equal("Hatha", options.Single(o => o.Id == "s1").FilterItemName);
            var focus = options.Single(o => o.Id == "f1");
            Assert.Equal(((int)FilterType.Focus, "Spine"), (focus.Type, focus.Category));

            // A null set leaves the stored options unchanged: the 6 options f1, i1, l1, s1, s3 and
            // t1.
            repository.InsertOrUpdateFilterOptions(null);
            Assert.Equal(6, repository.GetFilterOptions(FilterTargetTypeEnum.Favorites).Count);
        }

        [Fact]
        public void One_sort_option_is_active_per_target()
        {
            var repository = new FilterRepository();
            repository.InsertOrUpdateSortingOptions(new[] { "new", "popular", "rating" }
                .Select(t => new SortOptionDbModel { SortType = t, SortName = t }).ToList());

            repository.UpdateSortingOptionState(new SortOptionModel { SortType = "popular" }, FilterTargetTypeEnum.AllClasses);
            repository.UpdateSortingOptionState(new SortOptionModel { SortType = "rating" }, FilterTargetTypeEnum.Favorites);
            // Activating "new" for AllClasses deactivates "popular" there but leaves "rating"
            // active for Favorites.
            repository.UpdateSortingOptionState(new SortOptionModel { SortType = "new" }, FilterTargetTypeEnum.AllClasses);

            var options = repository.GetSortingOptions();
            Assert.Equal(new[] { "new" }, options.Where(o => o.IsActiveForAllClasses).Select(o => o.SortType));
            Assert.Equal(new[] { "rating" }, options.Where(o => o.IsActiveForFavorites).Select(o => o.SortType));
        }

        [Fact]
        public void Download_state_is_set_by_url_and_classes_come_back_with_their_own_categories()
        {
            var repository = new DownloadRepository();
            repository.SaveClassModel(ClassDb(1, "Yoga", "Calm"));
            repository.SaveClassModel(ClassDb(2, "Pilates"));
            // Saving id 1 again replaces the record instead of adding a duplicate, so only two
            // classes come back.
            repository.SaveClassModel(ClassDb(1, "Yoga", "Calm"));

            repository.UpdateDownloadState("https://cdn.example/1.mp4", DownloadStateEnum.Downloaded);
            // A URL that matches no class changes nothing and does not throw.
            repository.UpdateDownloadState("https://cdn.example/9.mp4", DownloadStateEnum.Downloaded);

            var classes = repository.GetDownloadedClasses().ToDictionary(c => c.Id);
            Assert.Equal(new[] { 1, 2 }, classes.Keys.OrderBy(k => k));
            Assert.Equal((int)DownloadStateEnum.Downloaded, classes[1].DownloadState);
            Assert.Equal((int)DownloadStateEnum.Queued, classes[2].DownloadState);
            // Categories stay with their own class and are not merged across classes.
            Assert.Equal(new[] { "Calm", "Yoga" }, classes[1].ClassCatetories.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Pilates" }, classes[2].ClassCatetories.Select(c => c.Name));
        }

        [Fact]
        public void A_removed_class_leaves_the_downloads()
        {
            var repository = new DownloadRepository();
            repository.SaveClassModel(ClassDb(1, "Yoga"));
            repository.SaveClassModel(ClassDb(2, "Pilates"));

            repository.RemoveClassModel(1);
            // Removing an id that was never saved is a no-op.
            repository.RemoveClassModel(9);

            Assert.Null(repository.GetClassModel(1));
            Assert.Equal(new[] { 2 }, repository.GetDownloadedClasses().Select(c => c.Id));
        }

        [Fact]
        public void Downloads_filter_keeps_its_latest_parameters_and_selection_by_id()
        {
            var repository = new DownloadsFilterRepository();
            var set = Set(Items("s1", "s2"), "Back", "f1");
            repository.InsertOrUpdateFilterOptions(set);
            var filter = Selecting(set, "s2", "f1");
            filter.MinLength = 5;
            repository.SaveFilterState(filter);
            filter.MaxLength = 40;
            filter.IncludeAudio = false;
            // The same filter object is saved again, so MinLength 5 from the first save is still
            // in it; only the latest save is kept.
            repository.SaveFilterState(filter);

            var parameters = repository.GetFilterParameters();
            Assert.Equal((5, 40, false), (parameters.MinimumLength, parameters.MaximumLength, parameters.IncludedAudio));
            Assert.Equal(new[] { "f1", "s2" }, repository.GetFilterOptions(true).Select(o => o.Id).OrderBy(id => id));
            // The downloads filter's ticks are kept apart from FilterRepository's AllClasses
            // state.
            Assert.Empty(SelectedIds(FilterTargetTypeEnum.AllClasses));

            repository.InsertOrUpdateFilterOptions(Set(Items("s1"), "Spine", "f1"));
            // Rebuilding with only s1 drops s2, while f1 keeps its tick.
            Assert.Equal(new[] { "f1" }, repository.GetFilterOptions(true).Select(o => o.Id));
            // Five options remain: s1, t1, l1, i1 and f1.
            Assert.Equal(5, repository.GetFilterOptions().Count);
        }
    }
}
