/*
 * Storage contract for the downloads filter: reads stored parameters and options, optionally only
 * selected ones, saves a FilterModel's state, and inserts or updates options from a
 * FilterSetApiModel.
 */
using System.Collections.Generic;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Views;

namespace CyleRia.Contracts.Repositories
{
    public interface IDownloadsFilterRepository
    {
        DownloadsFilterParametersDbModel GetFilterParameters();
        List<DownloadsFilterOptionItemDbModel> GetFilterOptions(bool selectedOnly = false);
        void SaveFilterState(FilterModel filter);
        void InsertOrUpdateFilterOptions(FilterSetApiModel filterSet);
    }
}
