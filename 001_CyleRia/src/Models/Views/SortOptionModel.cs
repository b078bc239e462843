/*
 * Plain data for one sort choice and whether it is active.
 */
using CyleRia.Models.Enums;

namespace CyleRia.Models.Views
{
    public class SortOptionModel
    {
        public string SortType { get; set; }

        public string SortName { get; set; }

        public bool IsActive { get; set; }
    }
}
