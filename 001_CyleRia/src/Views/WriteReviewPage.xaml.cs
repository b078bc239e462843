/*
 * Code-behind for a XAML page derived from CustomContentPage; constructing it only loads the
 * markup-defined layout.
 */
namespace CyleRia.Views
{
    public partial class WriteReviewPage : CyleRia.Controls.CustomContentPage
    {
        public WriteReviewPage()
        {
            InitializeComponent();
        }
    }
}
