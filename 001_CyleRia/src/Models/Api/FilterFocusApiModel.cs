using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    /// <summary>
    /// One named group of focus options in FilterSetApiModel.Focuses.
    /// </summary>
    public class FilterFocusApiModel
    {
        public string CategoryName { get; set; }

        public List<FilterItemApiModel> FilterItems { get; set; }
    }
}
