/*
 * Holds one page of classes; the paging counts are nullable, so a response can leave them out.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    public class ClassesCollectionApiModel
    {
        public List<ClassApiModel> Classes { get; set; }

        public int? PageNum { get; set; }

        public int? NumPerPage { get; set; }

        public int? TotalPages { get; set; }

        public int? TotalClasses { get; set; }
    }
}
