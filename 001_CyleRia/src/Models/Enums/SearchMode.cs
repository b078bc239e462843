/*
 * Tells whether a search runs on filters or on keywords, or is unknown.
 */
namespace CyleRia.Models.Enums
{
    public enum SearchMode
    {
        Unknown,
        FilterMode,
        KeywordsMode
    }
}
