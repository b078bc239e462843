/*
 * Contract for measuring a string's width, returned as a double.
 */
namespace CyleRia.Contracts.Helpers
{
    public interface ITextWidthCalculator
    {
        double GetWidth(string text);
    }
}
