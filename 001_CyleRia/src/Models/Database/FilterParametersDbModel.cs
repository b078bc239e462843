using Realms;

namespace CyleRia.Models.Database
{
    /// <summary>
    /// One row per filter target, keyed by the int value of FilterTargetTypeEnum.
    /// </summary>
    public class FilterParametersDbModel : RealmObject
    {
        [PrimaryKey]
        public int FilterTargetType { get; set; }
        public int MinimumLength { get; set; }
        public int MaximumLength { get; set; }
        public bool? IncludedAudio { get; set; }
        public bool? IncludeAudioWithSlides { get; set; }
        public bool? IncludeVideo { get; set; }
        public string KeywordSearch { get; set; }
        [Preserve]
        public FilterParametersDbModel()
        {
        }
    }
}
