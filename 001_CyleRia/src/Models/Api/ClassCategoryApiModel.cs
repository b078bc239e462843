/*
 * Groups one category's classes for a listing, with flags for which media kinds the listing's
 * filter includes.
 */
namespace CyleRia.Models.Api
{
    public class ClassCategoryApiModel
    {
        public int CategoryId { get; set; }

        public string CategoryTitle { get; set; }

        public ClassesCollectionApiModel ClassList { get; set; }

        public bool FilterIncludeAudio { get; set; }

        public bool FilterIncludeVideo { get; set; }

        public bool FilterIncludeAudioWithSlides { get; set; }
    }
}
