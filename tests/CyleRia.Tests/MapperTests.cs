/*
 * Unit tests for the mapping extensions that turn server API models into class and review models,
 * filter models into server queries, and filter and sort state into and out of database models.
 * Inputs are built directly with small helpers, with no app host involved. Each test runs one
 * mapping and compares the fields that matter as tuples or sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Helpers.Mappers;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using Xunit;

namespace CyleRia.Tests
{
    public class MapperTests
    {
        /// <summary>
        /// Each option is named "name " plus its id, so tests can check that titles are carried
        /// across.
        /// </summary>
        private static List<FilterItemApiModel> Items(params string[] ids)
        {
            return ids.Select(id => new FilterItemApiModel { ID = id, FilterItemName = "name " + id }).ToList();
        }

        /// <summary>
        /// Builds a category of the given type whose options are left unselected.
        /// </summary>
        private static FilterItemModel Category(FilterType type, params string[] ids)
        {
            return new FilterItemModel { Type = type, FilterOptions = ids.Select(id => new FilterOptionItemModel { Id = id }).ToList() };
        }

        /// <summary>
        /// Builds a focus group whose options are all marked selected.
        /// </summary>
        private static FilterCategoryModel Group(string title, params string[] ids)
        {
            return new FilterCategoryModel { Title = title, FilterOptions = ids.Select(id => new FilterOptionItemModel { Id = id, IsSelected = true }).ToList() };
        }

        /// <summary>
        /// A length that parses as a time wins, even over minutes: "01:05:30" with 10 stays
        /// 1:05:30. "45 min" does not parse, so its 15 minutes are used, and with both values null
        /// the duration is zero.
        /// </summary>
        [Theory]
        [InlineData("00:45:00", null, "00:45:00")]
        [InlineData("01:05:30", 10, "01:05:30")]
        [InlineData(null, 20, "00:20:00")]
        [InlineData("45 min", 15, "00:15:00")]
        [InlineData(null, null, "00:00:00")]
        public void Class_length_is_parsed_with_minutes_as_fallback(string length, int? minutes, string expected)
        {
            var model = new ClassApiModel { Length = length, LengthInMins = minutes }.ClassApiModelToClassModel();

            Assert.Equal(TimeSpan.Parse(expected), model.Duration);
        }

        /// <summary>
        /// Only exact upper-case names map: "SLIDE" gives AudioWithSlides, while "video" and null
        /// give Unknown.
        /// </summary>
        [Theory]
        [InlineData("AUDIO", MediaTypeEnum.Audio)]
        [InlineData("VIDEO", MediaTypeEnum.Video)]
        [InlineData("SLIDE", MediaTypeEnum.AudioWithSlides)]
        [InlineData("video", MediaTypeEnum.Unknown)]
        [InlineData(null, MediaTypeEnum.Unknown)]
        public void Media_type_strings_map_to_the_enum(string mediaType, MediaTypeEnum expected)
        {
            var model = new ClassApiModel { MediaType = mediaType }.ClassApiModelToClassModel();

            Assert.Equal(expected, model.MediaType);
        }

        [Fact]
        public void Class_urls_and_categories_are_built_from_the_server_fields()
        {
            // The image URL is BaseImageUrl plus the thumbnail, and StreamFormat is appended to
            // the stream URL. A blank preview becomes null, the primary category comes first and
            // is the only main one, and missing related items and reviews become empty lists.
            var model = new ClassApiModel
            {
                ThumbnailUrl = "t.jpg",
                StreamURL = "https://stream.example/1.ism/manifest",
                PreviewURL = " ",
                PrimaryCategory = "Yoga",
                AdditionalCategories = new[] { "Calm", "Core" }
            }.ClassApiModelToClassModel();

            Assert.Equal(ConstantHelper.BaseImageUrl + "t.jpg", model.ImageUrl);
            Assert.Equal("https://stream.example/1.ism/manifest" + ConstantHelper.StreamFormat, model.StreamUrl);
            Assert.Null(model.PreviewStreamURL);
            Assert.Equal(new[] { ("Yoga", true), ("Calm", false), ("Core", false) }, model.ClassCatetories.Select(c => (c.Name, c.IsMainCategory)));
            Assert.Empty(model.RelatedItems);
            Assert.Empty(model.Reviews);
        }

        [Fact]
        public void Related_items_take_minutes_media_type_and_are_enabled()
        {
            // Unlike the class itself, a related item takes its duration from LengthInMins, 12
            // minutes, although "01:00:00" would parse. It is also enabled even though its source
            // says disabled.
            var related = new ClassApiModel { ID = 7, Length = "01:00:00", LengthInMins = 12, MediaType = "SLIDE", IsEnabled = false };

            var model = new ClassApiModel { RelatedItems = new List<ClassApiModel> { related } }.ClassApiModelToClassModel();

            var item = (ClassModel)Assert.Single(model.RelatedItems);
            Assert.Equal((7, TimeSpan.FromMinutes(12), MediaTypeEnum.AudioWithSlides, true), (item.Id, item.Duration, item.MediaType, item.IsEnabled));
        }

        [Fact]
        public void A_null_class_in_a_list_becomes_an_empty_model()
        {
            // A null entry keeps its place as an empty model, with Id 0.
            var classes = new List<ClassApiModel> { null, new ClassApiModel { ID = 5 } }.ClassesApiToClasses();

            Assert.Equal(new[] { 0, 5 }, classes.Select(c => c.Id));
        }

        [Fact]
        public void Reviews_keep_their_comments_with_local_ids_and_the_review_as_father()
        {
            var date = new DateTime(2020, 1, 2);
            var reviews = new List<ReviewApiModel>
            {
                new ReviewApiModel
                {
                    ReviewID = 40, Rating = 4, DisplayName = "ann", ReviewText = "good", CreateDate = date,
                    ReviewComments = new List<ReviewCommentApiModel>
                    {
                        new ReviewCommentApiModel { ReviewID = 40, CommentText = "thanks", DisplayName = "bob", CreateDateTime = date.AddDays(1) },
                        new ReviewCommentApiModel { ReviewID = 40, CommentText = "agreed", DisplayName = "cy" }
                    }
                },
                new ReviewApiModel { ReviewID = 41 }
            };

            // Comments get Ids from their position, 0 and 1, and FatherId from their review's id,
            // 40. A review without comments gets an empty list.
            var model = new ClassApiModel { Reviews = reviews }.ClassApiModelToClassModel();

            var review = model.Reviews[0];
            Assert.Equal((40, 4, "ann", "good", date), (review.Id, review.Rating, review.Author, review.Message, review.Date));
            Assert.Equal(new[] { (0, 40, "thanks", "bob"), (1, 40, "agreed", "cy") }, review.Comments.Select(c => (c.Id, c.FatherId, c.Message, c.Author)));
            Assert.Equal(date.AddDays(1), review.Comments[0].Date);
            Assert.Empty(model.Reviews[1].Comments);
        }

        [Theory]
        [InlineData("DeviceRegisteredTrial", AccessStateEnum.DeviceRegisteredTrial)]
        [InlineData("DeviceRegisteredTrialExpired", AccessStateEnum.DeviceRegisteredTrialExpired)]
        [InlineData("UserRegisteredTrial", AccessStateEnum.UserRegisteredTrial)]
        [InlineData("UserRegisteredTrialExpired", AccessStateEnum.UserRegisteredTrialExpired)]
        [InlineData("Subscribed", AccessStateEnum.Subscription)]
        [InlineData("\"Subscribed\"", AccessStateEnum.Subscription)]
        [InlineData("Subscription", AccessStateEnum.Unknown)]
        [InlineData("", AccessStateEnum.Unknown)]
        public void Access_mode_strings_map_to_the_enum(string accessMode, AccessStateEnum expected)
        {
            // "Subscribed" maps to Subscription even inside double quotes. "Subscription" and the
            // empty string give Unknown.
            Assert.Equal(expected, accessMode.AccessModeStringToEnum());
        }

        [Fact]
        public void Class_query_takes_option_ids_per_category_and_the_filter_values()
        {
            // Only the first Style category is read, so s9 is ignored. The empty Level category
            // gives an empty list, while the missing Intensity gives null. Focus ids from all
            // groups are flattened in order. The audio flags are copied, video stays at its
            // default of true, and FavoritesOnly follows the false argument.
            var filter = new FilterModel
            {
                FilterCategories = new ObservableRangeCollection<FilterItemModel>
                {
                    Category(FilterType.Style, "s1", "s2"),
                    Category(FilterType.Teacher, "t1"),
                    Category(FilterType.Level),
                    Category(FilterType.Style, "s9")
                },
                FilterFocuseGroups = new List<FilterCategoryModel> { Group("Back", "f1"), Group("Hips", "f2", "f3") },
                IncludeAudio = false,
                IncludeAudioWithSlides = false,
                KeywordSearch = "yin"
            };

            var query = filter.FilterModelToClassFiltersApiModel(false);

            Assert.Equal(new[] { "s1", "s2" }, query.Styles);
            Assert.Equal(new[] { "t1" }, query.Teachers);
            Assert.Empty(query.Levels);
            Assert.Null(query.Intensities);
            Assert.Equal(new[] { "f1", "f2", "f3" }, query.Focuses);
            Assert.Equal((false, true, false, "yin", false), (query.IncludeAudio, query.IncludeVideo, query.IncludeAudioWithSlides, query.KeywordSearch, query.FavoritesOnly));
        }

        [Theory]
        [InlineData(-1, -1, 0, 0)]
        [InlineData(10, -1, 10, 0)]
        [InlineData(-1, 30, 0, 30)]
        [InlineData(10, 30, 10, 30)]
        public void Class_query_leaves_a_length_of_minus_one_unset(int min, int max, int expectedMin, int expectedMax)
        {
            // A length of -1 means unset and becomes 0 in the query; other values pass through.
            var filter = new FilterModel { MaxLength = max, MinLength = min };

            var query = filter.FilterModelToClassFiltersApiModel(true);

            Assert.Equal((expectedMin, expectedMax), (query.MinimumLengthMins, query.MaximumLengthMins));
        }

        [Fact]
        public void Class_query_without_a_filter_asks_for_everything()
        {
            // A null filter gives empty id lists, every media type included, and FavoritesOnly
            // taken from the argument.
            var query = FilterMapper.FilterModelToClassFiltersApiModel(null, true);

            Assert.All(new[] { query.Styles, query.Teachers, query.Levels, query.Intensities, query.Focuses }, Assert.Empty);
            Assert.Equal((true, true, true, true), (query.IncludeAudio, query.IncludeVideo, query.IncludeAudioWithSlides, query.FavoritesOnly));
        }

        [Fact]
        public void Server_filter_set_becomes_categories_in_fixed_order_with_nothing_selected()
        {
            // Categories always come out as Style, Teacher, Level, Intensity, and an empty Levels
            // list still yields an empty category. Focus groups keep their names, nothing is
            // selected, both lengths are -1 and video is included. A null set maps to null.
            var set = new FilterSetApiModel
            {
                Intensities = Items("i1"),
                Levels = Items(),
                Teachers = Items("t1", "t2"),
                Styles = Items("s1"),
                Focuses = new List<FilterFocusApiModel>
                {
                    new FilterFocusApiModel { CategoryName = "Back", FilterItems = Items("f1") },
                    new FilterFocusApiModel { CategoryName = "Hips", FilterItems = Items("f2", "f3") }
                }
            };

            var filter = set.FilterSetModelApiToFilterModel();

            Assert.Equal(new[] { FilterType.Style, FilterType.Teacher, FilterType.Level, FilterType.Intensity }, filter.FilterCategories.Select(c => c.Type));
            Assert.Equal(new[] { "t1", "t2" }, filter.FilterCategories[1].FilterOptions.Select(o => o.Id));
            Assert.Equal("name t2", filter.FilterCategories[1].FilterOptions[1].Title);
            Assert.Empty(filter.FilterCategories[2].FilterOptions);
            Assert.Equal(new[] { "Back:f1", "Hips:f2", "Hips:f3" }, filter.FilterFocuseGroups.SelectMany(g => g.FilterOptions.Select(o => g.Title + ":" + o.Id)));
            Assert.DoesNotContain(filter.FilterCategories.SelectMany(c => c.FilterOptions).Concat(filter.FilterFocuseGroups.SelectMany(g => g.FilterOptions)), o => o.IsSelected);
            Assert.Equal((-1, -1, true), (filter.MinLength, filter.MaxLength, filter.IncludeVideo));
            Assert.Null(FilterMapper.FilterSetModelApiToFilterModel(null));
        }

        [Fact]
        public void Saved_options_rebuild_the_categories_and_focus_groups()
        {
            // In the round trip through the database model the Media category is dropped, the
            // order Teacher then Style is kept, and only s2 comes back selected. An empty saved
            // list returns the target's own FilterCategories collection unchanged.
            var filter = new FilterModel
            {
                FilterCategories = new ObservableRangeCollection<FilterItemModel> { Category(FilterType.Teacher, "t1"), Category(FilterType.Style, "s1", "s2"), Category(FilterType.Media, "m1") },
                FilterFocuseGroups = new List<FilterCategoryModel> { Group("Back", "f1"), Group("Hips", "f2") }
            };
            filter.FilterCategories[1].FilterOptions[1].IsSelected = true;

            var rebuilt = filter.FilterModelToFilterOptionsItemDbModel().FilterOptionsItemDbModelToFilterModel(new FilterModel());

            Assert.Equal(new[] { FilterType.Teacher, FilterType.Style }, rebuilt.FilterCategories.Select(c => c.Type));
            Assert.Equal(new[] { ("s1", false), ("s2", true) }, rebuilt.FilterCategories[1].FilterOptions.Select(o => (o.Id, o.IsSelected)));
            Assert.Equal(new[] { "Back:f1", "Hips:f2" }, rebuilt.FilterFocuseGroups.SelectMany(g => g.FilterOptions.Select(o => g.Title + ":" + o.Id)));
            Assert.Same(filter.FilterCategories, new List<FilterOptionItemDbModel>().FilterOptionsItemDbModelToFilterModel(filter).FilterCategories);
        }

        [Fact]
        public void Saved_parameters_without_media_flags_include_every_media_type()
        {
            // The saved parameters carry no audio flags, so both audio types come back included
            // even though the target had audio off. Lengths, IncludeVideo false and the keyword
            // are copied.
            var filter = new FilterParametersDbModel { MinimumLength = 5, MaximumLength = 20, IncludeVideo = false, KeywordSearch = "yin" }
                .FilterParametersDbModelToFilterModel(new FilterModel { IncludeAudio = false });

            Assert.Equal((5, 20, true, true, false, "yin"), (filter.MinLength, filter.MaxLength, filter.IncludeAudio, filter.IncludeAudioWithSlides, filter.IncludeVideo, filter.KeywordSearch));
        }

        [Theory]
        [InlineData(FilterTargetTypeEnum.AllClasses, "new")]
        [InlineData(FilterTargetTypeEnum.Favorites, "rating")]
        [InlineData(FilterTargetTypeEnum.Downloads, "rating")]
        public void Sort_options_read_the_active_flag_of_their_target(FilterTargetTypeEnum target, string expectedActive)
        {
            // Each option has one active flag per target. Downloads yields "rating" here, the same
            // as Favorites, while All Classes reads its own flag.
            var saved = new List<SortOptionDbModel>
            {
                new SortOptionDbModel { SortType = "new", IsActiveForAllClasses = true },
                new SortOptionDbModel { SortType = "rating", IsActiveForFavorites = true }
            };

            var options = saved.SortOptionsDbToSortOptions(target);

            Assert.Equal(new[] { expectedActive }, options.Where(o => o.IsActive).Select(o => o.SortType));
        }
    }
}
