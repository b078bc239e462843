/*
 * A ListView that recycles its row cells through RecycleElement caching when created without
 * arguments.
 */
using Xamarin.Forms;

namespace CyleRia.Controls
{
	public class ClassDetailsListView : ListView
	{
		public ClassDetailsListView()
			: this(ListViewCachingStrategy.RecycleElement)
		{
		}

		public ClassDetailsListView(ListViewCachingStrategy recycleElement)
			: base(recycleElement)
		{
		}
	}
}
