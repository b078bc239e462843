/*
 * Carries the filter choices sent when querying classes. Each facet is a list of option ids, and
 * alongside them come a length range in minutes, media-kind switches, a favorites-only switch, a
 * keyword and a sort type.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    /// <summary>
    /// Body of the class query; the lists hold filter option ids.
    /// </summary>
    public class ClassFiltersApiModel
    {
        public List<string> Styles { get; set; }

        public List<string> Teachers { get; set; }

        public List<string> Levels { get; set; }

        public List<string> Intensities { get; set; }

        public List<string> Focuses { get; set; }

        /// <summary>
        /// Together with MinimumLengthMins, this bounds class length in minutes. Both are int, so
        /// an unset bound goes out as 0.
        /// </summary>
        public int MaximumLengthMins { get; set; }

        public int MinimumLengthMins { get; set; }

        public bool IncludeAudio { get; set; }

        public bool IncludeVideo { get; set; }

        public bool IncludeAudioWithSlides { get; set; }

        public bool FavoritesOnly { get; set; }

        public string KeywordSearch { get; set; }

        public string SortType { get; set; }
    }
}
