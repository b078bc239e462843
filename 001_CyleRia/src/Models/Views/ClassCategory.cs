/*
 * Holds a class category's name and whether it is a main category.
 */
namespace CyleRia.Models.Views
{
    public class ClassCategory
    {
        public string Name { get; set; }
        public bool IsMainCategory { get; set; }
    }
}
