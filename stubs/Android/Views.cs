// Stand-in for Android.Views: a view tree with ids, stored layout params, click and touch events,
// colours kept as set, no measuring (sizes come from the layout params or the display), and
// animations that end on the next turn of the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1, Center = 17, Start = 8388611, End = 8388613, FillHorizontal = 7, FillVertical = 112, Fill = 119, ClipVertical = 128 }

    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }

    public enum LayoutDirection { Ltr = 0, Rtl = 1, Inherit = 2, Locale = 3 }

    public enum LayerType { None = 0, Software = 1, Hardware = 2 }

    [Flags]
    public enum SoftInput { StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; internal set; }
        /// <summary>
        /// Touch positions are always 0 in this stub; Android gives the event's coordinates
        /// relative to the view.
        /// </summary>
        public float GetX() { return 0; }
        public float GetY() { return 0; }
    }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        private ViewGroup.LayoutParams m_params;
        internal ViewGroup m_parent;
        private EventHandler m_click;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        /// <summary>
        /// An unset Id is 0 in this stub. On Android it is View.NO_ID (-1), so FindViewById(0) here
        /// can match a view that never got an id.
        /// </summary>
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get { return m_parent; } }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1.0f;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float ScaleX { get; set; } = 1.0f;
        public float ScaleY { get; set; } = 1.0f;
        public float Elevation { get; set; }
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Enabled { get; set; } = true;
        public bool VerticalScrollBarEnabled { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public LayoutDirection LayoutDirection { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Drawable Background { get; set; }
        public Color BackgroundColor { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>
        /// Left and Top are fixed at 0 here; on Android they are the view's position in its parent
        /// after layout.
        /// </summary>
        public int Left { get { return 0; } }
        public int Top { get { return 0; } }
        public bool FitsSystemWindows { get; private set; }
        public bool LongClickable { get; set; }
        /// <summary>
        /// Always null in this stub; Android gives a token once the view is attached to a window.
        /// </summary>
        public Android.Views.InputMethods.IBinder WindowToken { get { return null; } }

        public virtual ViewGroup.LayoutParams LayoutParameters
        {
            get { return m_params; }
            set { m_params = value; }
        }

        // No measuring: the layout params' size, the parent's (or the display's) for MatchParent, 0 for WrapContent.
        public int Width { get { return Size(m_params == null ? ViewGroup.LayoutParams.MatchParent : m_params.Width, true); } }
        public int Height { get { return Size(m_params == null ? ViewGroup.LayoutParams.MatchParent : m_params.Height, false); } }
        public int MeasuredWidth { get { return Width; } }
        public int MeasuredHeight { get { return Height; } }

        private int Size(int i, bool bWidth)
        {
            if (i >= 0) return i;
            if (i == ViewGroup.LayoutParams.MatchParent)
            {
                if (m_parent != null) return bWidth ? m_parent.Width : m_parent.Height;
                return bWidth ? Android.Util.DisplayMetrics.Device.WidthPixels : Android.Util.DisplayMetrics.Device.HeightPixels;
            }
            return 0;
        }

        public event EventHandler Click
        {
            add { m_click += value; Clickable = true; }
            remove { m_click -= value; }
        }

        public event EventHandler<TouchEventArgs> Touch;

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        internal bool HasClickHandlers { get { return m_click != null; } }

        public bool PerformClick()
        {
            if (m_click == null) return false;
            m_click(this, EventArgs.Empty);
            return true;
        }

        // A touch handler that handles Down or Up takes the tap.
        internal bool PerformTouch(MotionEventActions action)
        {
            if (Touch == null) return false;
            TouchEventArgs e = new TouchEventArgs(true, new MotionEvent { Action = action });
            Touch(this, e);
            return e.Handled && action != MotionEventActions.Move;
        }

        // Whether the view handles the touch itself; the stand-in's views leave it to their click handlers.
        public virtual bool OnTouchEvent(MotionEvent e) { return false; }

        public virtual void SetBackgroundColor(Color color) { BackgroundColor = color; Background = new ColorDrawable(color); }
        public void SetBackgroundDrawable(Drawable d) { Background = d; }
        public void SetBackgroundResource(int resId) { Background = new ResourceDrawable(resId); }
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetFitsSystemWindows(bool b) { FitsSystemWindows = b; }
        /// <summary>
        /// These calls keep nothing in this stub. On Android, layer type, Z and minimum size are
        /// stored and used by layout and drawing.
        /// </summary>
        public void SetLayerType(LayerType type, Paint paint) { }
        public void SetZ(float z) { }
        public void SetMinimumWidth(int w) { }
        public void SetMinimumHeight(int h) { }
        public void Invalidate() { }
        public void RequestLayout() { }
        /// <summary>
        /// Always true here; Android returns whether the view actually took focus.
        /// </summary>
        public bool RequestFocus() { return true; }
        public void ClearFocus() { }
        public void GetDrawingRect(Rect outRect) { outRect.Set(0, 0, Width, Height); }

        public void BringToFront()
        {
            if (m_parent != null)
            {
                m_parent.MoveToEnd(this);
            }
        }

        public bool Post(Action action) { Host.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Host.PostDelayed(action, delayMillis); return true; }
        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) { Host.PostDelayed(action.Run, delayMillis); return true; }

        public ViewPropertyAnimator Animate() { return new ViewPropertyAnimator(this); }
        internal readonly List<ViewPropertyAnimator> Animators = new List<ViewPropertyAnimator>();

        public virtual View FindViewById(int id) { return Id == id ? this : null; }
        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

        // One line for the screen print, or null for a view that shows nothing by itself.
        internal virtual string Describe()
        {
            return HasClickHandlers ? "[Touchable]" : null;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount { get { return Children.Count; } }
        public View GetChildAt(int index) { return index >= 0 && index < Children.Count ? Children[index] : null; }
        public int IndexOfChild(View child) { return Children.IndexOf(child); }

        public virtual void AddView(View child) { AddView(child, -1); }
        public virtual void AddView(View child, LayoutParams lp) { child.LayoutParameters = lp; AddView(child, -1); }
        public virtual void AddView(View child, int index, LayoutParams lp) { child.LayoutParameters = lp; AddView(child, index); }
        public virtual void AddView(View child, int width, int height) { child.LayoutParameters = new LayoutParams(width, height); AddView(child, -1); }

        public virtual void AddView(View child, int index)
        {
            if (child.m_parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.m_parent = this;
            // An index past the end appends in this stub; Android throws IndexOutOfBoundsException
            // for it.
            if (index < 0 || index > Children.Count) Children.Add(child); else Children.Insert(index, child);
        }

        public virtual void RemoveView(View child)
        {
            if (child != null && Children.Remove(child))
            {
                child.m_parent = null;
            }
        }

        public void RemoveViewAt(int index) { RemoveView(GetChildAt(index)); }

        public virtual void RemoveAllViews()
        {
            foreach (View v in Children) v.m_parent = null;
            Children.Clear();
        }

        internal void MoveToEnd(View child)
        {
            if (Children.Remove(child)) Children.Add(child);
        }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (View c in Children.ToList())
            {
                View v = c.FindViewById(id);
                if (v != null) return v;
            }
            return null;
        }

        internal override string Describe() { return HasClickHandlers ? "[Touchable]" : null; }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    // Property animations end on the next turn of the UI thread, with their end values set.
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private View m_view;
        private List<KeyValuePair<string, Action>> m_steps = new List<KeyValuePair<string, Action>>();
        private Java.Lang.IRunnable m_end;

        internal ViewPropertyAnimator(View v)
        {
            m_view = v;
            m_view.Animators.Add(this);
            Host.Post(Run);
        }

        private void Run()
        {
            m_view.Animators.Remove(this);
            foreach (KeyValuePair<string, Action> a in m_steps) a.Value();
            m_end?.Run();
        }

        // An animation runs until the UI thread's next turn. As on Android, animating a property cancels a
        // running animation of it; one left with nothing to animate is cancelled and its end action never runs.
        private ViewPropertyAnimator Step(string sProperty, Action a)
        {
            foreach (ViewPropertyAnimator other in m_view.Animators)
            {
                if (other != this && other.m_steps.RemoveAll(o => o.Key == sProperty) > 0 && other.m_steps.Count == 0)
                {
                    other.m_end = null;
                }
            }
            m_steps.Add(new KeyValuePair<string, Action>(sProperty, a));
            return this;
        }

        public ViewPropertyAnimator Alpha(float value) { return Step("alpha", () => m_view.Alpha = value); }
        public ViewPropertyAnimator TranslationX(float value) { return Step("translationX", () => m_view.TranslationX = value); }
        public ViewPropertyAnimator TranslationY(float value) { return Step("translationY", () => m_view.TranslationY = value); }
        public ViewPropertyAnimator TranslationXBy(float value) { return Step("translationX", () => m_view.TranslationX += value); }
        public ViewPropertyAnimator TranslationYBy(float value) { return Step("translationY", () => m_view.TranslationY += value); }
        public ViewPropertyAnimator ScaleX(float value) { return Step("scaleX", () => m_view.ScaleX = value); }
        public ViewPropertyAnimator ScaleY(float value) { return Step("scaleY", () => m_view.ScaleY = value); }
        /// <summary>
        /// Duration and delay are ignored: each step lands on the next posted turn whatever the
        /// values. Start does nothing because the constructor already posted the run.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) { return this; }
        public ViewPropertyAnimator SetStartDelay(long delay) { return this; }
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { m_end = runnable; return this; }
        public void Start() { }
    }

    public class Window : Java.Lang.Object
    {
        internal Android.Widget.FrameLayout Content;

        internal Window(Context context)
        {
            Android.Widget.FrameLayout decor = new Android.Widget.FrameLayout(context);
            Content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            decor.AddView(Content);
            DecorView = decor;
        }

        public View DecorView { get; }
        /// <summary>
        /// Window settings are dropped in this stub; Android applies them to the window.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Color color) { }
    }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024, KeepScreenOn = 128, DrawsSystemBarBackgrounds = -2147483648 }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            Android.Util.DisplayMetrics d = Android.Util.DisplayMetrics.Device;
            outMetrics.WidthPixels = d.WidthPixels;
            outMetrics.HeightPixels = d.HeightPixels;
            outMetrics.Density = d.Density;
        }

        public void GetSize(Point outSize)
        {
            outSize.X = Android.Util.DisplayMetrics.Device.WidthPixels;
            outSize.Y = Android.Util.DisplayMetrics.Device.HeightPixels;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Always true here; Android returns whether the request was handled.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { return true; }
        public bool ShowSoftInput(View view, ShowFlags flags) { return true; }
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }

    public interface IBinder { }
}

namespace Android.Views
{
    // Reads the app's Resources/layout/*.xml (copied beside it) and creates the views it names.
    public class LayoutInflater : Java.Lang.Object
    {
        private Context m_context;
        private LayoutInflater(Context context) { m_context = context; }

        public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

        public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string sName = null;
            foreach (Type t in Host.AppAssembly.GetTypes())
            {
                if (t.Name != "Layout" || t.DeclaringType == null || t.DeclaringType.Name != "Resource") continue;
                foreach (var f in t.GetFields())
                {
                    if (f.IsLiteral && (int)f.GetRawConstantValue() == resource) sName = f.Name;
                }
            }
            string sPath = System.IO.Path.Combine(Host.AppDir, "Resources", "layout", sName + ".xml");
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(sPath);
            View v = Create(doc.DocumentElement);
            // When it attaches the view to root, Android's inflater returns root; this stub
            // returns the inflated view either way.
            if (root != null && attachToRoot) root.AddView(v);
            return v;
        }

        private View Create(System.Xml.XmlElement e)
        {
            Type t = typeof(View).Assembly.GetType("Android.Widget." + e.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + e.LocalName);
            View v = (View)Activator.CreateInstance(t, m_context);
            // Only layout_width and layout_height are read; ids and every other attribute are
            // ignored, unlike Android's inflater.
            v.LayoutParameters = new ViewGroup.LayoutParams(Dimension(e.GetAttribute("android:layout_width")), Dimension(e.GetAttribute("android:layout_height")));
            foreach (System.Xml.XmlNode n in e.ChildNodes)
            {
                if (n is System.Xml.XmlElement && v is ViewGroup) ((ViewGroup)v).AddView(Create((System.Xml.XmlElement)n));
            }
            return v;
        }

        private static int Dimension(string s)
        {
            if (s == "match_parent" || s == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            if (s.EndsWith("dp")) return (int)(float.Parse(s.Substring(0, s.Length - 2)) * Android.Util.DisplayMetrics.Device.Density);
            // Other values, such as px sizes, fall back to WrapContent here, while Android reads
            // px as pixels. For example, with density 2, "10dp" gives 20, but "10px" gives
            // WrapContent (-2).
            return ViewGroup.LayoutParams.WrapContent;
        }
    }
}
