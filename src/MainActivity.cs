/*
 * Builds and refreshes the app's main screen: a side drawer menu over a full-screen background
 * image, a WebView dashboard, a menu button and a fading location banner. OnCreate creates the
 * root layout and calls StartApp, which ensures the notification channel exists, recopies bundled
 * data files when needed, loads app data, builds the view tree and starts the update and
 * nearer-location timers. OnResume and DataUpdateReceived rebuild everything through the same
 * StartApp path when the data has changed. After locations sync, the user is either sent to the
 * location picker or, at limited intervals, asked to allow notifications. The private
 * DrawerAdapter turns the enabled modules into menu rows, with fixed Home, Notifications and
 * Settings entries.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Webkit;
using Android.Views;
using Android.Util;
using Android.Provider;
using Android.Graphics.Drawables;
using System.Collections.Generic;
using System;
using Android.Graphics;
using Android.Preferences;
using Android.Content.PM;
using Android.Support.V4.Widget;
using Android.Support.V4.Content;
using static Android.Support.V4.Widget.DrawerLayout;
using Newtonsoft.Json;
using Android.Net;
using System.Text;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Animation;

namespace ixnolor
{
    /// <summary>
    /// Portrait-only launcher activity; declaring Orientation under ConfigurationChanges means an
    /// orientation change is handled by the running activity instead of restarting it, so the view
    /// tree built in StartApp is kept.
    /// </summary>
    [Activity(MainLauncher = true, RoundIcon = "@drawable/RoundIcon", Icon = "@drawable/Icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/Theme.Splash")]
    public class MainActivity : BaseActivity
    {
        private ImageView m_backgroundView = null;
        /// <summary>
        /// Root view created in OnCreate and given to SetContentView; StartApp adds the drawer and
        /// banner to it, and a rebuild empties it first with RemoveAllViews.
        /// RegisterFirebaseReceiver finds it again as child 0 of the content frame.
        /// </summary>
        private RelativeLayout m_baseLayout = null;
        /// <summary>
        /// Set by BuildMenu, so each StartApp run replaces it; OnResume pushes notification counts
        /// into whichever adapter is current.
        /// </summary>
        private DrawerAdapter m_da = null;
        /// <summary>
        /// Created in StartApp, so it is only valid after OnCreate has run; OnResume and
        /// DataUpdateReceived reset its alpha to 1 and fade it out over 5000 ms.
        /// </summary>
        private TextView m_tvLocation = null;
        protected override void OnResume()
        {
            base.OnResume();
            // The flag is cleared before the rebuild so the next resume does not rebuild again;
            // the old views must be removed first because StartApp only adds to m_baseLayout.
            if (Data.GetBool("DataUpdated", Application, false) == true)
            {
                Data.SetBool("DataUpdated", false, ApplicationContext);
                m_baseLayout.RemoveAllViews();
                StartApp();
            }
            // The count is read again asynchronously and handed to the adapter, whose setter
            // refreshes the menu list.
            if (((AppDelegate)ApplicationContext).NotificationCountChanged == true)
            {
                ((AppDelegate)ApplicationContext).NotificationCountChanged = false;
                Data.GetNotifications(this, (List<ANotification> notifications) => { m_da.NotificationCount = notifications.Count; });
            }
            m_tvLocation.Text = Data.GetCurrentLocationTitle(this);
            m_tvLocation.Alpha = 1.0f;
            m_tvLocation.Animate().Alpha(0.0f).SetDuration(5000).Start();

            // The flag is set by DataUpdateReceived, so the new-features overlay is offered once
            // after a data update; any failure while showing it is ignored.
            if( ((AppDelegate)ApplicationContext).m_bDisplayWhatsNewData == true )
            {
                ((AppDelegate)ApplicationContext).m_bDisplayWhatsNewData = false;
                try
                {
                    DisplayNewFeaturesImage(m_baseLayout);
                }
                catch (System.Exception) { }
            }
            ((AppDelegate)ApplicationContext).df = new DataFiles(this);
        }

        /// <summary>
        /// Reports a view as draggable only when it is a SeekBar; every other view, whatever the
        /// delta or coordinates, returns false.
        /// </summary>
        public bool isViewDraggable( View v, int delta, int x, int y )
        {
            return v is SeekBar;
        }
        /// <summary>
        /// Must run after m_baseLayout exists, and must be preceded by RemoveAllViews when
        /// rebuilding, because it appends a new drawer and banner each time. It also starts both
        /// timers, so each call restarts them.
        /// </summary>
        public void StartApp()
        {
            NotificationManager nm = (NotificationManager)ApplicationContext.GetSystemService(Context.NotificationService);

            bool bCreateChannel = false;
            Android.App.NotificationChannel ch = null;
            string channelId = "notifications";
            // Notification channels exist only on Android O and later; on older versions ch stays
            // null and bCreateChannel stays false, so no channel call is made.
            if (Android.OS.Build.VersionCodes.O <= Android.OS.Build.VERSION.SdkInt)
            {
                ch = nm.GetNotificationChannel(channelId);
                // The channel is created only when none with this id exists yet, so repeated
                // StartApp runs leave an existing channel and its user settings alone.
                if(ch == null)
                {
                    bCreateChannel = true;
                    ch = new Android.App.NotificationChannel(channelId, channelId, Android.App.NotificationImportance.Default);
                    ch.LockscreenVisibility = Android.App.NotificationVisibility.Public;
                    ch.SetShowBadge(false);
                }
            }

            if( bCreateChannel == true )
            {
                nm.CreateNotificationChannel(ch);
            }

            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
            // A stored SavedLocationID forces the bundled data to be copied again even when the
            // packages folder already exists. For example, a stored value of 5 removes the key and
            // copies; a value of 0 with the folder present skips the copy.
            int iLoc = prefs.GetInt("SavedLocationID", 0);

            string sPackageDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages");
            if (!System.IO.Directory.Exists(sPackageDirectory) || iLoc != 0)
            {
                if (iLoc != 0)
                {
                    ISharedPreferencesEditor edit = prefs.Edit();
                    edit.Remove("SavedLocationID");
                    // Commit writes the removal synchronously, so a restart right after the copy
                    // does not see the old id and copy again.
                    edit.Commit();
                }
                DataFiles.RecursiveCopyAssetsToFileSystem(this, "DataFiles", sPackageDirectory);
            }

            // Read after any copy above, so MainPackageID reflects the files now on disk;
            // LoadAppData must finish before AppData is used below and in BuildMenu.
            DataFiles df = new DataFiles(this);
            ((AppDelegate)Application).AppId = df.MainPackageID;
            ((AppDelegate)Application).LoadAppData(df.MainPackageID);
            ((AppDelegate)Application).ServiceRootURL = "http://services.example/vanity/1.0/";

            DrawerLayout dl = new DrawerLayout(this);
            dl.LayoutDirection = LayoutDirection.Ltr;

            dl.LayoutParameters = new DrawerLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            dl.SetBackgroundColor(Color.Transparent);

            RelativeLayout rlBackground = new RelativeLayout(this);
            
            // BuildMenu gives the list id 1 and its header id 2; the lookup by id 1 relies on
            // that.
            RelativeLayout mrl = (RelativeLayout)BuildMenu();
            ListView navList = (ListView)mrl.FindViewById(1);
            navList.VerticalScrollBarEnabled = false;
            navList.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB("CB1D62"));

            // Tapping a row closes the drawer if it is open, then navigates to the row's module.
            // The title lookup uses ?. , so a module without a title option passes null as its
            // title.
            navList.ItemClick += (sender, e) => {
                if (dl.IsDrawerOpen(mrl))
                {
                    dl.CloseDrawer(mrl);
                }
                Module m = ((DrawerAdapter)navList.Adapter).GetModuleFromRow(e.Position);
                ((AppDelegate)Application).NavigateTo(this, m.ID, m.Type, m.Options.Find(o => o.Key.Equals("title"))?.Text, false, 0);
            };

            // The drawer takes three quarters of the display width; for a 1080 px wide display
            // that is 810 px.
            float width = ((AppDelegate)Application).DisplayWidth * 0.75f;

            DrawerLayout.LayoutParams dlp = new DrawerLayout.LayoutParams((int)width, ViewGroup.LayoutParams.MatchParent);
            dlp.Gravity = (int)GravityFlags.Start;
            mrl.LayoutParameters = dlp;


            DisplayMetrics displayMetrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(displayMetrics);

            string sFile = null;
            // The height-to-width ratio picks the background variant. 1920x1080 gives 1.78, which
            // is at most 1.8, so background-image; 2280x1080 gives 2.11, so background-image-x;
            // 2040x1080 gives 1.89, which falls between the limits, so background-image-568.
            float fRatio = (float)displayMetrics.HeightPixels / (float)displayMetrics.WidthPixels; 
            if( fRatio <= 1.8f )
            {
                sFile = ((AppDelegate)Application).AppData.GetOptionFileByName("background-image");
            }
            else if( fRatio >= 2.0f )
            {
                sFile = ((AppDelegate)Application).AppData.GetOptionFileByName("background-image-x");
            }
            else
            {
                sFile = ((AppDelegate)Application).AppData.GetOptionFileByName("background-image-568");
            }

            // When the chosen variant is missing, the variants are tried in the fixed order
            // background-image, background-image-568, background-image-x, so a tall screen with no
            // -x file still gets an image.
            if( string.IsNullOrEmpty(sFile) == true)
            {
                sFile = ((AppDelegate)Application).AppData.GetOptionFileByName("background-image");
                if(string.IsNullOrEmpty(sFile) == true)
                {
                    sFile = ((AppDelegate)Application).AppData.GetOptionFileByName("background-image-568");
                }
                if (string.IsNullOrEmpty(sFile) == true)
                {
                    sFile = ((AppDelegate)Application).AppData.GetOptionFileByName("background-image-x");
                }
            }
            // File.Exists returns false for a null path as well, so any path that is missing or
            // does not exist falls back to background-image.
            if( File.Exists(sFile) == false )
            {
                sFile = ((AppDelegate)Application).AppData.GetOptionFileByName("background-image");
            }

            ImageView iv = new ImageView(this);
            iv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            Android.Graphics.Drawables.Drawable d = Android.Graphics.Drawables.Drawable.CreateFromPath(sFile);
            iv.SetImageDrawable(d);
            iv.SetScaleType(ImageView.ScaleType.CenterCrop);
            rlBackground.AddView(iv);

            // A black view at 0.3 alpha sits between the image and the WebView to darken the
            // background under the dashboard.
            View v = new View(this);
            v.SetBackgroundColor(Color.Black);
            v.Alpha = 0.3f;
            v.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rlBackground.AddView(v);

            WebView wv = new WebView(this);
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            wv.LayoutParameters = rlp;
            wv.SetBackgroundColor(Color.Transparent);
            // Move events are marked handled so the WebView does not scroll on drags; down and up
            // events pass through, so taps still reach the page.
            wv.Touch += (object sender, View.TouchEventArgs e) => {
                if (e.Event.Action == MotionEventActions.Move)
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            };

            wv.VerticalScrollBarEnabled = false;
            wv.Settings.JavaScriptEnabled = true;
            wv.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            wv.Settings.DomStorageEnabled = true;
            wv.Settings.LoadWithOverviewMode = false;
            wv.Settings.AllowFileAccess = true;
            // Any exception from setting the mixed-content mode is ignored, and the other settings
            // stay in effect.
            try
            {
                wv.Settings.MixedContentMode = MixedContentHandling.AlwaysAllow;
            }
            catch (Exception) { }
            // The action given to WVWebViewClient injects a viewport meta tag that disables zoom,
            // calls initDashboard and initScript in the page, then starts a location sync whose
            // result decides between the location picker and the notification prompt.
            wv.SetWebViewClient(new WVWebViewClient(this, new Action(() =>
            {
                string js = "var meta = document.createElement('meta'); meta.setAttribute('name', 'viewport'); meta.setAttribute('content', 'width=device-width, , initial-scale=1.0, maximum-scale=1.0, user-scalable=no, minimum-scale=1.0'); document.getElementsByTagName('head')[0].appendChild(meta);";
                wv.LoadUrl("javascript:" + js);
                string sLocationMetadata = GetLocationMetadata();
                string sDashboardMetadata = GetDashboardMetadata();
                bool bIsLoyalTree = false;
                string sLoyalTreeText = "";

                // This call always passes false for both flags and an empty text, unlike the one
                // built from IsLoyalTree further down. The metadata strings are escaped by their
                // builders so they can sit inside the double-quoted arguments; a null location
                // becomes an empty string through string.Format.
                string sCode = string.Format("initDashboard(\"{0}\",\"{1}\"," + (bIsLoyalTree ? "true" : "false") + "," + (bIsLoyalTree ? "true" : "false") + ",\"" + sLoyalTreeText + "\",0);", sDashboardMetadata, sLocationMetadata);
                sCode = sCode.Replace("\t", " ");
                string sScript = null;
                // Text between <script> and </script> inside the call is cut out of it; 8 is the
                // length of "<script>", so iIndex ends up on the first character after the tag.
                int iIndex = sCode.IndexOf("<script>");
                if (iIndex != -1)
                {
                    iIndex += 8;
                    int iIndex2 = sCode.IndexOf("</script>", iIndex);
                    if (iIndex2 != -1)
                    {
                        sScript = sCode.Substring(iIndex, iIndex2 - iIndex);
                        sCode = sCode.Replace(sScript, "");
                    }
                }

                // From KitKat on, the two calls are evaluated separately; older versions run both
                // as one javascript: URL.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    wv.EvaluateJavascript("javascript:" + sCode, null);
                    wv.EvaluateJavascript("javascript:initScript(0,0);", null);
                }
                else
                {
                    wv.LoadUrl("javascript:" + sCode + " javascript:initScript(0,0);");
                }
                ((AppDelegate)Application).SyncLocations(this, (bool bUpdated) =>
                {
                    // With any number of locations other than one, a user who has not picked a
                    // location, or who chose none, is sent to the first va-locations module and
                    // the return skips the notification prompt. The code assumes at least one such
                    // module exists.
                    if (DataFiles.LocationCount != 1)
                    {
                        if (Data.GetBool("LocationPicked", this, false) == false ||
                            Data.GetBool("NoLocation", this, false) == true)
                        {
                            // Navigation is posted with RunOnUiThread because it touches views.
                            RunOnUiThread(() =>
                            {
                                List<Module> modules = ((AppDelegate)Application).AppData.GetModulesByType("va-locations");
                                ((AppDelegate)Application).NavigateTo(this, modules[0].ID, modules[0].Type, modules[0].Options.Find(o => o.Key.Equals("title")).Text, true, 0);
                            });
                            return;
                        }
                    }
                    // The notification prompt is only considered when the device is not yet
                    // registered and Play Services is available.
                    if (((AppDelegate)Application).m_gcmUtility.IsGCMRegistered() == false)
                    {
                        if(((AppDelegate)Application).IsPlayServicesAvailable() == true )
                        {
                            RegisterFirebaseReceiver();
                        }
                    }
                });
            })));
            wv.SetWebChromeClient(new HtmlWebChromeClient(this));
            rlBackground.AddView(wv);

            ImageButton ib = new ImageButton(this);
            ib.SetImageResource(Resource.Drawable.menu);
            ib.SetBackgroundColor(Color.Transparent);
            rlp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(32.0f), (int)((AppDelegate)Application).DPToPixels(32.0f));
            rlp.AddRule(LayoutRules.AlignParentTop);
            rlp.AddRule(LayoutRules.AlignParentLeft);
            ib.SetPadding(24, 24, 0, 0);
            ib.LayoutParameters = rlp;
            ib.SetScaleType(ImageView.ScaleType.FitXy);
            ib.SetColorFilter(((AppDelegate)Application).GetColorFromRGB("FFFFFF"), PorterDuff.Mode.SrcAtop);
            // 204 of 255 leaves the menu icon at 80 percent opacity.
            ib.ImageAlpha = 204;
            ib.Click += (sender, e) =>
            {
                dl.OpenDrawer(mrl);
            };
            rlBackground.AddView(ib);

            // The page loaded is the title2.html sibling of the configured background file; if the
            // option is empty or the file is missing, nothing is loaded into the WebView.
            string backgroundFile = ((AppDelegate)Application).AppData.GetOptionFileByName("background-file");
            backgroundFile = backgroundFile?.Replace("title.html", "title2.html");
            if (string.IsNullOrEmpty(backgroundFile) == false)
            {
                if (System.IO.File.Exists(backgroundFile) == true)
                {
                    string content = System.IO.File.ReadAllText(backgroundFile);
                    // Relative links in the page resolve under the contents/files folder of the
                    // content path.
                    string sBase = "file:/" + System.IO.Path.Combine(DataFiles.ContentPath, "contents", "files") + "/";

                    string sLocationMetadata = GetLocationMetadata();
                    string sDashboardMetadata = GetDashboardMetadata();
                    bool bIsLoyalTree = IsLoyalTree();
                    string sLoyalTreeText = "";
                    if (bIsLoyalTree == true)
                    {
                        sLoyalTreeText = ((AppDelegate)Application).AppData.ShellOptions.Find(o => o.Key.Equals("LoyalTreeSignupMessage")).Text;
                    }

                    // Built like the one in the client callback, but with the IsLoyalTree result
                    // for both flags and, when true, the LoyalTreeSignupMessage shell option as
                    // text.
                    string sCode = string.Format("initDashboard(\"{0}\",\"{1}\"," + (bIsLoyalTree ? "true" : "false") + "," + (bIsLoyalTree ? "true" : "false") + ",\"" + sLoyalTreeText + "\",0);", sDashboardMetadata, sLocationMetadata);
                    string sScript = null;
                    int iIndex = sCode.IndexOf("<script>");
                    if (iIndex != -1)
                    {
                        iIndex += 8;
                        int iIndex2 = sCode.IndexOf("</script>", iIndex);
                        if (iIndex2 != -1)
                        {
                            sScript = sCode.Substring(iIndex, iIndex2 - iIndex);
                            sCode = sCode.Replace(sScript, "");
                        }
                    }
                    // Any script cut out of the call is put right after <head>, whose length is 6,
                    // so it runs before the page body. A page with no <head> is loaded unchanged
                    // and gets no injected script.
                    int iHead = content.IndexOf("<head>");
                    if (iHead != -1)
                    {
                        string sHead = content.Substring(0, iHead + 6);
                        sHead += "<script>" + sScript + "</script>";
                        sHead += content.Substring(iHead + 6);
                        wv.LoadDataWithBaseURL(sBase, sHead, "text/html", "utf-8", null);
                    }
                    else
                    {
                        wv.LoadDataWithBaseURL(sBase, content, "text/html", "utf-8", null);
                    }
                }
            }


            // Inside a DrawerLayout the first child is the main content and the child with Start
            // gravity, added second, is the sliding drawer.
            dl.AddView(rlBackground, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            dl.AddView(mrl);

            
            m_baseLayout.AddView(dl);


            // The banner is added to m_baseLayout after the drawer, so it is drawn above it, 40 dp
            // below the top; an empty location title shows "No Location".
            m_tvLocation = new TextView(this);
            rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            rlp.AddRule(LayoutRules.AlignParentTop);
            rlp.TopMargin = (int)((AppDelegate)Application).DPToPixels(40.0f);
            m_tvLocation.LayoutParameters = rlp;
            m_tvLocation.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB("000000"));
            m_tvLocation.SetTextColor(((AppDelegate)Application).GetColorFromRGB("FFFFFF"));
            m_tvLocation.TextAlignment = TextAlignment.Gravity;
            m_tvLocation.Gravity = GravityFlags.Center;
            m_tvLocation.SetTextSize(ComplexUnitType.Sp, 22.0f);
            string sLocationTitle = Data.GetCurrentLocationTitle(this);
            if (string.IsNullOrEmpty(sLocationTitle) == false)
            {
                m_tvLocation.Text = sLocationTitle;
            }
            else
            {
                m_tvLocation.Text = "No Location";
            }
            m_baseLayout.AddView(m_tvLocation);


            ((AppDelegate)Application).StartUpdateTimer();
            ((AppDelegate)Application).StartCloserLocationTimer();
        }

        /// <summary>
        /// The overlay shows unless the stored NewFeatures value equals the marker. Tapping it
        /// stores the marker and removes and disposes the view, so it does not appear again until
        /// the marker string changes. A missing or unreadable asset is ignored and nothing is
        /// shown.
        /// </summary>
        public void DisplayNewFeaturesImage( RelativeLayout parent )
        {
            string sNewFeatures = "4.055";
            string sLastNewFeaturesDisplayed = Data.GetString("NewFeatures", this, "");
            if (string.IsNullOrEmpty(sLastNewFeaturesDisplayed) == true || sLastNewFeaturesDisplayed.Equals(sNewFeatures) == false)
            {
                try
                {
                    Bitmap bmp = BitmapFactory.DecodeStream(Assets.Open("newfeatures.png"));
                    ImageView ivNF = new ImageView(this);
                    RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                    ivNF.LayoutParameters = rlp;
                    ivNF.SetImageBitmap(bmp);
                    ivNF.Clickable = true;
                    ivNF.SetScaleType(ImageView.ScaleType.FitXy);
                    ivNF.Click += (object a, EventArgs b) =>
                    {
                        Data.SetString("NewFeatures", "4.055", this);
                        parent.RemoveView(ivNF);
                        ivNF.Dispose();
                    };
                    parent.AddView(ivNF);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Returns a drawer panel with a "Main Menu" header (id 2) and a list (id 1) placed below
        /// it. It also replaces m_da with a new DrawerAdapter, so the list always shows freshly
        /// filtered modules.
        /// </summary>
        public View BuildMenu()
        {
            RelativeLayout menuLayout = new RelativeLayout(this);
            DrawerLayout.LayoutParams dlp = new DrawerLayout.LayoutParams(DrawerLayout.LayoutParams.MatchParent, DrawerLayout.LayoutParams.MatchParent);
            dlp.Gravity = (int)GravityFlags.Left;
            menuLayout.LayoutParameters = dlp;

            TextView tvMenu = new TextView(this);
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            rlp.AddRule(LayoutRules.AlignParentTop);
            tvMenu.SetPadding(8, 8, 8, 8);
            tvMenu.LayoutParameters = rlp;
            tvMenu.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB("FFFFFF"));
            tvMenu.SetTextColor(((AppDelegate)Application).GetColorFromRGB("000000"));
            tvMenu.TextAlignment = TextAlignment.TextStart;
            tvMenu.Gravity = GravityFlags.Left;
            tvMenu.Text = "Main Menu";
            tvMenu.SetTypeface(null, TypefaceStyle.Bold);
            tvMenu.TextSize = 20.0f;
            tvMenu.Id = 2;
            menuLayout.AddView(tvMenu);
            ListView listview = new ListView(this);
            rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            rlp.AddRule(LayoutRules.Below, 2);
            listview.LayoutParameters = rlp;
            listview.Id = 1;
            listview.ChoiceMode = ChoiceMode.Single;
            listview.DividerHeight = 0;
            m_da = new DrawerAdapter(this);
            listview.Adapter = m_da;

            // A transparent selector stops the list from drawing a highlight on the pressed or
            // chosen row.
            listview.Selector = new ColorDrawable(Color.Transparent);
            menuLayout.AddView(listview);
            return menuLayout;
        }

        /// <summary>
        /// Returns null when there is no merchant info; otherwise returns a JSON object with every
        /// quote already escaped, ready to go inside a double-quoted JavaScript string.
        /// </summary>
        public string GetLocationMetadata()
        {
            MerchantInfo mi = ((AppDelegate)Application).AppData.MerchantInfo;
            if (mi == null)
            {
                return null;
            }
            // JsonConvert.ToString returns the name as a quoted JSON string; backslashes are then
            // doubled and quotes escaped for the outer string. For example, the name A"B becomes
            // "A\"B" and then \"A\\\"B\", which the page reads back as the JSON string "A\"B".
            string s = "{\\\"Title\\\":" + JsonConvert.ToString(mi.MerchantName).Replace("\\", "\\\\").Replace("\"", "\\\"") + ",\\\"Info\\\":{\\\"Contact\\\":{\\\"Phone\\\":\\\""+ mi.Phone + "\\\"}}}";
            return s;
        }

        /// <summary>
        /// Each dashboard option becomes an escaped key/value pair and a fixed button-color entry
        /// is always appended, so an empty option list yields an object holding only that entry.
        /// </summary>
        public string GetDashboardMetadata()
        {
            List<Option> metadata = ((AppDelegate)Application).AppData.DashboardMetadata;
            List<string> values = new List<string>();
            foreach(var o in metadata)
            {
                // Double quotes are removed from values and the two-character sequence quote-comma
                // from keys, so option text cannot end the surrounding strings early.
                values.Add("\\\"" + o.Key.Replace("\",", "") + "\\\":\\\"" + o.Text.Replace("\"","") + "\\\"");
            }
            values.Add("\\\"button-color\\\":\\\"#666666\\\"");
            return "{"+ string.Join(",", values)+"}";
        }
        /// <summary>
        /// Returns true as soon as any va-html module reports IsLoyalTree; no such module gives
        /// false, and any exception, such as a module that is not an HTMLModule, also gives false.
        /// </summary>
        public bool IsLoyalTree()
        {
            try
            {

                List<Module> modules = ((AppDelegate)Application).AppData.GetModulesByType("va-html");
                foreach (var pm in modules)
                {
                    var m = (HTMLModule)pm;
                    if (m.IsLoyalTree == true)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// CurrentActivity is set and the root layout is installed before StartApp, because
        /// StartApp adds its views to m_baseLayout.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ((AppDelegate)Application).CurrentActivity = this;
            m_baseLayout = new RelativeLayout(this);
            m_baseLayout.SetFitsSystemWindows(true);
            SetContentView(m_baseLayout);
            StartApp();
            Data.SendLogData(139, this);
        }

        /// <summary>
        /// Maps a package name to a display label by its suffix, checking the suffixes in a fixed
        /// order and returning the first match; a name with none of them gives "Misc. Data".
        /// sPackage must not be null.
        /// </summary>
        public string GetHumanNameForPackage(string sPackage)
        {
            if (sPackage.EndsWith("-specials", StringComparison.CurrentCulture) == true)
            {
                return "Specials Images";
            }
            else if (sPackage.EndsWith("-services", StringComparison.CurrentCulture) == true)
            {
                return "Services Images";
            }
            else if (sPackage.EndsWith("-punchcards", StringComparison.CurrentCulture) == true)
            {
                return "Punchcards";
            }
            else if (sPackage.EndsWith("-products", StringComparison.CurrentCulture) == true)
            {
                return "Products Images";
            }
            else if (sPackage.EndsWith("-menu", StringComparison.CurrentCulture) == true)
            {
                return "Menu Images";
            }
            else if (sPackage.EndsWith("-html", StringComparison.CurrentCulture) == true)
            {
                return "HTML Images";
            }
            else if (sPackage.EndsWith("-gallery", StringComparison.CurrentCulture) == true)
            {
                return "Gallery Images";
            }
            else if (sPackage.EndsWith("-base-img", StringComparison.CurrentCulture) == true)
            {
                return "Merchant Images";
            }
            else
            {
                return "Misc. Data";
            }
        }

        /// <summary>
        /// Shows a notification permission prompt at most three times in total, and at least 15
        /// days apart once it has been shown. Accepting starts Firebase registration; declining
        /// adds one to the stored count.
        /// </summary>
        public void RegisterFirebaseReceiver()
        {
            bool bShowNotifications = false;
            int iTimesAsked = Data.GetInt("NotTimesAsked", this);
            string sGCMToken = Data.GetString("GCMToken", ApplicationContext, "");
            string sLastShown = Data.GetString("LastNotPrompt", ApplicationContext, "");
            if (iTimesAsked < 3)
            {
                if (string.IsNullOrEmpty(sLastShown) == true)
                {
                    bShowNotifications = true;
                }
                else
                {
                    DateTime dtlast = DateTime.Parse(sLastShown);
                    // Days counts whole days, so a prompt shown 15 days ago gives -15, an absolute
                    // value of 15 and another prompt, while one shown 14.5 days ago gives 14 and
                    // no prompt.
                    if (Math.Abs(dtlast.Subtract(DateTime.Now).Days) > 14)
                    {
                        bShowNotifications = true;
                    }
                }
            }
            else
            {
                bShowNotifications = false;
            }
            if (bShowNotifications == true)
            {
                // The time is stored when the prompt is shown, not when it is answered, so closing
                // the app without answering still delays the next prompt.
                Data.SetString("LastNotPrompt", DateTime.Now.ToString(), ApplicationContext);
                FrameLayout fl = (FrameLayout)Window.DecorView.FindViewById(Android.Resource.Id.Content);
                // The first child of the content frame is m_baseLayout, which OnCreate installed;
                // the mask is added and brought to front before the box, so the box sits above it.
                RelativeLayout rl = (RelativeLayout)fl.GetChildAt(0);
                View mask = CreateMask(() => { int i = 0; i++; });
                rl.AddView(mask);
                mask.BringToFront();

                MessageBox mb = new MessageBox(this);
                
                RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(280.0f), RelativeLayout.LayoutParams.WrapContent);
                rlp.TopMargin = (int)((AppDelegate)Application).DPToPixels(-250.0f);
                // Centers the 280 dp box horizontally; if DPToPixels(280) returns 840 on a 1080 px
                // display, the left margin is 120 px.
                rlp.LeftMargin = (int)((((AppDelegate)Application).DisplayWidth - ((AppDelegate)Application).DPToPixels(280.0f)) / 2);
                mb.LayoutParameters = rlp;

                mb.OKButtonText = "Yes";
                mb.CancelButtonText = "Not Now";
                mb.Message = "Would you like to receive notifications from this merchant?";
                mb.MessageAlignment = GravityFlags.Center;
                mb.Title = "Notifications";
                mb.TitleAlignment = GravityFlags.Center;
                GradientDrawable gd = new GradientDrawable();
                float fRadius = ((AppDelegate)Application).DPToPixels(8);
                gd.SetCornerRadius(fRadius);
                gd.SetColor(((AppDelegate)Application).GetColorFromRGB("E8D097"));
                gd.SetStroke((int)((AppDelegate)ApplicationContext).DPToPixels(2.0f), ((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
                mb.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
                mb.TitleColor = ((AppDelegate)Application).GetColorFromRGB("000000");
                mb.Background = gd;
                // The box slides up to -300 dp, and only after the animation ends are the views
                // removed and the answer acted on. The decline count is kept in the captured
                // iTimesAsked, so it adds one to the value read when the prompt opened.
                mb.ButtonAction = (bool action) =>
                {
                    ObjectAnimator oLeft = ObjectAnimator.OfFloat(mb, "translationY", ((AppDelegate)Application).DPToPixels(-300.0f));
                    oLeft.SetDuration(250);
                    oLeft.AnimationEnd += (object a, EventArgs b) =>
                    {
                        rl.RemoveView(mb);
                        rl.RemoveView(mask);
                        if (action == true)
                        {
                            ((AppDelegate)Application).DoFirebaseRegistration();
                        }
                        else
                        {
                            ++iTimesAsked;
                            Data.SetInt("NotTimesAsked", iTimesAsked, this);
                        }
                    };
                    oLeft.Start();
                };
                rl.AddView(mb);
                // The box starts 250 dp above the top and moves down 300 dp, ending about 50 dp
                // below the top.
                ObjectAnimator oLeft2 = ObjectAnimator.OfFloat(mb, "translationY", ((AppDelegate)Application).DPToPixels(300.0f));
                oLeft2.SetDuration(250);
                oLeft2.Start();
            }
        }

        /// <summary>
        /// A cancelled result re-runs the prompt only when it has never been shown; any other
        /// result, or an earlier prompt, does nothing here.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Android.Content.Intent data)
        {
            if(resultCode == Android.App.Result.Canceled)
            {
                string sLastShown = Data.GetString("LastNotPrompt", ApplicationContext, "");
                if (string.IsNullOrEmpty(sLastShown) == true)
                {
                    RegisterFirebaseReceiver();
                }
            }
        }
        /// <summary>
        /// Stops the update timer, rebuilds the whole screen on the UI thread, flags the
        /// new-features overlay for the next resume and then restarts the timer.
        /// </summary>
        public override void DataUpdateReceived()
        {
            ((AppDelegate)Application).StopUpdateTimer();
            RunOnUiThread(() => {
                m_baseLayout.RemoveAllViews();
                ((AppDelegate)ApplicationContext).m_bDisplayWhatsNewData = true;
                StartApp();
                base.DataUpdateReceived();
                ((AppDelegate)Application).StartUpdateTimer();
                if (m_tvLocation != null)
                {
                    m_tvLocation.Alpha = 1.0f;
                    m_tvLocation.Animate().Alpha(0.0f).SetDuration(5000).Start();
                }
            });
        }

        /// <summary>
        /// Supplies the drawer rows: the app's modules that have menu data and are enabled, sorted
        /// by Order, with Home and Notifications first and Settings last.
        /// </summary>
        private class DrawerAdapter : BaseAdapter<string>
        {
            private Activity m_context = null;
            private List<Module> modules = null;
            private int m_notificationCount = 0;
            public DrawerAdapter(Activity context) : base()
            {
                m_context = context;
                // Modules with no menu data or disabled are collected first and removed
                // afterwards, because removing while enumerating the list would throw.
                modules = ((AppDelegate)context.Application).AppData.Modules;
                List<Module> toremove = new List<Module>();
                foreach(var m in modules)
                {
                    if( ((AppDelegate)context.Application).AppData.DoesMenuDataExist(m.Type) == false )
                    {
                        toremove.Add(m);
                    }
                    else if(m.Enabled == false )
                    {
                        toremove.Add(m);
                    }
                }
                foreach(var m in toremove)
                {
                    modules.Remove(m);
                }
                // For example, modules with Order 3 and 1 become the rows Home, Notifications, the
                // Order 1 module, the Order 3 module, Settings.
                modules.Sort(new Comparison<Module>((x, y) => x.Order.CompareTo(y.Order)));


                Module m2 = new Module{ ID = "va-home", Type = "va-home" };
                m2.Options.Add(new Option { Key = "title", Text = "Home" });
                m2.Options.Add(new Option { Key = "order", Text = "0" });
                m2.Options.Add(new Option { Key = "enabled", Text = "true" });
                modules.Insert(0, m2);

                m2 = new Module { ID = "va-notifications", Type = "va-notifications" };
                m2.Options.Add(new Option { Key = "title", Text = "Notifications" });
                m2.Options.Add(new Option { Key = "order", Text = "0" });
                m2.Options.Add(new Option { Key = "enabled", Text = "true" });
                modules.Insert(1, m2);

                m2 = new Module { ID = "va-settings", Type = "va-settings" };
                m2.Options.Add(new Option { Key = "title", Text = "Settings" });
                m2.Options.Add(new Option { Key = "order", Text = "0" });
                m2.Options.Add(new Option { Key = "enabled", Text = "true" });
                modules.Add(m2);


                // The count arrives asynchronously; NotifyDataSetChanged redraws the rows so the
                // Notifications label picks it up.
                Data.GetNotifications(context, (List<ANotification> notifications) => { m_notificationCount = notifications.Count; this.NotifyDataSetChanged(); });

            }

            /// <summary>
            /// Setting the count redraws the list so the new number appears at once.
            /// </summary>
            public int NotificationCount
            {
                get
                {
                    return m_notificationCount;
                }
                set
                {
                    m_notificationCount = value;
                    this.NotifyDataSetChanged();
                }
            }

            public override long GetItemId(int position)
            {
                return modules[position].Order;
            }
            public override string this[int position]
            {
                get
                {
                    return modules[position].Type;
                }
            }
            public Module GetModuleFromRow(int iRow)
            {
                return this.modules[iRow];
            }
            public override int Count
            {
                get
                {
                    return modules.Count;
                }
            }
            /// <summary>
            /// New rows get two white text views, id 1 on the left for the title and id 2 on the
            /// right for an arrow; recycled rows keep them and only their text is reset.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View row = convertView;
                if (row == null)
                {
                    RelativeLayout rl = new RelativeLayout(m_context);
                    rl.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    row = rl;
                    TextView tv = new TextView(m_context);
                    tv.SetTextSize(ComplexUnitType.Sp, 22);
                    tv.SetPadding(8, 16, 16, 8);
                    tv.SetBackgroundColor(Color.Transparent);
                    RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    tv.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
                    rlp.AddRule(LayoutRules.AlignParentLeft);
                    tv.LayoutParameters = rlp;
                    tv.Id = 1;
                    rl.AddView(tv);

                    tv = new TextView(m_context);
                    tv.SetTextSize(ComplexUnitType.Sp, 18);
                    tv.SetPadding(8, 16, 16, 8);
                    tv.SetBackgroundColor(Color.Transparent);
                    rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    tv.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
                    rlp.AddRule(LayoutRules.AlignParentRight);
                    tv.LayoutParameters = rlp;
                    tv.Id = 2;
                    rl.AddView(tv);

                }
                // With a nonzero count the Notifications row shows the number before its title,
                // for example "3 Notifications"; with zero it shows only the title.
                if( modules[position].Type.Equals("va-notifications") == true && m_notificationCount != 0 )
                {
                    row.FindViewById<TextView>(1).Text = m_notificationCount.ToString() + " " + modules[position].Options.Find(o => o.Key.Equals("title"))?.Text;
                }
                else
                {
                    row.FindViewById<TextView>(1).Text = modules[position].Options.Find(o => o.Key.Equals("title"))?.Text;
                }
                // U+FE0E asks for the text form of the arrow instead of an emoji glyph.
                row.FindViewById<TextView>(2).Text = "▶\uFE0E";

                return row;
            }
        }
    }
}
