using Xamarin.Forms;

namespace CyleRia.Controls.Tablet
{
    /// <summary>
    /// Scroll view for the tablet class grids; this class only marks it, the platform renderer
    /// lets long presses on its items keep the gesture instead of scrolling.
    /// </summary>
    public class CustomScrollView : ScrollView
    {
    }
}
