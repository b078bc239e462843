/*
 * Keeps the downloads filter in the local Realm database as one parameters row plus one option row
 * per filter item. InsertOrUpdateFilterOptions rebuilds the option rows from the server's filter
 * set and carries each option's IsSelected flag over by Id. SaveFilterState then writes the user's
 * current filter over those rows, and the getters read them back.
 */
using System.Collections.Generic;
using System.Linq;
using CyleRia.Contracts.Repositories;
using CyleRia.Helpers;
using CyleRia.Helpers.Mappers;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Repositories
{
    public class DownloadsFilterRepository : RepositoryBase, IDownloadsFilterRepository
    {
        /// <summary>
        /// Returns null when nothing has been saved; SaveFilterState keeps at most one row.
        /// </summary>
        public DownloadsFilterParametersDbModel GetFilterParameters()
        {
            return DbInstanse.All<DownloadsFilterParametersDbModel>().FirstOrDefault();
        }

        public List<DownloadsFilterOptionItemDbModel> GetFilterOptions(bool selectedOnly = false)
        {
            LogHelper.Debug("Started");

            if (selectedOnly)
            {
                return DbInstanse
                    .All<DownloadsFilterOptionItemDbModel>()
                    .Where(o => o.IsSelected == true)
                    .ToList();
            }

            var result = DbInstanse
                .All<DownloadsFilterOptionItemDbModel>()
                .ToList();

            LogHelper.Debug("Finished");

            return result;
        }

        public void SaveFilterState(FilterModel filter)
        {
            LogHelper.Debug("Started");

            if (filter == null)
            {
                return;
            }

            // Parameters are replaced wholesale: removing every row before adding leaves exactly
            // one, which GetFilterParameters relies on.
            DbInstanse.Write(() =>
            {
                DbInstanse.RemoveAll<DownloadsFilterParametersDbModel>();
                DbInstanse.Add(FilterMapper.FilterModelToDownloadsFilterParametersDbModel(filter));
            });

            // Options are upserted by primary key in a second transaction, so stored options that
            // the mapper does not produce stay as they were.
            var allOptions = FilterMapper.FilterModelToDownloadsFilterOptionsItemDbModel(filter);
            DbInstanse.Write(() =>
            {
                foreach (var item in allOptions)
                {
                    DbInstanse.Add(item, true);
                }               
            });

            LogHelper.Debug("Finished");
        }

        public void InsertOrUpdateFilterOptions(FilterSetApiModel filterSet)
        {
            LogHelper.Debug("Started");

            if (filterSet == null)
            {
                return;
            }

            // Old rows are read first so their IsSelected flags can be copied into new, unmanaged
            // objects before RemoveAll deletes the originals.
            var allOptionsOld = DbInstanse.All<DownloadsFilterOptionItemDbModel>().ToList();
            var allOptionsNew = new List<DownloadsFilterOptionItemDbModel>();

            AddOptions(allOptionsOld, allOptionsNew, FilterType.Style, filterSet.Styles);
            AddOptions(allOptionsOld, allOptionsNew, FilterType.Teacher, filterSet.Teachers);
            AddOptions(allOptionsOld, allOptionsNew, FilterType.Level, filterSet.Levels);
            AddOptions(allOptionsOld, allOptionsNew, FilterType.Intensity, filterSet.Intensities);
            // Each focus category adds its own items tagged with the category name; the other
            // types leave Category null.
            foreach (var item in filterSet.Focuses)
            {
                AddOptions(allOptionsOld, allOptionsNew, FilterType.Focus, item.FilterItems, item.CategoryName);
            }

            DbInstanse.Write(() =>
            {
                DbInstanse.RemoveAll<DownloadsFilterOptionItemDbModel>();
                foreach (var item in allOptionsNew)
                {                  
                    DbInstanse.Add(item, true);
                }
            });

            LogHelper.Debug("Finished");
        }

        /// <summary>
        /// Appends one new option per API item, taking IsSelected from a stored option with the
        /// same Id, matched on Id alone. For example, stored Id 5 selected and API items 5 and 7
        /// give 5 selected and 7 unselected, and a stored Id 9 missing from the API is dropped.
        /// </summary>
        private void AddOptions(List<DownloadsFilterOptionItemDbModel> allOptionsOld, List<DownloadsFilterOptionItemDbModel> allOptionsNew, FilterType filterType, List<FilterItemApiModel> items, string category = null)
        {
            LogHelper.Debug("Started");

            foreach (var option in items)
            {
                var item = allOptionsOld.FirstOrDefault(i => i.Id == option.ID);
                allOptionsNew.Add(new DownloadsFilterOptionItemDbModel
                {
                    Type = (int)filterType,
                    Id = option.ID,
                    Category = category,
                    FilterItemName = option.FilterItemName,
                    IsSelected = item == null ? false : item.IsSelected
                });
            }

            LogHelper.Debug("Finished");
        }
    }
}
