using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Webkit;


using System.IO;
using System.Collections.Generic;
using ZXing.Mobile;
using System.Text;



namespace ixnolor
{
    /// <summary>
    /// Turns navigations to custom URL schemes into native actions and reports finished page loads
    /// to an optional callback.
    /// </summary>
    public class MenuItemWebViewClient : WebViewClient
    {
        Activity m_a = null;
        private object m_objRequestLock;
        /// <summary>
        /// Optional; when null, OnPageFinished only runs the base behaviour.
        /// </summary>
        Action m_LoadFinished;
        public MenuItemWebViewClient(Activity activity, Action LoadFinished = null)
        {
            m_a = activity;
            m_LoadFinished = LoadFinished;

            m_objRequestLock = new object();
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            return base.ShouldInterceptRequest(view, request);
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
        {

            WebResourceResponse webResourceResponse = base.ShouldInterceptRequest(view, url);

            if (url != null && url.Contains("file://"))
            {
                string ext = MimeTypeMap.GetFileExtensionFromUrl(url);
            }

            return webResourceResponse;
        }

        public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // Runs after every finished load, so in SettingsActivity initScript fires again on
            // each reload of the page.
            if (m_LoadFinished != null)
                m_LoadFinished();
        }

        [Android.Annotation.TargetApi(Value = 24)]
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            // Returning true cancels the navigation, so a request without a URL is dropped instead
            // of loaded.
            if (request == null || request.Url == null)
                return true;

            string href = request.Url.ToString();
            // API 24+ path; both ShouldOverrideUrlLoading overloads funnel into UrlInterpreter so
            // old and new devices behave the same.
            return UrlInterpreter(view, href);
        }


        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Pre-API-24 overload; an empty URL or missing view is likewise consumed.
            if (String.IsNullOrEmpty(url) || view == null)
                return true;

            return UrlInterpreter(view, url);
        }

        public bool UrlInterpreter(WebView view, string url)
        {
            try
            {
                if (url.StartsWith("notcloserenabled://", StringComparison.CurrentCulture))
                {
                    string sCallback = url.Substring(19);

                    // The name is validated before being spliced into script text, so the URL can
                    // only select a function to call, never supply arbitrary code.
                    if (!String.IsNullOrEmpty(sCallback) && IsScriptFunctionName(sCallback))
                    {
                        bool bNEnabled = NotificationManagerCompat.From(m_a).AreNotificationsEnabled();
                        // Defaults to true when the preference was never stored.
                        bool bCEnabled = Data.GetBool("CloserLocation", m_a, true);
                        string email = Data.GetString("email", m_a);

                        string sCall = sCallback + "(" + bNEnabled.ToString().ToLower() + "," + bCEnabled.ToString().ToLower() + "," + ToScriptString(email) + ")";
                        // EvaluateJavascript is posted to the UI thread through the activity.
                        m_a.RunOnUiThread(() => view.EvaluateJavascript(sCall, null));

                        return true;
                    }
                }

                if (url.StartsWith("notsettings://", StringComparison.CurrentCulture))
                {
                    try
                    {
                        // System settings open only while notifications are disabled; when they
                        // are already on the URL is just consumed.
                        if (!NotificationManagerCompat.From(m_a).AreNotificationsEnabled())
                        {
                            // Opens this package's app details page; request code 0 is not
                            // examined by any code here.
                            m_a.StartActivityForResult(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + m_a.PackageName)), 0);
                        }
                    }
                    catch (Exception jsee)
                    {
                        // Show most specific settings page possible
                        try
                        {
                            if (!NotificationManagerCompat.From(m_a).AreNotificationsEnabled())
                            {
                                // Falls back to the general settings screen when the app details
                                // intent throws.
                                m_a.StartActivityForResult(new Intent("android.settings.SETTINGS"), 0);
                            }
                        }
                        catch (Exception)
                        {
                            // Android OS lacks any settings...
                        }
                    }
                    // Always reports handled, whether or not a settings screen opened.
                    return true;
                }

                if (url.StartsWith("closer://", StringComparison.CurrentCulture))
                {
                    string sVal = url.Substring(9);

                    if (Boolean.Parse(sVal))
                    {
                        Data.SetBool("CloserLocation", true, m_a.Application);
                    }
                    else
                    {
                        Data.SetBool("CloserLocation", false, m_a.Application);
                    }
                    return true;
                }

                // Starts a content update: skips if one is already running, pauses the update
                // timer, overlays a mask and a card on the window, sets ForceUpdate and starts the
                // download. The overlay remains until DataUpdateReceived removes it.
                if (url.StartsWith("update://", StringComparison.CurrentCulture))
                {
                    // Do Not Run Update More Than Once
                    if (Data.GetBool("IsUpdatingData", m_a, false))
                        return true;

                    // Pause the update timer
                    ((AppDelegate)m_a.Application).PauseUpdateTimer();

                    // Setup Mask
                    View updateMask = ((SettingsActivity)m_a).CreateLogoMask(null);
                    // Ids 19998 (mask) and 19999 (card) are the ones DataUpdateReceived looks up
                    // to remove the overlay.
                    updateMask.Id = 19998;

                    // Setup Card
                    CardView cvUpdate = new CardView(m_a);
                    cvUpdate.Id = 19999;
                    // Width is the display width minus a sixth (integer division), height a fixed
                    // 320 px; on a 1080 px display that is 1080 - 180 = 900 px.
                    RelativeLayout.LayoutParams fllpUpdateCard = new RelativeLayout.LayoutParams(((AppDelegate)m_a.ApplicationContext).DisplayWidth - ((AppDelegate)m_a.ApplicationContext).DisplayWidth / 6, 320) { };
                    fllpUpdateCard.AddRule(LayoutRules.CenterInParent);
                    cvUpdate.LayoutParameters = fllpUpdateCard;
                    // Elevation exists only from API 21.
                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        cvUpdate.Elevation = 50;
                    }
                    cvUpdate.Radius = ((AppDelegate)m_a.ApplicationContext).DPToPixels(8);

                    // Setup Content Padding
                    int iPadding = (int)((AppDelegate)m_a.ApplicationContext).DPToPixels(20);
                    int iPadding2 = (int)((AppDelegate)m_a.ApplicationContext).DPToPixels(10);
                    cvUpdate.SetPadding(iPadding, iPadding2, iPadding, iPadding2);

                    // Setup Background/Border Colors
                    Color colorBackground = ((AppDelegate)m_a.ApplicationContext).GetColorFromRGB("E8D097");
                    Color colorCaption = ((AppDelegate)m_a.ApplicationContext).GetColorFromRGB("000000");

                    Color colorBorder = ((AppDelegate)m_a.ApplicationContext).GetColorFromRGB("000000");
                    Android.Graphics.Drawables.GradientDrawable gdUpdateCard = new Android.Graphics.Drawables.GradientDrawable();
                    gdUpdateCard.SetColor(colorBackground);
                    gdUpdateCard.SetStroke((int)((AppDelegate)m_a.ApplicationContext).DPToPixels(2), colorBorder);

                    float CornerRadius = ((AppDelegate)m_a.Application).DPToPixels(4);
                    // Eight values give the x and y radius of each of the four corners, all equal
                    // here.
                    gdUpdateCard.SetCornerRadii(new float[] { CornerRadius, CornerRadius, CornerRadius, CornerRadius, CornerRadius, CornerRadius, CornerRadius, CornerRadius });
                    cvUpdate.Background = gdUpdateCard;


                    // Build Button
                    TextView tvButton = new TextView(m_a);
                    tvButton.SetTextColor(colorCaption);
                    tvButton.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    tvButton.Gravity = GravityFlags.Center;
                    tvButton.SetBackgroundColor(Color.Transparent);
                    tvButton.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                    tvButton.SetPadding(iPadding, iPadding2, iPadding, iPadding2);



                    cvUpdate.AddView(tvButton);

                    // The content frame's first child is the RelativeLayout passed to
                    // SetContentView, so the mask and card are drawn over the whole screen; the
                    // cast requires that root to be a RelativeLayout.
                    FrameLayout flWindow = m_a.Window.DecorView.FindViewById<FrameLayout>(Android.Resource.Id.Content);
                    RelativeLayout rlWindow = (RelativeLayout)flWindow.GetChildAt(0);

                    // Mask goes in before the card so the card sits on top of it.
                    rlWindow.AddView(updateMask);
                    rlWindow.AddView(cvUpdate);

                    // The flag is stored before StartDownload is called.
                    Data.SetBool("ForceUpdate", true, m_a.ApplicationContext);

                    ((AppDelegate)m_a.Application).StartDownload(false);

                    return true;
                }

                // Toggles the email: a non-empty suffix means an address is present and gets
                // removed, an empty suffix opens a prompt for a new one. The page's btnEmail
                // handler appends the current email after the scheme.
                if (url.StartsWith("setmail://", StringComparison.CurrentCulture))
                {
                    bool bNEnabled = NotificationManagerCompat.From(m_a).AreNotificationsEnabled();
                    bool bCEnabled = Data.GetBool("CloserLocation", m_a, true);
                    string email = Data.GetString("email", m_a);

                    string sCallback = url.Substring(10);

                    if (!String.IsNullOrEmpty(sCallback))
                    {
                        // Clearing the stored email and then calling ncallback with '' makes the
                        // page show an empty email and an "Add" button again.
                        Data.SetString("email", "", m_a);
                        string sCall = "javascript:ncallback(" + bNEnabled.ToString().ToLower() + "," + bCEnabled.ToString().ToLower() + ",'');";
                        view.EvaluateJavascript(sCall, null);

                        return true;
                    }

                    EMailPrompt ep = new EMailPrompt(m_a);
                    ep.Title = "Email";
                    ep.Prompt = "Please enter your email address below and tap \"Continue\" or \"Close\" to exit.";
                    ep.BackgroundColor = ((AppDelegate)m_a.Application).GetColorFromRGB("E8D097");
                    ep.PrivacyTextColor = ((AppDelegate)m_a.Application).GetColorFromRGB("000000");
                    ep.PromptTextColor = ((AppDelegate)m_a.Application).GetColorFromRGB("000000");
                    ep.PositiveText = "Continue";
                    ep.NegativeText = "Close";
                    ep.TitleTextColor = Color.White;
                    // Width is the display width minus 100 px, height 280 dp, placed 100 px below
                    // the top and centred horizontally.
                    RelativeLayout.LayoutParams rllpEP = new RelativeLayout.LayoutParams(((AppDelegate)m_a.Application).DisplayWidth - 100, (int)((AppDelegate)m_a.Application).DPToPixels(280)) { };
                    rllpEP.AddRule(LayoutRules.AlignParentTop);
                    rllpEP.AddRule(LayoutRules.CenterHorizontal);
                    rllpEP.TopMargin = 100;
                    ep.LayoutParameters = rllpEP;
                    ep.Radius = ((AppDelegate)m_a.Application).DPToPixels(12);
                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        ep.Elevation = ((AppDelegate)m_a.Application).DPToPixels(18);
                    }

                    FrameLayout flWindow = m_a.Window.DecorView.FindViewById<FrameLayout>(Android.Resource.Id.Content);
                    RelativeLayout rl = (RelativeLayout)flWindow.GetChildAt(0);

                    // bOK is true for the positive button. The email is stored and pushed to the
                    // page only when it is non-empty; the prompt is removed in every case.
                    ep.ButtonAction = (bool bOK) =>
                    {
                        if (bOK)
                        {
                            string email_addy = ep.Email;

                            if (!String.IsNullOrEmpty(email_addy))
                            {
                                Data.SetString("email", email_addy, m_a);

                                string sCall = "javascript:ncallback(" + bNEnabled.ToString().ToLower() + "," + bCEnabled.ToString().ToLower() + "," + ToScriptString(email_addy) + ");";
                                view.EvaluateJavascript(sCall, null);
                            }
                        }
                        rl.RemoveView(ep);
                    };

                    rl.AddView(ep);
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            // Reached for any URL matching no handled prefix, or after a caught exception.
            return false;
        }

        /// <summary>
        /// Accepts ASCII letters, digits, '_', '$' and '.', with no leading digit, so "ncallback"
        /// and "window.cb" pass while "cb()" or "a;b" fail; an empty name fails.
        /// </summary>
        private static bool IsScriptFunctionName(string name)
        {
            if (String.IsNullOrEmpty(name) || (name[0] >= '0' && name[0] <= '9'))
                return false;

            foreach (char c in name)
            {
                bool bValid = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_' || c == '$' || c == '.';
                if (!bValid)
                    return false;
            }
            return true;
        }

        private static string ToScriptString(string value)
        {
            StringBuilder sb = new StringBuilder("'");
            foreach (char c in value ?? "")
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            sb.Append('\'');
            return sb.ToString();
        }

    }

    [Activity(Label = "SettingsActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : BaseActivity
    {
        /// <summary>
        /// Kept so DataUpdateReceived can reload the page after an update.
        /// </summary>
        private WebView m_wv;
        /// <summary>
        /// Root layout, kept so DataUpdateReceived can remove the update overlay from it.
        /// </summary>
        private RelativeLayout m_rl;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string colorCaption = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
            string colorBackground = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            RelativeLayout rl = new RelativeLayout(this);
            m_rl = rl;
            rl.SetFitsSystemWindows(true);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB(colorBackground));

            rl.AddView(CreateTitleBar(() => { return true; } ));


            // Diagnostics button is pinned to the bottom at 32 dp tall; its Id 98 is what the
            // WebView's Above rule refers to.
            Button diagnosticSend = new Button(this);
            RelativeLayout.LayoutParams lpButton = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)Application).DPToPixels(32)) { };
            lpButton.AddRule(LayoutRules.AlignParentBottom);
            diagnosticSend.LayoutParameters = lpButton;
            diagnosticSend.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB("CCCCCC"));


            diagnosticSend.Text = "Send Diagnostic Information";
            diagnosticSend.SetTextColor(Color.Black);
            diagnosticSend.Id = 98;
            diagnosticSend.SetAllCaps(false);
            diagnosticSend.SetPadding(0, 0, 0, 0);
            // Builds a send intent whose body holds debuglog.txt and exceptions.txt from the
            // documents folder, each under a banner; a missing file is skipped and leaves only its
            // banner. DebugLogSent is set right after the chooser activity starts.
            diagnosticSend.Click += (a, b) =>
            {
                // Called before the log files are read, so the body reflects whatever it writes.
                DataFiles.SaveLogData(this, false, "Speed test");
                Intent intent = new Intent(Intent.ActionSend);
                intent.PutExtra(Intent.ExtraEmail, new string[] { "support@rewardsapp.example" });
                intent.PutExtra(Intent.ExtraSubject, "Support Log File for Rewards App: " + DataFiles.PackageID);
                var text = "************************************************\r\n";
                text += "*                Diagnostic                *\r\n";
                text += "************************************************\r\n\r\n";



                string sPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "debuglog.txt");
                if (System.IO.File.Exists(sPath))
                    text += System.IO.File.ReadAllText(sPath);

                text += "\r\n\r\n************************************************\r\n";
                text += "*                History                *\r\n";
                text += "************************************************\r\n\r\n";

                sPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "exceptions.txt");
                if (System.IO.File.Exists(sPath))
                    text += System.IO.File.ReadAllText(sPath);

                intent.PutExtra(Intent.ExtraText, text);
                // The message/rfc822 type limits matching apps to ones that handle email messages.
                intent.SetType("message/rfc822");
                StartActivity(intent);

                Data.SetBool("DebugLogSent", true, this);
            };


            rl.AddView(diagnosticSend);

            // WebView
            WebView wv = new WebView(this);
            RelativeLayout.LayoutParams lp2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { };
            // The WebView sits between the view with Id 1 and the diagnostics button, filling the
            // space between them.
            lp2.AddRule(LayoutRules.Below, 1);
            lp2.AddRule(LayoutRules.Above, diagnosticSend.Id);
            wv.LayoutParameters = lp2;
            wv.SetBackgroundColor(Color.Transparent);

            // Caching is turned off for this WebView.
            wv.Settings.CacheMode = CacheModes.NoCache;
            wv.Settings.SetAppCacheEnabled(false);
            wv.Settings.JavaScriptEnabled = true;

            m_wv = wv;

            // Sets the client and loads the page before the WebView is attached to the layout.
            DisplaySettingsData(wv);

            rl.AddView(wv);


            // Invisible (alpha 0) 32 dp square in the top-right corner; a tap stores 2 in
            // UpdateMinuteCounter and reloads the page so the Update Timer line shows the new
            // value.
            Button ButtonProxy = new Button(this);
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(32), (int)((AppDelegate)Application).DPToPixels(32)) { };
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.AlignParentRight);
            ButtonProxy.LayoutParameters = lp;
            ButtonProxy.Alpha = 0;
            ButtonProxy.Click += (sender, args) =>
            {
                int counter = Data.GetInt("UpdateMinuteCounter", this);

                if (counter < 2)
                {
                    Data.SetInt("UpdateMinuteCounter", 2, this);
                }
                else
                {
                    Data.SetInt("UpdateMinuteCounter", 2, this);
                }

                DisplaySettingsData(wv);
            };

            rl.AddView(ButtonProxy);

            SetContentView(rl);
        }

        public override void OnBackPressed()
        {
            Finish();
            OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
        }

        /// <summary>
        /// Touches views, so the work is posted to the UI thread. Removes the update mask and card
        /// if present, then regenerates the page so it shows the new content versions.
        /// </summary>
        public override void DataUpdateReceived()
        {
            RunOnUiThread(() => {
                if (m_rl.FindViewById(19998) != null)
                    m_rl.RemoveView(m_rl.FindViewById(19998));
                if (m_rl.FindViewById(19999) != null)
                    m_rl.RemoveView(FindViewById(19999));

                if (m_wv != null)
                    DisplaySettingsData(m_wv);
            });
        }

        private void DisplaySettingsData(WebView wv)
        {
            string sHTML = "<html><head><script type='text/javascript'>function initScript(w,h) {" +
                "window.location='notcloserenabled://ncallback';" +
            "}" +
            "function ncallback(notenabled, cenabled, email) {" +
                "document.getElementById('email').innerText = email;" +
                "document.getElementById('btnEmail').value = (email.length > 0 ? 'Remove' : 'Add');" +
                "document.getElementById('btnSettings').style.backgroundColor = (notenabled ? '#006600' : '#660000');" +
                "document.getElementById('btnSettings').value = (notenabled ? 'Notifications are ON' : 'Notifications are OFF, tap here to enable');" +
                "if(cenabled) document.getElementById('chkCloser').checked = true; else document.getElementById('chkCloser').checked = false;" +
                "document.getElementById('btnEmail').setAttribute('onclick', 'window.location=\"setmail://' + email + '\"');" +
            "}" +
            "</script></head>";

            sHTML += "<body style='margin:0; padding:8px'>";
            sHTML += "<div style='font-size:14pt; font-family:Arial; font-weight:bold;'>User Info</div>";
            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:normal;'>Email: <span id='email'>{{email}}</span><input style='margin-left:20px' id='btnEmail' type='button' value='' onclick='window.location=\"setmail://\";' /></div>";

            sHTML += "<div style='height:20px;'></div>";

            sHTML += "<div style='font-size:14pt; font-family:Arial; font-weight:bold' onclick='window.location=\"localnot://folio://modules/va-specials1~New%20Specials!%20Tap%20Follow%20Link%20to%20check%20them%20out.\"'>Notifications</div>";
            sHTML += "<div style='font:size:14pt; font-family:Arial; font-weight:normal'><input type='button' onclick='window.location=\"notsettings://\";' style='font-size:12pt; width:100%; color:#FFFFFF; padding-top:4px; padding-bottom:4px; border:0;' id='btnSettings' /></div>";

            sHTML += "<div style='height:20px;'></div>";

            string sTitle = Data.GetCurrentLocationTitle(this);
            sHTML += "<div style='font-size:14pt; font-family:Arial; font-weight:bold;'>Location</div>";
            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:normal;'>Currently: {{location}} ({{locationid}})</div>";
            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:normal;'>Show me closer locations<input type='checkbox' style='margin-left:20px' id='chkCloser' onchange='if(this.checked) window.location=\"closer://true\"; else window.location=\"closer://false\";' /></div>";

            sHTML += "<div style='height:20px;'></div>";

            // App Version
            List<KeyValuePair<string, string>> vers = DataFiles.GetDataFileVersions(this);

            sHTML += "<div style='font-size:14pt; font-family:Arial; font-weight:bold;'>App Info</div>";
            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:normal;'>App Version: {{appversion}}</div>";
            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:normal;'>Build Version: {{buildversion}}</div>";

            sHTML += "<div style='height:20px;'></div>";

            sHTML += "<div style='font-size:14pt; font-family:Arial; font-weight:bold;' onclick='window.location=\"update://\";'>Content</div>";
            sHTML += "<div style='background-color:white; border:1px solid #000000; font-size:12pt; font-family:Arial; font-weight:normal;'>{{contentinfo}}</div>";

            sHTML += "<div style='height:20px;'></div>";

            sHTML += "<div style='font-size:14pt; font-family:Arial; font-weight:bold;'>Device</div>";
            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:normal;'>{{deviceid}}</div>";
            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:normal; width:90%;'>{{tokenid}}</div>";

            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:bold;'>Last Update Check: {{lastupdate}}</div>";
            sHTML += "<div style='font-size:12pt; font-family:Arial; font-weight:bold;'>Update Timer: {{updatetimer}}</div>";

            sHTML += "</body></html>";

            sHTML = sHTML.Replace("{{email}}", Data.GetString("email", this));
            sHTML = sHTML.Replace("{{location}}", sTitle);
            sHTML = sHTML.Replace("{{locationid}}", Data.GetInt("LocationID", this).ToString());
            sHTML = sHTML.Replace("{{appversion}}", "4.055 Prod");
            sHTML = sHTML.Replace("{{buildversion}}", "4.1");
            sHTML = sHTML.Replace("{{deviceid}}", ((AppDelegate)Application).DeviceID);

            // The stored GCMToken is preferred; otherwise the app's PushToken is shown, or nothing
            // when that is empty as well.
            if (!String.IsNullOrEmpty(Data.GetString("GCMToken", this)))
            {
                sHTML = sHTML.Replace("{{tokenid}}", Data.GetString("GCMToken", this));
            }
            else
            {
                sHTML = sHTML.Replace("{{tokenid}}", (String.IsNullOrEmpty(((AppDelegate)Application).PushToken)) ? "" : ((AppDelegate)Application).PushToken);
            }


            string sLastUpdate = Data.GetString("LastUpdate", this);

            // "No Updates" is shown when no LastUpdate value was ever stored.
            if (!String.IsNullOrEmpty(sLastUpdate))
            {
                sHTML = sHTML.Replace("{{lastupdate}}", sLastUpdate);
            }
            else
            {
                sHTML = sHTML.Replace("{{lastupdate}}", "No Updates");
            }

            int updateCounter = Data.GetInt("UpdateMinuteCounter", this);
            sHTML = sHTML.Replace("{{updatetimer}}", updateCounter.ToString());

            string sData = "<div>";
            // One line per data file version with the "ixnolor-" prefix stripped; a key
            // "ixnolor-menu" with value "12" shows as "menu: 12".
            foreach (var v in vers)
            {
                sData += "<div style='padding-left:4px; font-size:14px; font-family:sans-serif; font-weight:normal'>" + v.Key.Replace("ixnolor-", "") + ": " + v.Value + "</div>";
            }
            sData += "</div>";



            sHTML = sHTML.Replace("{{contentinfo}}", sData);



            // After each load, measures the WebView's drawing rect and passes its width and height
            // to initScript.
            wv.SetWebViewClient(new MenuItemWebViewClient(this, () =>
            {
                // On Page Loaded
                Rect rect = new Rect();
                wv.GetDrawingRect(rect);

                string sBehavior = "initScript(" + rect.Width().ToString() + "," + rect.Height().ToString() + ");";
                wv.EvaluateJavascript(sBehavior, null);
            }));
            wv.SetWebChromeClient(new HtmlWebChromeClient(this));
            // Loaded with a null base URL, so the page has no origin and all interaction with
            // native code goes through the custom schemes.
            wv.LoadDataWithBaseURL(null, sHTML, "text/html", "utf-8", null);
        }
    }
}
