using Android.Content;
using Android.Views;
using Android.Webkit;

namespace ixnolor
{
    /// <summary>
    /// A list-row WebView that takes no touches, so the row's tap reaches the list's ItemClick
    /// </summary>
    public class UnclickableWebView : WebView
    {
        public UnclickableWebView(Context context) : base(context)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Declining every touch lets it reach the row. The page inside can neither scroll nor
            // take taps.
            return false;
        }
    }
}
