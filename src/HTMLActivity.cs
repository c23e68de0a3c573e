/*
 * Shows a module's HTML content in a full-screen WebView under the shared title bar. OnCreate
 * looks up the module by m_sModuleID, builds a RelativeLayout and configures the WebView with
 * JavaScript, DOM storage and file access. It then installs a client callback that rewrites every
 * target='_blank' link and calls the page's initScript with the display width and view height.
 * Back finishes the activity with a slide-out animation.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Android.Webkit;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Text;
using ZXing.Mobile;
using Android.Support.V4.App;
using Android.Support.V7.Widget;


namespace ixnolor
{
    [Activity(Label = "HTMLActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HTMLActivity : BaseActivity
    {
        /// <summary>
        /// Resolved once in OnCreate from m_sModuleID; its HTML string is the only page loaded into
        /// the WebView.
        /// </summary>
        private HTMLModule m_hm;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The cast needs the module registered under m_sModuleID to be an HTMLModule; any
            // other module type throws InvalidCastException here.
            m_hm = (HTMLModule)((AppDelegate)Application).AppData.GetModuleById(m_sModuleID);

            string colorCaption = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
            // The theme must contain this key; its Text is an RGB string that GetColorFromRGB
            // turns into the layout background.
            string colorBackground = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            RelativeLayout rl = new RelativeLayout(this);
            rl.SetFitsSystemWindows(true);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB(colorBackground));

            rl.AddView(CreateTitleBar(() => { return true; }));

            WebView wv = new WebView(this);
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Anchors the WebView below the sibling whose Id is 1, so it fills the space left
            // under the view added just before.
            lp.AddRule(LayoutRules.Below, 1);
            wv.LayoutParameters = lp;
            wv.SetBackgroundColor(Color.Transparent);

            wv.Settings.JavaScriptEnabled = true;
            wv.Settings.JavaScriptCanOpenWindowsAutomatically = false;
            wv.Settings.DomStorageEnabled = true;
            wv.Settings.LoadsImagesAutomatically = true;

            // MixedContentMode only exists from API 21, so older devices skip the setting.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                wv.Settings.MixedContentMode = MixedContentHandling.AlwaysAllow;
            }

            wv.Settings.AllowFileAccess = true;

            wv.SetWebChromeClient(new HtmlWebChromeClient(this));
            wv.Id = 9999;
            // Exposes the hooks object to page scripts under the global name JSHTMLHooks.
            wv.AddJavascriptInterface(new JSHTMLHooks(this, wv), "JSHTMLHooks");
            rl.AddView(wv);

            wv.SetWebViewClient(new WVWebViewClient(this, () =>
            {
                // For each anchor with target '_blank', switches the target to '_self' and
                // prefixes its href with 'newtab:'. A link whose href is H therefore navigates
                // this WebView to 'newtab:' + H instead of opening a window, which
                // JavaScriptCanOpenWindowsAutomatically = false would block anyway.
                string script = "javascript: " +
               "var allLinks = document.getElementsByTagName('a'); if (allLinks) {" +
               "var i;" +
               "for (i=0; i<allLinks.length; i++) {" +
               "var link = allLinks[i];" +
               "var target = link.getAttribute('target'); " +
               "if (target && target == '_blank') {" +
                   "link.setAttribute('target','_self');" +
                   "link.href = 'newtab:'+link.href;" +
               "}}}";

                wv.EvaluateJavascript(script, null);

                // The module's HTML must define initScript(width, height); wv.Height is the
                // laid-out height in pixels at the moment the callback runs.
                string sBehavior = "initScript(" + ((AppDelegate)Application).DisplayWidth.ToString() + "," + wv.Height.ToString() + ")";
                wv.EvaluateJavascript(sBehavior, null);
            }));

            // A null base URL means relative resources in the module HTML have no origin to
            // resolve against.
            wv.LoadDataWithBaseURL(null, m_hm.HTML, "text/html", "utf-8", null);

            SetContentView(rl);
        }

        public override void OnBackPressed()
        {
            // Finish comes first so the slide animations apply to this activity's exit transition.
            Finish();
            OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
        }
    }
}
