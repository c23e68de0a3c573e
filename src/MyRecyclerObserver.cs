/*
 * Adapter observer for a RecyclerView whose OnChanged only defers to the base implementation,
 * adding nothing.
 */
using Android.Content;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace ixnolor
{
    public class MyRecyclerObserver : RecyclerView.AdapterDataObserver
	{
		public override void OnChanged()
		{
			base.OnChanged();
		}

	}
}
