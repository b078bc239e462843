/*
 * Picks which class list a filter applies to: all classes, favorites or downloads.
 */
namespace CyleRia.Models.Enums
{
    public enum FilterTargetTypeEnum
    {
        AllClasses,
        Favorites,
        Downloads
    }
}
