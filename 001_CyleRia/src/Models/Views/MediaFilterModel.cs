/*
 * Three plain flags selecting which media kinds a filter includes.
 */
namespace CyleRia.Models.Views
{
    public class MediaFilterModel
    {
        public bool FilterIncludeAudio { get; set; }

        public bool FilterIncludeAudioWithSlides { get; set; }

        public bool FilterIncludeVideo { get; set; }
    }
}
