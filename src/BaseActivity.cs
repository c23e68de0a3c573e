/*
 * Shared base for the app's activities. OnCreate reads the module id and title from the launching
 * intent and fixes the caption height, and CreateTitleBar, CreateRelativeToolbar,
 * CreateBottomBarButton and the mask builders size and colour their views from it and from the
 * theme. The title bar has id 1 and the toolbar has id 3, so a subclass can place content between
 * them with Below and Above rules. Permission results come back through the pending fields:
 * request 1001 runs m_CameraAction, and request 1003 calls a JavaScript function in the stored
 * WebView.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace ixnolor
{
    public class BaseActivity : Activity
    {
        /// <summary>
        /// Values start at 1, so a default(PunchableStatus) of 0 matches no named member.
        /// </summary>
        public enum PunchableStatus { NonPunchable = 1, RewardPunchable = 2, BonusPunchable = 3 }

        public string m_sModuleID = "";
        public string m_sModuleTitle = "";
        /// <summary>
        /// Pixel value from DPToPixels(44), set in OnCreate; it is also the side of the square back
        /// button and the title's left and right margin.
        /// </summary>
        public int m_iCaptionHeight = 0;

        // What a page's scanner:// and cameraok:// links leave here while the camera permission is asked
        public WebView m_javascriptScannerWebview = null;
        /// <summary>
        /// Name of the page's JavaScript function that receives the permission result as true or
        /// false.
        /// </summary>
        public string m_javascriptScannerCallback = null;
        /// <summary>
        /// One-shot handler for request code 1001; it is cleared before it runs.
        /// </summary>
        public Action<bool> m_CameraAction = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Intent != null)
            {
                // Missing extras become empty strings, so later code never sees null in these
                // fields.
                m_sModuleID = Intent.GetStringExtra("id") ?? "";
                m_sModuleTitle = Intent.GetStringExtra("title") ?? "";
            }
            m_iCaptionHeight = (int)((AppDelegate)Application).DPToPixels(44);
        }

        protected override void OnResume()
        {
            // Registers this activity as the application's CurrentActivity each time it returns to
            // the foreground.
            base.OnResume();
            ((AppDelegate)Application).CurrentActivity = this;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // An empty result array counts as denied.
            bool bGranted = grantResults.Length > 0 && grantResults[0] == Permission.Granted;
            if (requestCode == 1001 && m_CameraAction != null)
            {
                // Taking and clearing the handler before calling it makes it fire once, and lets
                // it store a new handler for a further request.
                Action<bool> action = m_CameraAction;
                m_CameraAction = null;
                action(bGranted);
            }
            else if (requestCode == 1003 && m_javascriptScannerWebview != null)
            {
                // bool.ToString gives True or False, and lowering it yields a JavaScript literal,
                // so a granted result for callback onScan loads javascript:onScan(true);.
                m_javascriptScannerWebview.LoadUrl("javascript:" + m_javascriptScannerCallback + "(" + bGranted.ToString().ToLower() + ");");
                m_javascriptScannerWebview = null;
            }
        }

        /// <summary>
        /// Empty hook that subclasses override to react.
        /// </summary>
        public virtual void DataUpdateReceived()
        {
        }

        /// <summary>
        /// Empty hook that subclasses override to react.
        /// </summary>
        public virtual void LocationUpdateReceived()
        {
        }

        public RelativeLayout CreateTitleBar(Func<bool> BackPressed)
        {
            AppDelegate app = (AppDelegate)Application;

            RelativeLayout rl = new RelativeLayout(this);
            rl.Id = 1;
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, m_iCaptionHeight);
            rlp.AddRule(LayoutRules.AlignParentTop);
            rl.LayoutParameters = rlp;
            // The colour comes from the theme's caption-color option with no fallback, unlike the
            // toolbar.
            rl.SetBackgroundColor(app.GetColorFromRGB(app.AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text));

            ImageButton ib = new ImageButton(this);
            ib.Id = 1234;
            rlp = new RelativeLayout.LayoutParams(m_iCaptionHeight, m_iCaptionHeight);
            rlp.AddRule(LayoutRules.AlignParentLeft);
            ib.LayoutParameters = rlp;
            ib.SetImageResource(Resource.Drawable.back);
            ib.SetBackgroundColor(Color.Transparent);
            ib.SetColorFilter(app.GetColorFromRGB("FFFFFF"), PorterDuff.Mode.SrcAtop);
            // The BackPressed delegate decides: OnBackPressed runs only when it returns true, so a
            // caller can handle the tap itself by returning false.
            ib.Click += (sender, e) =>
            {
                if (BackPressed() == true)
                {
                    OnBackPressed();
                }
            };
            rl.AddView(ib);

            TextView tv = new TextView(this);
            tv.Id = 990;
            rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rlp.AddRule(LayoutRules.CenterInParent);
            // Margins equal to the back button's width keep the centred title clear of the button
            // and centred across the whole bar.
            rlp.LeftMargin = m_iCaptionHeight;
            rlp.RightMargin = m_iCaptionHeight;
            tv.LayoutParameters = rlp;
            tv.Gravity = GravityFlags.Center;
            tv.SetTextColor(app.GetColorFromRGB("FFFFFF"));
            tv.SetTextSize(ComplexUnitType.Sp, 20);
            tv.Text = m_sModuleTitle;
            rl.AddView(tv);

            return rl;
        }

        public RelativeLayout CreateRelativeToolbar()
        {
            AppDelegate app = (AppDelegate)Application;

            RelativeLayout rl = new RelativeLayout(this);
            rl.Id = 3;
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, m_iCaptionHeight);
            rlp.AddRule(LayoutRules.AlignParentBottom);
            rl.LayoutParameters = rlp;
            Option o = app.AppData.Theme.Find(x => x.Key.Equals("toolbar-color"));
            // Falls back to #006600 when the theme has no toolbar-color option.
            rl.SetBackgroundColor(app.GetColorFromRGB(o != null ? o.Text : "#006600"));
            return rl;
        }

        public Button CreateBottomBarButton(bool bLeft)
        {
            Button b = new Button(this);
            // Ids 5 and 6 tell the left and right buttons apart inside the toolbar.
            b.Id = bLeft ? 5 : 6;
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            rlp.AddRule(bLeft ? LayoutRules.AlignParentLeft : LayoutRules.AlignParentRight);
            rlp.AddRule(LayoutRules.CenterVertical);
            b.LayoutParameters = rlp;
            b.SetBackgroundColor(Color.Transparent);
            b.SetTextColor(((AppDelegate)Application).GetColorFromRGB("FFFFFF"));
            b.SetAllCaps(false);
            return b;
        }

        public View CreateMask(Action Tapped = null)
        {
            View v = new View(this);
            v.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            v.SetBackgroundColor(Color.Black);
            v.Alpha = 0.5f;
            // The mask is clickable, so taps stop at it and never reach the views beneath, even
            // when Tapped is null.
            v.Clickable = true;
            v.Click += (sender, e) =>
            {
                if (Tapped != null)
                {
                    Tapped();
                }
            };
            return v;
        }

        public View CreateLogoMask(Action Tapped = null)
        {
            RelativeLayout rl = new RelativeLayout(this);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The mask is added first, so the 96 dp icon, placed 60 dp from the top, draws above
            // it.
            rl.AddView(CreateMask(Tapped));

            ImageView iv = new ImageView(this);
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(96), (int)((AppDelegate)Application).DPToPixels(96));
            rlp.AddRule(LayoutRules.CenterHorizontal);
            rlp.AddRule(LayoutRules.AlignParentTop);
            rlp.TopMargin = (int)((AppDelegate)Application).DPToPixels(60);
            iv.LayoutParameters = rlp;
            iv.SetImageResource(Resource.Drawable.Icon);
            rl.AddView(iv);
            return rl;
        }
    }
}
