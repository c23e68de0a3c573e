// Stand-in for the Android Support v7 CardView (Android.Support.V7.Widget): a FrameLayout that keeps
// its card colour, corner radius and elevation as set; nothing is drawn.
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }

        public float Radius { get; set; }
        public float CardElevation { get; set; }
        public Color CardBackgroundColor { get; private set; } = Color.White;

        public void SetCardBackgroundColor(int color) { CardBackgroundColor = new Color(color); }
    }
}
