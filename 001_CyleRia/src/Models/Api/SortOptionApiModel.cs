/*
 * One sort choice: the name to show and the SortType value that identifies it.
 */
namespace CyleRia.Models.Api
{
    public class SortOptionApiModel
    {
        public string SortName { get; set; }

        public string SortType { get; set; }
    }
}
