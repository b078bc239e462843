using Realms;

namespace CyleRia.Models.Database
{
    /// <summary>
    /// Realm object without a primary key storing a length range and three nullable media-type
    /// flags, so each flag can also be left unset.
    /// </summary>
    public class DownloadsFilterParametersDbModel : RealmObject
    {
        public int MinimumLength { get; set; }
        public int MaximumLength { get; set; }
        public bool? IncludedAudio { get; set; }
        public bool? IncludeAudioWithSlides { get; set; }
        public bool? IncludeVideo { get; set; }

        [Preserve]
        public DownloadsFilterParametersDbModel()
        {
        }
    }
}
