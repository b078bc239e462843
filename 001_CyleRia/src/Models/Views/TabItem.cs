/*
 * Plain data for a tab's title, index and selection.
 */
namespace CyleRia.Models.Views
{
    public class TabItem
    {
        public string Title { get; set; }

        public int TabIndex { get; set; }

        public bool IsSelected { get; set; }
    }
}
