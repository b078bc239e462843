/*
 * Picks which content section a view shows: details, classes or guide.
 */
namespace CyleRia.ViewModels
{
    public enum ContentEnum
    {
        Details,
        Classes,
        Guide
    }
}
