/*
 * Keeps sorting options and two parallel sets of filter state, one for all classes and one for
 * favorites, in the local Realm database. Favorites options live in their own type but are
 * returned as FilterOptionItemDbModel through FilterMapper, so callers see one shape for both
 * targets. InsertOrUpdateFilterOptions rebuilds both option sets from the server's filter set and
 * carries IsSelected over by Id. SaveFilterState writes the user's current choices over those
 * sets. Each sorting option has one flag per target, and UpdateSortingOptionState moves it.
 */
using System.Collections.Generic;
using System.Linq;
using Realms;
using CyleRia.Contracts.Repositories;
using CyleRia.Helpers;
using CyleRia.Helpers.Mappers;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Repositories
{
    public class FilterRepository : RepositoryBase, IFilterRepository
    {
        public void InsertOrUpdateSortingOptions(List<SortOptionDbModel> sortOptions)
        {
            LogHelper.Debug("Started");

            DbInstanse.Write(() =>
            {
                // Upsert by primary key: options already stored are updated (keeping the user's
                // choice), and stored options absent from the list stay as they are.
                foreach (var item in sortOptions)
                {
                    // A stored option keeps the user's choice, as filter options keep IsSelected.
                    var stored = DbInstanse.Find<SortOptionDbModel>(item.SortType);
                    // A sort type not stored yet keeps whatever flags the caller set on it.
                    if (stored != null)
                    {
                        item.IsActiveForAllClasses = stored.IsActiveForAllClasses;
                        item.IsActiveForFavorites = stored.IsActiveForFavorites;
                    }
                    DbInstanse.Add(item, true);
                }
            });

            LogHelper.Debug("Finished");
        }

        public List<SortOptionDbModel> GetSortingOptions()
        {
            LogHelper.Debug("Started");
            var result = DbInstanse.All<SortOptionDbModel>().ToList();
            LogHelper.Debug("Finished");

            return result;
        }

        /// <summary>
        /// One row per target type can exist, as written by SaveFilterState; this returns the first
        /// row with a matching FilterTargetType, or null if none was saved.
        /// </summary>
        public FilterParametersDbModel GetFilterParameters(FilterTargetTypeEnum targetType)
        {
            LogHelper.Debug("Started");
            var result = DbInstanse.All<FilterParametersDbModel>().Where(p => p.FilterTargetType == (int)targetType).FirstOrDefault();
            LogHelper.Debug("Finished");

            return result;
        }

        /// <summary>
        /// Any target other than AllClasses reads the favorites type, and FilterMapper converts
        /// those rows so both targets return the same type. With selectedOnly, the IsSelected test
        /// runs in the Realm query before conversion.
        /// </summary>
        public List<FilterOptionItemDbModel> GetFilterOptions(FilterTargetTypeEnum targetType, bool selectedOnly = false)
        {
            LogHelper.Debug();
            if (selectedOnly)
            {
                if (targetType == FilterTargetTypeEnum.AllClasses)
                {
                    return DbInstanse
                        .All<FilterOptionItemDbModel>()
                        .Where(o => o.IsSelected == true)
                        .ToList();
                }
                else
                {
                    var options = DbInstanse
                        .All<FavoritesFilterOptionItemDbModel>()
                        .Where(o => o.IsSelected == true)
                        .ToList();
                    return FilterMapper.FavoriteFilterOptionItemsDbModelToFilterOptionItemsDbModel(options);
                }
            }

            if (targetType == FilterTargetTypeEnum.AllClasses)
            {
                return DbInstanse
                    .All<FilterOptionItemDbModel>()
                    .ToList();
            }
            else
            {
                var options = DbInstanse
                    .All<FavoritesFilterOptionItemDbModel>()
                    .ToList();
                return FilterMapper.FavoriteFilterOptionItemsDbModelToFilterOptionItemsDbModel(options);
            }
        }

        public void SaveFilterState(FilterModel filter, FilterTargetTypeEnum targetType)
        {
            LogHelper.Debug("Started");

            if (filter == null)
            {
                return;
            }

            // The target type is stamped on the mapped row before the upsert because the mapper
            // receives only the filter; GetFilterParameters later selects by this value.
            FilterParametersDbModel parametersItem = FilterMapper.FilterModelToFilterParametersDbModel(filter);
            parametersItem.FilterTargetType = (int)targetType;
            DbInstanse.Write(() =>
            {
                DbInstanse.Add(parametersItem, true);
            });
            
            // Options go to the AllClasses type or, for any other target, to the favorites type,
            // in a transaction separate from the parameters.
            if (targetType == FilterTargetTypeEnum.AllClasses)
            {
                var allAllClassesOptions = FilterMapper.FilterModelToFilterOptionsItemDbModel(filter);
                SaveFilterState(allAllClassesOptions);
            }
            else
            {
                var favoritesOptions = FilterMapper.FilterModelToFavoriteFilterOptionsItemDbModel(filter);
                SaveFilterState(favoritesOptions);                
            }
            LogHelper.Debug("Finished");
        }

        /// <summary>
        /// Upserts each option by primary key in one transaction; stored options not in the list
        /// are kept.
        /// </summary>
        private void SaveFilterState<T>(List<T> allOptions) where T : RealmObject
        {
            LogHelper.Debug("Started");

            DbInstanse.Write(() =>
            {
                foreach (var item in allOptions)
                {
                    DbInstanse.Add(item, true);
                }
            });

            LogHelper.Debug("Finished");
        }

        /// <summary>
        /// Rebuilds the all-classes options and then the favorites options from the same server
        /// set; each type keeps its own IsSelected values.
        /// </summary>
        public void InsertOrUpdateFilterOptions(FilterSetApiModel filterSet)
        {
            LogHelper.Debug("Started");

            InsertOrUpdateFilterOptions<FilterOptionItemDbModel>(filterSet);
            InsertOrUpdateFilterOptions<FavoritesFilterOptionItemDbModel>(filterSet);

            LogHelper.Debug("Finished");
        }

        /// <summary>
        /// A null set leaves the stored options untouched. Old rows are read first so AddOptions
        /// can copy their IsSelected into new unmanaged objects before RemoveAll deletes them;
        /// options missing from the new set disappear.
        /// </summary>
        private void InsertOrUpdateFilterOptions<T>(FilterSetApiModel filterSet) where T : RealmObject
        {
            if (filterSet == null)
            {
                return;
            }

            List<T> allOptionsOld = DbInstanse.All<T>().ToList();
            List<T> allOptionsNew = new List<T>();

            // AddOptions returns a fresh list made by Cast().ToList(), not the list passed in, so
            // each result must be assigned back or the items just added would be lost.
            allOptionsNew = AddOptions<T>(allOptionsOld, allOptionsNew, FilterType.Style, filterSet.Styles);
            allOptionsNew = AddOptions<T>(allOptionsOld, allOptionsNew, FilterType.Teacher, filterSet.Teachers);
            allOptionsNew = AddOptions<T>(allOptionsOld, allOptionsNew, FilterType.Level, filterSet.Levels);
            allOptionsNew = AddOptions<T>(allOptionsOld, allOptionsNew, FilterType.Intensity, filterSet.Intensities);
            // Focus items are added per category, with the category name stored on each one.
            foreach (var item in filterSet.Focuses)
            {
                allOptionsNew = AddOptions<T>(allOptionsOld, allOptionsNew, FilterType.Focus, item.FilterItems, item.CategoryName);
            }

            DbInstanse.Write(() =>
            {
                DbInstanse.RemoveAll<T>();
                foreach (var item in allOptionsNew)
                {
                    DbInstanse.Add(item, true);
                }
            });
        }

        /// <summary>
        /// Dispatches on the runtime type of T. Any T other than the favorites type is treated as
        /// FilterOptionItemDbModel, and Cast throws if the lists hold something else.
        /// </summary>
        private List<T> AddOptions<T>(List<T> allOptionsOld, List<T> allOptionsNew, FilterType filterType, List<FilterItemApiModel> items, string category = null)
        {
            if (typeof(T) == typeof(FavoritesFilterOptionItemDbModel))
            {
                List<FavoritesFilterOptionItemDbModel> updatedOptions = AddFavoritesOptions(allOptionsOld.Cast<FavoritesFilterOptionItemDbModel>().ToList(), allOptionsNew.Cast<FavoritesFilterOptionItemDbModel>().ToList(), filterType, items, category);
                return updatedOptions.Cast<T>().ToList();            
            }

            //FilterOptionItemDbModel
            List<FilterOptionItemDbModel> updatedAllClassesOptions = AddAllClassesOptions(allOptionsOld.Cast<FilterOptionItemDbModel>().ToList(), allOptionsNew.Cast<FilterOptionItemDbModel>().ToList(), filterType, items, category);
            return updatedAllClassesOptions.Cast<T>().ToList();
        }

        /// <summary>
        /// Appends one option per API item, taking IsSelected from the stored option with the same
        /// Id, matched on Id alone, or false when there is none. For example, stored Id 5 selected
        /// and API items 5 and 7 give 5 selected and 7 unselected.
        /// </summary>
        private List<FavoritesFilterOptionItemDbModel> AddFavoritesOptions(List<FavoritesFilterOptionItemDbModel> allOptionsOld, List<FavoritesFilterOptionItemDbModel> allOptionsNew, FilterType filterType, List<FilterItemApiModel> items, string category = null)
        {
            foreach (var option in items)
            {
                var item = allOptionsOld.FirstOrDefault(i => i.Id == option.ID);
                allOptionsNew.Add(new FavoritesFilterOptionItemDbModel
                {
                    Type = (int)filterType,
                    Id = option.ID,
                    Category = category,
                    FilterItemName = option.FilterItemName,
                    IsSelected = item == null ? false : item.IsSelected
                });
            }

            return allOptionsNew;
        }

        /// <summary>
        /// Same as AddFavoritesOptions, but builds FilterOptionItemDbModel rows for the all-classes
        /// target.
        /// </summary>
        private List<FilterOptionItemDbModel> AddAllClassesOptions(List<FilterOptionItemDbModel> allOptionsOld, List<FilterOptionItemDbModel> allOptionsNew, FilterType filterType, List<FilterItemApiModel> items, string category = null)
        {
            foreach (var option in items)
            {
                var item = allOptionsOld.FirstOrDefault(i => i.Id == option.ID);
                allOptionsNew.Add(new FilterOptionItemDbModel
                {
                    Type = (int)filterType,
                    Id = option.ID,
                    Category = category,
                    FilterItemName = option.FilterItemName,
                    IsSelected = item == null ? false : item.IsSelected
                });
            }

            return allOptionsNew;
        }

        /// <summary>
        /// Keeps one active sort option per target: the current option loses its flag and the
        /// chosen one gains it. Both changes run inside a write transaction because the options
        /// from GetSortingOptions are live Realm objects. For example, with A active for favorites
        /// and B chosen, A turns off and B turns on; choosing A again clears and resets the same
        /// flag. Other target values change nothing.
        /// </summary>
        public void UpdateSortingOptionState(SortOptionModel sortOption, FilterTargetTypeEnum targetType)
        {
            LogHelper.Debug("Started");

            List<SortOptionDbModel> originalOptions = GetSortingOptions();
            SortOptionDbModel currentSelected = null;
            var newSelected = originalOptions.FirstOrDefault(s => s.SortType == sortOption.SortType);

            DbInstanse.Write(() =>
            {
                if (targetType == FilterTargetTypeEnum.AllClasses)
                {
                    currentSelected = originalOptions.FirstOrDefault(s => s.IsActiveForAllClasses);
                    if (currentSelected != null)
                    {
                        currentSelected.IsActiveForAllClasses = false;
                    }
                    newSelected.IsActiveForAllClasses = true;
                }
                else if (targetType == FilterTargetTypeEnum.Favorites)
                {
                    currentSelected = originalOptions.FirstOrDefault(s => s.IsActiveForFavorites);
                    if (currentSelected != null)
                    {
                        currentSelected.IsActiveForFavorites = false;
                    }
                    newSelected.IsActiveForFavorites = true;
                }
            });

            LogHelper.Debug("Finished");
        }
    }
}
