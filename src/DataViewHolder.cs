/*
 * Wraps a cell built by SpecialDataAdapter and finds its WebView (id 1) once, so binding reaches
 * it directly.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace ixnolor
{
	public class DataViewHolder : RecyclerView.ViewHolder
	{		
		public DataViewHolder (View itemView) : base(itemView)
		{
			wv = ((RelativeLayout)itemView).FindViewById<WebView>(1);
		}
		
		public WebView wv
		{
			get;
			private set;
		}
	}
}
