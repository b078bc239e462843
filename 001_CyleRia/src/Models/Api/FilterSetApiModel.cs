/*
 * Lists the filter options for each facet, plus the sort options. Focuses uses its own
 * FilterFocusApiModel, while the other facets share FilterItemApiModel.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    public class FilterSetApiModel
    {
        public List<FilterItemApiModel> Styles { get; set; }

        public List<FilterItemApiModel> Teachers { get; set; }

        public List<FilterItemApiModel> Levels { get; set; }

        public List<FilterItemApiModel> Intensities { get; set; }

        public List<FilterFocusApiModel> Focuses { get; set; }

        public List<SortOptionApiModel> SortOptions { get; set; }
    }
}
