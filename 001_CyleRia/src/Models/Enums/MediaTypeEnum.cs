/*
 * Media formats of a class; AudioWithSlides carries a display label through Description.
 */
using CyleRia.Extensions;

namespace CyleRia.Models.Enums
{
    public enum MediaTypeEnum
    {
        Video = 0,
        Audio = 1,

        [Description("Audio w/ Slides")]
        AudioWithSlides = 2,
        /// <summary>
        /// Gets the implicit value 3, following the explicit values before it.
        /// </summary>
        Unknown
    }
}
