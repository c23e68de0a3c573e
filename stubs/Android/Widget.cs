// Stand-in for Android.Widget: layouts keep their children and rules, text views keep their text
// and colours, lists ask their adapter for every row when it is set or notified and keep the rows
// as children, so the screen shows them and a tap on a row raises ItemClick.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }
    public enum ToastLength { Short = 0, Long = 1 }

    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8,
        AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13,
        CenterHorizontal = 14, CenterVertical = 15, StartOf = 16, EndOf = 17, AlignStart = 18, AlignEnd = 19, AlignParentStart = 20, AlignParentEnd = 21
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; set; }
        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }
        public float WeightSum { get; set; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public GravityFlags Gravity { get; set; }
        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public readonly Dictionary<LayoutRules, int> Rules = new Dictionary<LayoutRules, int>();
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public void AddRule(LayoutRules verb) { Rules[verb] = -1; }
            public void AddRule(LayoutRules verb, int subject) { Rules[verb] = subject; }
            public void RemoveRule(LayoutRules verb) { Rules.Remove(verb); }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        /// <summary>
        /// ScrollTo and FullScroll do nothing here; Android's ScrollView scrolls its content.
        /// </summary>
        public void ScrollTo(int x, int y) { }
        public void FullScroll(FocusSearchDirection direction) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
    }

    public enum FocusSearchDirection { Up = 33, Down = 130 }

    public class TextView : View
    {
        private string m_sText = "";

        public TextView(Context context) : base(context) { }

        public virtual string Text
        {
            get { return m_sText; }
            // Only a real change of text calls OnTextChanged here, and only EditText raises events
            // from it; Android notifies text listeners on every SetText, even with the same text.
            set
            {
                string old = m_sText;
                m_sText = value ?? "";
                if (old != m_sText) OnTextChanged();
            }
        }

        public void SetText(string text, BufferType type) { Text = text; }
        public Android.Text.ISpanned TextFormatted { set { Text = value?.ToString(); } }

        internal virtual void OnTextChanged() { }

        public float TextSize { get; set; } = 14;
        public Color TextColor { get; private set; }
        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public Typeface Typeface { get; private set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        public bool AllCaps { get; private set; }

        /// <summary>
        /// The unit is ignored and the size is kept as given; Android converts it to pixels, which
        /// TextSize then reports.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) { TextSize = size; }
        public void SetTextColor(Color color) { TextColor = color; }
        /// <summary>
        /// Hint colour, single-line mode, minimum sizes and line counts are ignored here, unlike
        /// Android, which applies them to layout and drawing.
        /// </summary>
        public void SetHintTextColor(Color color) { }
        public void SetAllCaps(bool allCaps) { AllCaps = allCaps; }
        public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
        public void SetTypeface(Typeface tf) { Typeface = tf; }
        public void SetSingleLine(bool singleLine) { }
        public void SetMinWidth(int minPixels) { }
        public void SetMinHeight(int minPixels) { }
        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }
        public void SetLines(int lines) { }
        public void SetMaxLines(int lines) { }

        internal override string Describe()
        {
            if (string.IsNullOrEmpty(Text)) return HasClickHandlers ? "[Touchable]" : null;
            return "[Text] " + Text;
        }
    }

    public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        internal override string Describe() { return "[Button] " + Text; }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public bool Checked { get; set; }
        internal override string Describe() { return (Checked ? "[x] " : "[ ] ") + Text; }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        internal override void OnTextChanged()
        {
            TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(Text));
            AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(Text));
        }

        public void SetSelection(int index) { }
        /// <summary>
        /// SetSelection and SetFilters do nothing here; Android moves the cursor and applies the
        /// filters to typed text.
        /// </summary>
        public void SetFilters(Android.Text.IInputFilter[] filters) { }

        internal override string Describe() { return "[Edit] " + Text + (string.IsNullOrEmpty(Hint) ? "" : " (" + Hint + ")"); }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public enum ScaleType { Center, CenterCrop, CenterInside, FitCenter, FitEnd, FitStart, FitXy, Matrix }

        public Drawable Drawable { get; private set; }
        public int ImageResource { get; private set; }
        public int ImageAlpha { get; set; } = 255;
        public bool AdjustViewBounds { get; set; }

        public void SetImageResource(int resId) { ImageResource = resId; Drawable = new ResourceDrawable(resId); }
        public void SetImageDrawable(Drawable d) { ImageResource = 0; Drawable = d; }
        public void SetImageBitmap(Bitmap bm) { ImageResource = 0; Drawable = bm == null ? null : new BitmapDrawable(bm); }
        /// <summary>
        /// Scale type and colour filters are not applied here, unlike Android.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetColorFilter(Color color) { }

        internal override string Describe()
        {
            string sName = Host.ResourceName(ImageResource) ?? (Drawable != null && Drawable.Path != null ? System.IO.Path.GetFileName(Drawable.Path) : null);
            return HasClickHandlers || Id > 0 || sName != null ? "[" + GetType().Name + (sName != null ? ": " + sName : "") + "]" : null;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
        public Drawable IndeterminateDrawable { get; } = new Drawable();
        public int Progress { get; set; }
        /// <summary>
        /// Max starts at 0 here; Android's ProgressBar starts at 100.
        /// </summary>
        public int Max { get; set; }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
    }

    public interface IAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        private readonly List<Android.Database.DataSetObserver> m_observers = new List<Android.Database.DataSetObserver>();

        public abstract int Count { get; }
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// GetItemId and GetItem have defaults here (the position and null); in Android's
        /// BaseAdapter both are abstract.
        /// </summary>
        public virtual long GetItemId(int position) { return position; }
        public virtual Java.Lang.Object GetItem(int position) { return null; }
        public virtual bool HasStableIds { get { return false; } }

        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) { m_observers.Add(observer); }
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) { m_observers.Remove(observer); }

        public virtual void NotifyDataSetChanged()
        {
            foreach (var o in m_observers.ToList()) o.OnChanged();
        }

        public virtual void NotifyDataSetInvalidated()
        {
            foreach (var o in m_observers.ToList()) o.OnInvalidated();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) { return null; }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        // The adapter position of a row child, or -1 for a child that is not a row (e.g. a header).
        internal virtual int PositionOf(View row) { return Children.IndexOf(row); }

        internal virtual long ItemIdAt(int position) { return position; }

        internal bool TapRow(View row)
        {
            int i = PositionOf(row);
            if (i < 0 || ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, row, i, ItemIdAt(i)));
            return true;
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        /// <summary>
        /// This is always 0 here, because every row exists as a child; Android reports the first
        /// row on screen.
        /// </summary>
        public int FirstVisiblePosition { get { return 0; } }
        internal override string Describe() { return null; }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context) { }
        public ChoiceMode ChoiceMode { get; set; }
        public Drawable Selector { get; set; }
        /// <summary>
        /// Both do nothing here; Android scrolls to or selects the row.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }
        public void SetSelection(int position) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ListView : AbsListView
    {
        private IListAdapter m_adapter;
        private readonly Observer m_observer;
        internal readonly List<View> Rows = new List<View>();

        public ListView(Context context) : base(context) { m_observer = new Observer(this); }

        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }

        public virtual IListAdapter Adapter
        {
            get { return m_adapter; }
            set
            {
                m_adapter?.UnregisterDataSetObserver(m_observer);
                m_adapter = value;
                m_adapter?.RegisterDataSetObserver(m_observer);
                Populate();
            }
        }

        // Asks the adapter for every row and keeps them as children.
        internal virtual void Populate()
        {
            RemoveAllViews();
            Rows.Clear();
            if (m_adapter == null) return;
            // Every row is built at once, with no view to reuse; Android's ListView builds only
            // the rows on screen and passes recycled views as convertView.
            for (int i = 0; i < m_adapter.Count; i++)
            {
                View row = m_adapter.GetView(i, null, this);
                if (row.Parent != null) ((ViewGroup)row.Parent).RemoveView(row);
                Rows.Add(row);
                AddView(row);
            }
        }

        public void DeferNotifyDataSetChanged() { Host.Post(Populate); }
        public void InvalidateViews() { Populate(); }

        internal override int PositionOf(View row) { return Rows.IndexOf(row); }
        internal override long ItemIdAt(int position) { return m_adapter is BaseAdapter ? ((BaseAdapter)m_adapter).GetItemId(position) : position; }

        private class Observer : Android.Database.DataSetObserver
        {
            private ListView m_list;
            public Observer(ListView list) { m_list = list; }
            public override void OnChanged() { m_list.Populate(); }
            public override void OnInvalidated() { m_list.Populate(); }
        }
    }

    public class Toast : Java.Lang.Object
    {
        private string m_sText;
        /// <summary>
        /// The duration is ignored, and Show only records the text in Host.Toasts; Android displays
        /// it for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast { m_sText = text }; }
        public void Show() { lock (Host.Toasts) { Host.Toasts.Add(m_sText); } }
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
        public virtual void OnInvalidated() { }
    }
}
