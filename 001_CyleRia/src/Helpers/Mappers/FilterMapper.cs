/*
 * Converts filter settings between three shapes: the server's API models, the flat rows saved in
 * the local database, and the FilterModel that the screens edit. It also converts sort options.
 * Saved rows hold options flat, each tagged with an integer type and, for focus options, a
 * category title. The DbModel-to-FilterModel methods regroup these rows into per-type categories
 * and focus groups, and the FilterModel-to-DbModel methods flatten them back the same way, so a
 * saved model round-trips through each pair. The DbModel-to-FilterModel methods fill the
 * FilterModel the caller passes in and return that same instance, so a parameters mapper and an
 * options mapper can run one after the other on one model. The downloads methods mirror the
 * class-filter ones without keyword search, and the favorites methods copy rows field by field
 * between the two row types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Extensions;

namespace CyleRia.Helpers.Mappers
{
    public static class FilterMapper
    {
        /// <summary>
        /// Builds a new model from the server's filter set and returns null for a null input.
        /// Options get only Title and Id, so IsSelected is never set here.
        /// </summary>
        public static FilterModel FilterSetModelApiToFilterModel(this FilterSetApiModel apiModel)
        {
            if (apiModel == null)
                return null;

            FilterModel filter = new FilterModel();
            // The collection must exist before the InitCategoryOptions calls below, because each
            // of them adds to it.
            filter.FilterCategories = new ObservableRangeCollection<FilterItemModel>();
            // Categories are added in this fixed order, so FilterCategories lists Style, Teacher,
            // Level, Intensity. Focus options go separately into FilterFocuseGroups.
            InitCategoryOptions(FilterType.Style, apiModel.Styles, filter);
            InitCategoryOptions(FilterType.Teacher, apiModel.Teachers, filter);
            InitCategoryOptions(FilterType.Level, apiModel.Levels, filter);
            InitCategoryOptions(FilterType.Intensity, apiModel.Intensities, filter);

            // Each focus group becomes one FilterCategoryModel titled with its CategoryName and
            // holding its items as options.
            filter.FilterFocuseGroups= apiModel.Focuses.Select(g => new FilterCategoryModel() { Title = g.CategoryName, FilterOptions = g.FilterItems.Select(o => new FilterOptionItemModel() { Title = o.FilterItemName, Id = o.ID }).ToList() }).ToList();

            return filter;
        }

        /// <summary>
        /// Appends one category of the given type and turns each API item into an option, with its
        /// name as Title and its ID as Id. An empty options sequence still adds the category, with
        /// no options.
        /// </summary>
        private static void InitCategoryOptions(FilterType type, IEnumerable<FilterItemApiModel> options, FilterModel filter)
        {
            filter.FilterCategories.Add(new FilterItemModel()
            {
                Type = type,
                FilterOptions = options.Select(item => new FilterOptionItemModel()
                { Title = item.FilterItemName, Id = item.ID }).ToList()
            });
        }

        /// <summary>
        /// Copies saved search parameters onto the given filter and returns it. A null row leaves
        /// the filter unchanged.
        /// </summary>
        public static FilterModel FilterParametersDbModelToFilterModel(this FilterParametersDbModel dbModel, FilterModel filter)
        {
            if(dbModel != null)
            {
                filter.MaxLength = dbModel.MaximumLength;
                filter.MinLength = dbModel.MinimumLength;
                // Each include flag that is null in the row becomes true on the filter.
                filter.IncludeAudio = dbModel.IncludedAudio ?? true;
                filter.IncludeVideo = dbModel.IncludeVideo ?? true;
                filter.IncludeAudioWithSlides = dbModel.IncludeAudioWithSlides ?? true;
                filter.KeywordSearch = dbModel.KeywordSearch;
            }
            return filter;
        }

        /// <summary>
        /// Rebuilds categories and focus groups from flat saved rows into the given filter. A
        /// non-empty list replaces FilterCategories outright. An empty list leaves both categories
        /// and focus groups as they were, because the loop then never runs.
        /// </summary>
        public static FilterModel FilterOptionsItemDbModelToFilterModel(this List<FilterOptionItemDbModel> dbOptions, FilterModel filter)
        {
            if (dbOptions != null && dbOptions.Count > 0)
                filter.FilterCategories = new ObservableRangeCollection<FilterItemModel>();
            // Distinct keeps types in order of first appearance, so categories come out in the
            // order their first row was stored. For example, rows Style A, Teacher B, Style C give
            // Style [A, C] followed by Teacher [B].
            foreach (var type in dbOptions.Select(i=>i.Type).Distinct())
            {
                var filterItemsGroup = dbOptions.Where(i => i.Type == type);
                // Each non-focus type becomes one FilterItemModel, and its options keep the saved
                // IsSelected value.
                if (type != (int)FilterType.Focus)
                {
                    var list = new List<FilterOptionItemModel>();
                    foreach (var optionDb in filterItemsGroup)
                    {
                        list.Add(new FilterOptionItemModel() 
                        { 
                            Id = optionDb.Id, 
                            IsSelected = optionDb.IsSelected, 
                            Title = optionDb.FilterItemName 
                        });
                    }
                    filter.FilterCategories.Add(new FilterItemModel()
                    {
                        FilterOptions = list,
                        Type = (FilterType)type
                    });
                }
                else
                {
                    // Focus rows are grouped by their Category string, and each group becomes a
                    // titled FilterCategoryModel, in order of first appearance. For example, focus
                    // rows (P, X), (Q, Y), (P, Z) give P [X, Z] then Q [Y].
                    var categories = filterItemsGroup.GroupBy(p => p.Category, (k,c) => new FilterCategoryModel
                    { 
                      Title = k,
                      FilterOptions = c.Select(cs => new FilterOptionItemModel() { Id = cs.Id, Title = cs.FilterItemName, IsSelected = cs.IsSelected }).ToList()
                    }).ToList();
                    // FilterFocuseGroups is replaced only when at least one focus row exists.
                    // Otherwise the filter keeps its previous focus groups.
                    filter.FilterFocuseGroups = categories;
                }
            }
            return filter;
        }

        /// <summary>
        /// Works like FilterParametersDbModelToFilterModel for the downloads row, except that
        /// KeywordSearch is not copied and keeps whatever the filter already held.
        /// </summary>
        public static FilterModel DownloadsFilterParametersDbModelToFilterModel(this DownloadsFilterParametersDbModel dbModel, FilterModel filter)
        {
            if (dbModel != null)
            {
                filter.MaxLength = dbModel.MaximumLength;
                filter.MinLength = dbModel.MinimumLength;
                filter.IncludeAudio = dbModel.IncludedAudio ?? true;
                filter.IncludeVideo = dbModel.IncludeVideo ?? true;
                filter.IncludeAudioWithSlides = dbModel.IncludeAudioWithSlides ?? true;
            }
            return filter;
        }


        /// <summary>
        /// Downloads counterpart of FilterOptionsItemDbModelToFilterModel, with the same grouping,
        /// ordering and replacement rules.
        /// </summary>
        public static FilterModel DownloadsFilterOptionsItemDbModelToFilterModel(this List<DownloadsFilterOptionItemDbModel> dbOptions, FilterModel filter)
        {
            if (dbOptions != null && dbOptions.Count > 0)
                filter.FilterCategories = new ObservableRangeCollection<FilterItemModel>();
            foreach (var type in dbOptions.Select(i => i.Type).Distinct())
            {
                var filterItemsGroup = dbOptions.Where(i => i.Type == type);
                if (type != (int)FilterType.Focus)
                {
                    var list = new List<FilterOptionItemModel>();
                    foreach (var optionDb in filterItemsGroup)
                    {
                        list.Add(new FilterOptionItemModel()
                        {
                            Id = optionDb.Id,
                            IsSelected = optionDb.IsSelected,
                            Title = optionDb.FilterItemName
                        });
                    }
                    filter.FilterCategories.Add(new FilterItemModel()
                    {
                        FilterOptions = list,
                        Type = (FilterType)type
                    });
                }
                else
                {
                    var categories = filterItemsGroup.GroupBy(p => p.Category, (k, c) => new FilterCategoryModel
                    {
                        Title = k,
                        FilterOptions = c.Select(cs => new FilterOptionItemModel() { Id = cs.Id, Title = cs.FilterItemName, IsSelected = cs.IsSelected }).ToList()
                    }).ToList();
                    filter.FilterFocuseGroups = categories;
                }
            }
            return filter;
        }



        /// <summary>
        /// Builds the request for a class query from the filter. Each category's list holds the Id
        /// of every option in that category, whatever its IsSelected value. A category type missing
        /// from FilterCategories leaves that list null, and all focus groups are flattened into one
        /// Focuses list.
        /// </summary>
        public static ClassFiltersApiModel FilterModelToClassFiltersApiModel(this FilterModel filter, bool favoritesOnly)
        {
            var modelToReturn = new ClassFiltersApiModel();

            if (filter != null)
            {
                // FirstOrDefault means that if two categories share a type, only the first one's
                // options are sent.
                modelToReturn.Styles = filter.FilterCategories?.FirstOrDefault(c => c.Type == FilterType.Style)?.FilterOptions.Select(o => o.Id).ToList();
                modelToReturn.Teachers = filter.FilterCategories?.FirstOrDefault(c => c.Type == FilterType.Teacher)?.FilterOptions.Select(o => o.Id).ToList();
                modelToReturn.Levels = filter.FilterCategories?.FirstOrDefault(c => c.Type == FilterType.Level)?.FilterOptions.Select(o => o.Id).ToList();
                modelToReturn.Intensities = filter.FilterCategories?.FirstOrDefault(c => c.Type == FilterType.Intensity)?.FilterOptions.Select(o => o.Id).ToList();
                modelToReturn.Focuses = filter.FilterFocuseGroups?.SelectMany(g => g.FilterOptions).Select(o => o.Id).ToList();

                // A length of -1 or below is treated as unset, and the request field then keeps
                // its default. For example, MaxLength 45 sends 45, while MaxLength -1 leaves
                // MaximumLengthMins untouched.
                if (filter.MaxLength > -1)
                    modelToReturn.MaximumLengthMins = filter.MaxLength;

                if (filter.MinLength > -1)
                    modelToReturn.MinimumLengthMins = filter.MinLength;

                modelToReturn.IncludeAudio = filter.IncludeAudio;

                modelToReturn.IncludeVideo = filter.IncludeVideo;

                modelToReturn.IncludeAudioWithSlides = filter.IncludeAudioWithSlides;

                modelToReturn.KeywordSearch = filter.KeywordSearch;
            }
            else
            {
                // With no filter, every list is empty rather than null and all three include flags
                // are true. Length and keyword keep the request's defaults.
                modelToReturn.Styles = new List<string>();
                modelToReturn.Teachers = new List<string>();
                modelToReturn.Levels = new List<string>();
                modelToReturn.Intensities = new List<string>();
                modelToReturn.Focuses = new List<string>();

                modelToReturn.IncludeAudio = true;

                modelToReturn.IncludeVideo = true;

                modelToReturn.IncludeAudioWithSlides = true;
            }

            // This is set after both branches, so the favorites flag is sent even when the filter
            // is null.
            modelToReturn.FavoritesOnly = favoritesOnly;

            return modelToReturn;
        }


        /// <summary>
        /// Copies the filter's search parameters into a row for saving. The filter is read without
        /// a null check, and lengths are copied as they are, including -1.
        /// </summary>
        public static FilterParametersDbModel FilterModelToFilterParametersDbModel(this FilterModel filter)
        {
            return new FilterParametersDbModel()
            {
                MinimumLength = filter.MinLength,
                MaximumLength = filter.MaxLength,
                IncludeVideo = filter.IncludeVideo,
                IncludedAudio = filter.IncludeAudio,
                IncludeAudioWithSlides = filter.IncludeAudioWithSlides,
                KeywordSearch = filter.KeywordSearch
            };
        }

        /// <summary>
        /// Flattens the filter into one row per option for saving, the reverse of
        /// FilterOptionsItemDbModelToFilterModel. Only Teacher, Style, Level and Intensity
        /// categories are written, and a category of any other type is skipped. These rows get no
        /// Category.
        /// </summary>
        public static List<FilterOptionItemDbModel> FilterModelToFilterOptionsItemDbModel(this FilterModel filter)
        {
            var result = new List<FilterOptionItemDbModel>();
            if (filter.FilterCategories != null)
            {
                foreach (var categoryModel in filter.FilterCategories)
                {
                    if (categoryModel.Type == FilterType.Teacher ||
                        categoryModel.Type == FilterType.Style ||
                        categoryModel.Type == FilterType.Level ||
                        categoryModel.Type == FilterType.Intensity)
                    {
                        foreach (var opt in categoryModel.FilterOptions)
                        {
                            result.Add(new FilterOptionItemDbModel()
                            {
                                Type = (int)categoryModel.Type,
                                Id = opt.Id,
                                FilterItemName = opt.Title,
                                IsSelected = opt.IsSelected
                            });
                        }
                    }
                }
            }
            if (filter.FilterFocuseGroups != null)
            {
                foreach (var group in filter.FilterFocuseGroups)
                {
                    foreach (var opt in group.FilterOptions)
                    {
                        // Focus rows store their group title in Category, which is what lets
                        // FilterOptionsItemDbModelToFilterModel rebuild the same groups when
                        // loading.
                        result.Add(new FilterOptionItemDbModel()
                        {
                            Type = (int)FilterType.Focus,
                            Id = opt.Id,
                            Category = group.Title,
                            FilterItemName = opt.Title,
                            IsSelected = opt.IsSelected
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the plain option rows first, then copies each one into the favorites row type.
        /// </summary>
        public static List<FavoritesFilterOptionItemDbModel> FilterModelToFavoriteFilterOptionsItemDbModel(this FilterModel filter)
        {
            return FilterOptionItemsDbModelToFavoriteFilterOptionItemsDbModel(FilterModelToFilterOptionsItemDbModel(filter));
        }

        /// <summary>
        /// Produces one favorites row per input row, in the same order.
        /// </summary>
        public static List<FavoritesFilterOptionItemDbModel> FilterOptionItemsDbModelToFavoriteFilterOptionItemsDbModel(this List<FilterOptionItemDbModel> filters)
        {
            var result = new List<FavoritesFilterOptionItemDbModel>();


            foreach (var filter in filters)
            {
                result.Add(FilterOptionItemDbModelToFavoriteFilterOptionItemDbModel(filter));
            }
            return result;
        }

        /// <summary>
        /// Copies field for field, Description included, although the FilterModel flattening above
        /// never sets Description.
        /// </summary>
        public static FavoritesFilterOptionItemDbModel FilterOptionItemDbModelToFavoriteFilterOptionItemDbModel(this FilterOptionItemDbModel filter)
        {
            return new FavoritesFilterOptionItemDbModel()
            {
                Id = filter.Id,
                Type = filter.Type,
                Category = filter.Category,
                FilterItemName = filter.FilterItemName,
                Description = filter.Description,
                IsSelected = filter.IsSelected
            };
        }

        /// <summary>
        /// Reverse of FilterOptionItemsDbModelToFavoriteFilterOptionItemsDbModel, one row per input
        /// in order, giving rows that FilterOptionsItemDbModelToFilterModel accepts.
        /// </summary>
        public static List<FilterOptionItemDbModel> FavoriteFilterOptionItemsDbModelToFilterOptionItemsDbModel(this List<FavoritesFilterOptionItemDbModel> filters)
        {
            var result = new List<FilterOptionItemDbModel>();


            foreach (var filter in filters)
            {
                result.Add(FavoriteFilterOptionItemDbModelToFilterOptionItemDbModel(filter));
            }
            return result;
        }

        public static FilterOptionItemDbModel FavoriteFilterOptionItemDbModelToFilterOptionItemDbModel(this FavoritesFilterOptionItemDbModel filter)
        {
            return new FilterOptionItemDbModel()
            {
                Id = filter.Id,
                Type = filter.Type,
                Category = filter.Category,
                FilterItemName = filter.FilterItemName,
                Description = filter.Description,
                IsSelected = filter.IsSelected
            };
        }


 

        /// <summary>
        /// Downloads counterpart of FilterModelToFilterParametersDbModel. KeywordSearch is not
        /// stored.
        /// </summary>
        public static DownloadsFilterParametersDbModel FilterModelToDownloadsFilterParametersDbModel(this FilterModel filter)
        {
            return new DownloadsFilterParametersDbModel()
            {
                MinimumLength = filter.MinLength,
                MaximumLength = filter.MaxLength,
                IncludeVideo = filter.IncludeVideo,
                IncludedAudio = filter.IncludeAudio,
                IncludeAudioWithSlides = filter.IncludeAudioWithSlides,
            };
        }

        /// <summary>
        /// Same flattening as FilterModelToFilterOptionsItemDbModel but producing downloads rows.
        /// The same four types are kept, and focus rows carry their group title.
        /// </summary>
        public static List<DownloadsFilterOptionItemDbModel> FilterModelToDownloadsFilterOptionsItemDbModel(this FilterModel filter)
        {
            var result = new List<DownloadsFilterOptionItemDbModel>();
            if (filter.FilterCategories != null)
            {
                foreach (var categoryModel in filter.FilterCategories)
                {
                    if (categoryModel.Type == FilterType.Teacher ||
                        categoryModel.Type == FilterType.Style ||
                        categoryModel.Type == FilterType.Level ||
                        categoryModel.Type == FilterType.Intensity)
                    {
                        foreach (var opt in categoryModel.FilterOptions)
                        {
                            result.Add(new DownloadsFilterOptionItemDbModel()
                            {
                                Type = (int)categoryModel.Type,
                                Id = opt.Id,
                                FilterItemName = opt.Title,
                                IsSelected = opt.IsSelected
                            });
                        }
                    }
                }
            }
            if (filter.FilterFocuseGroups != null)
            {
                foreach (var group in filter.FilterFocuseGroups)
                {
                    foreach (var opt in group.FilterOptions)
                    {
                        result.Add(new DownloadsFilterOptionItemDbModel()
                        {
                            Type = (int)FilterType.Focus,
                            Id = opt.Id,
                            Category = group.Title,
                            FilterItemName = opt.Title,
                            IsSelected = opt.IsSelected
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies only the name and type of each API sort option, so the active flags on the new
        /// rows are not set here.
        /// </summary>
        public static List<SortOptionDbModel> SortOptionsApiToSortOptionsDb(this List<SortOptionApiModel> apiOptions)
        {
            return apiOptions.Select(o => new SortOptionDbModel()
            {
                SortName = o.SortName,
                SortType = o.SortType
            }).ToList();
        }

        /// <summary>
        /// A stored sort row keeps a separate active flag for each target. AllClasses reads
        /// IsActiveForAllClasses, and every other target value reads IsActiveForFavorites.
        /// </summary>
        public static List<SortOptionModel> SortOptionsDbToSortOptions(this List<SortOptionDbModel> dbOptions, FilterTargetTypeEnum targetType)
        {
            if (targetType == FilterTargetTypeEnum.AllClasses)
                return dbOptions.Select(o => new SortOptionModel()
                {
                    SortName = o.SortName,
                    SortType = o.SortType,
                    IsActive = o.IsActiveForAllClasses
                }).ToList();
            else
                return dbOptions.Select(o => new SortOptionModel()
                {
                    SortName = o.SortName,
                    SortType = o.SortType,
                    IsActive = o.IsActiveForFavorites
                }).ToList();
        }
    }
}
