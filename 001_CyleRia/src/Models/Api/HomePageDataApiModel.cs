/*
 * Home page content from the API: class listings grouped by category and program listings grouped
 * by category.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    public class HomePageDataApiModel
    {
        public List<ClassCategoryApiModel> PageClassListings { get; set; }

        public List<ProgramCategoryHomepageApiModel> PageProgramListings { get; set; }
    }
}
