/*
 * Builds a page from its XAML markup; the constructor adds no further behaviour.
 */
using CyleRia.Controls;

namespace CyleRia.Views
{
    public partial class SubscriptionDetailsPage : CustomContentPage
    {
        public SubscriptionDetailsPage()
        {
            InitializeComponent();
        }
    }
}
