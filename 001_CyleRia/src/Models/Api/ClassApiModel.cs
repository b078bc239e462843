/*
 * Holds one class as received from the API, with its reviews and its related classes nested inside
 * it. Because RelatedItems uses this same type, each related class can carry its own reviews and
 * related items in turn.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    /// <summary>
    /// Length is a TimeSpan string; LengthInMins is the fallback when it does not parse.
    /// MediaType is "AUDIO", "VIDEO" or "SLIDE".
    /// </summary>
    public class ClassApiModel
    {
        public int ID { get; set; }

        public int ParentID { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ThumbnailUrl { get; set; }

        public string ImageUrl { get; set; }

        public string Level { get; set; }

        public string Intensity { get; set; }

        public string Length { get; set; }

        public int? LengthInMins { get; set; }

        /// <summary>
        /// Rating is a double here, while each review's Rating is an int.
        /// </summary>
        public double Rating { get; set; }

        public string PrimaryCategory { get; set; }

        /// <summary>
        /// Sits alongside PrimaryCategory and can be null when the response leaves it out.
        /// </summary>
        public IEnumerable<string> AdditionalCategories { get; set; }

        public string Teacher { get; set; }

        public string StreamURL { get; set; }

        public string PreviewURL { get; set; }

        public string Props { get; set; }

        public string MediaType { get; set; }

        public string ShareURL { get; set; }

        public string SupportingMediaURL { get; set; }

        public string DownloadURL { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsFavorite { get; set; }

        public string MyNotes { get; set; }

        public List<ReviewApiModel> Reviews { get; set; }

        /// <summary>
        /// Can be null when the response has no related items.
        /// </summary>
        public List<ClassApiModel> RelatedItems { get; set; }
    }
}
