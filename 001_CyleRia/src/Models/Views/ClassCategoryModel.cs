/*
 * Groups a list of classes under one category, with that category's title, id and media filter.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Views
{
    public class ClassCategoryModel
    {
        public List<ClassModel> Classes { get; set; }
        public string CategoryTitle { get; set; }
        public int CategoryId { get; set; }
        public MediaFilterModel MediaFilter { get; set; }
    }
}
