/*
 * Tells whether a base item is a class or a program.
 */
namespace CyleRia.Extensions
{
    public enum BaseItemType
    {
        Class,
        Program
    }
}
