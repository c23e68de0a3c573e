// Stand-in for the StickyListHeaders library (a Xamarin binding): a ListView that puts the adapter's
// header view before the first row of each header id. Headers are not rows: a tap on one does
// nothing, and rows keep their adapter positions for ItemClick.
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StickyListHeaders
{
    public interface IStickyListHeadersAdapter : IListAdapter
    {
        View GetHeaderView(int position, View convertView, ViewGroup parent);
        long GetHeaderId(int position);
    }

    public class StickyListHeadersListView : ListView
    {
        public StickyListHeadersListView(Context context) : base(context) { }

        public new IStickyListHeadersAdapter Adapter
        {
            get { return base.Adapter as IStickyListHeadersAdapter; }
            set { base.Adapter = value; }
        }

        // The adapter as set (the library's wrapper hands the same rows on).
        public IListAdapter WrappedAdapter { get { return base.Adapter; } }

        // Nothing waits for a notification here: rows are asked for when the adapter is set or notified.

        internal override void Populate()
        {
            RemoveAllViews();
            Rows.Clear();
            IListAdapter adapter = base.Adapter;
            if (adapter == null) return;
            IStickyListHeadersAdapter sticky = adapter as IStickyListHeadersAdapter;
            // Every row is built at once with a null convertView; a ListView builds only the
            // visible rows and hands recycled views back.
            for (int i = 0; i < adapter.Count; i++)
            {
                if (sticky != null && (i == 0 || sticky.GetHeaderId(i) != sticky.GetHeaderId(i - 1)))
                {
                    View header = sticky.GetHeaderView(i, null, this);
                    if (header.Parent != null) ((ViewGroup)header.Parent).RemoveView(header);
                    AddView(header);
                }
                View row = adapter.GetView(i, null, this);
                if (row.Parent != null) ((ViewGroup)row.Parent).RemoveView(row);
                Rows.Add(row);
                AddView(row);
            }
        }
    }
}
