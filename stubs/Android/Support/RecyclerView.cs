// Stand-in for the Android Support v7 RecyclerView (Android.Support.V7.Widget): like ListView, it asks
// its adapter for a view holder for every position when the adapter is set or notified and keeps the
// item views as children, so the screen shows every card. It keeps a first visible position that
// scrolling sets; a scroll raises the scroll listeners on the next UI turn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private Adapter m_adapter;
        private LayoutManager m_layout;
        private readonly Observer m_observer;
        private readonly List<OnScrollListener> m_scrollListeners = new List<OnScrollListener>();
        private readonly List<ViewHolder> m_holders = new List<ViewHolder>();
        private int m_iFirst;

        public RecyclerView(Context context) : base(context) { m_observer = new Observer(this); }

        public void SetLayoutManager(LayoutManager layout)
        {
            if (m_layout != null) m_layout.m_rv = null;
            m_layout = layout;
            // A layout manager still held by another list is silently moved here; Android throws
            // IllegalArgumentException for it.
            if (m_layout != null) m_layout.m_rv = this;
            // Items are bound right away, not on a later layout pass as on Android.
            Populate();
        }

        public LayoutManager GetLayoutManager() { return m_layout; }

        public void SetAdapter(Adapter adapter)
        {
            m_adapter?.UnregisterAdapterDataObserver(m_observer);
            m_adapter = adapter;
            m_adapter?.RegisterAdapterDataObserver(m_observer);
            m_holders.Clear();
            m_iFirst = 0;
            Populate();
        }

        public Adapter GetAdapter() { return m_adapter; }

        public void AddOnScrollListener(OnScrollListener listener) { m_scrollListeners.Add(listener); }
        public void RemoveOnScrollListener(OnScrollListener listener) { m_scrollListeners.Remove(listener); }

        // A jump: the listeners hear onScrolled(0, 0), as after Android's next layout, then the idle state.
        public void ScrollToPosition(int position) { Scroll(position, -1); }

        /// <summary>
        /// The whole distance arrives in one onScrolled call, where Android's animation reports it
        /// in many steps.
        /// </summary>
        public void SmoothScrollToPosition(int position) { Scroll(position, ScrollStateSettling); }

        // What the user's drag does (for the host): the list scrolls to the position and settles.
        internal void ScrollTo(int position) { Scroll(position, ScrollStateDragging); }

        internal int ItemCount { get { return m_adapter == null ? 0 : m_adapter.ItemCount; } }
        internal int FirstVisible { get { return m_holders.Count == 0 ? NoPosition : m_iFirst; } }
        internal int LastVisible { get { return m_holders.Count == 0 ? NoPosition : Math.Min(m_holders.Count - 1, m_iFirst + PerScreen(true) - 1); } }
        internal int LastCompletelyVisible { get { return m_holders.Count == 0 ? NoPosition : Math.Min(m_holders.Count - 1, m_iFirst + PerScreen(false) - 1); } }
        internal IList<ViewHolder> Holders { get { return m_holders; } }

        // How many items the list shows at once, from the sizes in the layout params (1 when unknown).
        private int PerScreen(bool bPartly)
        {
            bool bHorizontal = m_layout != null && m_layout.CanScrollHorizontally();
            int iList = bHorizontal ? Width : Height;
            int iItem = m_holders.Count == 0 ? 0 : (bHorizontal ? m_holders[0].ItemView.Width : m_holders[0].ItemView.Height);
            if (iList <= 0 || iItem <= 0) return 1;
            return Math.Max(1, bPartly ? (iList + iItem - 1) / iItem : iList / iItem);
        }

        private void Scroll(int position, int iState)
        {
            if (position < 0 || position >= ItemCount) return;
            int iOld = m_iFirst;
            m_iFirst = Math.Min(position, Math.Max(0, m_holders.Count - PerScreen(false)));
            int iDelta = m_iFirst - iOld;
            bool bHorizontal = m_layout != null && m_layout.CanScrollHorizontally();
            // The step is the first item's width or height, so items of other sizes give deltas
            // that differ from Android's pixel counts.
            int iStep = m_holders.Count == 0 ? 0 : (bHorizontal ? m_holders[0].ItemView.Width : m_holders[0].ItemView.Height);
            int dx = iState < 0 || !bHorizontal ? 0 : iDelta * iStep;
            int dy = iState < 0 || bHorizontal ? 0 : iDelta * iStep;
            Host.Post(() =>
            {
                if (iState > 0) DispatchScrollState(iState);
                foreach (OnScrollListener l in m_scrollListeners.ToList()) l.OnScrolled(this, dx, dy);
                // Idle is dispatched even when the state was already idle, where Android reports a
                // state only when it changes.
                DispatchScrollState(ScrollStateIdle);
            });
        }

        private void DispatchScrollState(int iState)
        {
            foreach (OnScrollListener l in m_scrollListeners.ToList()) l.OnScrollStateChanged(this, iState);
        }

        // Binds a holder for every position (reusing the old holders of the same view type) and keeps
        // the item views as children. Nothing is laid out without a layout manager.
        internal void Populate()
        {
            List<ViewHolder> pool = m_holders.ToList();
            int iOldFirst = FirstVisible, iOldLast = LastVisible;
            RemoveAllViews();
            m_holders.Clear();
            if (m_adapter == null || m_layout == null) return;
            for (int i = 0; i < m_adapter.ItemCount; i++)
            {
                int iType = m_adapter.GetItemViewType(i);
                ViewHolder h = pool.FirstOrDefault(x => x.ItemViewType == iType);
                if (h != null)
                {
                    pool.Remove(h);
                }
                else
                {
                    h = m_adapter.OnCreateViewHolder(this, iType);
                    h.ItemViewType = iType;
                }
                h.AdapterPosition = i;
                m_adapter.OnBindViewHolder(h, i);
                if (h.ItemView.Parent != null) ((ViewGroup)h.ItemView.Parent).RemoveView(h.ItemView);
                m_holders.Add(h);
                AddView(h.ItemView);
            }
            m_iFirst = Math.Max(0, Math.Min(m_iFirst, m_holders.Count - PerScreen(false)));
            foreach (ViewHolder h in pool) h.AdapterPosition = NoPosition;
            // Android reports onScrolled(0, 0) when a layout changes the range of visible items.
            if (FirstVisible != iOldFirst || LastVisible != iOldLast)
            {
                Host.Post(() =>
                {
                    foreach (OnScrollListener l in m_scrollListeners.ToList()) l.OnScrolled(this, 0, 0);
                });
            }
        }

        internal override string Describe() { return null; }

        private class Observer : AdapterDataObserver
        {
            private RecyclerView m_rv;
            public Observer(RecyclerView rv) { m_rv = rv; }
            /// <summary>
            /// Runs Populate inside NotifyDataSetChanged, so binding is done before that call
            /// returns; Android only requests a layout.
            /// </summary>
            public override void OnChanged() { m_rv.Populate(); }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<AdapterDataObserver> m_observers = new List<AdapterDataObserver>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) { return 0; }
            public virtual long GetItemId(int position) { return NoPosition; }

            public void RegisterAdapterDataObserver(AdapterDataObserver observer) { m_observers.Add(observer); }
            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) { m_observers.Remove(observer); }

            public void NotifyDataSetChanged()
            {
                foreach (AdapterDataObserver o in m_observers.ToList()) o.OnChanged();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                if (itemView == null) throw new ArgumentException("itemView may not be null");
                ItemView = itemView;
            }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = NoPosition;
            /// <summary>
            /// Always equal to AdapterPosition here; Android's can differ while adapter changes
            /// wait for a layout.
            /// </summary>
            public int LayoutPosition { get { return AdapterPosition; } }
            public int ItemViewType { get; internal set; }
        }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        // Places the items: the stand-in keeps no pixel positions, only the first visible position.
        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView m_rv;

            public int ItemCount { get { return m_rv == null ? 0 : m_rv.ItemCount; } }
            /// <summary>
            /// Always zero; Android returns the RecyclerView's padding.
            /// </summary>
            public int PaddingLeft { get { return 0; } }
            public int PaddingTop { get { return 0; } }
            public virtual bool CanScrollHorizontally() { return false; }
            public virtual bool CanScrollVertically() { return false; }
            public virtual void ScrollToPosition(int position) { m_rv?.ScrollToPosition(position); }

            // The attached children are the items on the screen.
            public int ChildCount { get { return m_rv == null || m_rv.FirstVisible < 0 ? 0 : m_rv.LastVisible - m_rv.FirstVisible + 1; } }
            public View GetChildAt(int index) { return index < 0 || index >= ChildCount ? null : m_rv.Holders[m_rv.FirstVisible + index].ItemView; }

            public int GetPosition(View view)
            {
                ViewHolder h = m_rv?.Holders.FirstOrDefault(x => x.ItemView == view);
                return h == null ? NoPosition : h.AdapterPosition;
            }

            // Every item is a child here, so any position in range has its view.
            public virtual View FindViewByPosition(int position)
            {
                if (m_rv == null || position < 0 || position >= m_rv.Holders.Count) return null;
                return m_rv.Holders[position].ItemView;
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }
        /// <summary>
        /// Only stored; items still run from the start, where Android lays them out from the end.
        /// </summary>
        public bool ReverseLayout { get; set; }

        public override bool CanScrollHorizontally() { return Orientation == Horizontal; }
        public override bool CanScrollVertically() { return Orientation == Vertical; }

        public int FindFirstVisibleItemPosition() { return m_rv == null ? RecyclerView.NoPosition : m_rv.FirstVisible; }
        /// <summary>
        /// Same as the first visible position, as the first item is never partly scrolled off here.
        /// </summary>
        public int FindFirstCompletelyVisibleItemPosition() { return m_rv == null ? RecyclerView.NoPosition : m_rv.FirstVisible; }
        public int FindLastVisibleItemPosition() { return m_rv == null ? RecyclerView.NoPosition : m_rv.LastVisible; }
        public int FindLastCompletelyVisibleItemPosition() { return m_rv == null ? RecyclerView.NoPosition : m_rv.LastCompletelyVisible; }

        // No pixel positions: the item at the position becomes the first one shown.
        public void ScrollToPositionWithOffset(int position, int offset) { ScrollToPosition(position); }
    }

    // Snaps the list to an item when a scroll comes to rest. The stand-in has no pixel positions, so
    // when the list has moved it asks FindSnapView and makes that item the first one shown.
    public abstract class SnapHelper : Java.Lang.Object
    {
        private RecyclerView m_rv;
        private SnapListener m_listener;

        public virtual void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (m_rv == recyclerView) return;
            if (m_rv != null) m_rv.RemoveOnScrollListener(m_listener);
            m_rv = recyclerView;
            if (m_rv == null) return;
            m_listener = new SnapListener(this);
            // Android's attach also snaps to the current item at once and takes over the fling
            // listener; here only the scroll listener is added.
            m_rv.AddOnScrollListener(m_listener);
        }

        public abstract int[] CalculateDistanceToFinalSnap(RecyclerView.LayoutManager layoutManager, View targetView);
        public abstract View FindSnapView(RecyclerView.LayoutManager layoutManager);
        public abstract int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY);

        private void SnapToTargetExistingView()
        {
            RecyclerView.LayoutManager lm = m_rv?.GetLayoutManager();
            if (lm == null) return;
            View v = FindSnapView(lm);
            if (v == null) return;
            int iPosition = lm.GetPosition(v);
            if (iPosition != RecyclerView.NoPosition && iPosition != m_rv.FirstVisible) m_rv.SmoothScrollToPosition(iPosition);
        }

        private class SnapListener : RecyclerView.OnScrollListener
        {
            private SnapHelper m_helper;
            private bool m_bScrolled;
            public SnapListener(SnapHelper helper) { m_helper = helper; }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                if (dx != 0 || dy != 0) m_bScrolled = true;
            }

            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                if (newState == RecyclerView.ScrollStateIdle && m_bScrolled)
                {
                    m_bScrolled = false;
                    m_helper.SnapToTargetExistingView();
                }
            }
        }
    }
}
