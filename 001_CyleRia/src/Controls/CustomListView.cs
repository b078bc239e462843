/*
 * A ListView using RecycleElement caching whose FireScrollEvent passes a vertical offset to
 * OnScroll subscribers.
 */
using System;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    public class CustomListView: ListView
    {
        public event EventHandler<int> OnScroll;

        public CustomListView():base(ListViewCachingStrategy.RecycleElement)
        {
        }

        public void FireScrollEvent(int y)
        {
            OnScroll?.Invoke(this, y);
        }
    }
}
