/*
 * Plain data for a program category and the programs it contains.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Views
{
    public class ProgramCategoryModel
    {
        public int Id { get; set; }

        public string CategoryName { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public List<ProgramModel> Programs { get; set; }
    }
}
