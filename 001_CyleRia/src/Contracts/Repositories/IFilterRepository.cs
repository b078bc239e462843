/*
 * Storage contract for filter and sort settings. Unlike the downloads filter repository,
 * parameters, options, saved state and the chosen sort option are scoped by FilterTargetTypeEnum.
 * The sort option list and the API filter set are stored without a target, so one list serves
 * every target.
 */
using System.Collections.Generic;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Contracts.Repositories
{
    public interface IFilterRepository
    {
        List<SortOptionDbModel> GetSortingOptions();
        void InsertOrUpdateSortingOptions(List<SortOptionDbModel> sortOptions);
        FilterParametersDbModel GetFilterParameters(FilterTargetTypeEnum targetType);
        List<FilterOptionItemDbModel> GetFilterOptions(FilterTargetTypeEnum targetType, bool selectedOnly = false);
        void SaveFilterState(FilterModel filter, FilterTargetTypeEnum targetType);
        void InsertOrUpdateFilterOptions(FilterSetApiModel filterSet);
        void UpdateSortingOptionState(SortOptionModel sortOption, FilterTargetTypeEnum targetType);
    }
}
