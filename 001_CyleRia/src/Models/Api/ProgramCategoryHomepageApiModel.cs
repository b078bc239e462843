/*
 * Pairs a program category's id and title with its programs for home page listings.
 */
namespace CyleRia.Models.Api
{
    public class ProgramCategoryHomepageApiModel
    {
        public int CategoryId { get; set; }

        public string CategoryTitle { get; set; }

        public ProgramCollectionApiModel ProgramList { get; set; }
    }
}
