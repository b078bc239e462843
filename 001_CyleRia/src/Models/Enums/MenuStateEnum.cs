/*
 * Tells whether a menu entry is selected, not selected or not available.
 */
namespace CyleRia.Models.Enums
{
    public enum MenuStateEnum
    {
        NotSelected,
        Selected,
        NotAvailable
    }
}
