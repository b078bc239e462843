using Xamarin.Forms;

namespace CyleRia.Controls
{
    /// <summary>
    /// Button whose text may wrap onto several lines instead of being cut; this class only marks
    /// the button, the platform renderer lets the text wrap.
    /// </summary>
    public class WordWrapButton : Button
    {
    }
}
