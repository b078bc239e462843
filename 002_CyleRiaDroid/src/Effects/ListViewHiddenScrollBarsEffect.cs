/*
 * Hides both scroll bars of an Android ListView when attached; any other control type, or a null
 * control, is left untouched, and detaching changes nothing.
 */
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace CyleRia.Droid.Effects
{
    public class ListViewHiddenScrollBarsEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Control != null)
            {
                ListView thisListView = Control as ListView;
                if (thisListView != null)
                {
                    thisListView.VerticalScrollBarEnabled = false;
                    thisListView.HorizontalScrollBarEnabled = false;
                }
            }
        }
        protected override void OnDetached()
        {

        }
    }
}
