/*
 * Realm object storing one class record, keyed by its integer Id, with its text, media links,
 * rating, favorite flag and download state; only the category list is kept outside the database.
 */
using System.Collections.Generic;
using Realms;

namespace CyleRia.Models.Database
{
    public class ClassDbModel : RealmObject
    {
        /// <summary>
        /// Realm lets only one stored object have each Id value.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrl { get; set; }
        public string Authour { get; set; }
        public double RatedStars { get; set; }
        public string Description { get; set; }
        public bool IsFavorite { get; set; }
        public string Level { get; set; }
        public string Intensity { get; set; }
        public string MainCategory { get; set; }
        public int MediaType { get; set; }
        public bool IsEnabled { get; set; }
        public string StreamUrl { get; set; }
        public string DownloadUrl { get; set; }
        public string PreviewStreamURL { get; set; }
        public string Props { get; set; }
        public string ShareUrl { get; set; }
        public string SupportingMediaUrl { get; set; }
        public string Duration { get; set; }
        public int DownloadState { get; set; }
        public string Notes { get; set; }

        /// <summary>
        /// Realm does not store this list. It stays null until code sets it in memory.
        /// </summary>
        [Ignored]
        public List<ClassCategoryDbModel> ClassCatetories { get; set; }

        /// <summary>
        /// The parameterless constructor that Realm uses to create objects is kept from linker
        /// removal.
        /// </summary>
        [Preserve]
        public ClassDbModel()
        {
        }
    }
}
