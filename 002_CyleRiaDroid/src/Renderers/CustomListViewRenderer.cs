/*
 * Reports the native Android list's vertical scroll offset, in density-independent units, to the
 * attached CustomListView on every scroll. The renderer subscribes to the native Scroll event when
 * an element is attached and unsubscribes when the element is removed or the renderer is disposed.
 * Each scroll event rebuilds the offset from the top visible row's position plus cached heights of
 * the rows above it.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using ListView = Xamarin.Forms.ListView;
using CyleRia.Controls;

namespace CyleRia.Droid.Renderers
{
    public class CustomListViewRenderer : UnselectedListViewRenderer
    {
        /// <summary>
        /// Maps adapter position to pixel height, recorded the first time a row is the top visible
        /// child; entries are never replaced or removed.
        /// </summary>
        Dictionary<int, int> listViewItemHeights = new Dictionary<int, int>();

        public CustomListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                if (e.NewElement == null)
                {
                    // Unsubscribing when the element goes away stops the old native list from
                    // raising scroll events into this renderer.
                    Control.Scroll -= Control_Scroll;
                    return;
                }

                Control.Scroll += Control_Scroll;
            }
        }

        void Control_Scroll(object sender, AbsListView.ScrollEventArgs e)
        {
            if (Element is CustomListView listView)
            {
                listView.FireScrollEvent(GetYPosition());
            }
        }

        int GetYPosition()
        {
            if (Control != null)
            {
                View topChild = Control.GetChildAt(0);

                if (topChild == null)
                {
                    return 0;
                }

                int firstVisiblePosition = Control.FirstVisiblePosition;
                // The top child's Top is zero or negative once it is partly scrolled off, so
                // negating it gives the pixels hidden above it, e.g. Top -30 gives 30.
                int scrolledY = -topChild.Top;

                if (!listViewItemHeights.ContainsKey(firstVisiblePosition))
                {
                    listViewItemHeights.Add(firstVisiblePosition, topChild.Height);
                }

                // Rows above the first visible one that were never recorded at the top add nothing
                // to the sum.
                for (int i = 0; i < firstVisiblePosition; i++)
                {
                    if (listViewItemHeights.ContainsKey(i) && listViewItemHeights[i] != 0)
                    {
                        scrolledY += listViewItemHeights[i];
                    }
                }

                var density = Context.Resources.DisplayMetrics.Density;
                // Converts pixels to density-independent units: 30 hidden plus cached rows of 100
                // and 100 gives 230 px, which is 115 at density 2.0.
                return (int)(scrolledY / density);
            }
            return 0;
        }

        void Control_ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            View topChild = Control.GetChildAt(0);

            int scrolledY = -topChild.Top + Control.FirstVisiblePosition * topChild.Height;
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null)
                Control.Scroll -= Control_Scroll;

            base.Dispose(disposing);
        }
    }
}
