/*
 * Holds app-wide state in the Application object, which activities reach by casting their
 * Application to AppDelegate: the loaded Data, the current activity, the device location and two
 * timers. A one-minute timer counts down a stored counter and calls StartDownload, which installs
 * packages through DataFiles on a worker thread, reloads AppData and tells the current
 * BaseActivity. LocationMgr updates fill the CurrentLocation fields, and a second timer uses them
 * on MainActivity to offer the nearest merchant location. JSHTMLHooks gives page JavaScript access
 * to stored variables, device features and HTTP requests, and answers by calling a named callback
 * in the WebView with id 9999. URLActivity shows a module's URL either in an external browser or
 * in an in-app WebView with back and forward arrows.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Webkit;
using System.Net;
using System.Collections.Generic;
using Android.Views;
using Android.Provider;
using System.IO;
using Android.Graphics;
using Android.Net;
using Android.Content.Res;
using Android.OS;
using Android.Telephony;
using Newtonsoft.Json;


namespace ixnolor
{
    /// <summary>
    /// The Application attribute registers this class as the app's Application subclass, so the
    /// Application property of every activity is this one instance.
    /// </summary>
    [Application]
    public class AppDelegate : Application
    {
        /// <summary>
        /// Stays null until LoadAppData runs; the colour helpers, the Get*Data methods and
        /// URLActivity use it without a null check, so LoadAppData must run before them.
        /// </summary>
        public Data AppData = null;
        /// <summary>
        /// ProjectKey returns this value, StartDownload reloads data with it, and JSHTMLHooks
        /// builds the HTMLfiles path from it.
        /// </summary>
        public string AppId = DataFiles.PackageID;
        public string ServiceRootURL = "http://services.example/vanity/1.0/";
        public DataFiles df = null;
        /// <summary>
        /// The download, overlay and location handlers read this when they run, so they act on
        /// whichever screen is current at that moment, not the one that started them.
        /// </summary>
        public Activity CurrentActivity = null;
        public bool NotificationCountChanged = false;
        public bool m_bDisplayWhatsNewData = false;
        public object m_diagLock = new object();
        public GCMUtility m_gcmUtility = null;

        /// <summary>
        /// -1000 lies outside every valid latitude (±90) and longitude (±180), so these values mark
        /// "no fix yet" until SetCurrentLocation runs.
        /// </summary>
        public double CurrentLatitude = -1000;
        public double CurrentLongitude = -1000;
        public double CurrentAccuracy = -1000;
        public Android.Locations.Location CurrentLocation = null;
        /// <summary>
        /// Non-null exactly while updates are running; IsLocationHandlerRunning reports this, and
        /// StartLocationHandler uses it to avoid creating a second manager.
        /// </summary>
        private LocationMgr m_locationMgr = null;

        /// <summary>
        /// Created once by StartUpdateTimer, stopped by PauseUpdateTimer, disposed and nulled by
        /// StopUpdateTimer, and restarted by StartDownload after every download.
        /// </summary>
        private System.Timers.Timer m_updateTimer = null;
        /// <summary>
        /// First fires 5 seconds after StartCloserLocationTimer, then every 5 minutes, because the
        /// first tick changes its interval.
        /// </summary>
        private System.Timers.Timer m_closerLocationTimer = null;
        /// <summary>
        /// Remembers the overlay built by AddUpdateView so RemoveUpdateView can detach it from
        /// whatever parent holds it.
        /// </summary>
        private View m_updateView = null;

        /// <summary>
        /// Restores the push token saved under "GCMToken", or "" when none has been stored.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            m_gcmUtility = new GCMUtility(this);
            PushToken = Data.GetString("GCMToken", this, "");
        }

        public string ProjectKey
        {
            get { return AppId; }
        }

        public string AppVersionID
        {
            get { return DataFiles.PackageID; }
        }

        /// <summary>
        /// Parses the merchant's LocationID; a missing AppData, missing MerchantInfo or text that
        /// is not an integer all give 0, for example "42" gives 42 and "abc" gives 0.
        /// </summary>
        public int BusinessID
        {
            get
            {
                int iID = 0;
                if (AppData != null && AppData.MerchantInfo != null)
                {
                    int.TryParse(AppData.MerchantInfo.LocationID, out iID);
                }
                return iID;
            }
        }

        public string DeviceID
        {
            // Reads the ANDROID_ID secure setting through the content resolver.
            get { return Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId); }
        }

        public string PushToken { get; set; }

        public DisplayMetrics Metrics
        {
            get { return Resources.DisplayMetrics; }
        }

        public int DisplayWidth
        {
            get { return Metrics.WidthPixels; }
        }

        public int DisplayHeight
        {
            get { return Metrics.HeightPixels; }
        }

        public float DPToPixels(float fDP)
        {
            // Scales by the screen density factor; for example 60 dp at density 2.0 gives 120
            // pixels.
            return fDP * Metrics.Density;
        }

        public Color GetColorFromRGB(string sRGB)
        {
            return AppData.GetColorFromRGB(sRGB);
        }

        public Color GetOppositeColorFromRGB(string sRGB)
        {
            Color c = GetColorFromRGB(sRGB);
            // Weighs the channels 299/587/114 per thousand (the BT.601 luma weights) with integer
            // division; for example R=255, G=255, B=0 gives 225930/1000 = 225, which is at least
            // 128, so black text is chosen for that yellow.
            return (c.R * 299 + c.G * 587 + c.B * 114) / 1000 >= 128 ? Color.Black : Color.White;
        }

        public bool HasNetwork()
        {
            ConnectivityManager cm = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
            // True only when an active network exists and reports itself connected.
            return cm.ActiveNetworkInfo != null && cm.ActiveNetworkInfo.IsConnected;
        }

        public void LoadAppData(string sPackageID)
        {
            // Both loads finish on a new Data object before AppData is replaced, so readers keep
            // the old data until the new data is complete.
            Data data = new Data(sPackageID, this);
            data.LoadContentData();
            data.LoadMerchantData(this);
            AppData = data;
        }

        public string GetMenuData()
        {
            // Serializes one menu type to a JSON string; the three methods below differ only in
            // the MenuType they load.
            return JsonConvert.SerializeObject(AppData.LoadMenuData(Data.MenuType.Menu));
        }

        public string GetProductsData()
        {
            return JsonConvert.SerializeObject(AppData.LoadMenuData(Data.MenuType.Products));
        }

        public string GetServicesData()
        {
            return JsonConvert.SerializeObject(AppData.LoadMenuData(Data.MenuType.Services));
        }

        public string GetSpecialsData()
        {
            return JsonConvert.SerializeObject(AppData.LoadMenuData(Data.MenuType.Specials));
        }

        public List<MerchantInfo> LoadLocationInfo()
        {
            // Goes through a WVWebViewClient built on CurrentActivity, so a current activity is
            // needed when this runs.
            return new WVWebViewClient(CurrentActivity).LoadLocationInfo();
        }

        public void NavigateTo(Activity a, string sID, string sType, string sTitle, bool bForResult = false, int iRequestCode = 0)
        {
            Type t = null;
            // Maps the "va-" module type to its screen; any other type leaves t null.
            switch (sType)
            {
                case "va-menu": t = typeof(MenuActivity); break;
                case "va-products": t = typeof(ProductsActivity); break;
                case "va-services": t = typeof(ServicesActivity); break;
                case "va-specials": t = typeof(SpecialsActivity); break;
                case "va-events": t = typeof(EventsActivity); break;
                case "va-images": t = typeof(GalleriesActivity); break;
                case "va-punchcards": t = typeof(PunchcardActivity); break;
                case "va-coupons": t = typeof(CouponsActivity); break;
                case "va-html": t = typeof(HTMLActivity); break;
                case "va-url": t = typeof(URLActivity); break;
                case "va-locations": t = typeof(LocationsActivity); break;
                case "va-notifications": t = typeof(NotificationActivity); break;
                case "va-settings": t = typeof(SettingsActivity); break;
            }
            // An unknown type does nothing, and so does a request for the screen already shown,
            // which would otherwise stack a second copy of it.
            if (t == null || t == a.GetType())
            {
                return;
            }

            Intent intent = new Intent(a, t);
            intent.PutExtra("id", sID);
            intent.PutExtra("type", sType);
            intent.PutExtra("title", sTitle);
            // With bForResult the result comes back to a's OnActivityResult under iRequestCode;
            // otherwise no result is returned.
            if (bForResult)
            {
                a.StartActivityForResult(intent, iRequestCode);
            }
            else
            {
                a.StartActivity(intent);
            }
        }

        public bool IsPlayServicesAvailable()
        {
            return true;
        }

        public void DoFirebaseRegistration()
        {
            // Initializes Firebase with this application as its context.
            Firebase.FirebaseApp.InitializeApp(this);
        }

        // The update check runs every UpdateMinuteCounter minutes, and at once when the counter has run out
        public void StartUpdateTimer()
        {
            // A timer that already exists is only resumed; the stored counter keeps counting from
            // where it was.
            if (m_updateTimer != null)
            {
                m_updateTimer.Start();
                return;
            }
            // The counter is stored, so the countdown continues across restarts; a value at or
            // below zero triggers a download at once and starts a new 60-minute count.
            if (Data.GetInt("UpdateMinuteCounter", this) <= 0)
            {
                Data.SetInt("UpdateMinuteCounter", 60, this);
                StartDownload(false);
            }
            // Ticks every 60000 ms; Elapsed runs on a thread-pool thread, not the UI thread.
            m_updateTimer = new System.Timers.Timer(60000);
            m_updateTimer.Elapsed += (sender, e) =>
            {
                // For example a stored 3 becomes 2 with no download, while a stored 1 becomes 0,
                // which starts a download and stores 60 again.
                int iCounter = Data.GetInt("UpdateMinuteCounter", this) - 1;
                if (iCounter <= 0)
                {
                    iCounter = 60;
                    StartDownload(false);
                }
                Data.SetInt("UpdateMinuteCounter", iCounter, this);
            };
            m_updateTimer.Start();
        }

        public void PauseUpdateTimer()
        {
            // Keeps the timer object, so a later StartUpdateTimer resumes it instead of building a
            // new one.
            if (m_updateTimer != null)
            {
                m_updateTimer.Stop();
            }
        }

        public void StopUpdateTimer()
        {
            if (m_updateTimer != null)
            {
                m_updateTimer.Stop();
                m_updateTimer.Dispose();
                m_updateTimer = null;
            }
        }

        public void StartDownload(bool bIsChangingLocation)
        {
            // Captured before the thread starts, so the Settings check and the final UI post use
            // the screen that asked for the download even if the current activity changes; it must
            // not be null.
            Activity a = CurrentActivity;
            new System.Threading.Thread(() =>
            {
                // Records the start time of this download attempt before any package work begins.
                Data.SetString("LastUpdate", DateTime.Now.ToString(), this);
                bool bReceived = false;
                new DataFiles(this).InstallOrUpdateDataPackages(bIsChangingLocation, false, a, (string sStatus, int iInstalled, int iUnused) =>
                {
                    // Only a successful status with at least one installed package reloads AppData
                    // and notifies the screen that is current at that moment.
                    if (sStatus.Equals("STATUS true") && iInstalled > 0)
                    {
                        LoadAppData(AppId);
                        BaseActivity ba = CurrentActivity as BaseActivity;
                        if (ba != null)
                        {
                            ba.DataUpdateReceived();
                            bReceived = true;
                        }
                    }
                });
                //  the update forced from Settings ends with its page redrawn, whatever came of it
                if (!bReceived && a is SettingsActivity)
                {
                    ((SettingsActivity)a).DataUpdateReceived();
                }
                // The timer is restarted on the UI thread once installing has returned, whatever
                // its outcome.
                a.RunOnUiThread(() =>
                {
                    if (m_updateTimer != null)
                    {
                        m_updateTimer.Start();
                    }
                });
            }).Start();
        }

        // The progress shown over the current screen while packages install
        public void AddUpdateView(Context context, RelativeLayout parent, int iSize, bool bIsSettingsActivity)
        {
            // No overlay is added on the Settings screen.
            if (bIsSettingsActivity)
            {
                return;
            }
            // Posted to the UI thread because callers may run on a worker thread, and views can
            // only be built on the UI thread.
            CurrentActivity.RunOnUiThread(() =>
            {
                RelativeLayout rl = new RelativeLayout(CurrentActivity);
                rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                // CurrentActivity must be a BaseActivity, or this cast throws.
                rl.AddView(((BaseActivity)CurrentActivity).CreateMask());

                StatusBox sb = new StatusBox(CurrentActivity, true);
                // The box is 60 dp narrower than the display and centered over the mask.
                RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(DisplayWidth - (int)DPToPixels(60), ViewGroup.LayoutParams.WrapContent);
                rlp.AddRule(LayoutRules.CenterInParent);
                sb.LayoutParameters = rlp;
                sb.Title = "Updating";
                // Integer division then +1 never shows 0 KB; for example 100 bytes shows 1 KB and
                // 2048 bytes shows 3 KB.
                sb.Message = "Downloading " + (iSize / 1024 + 1).ToString() + " KB of new content, please wait...";
                rl.AddView(sb);

                m_updateView = rl;
                parent.AddView(rl);
            });
        }

        public void RemoveUpdateView(Context context, RelativeLayout parent)
        {
            // Removes the overlay from the parent it actually has, not the parent argument, and
            // clears the field in every case, so a second call does nothing.
            CurrentActivity.RunOnUiThread(() =>
            {
                if (m_updateView != null && m_updateView.Parent != null)
                {
                    ((ViewGroup)m_updateView.Parent).RemoveView(m_updateView);
                }
                m_updateView = null;
            });
        }

        public void SyncLocations(Activity a, Action<bool> Synced)
        {
            // UpdateLocationFile runs on a worker thread, and its result is delivered to Synced on
            // a's UI thread.
            new System.Threading.Thread(() =>
            {
                bool bUpdated = new DataFiles(this).UpdateLocationFile(this);
                a.RunOnUiThread(() => { Synced(bUpdated); });
            }).Start();
        }

        public bool IsLocationHandlerRunning
        {
            get { return m_locationMgr != null; }
        }

        public void StartLocationHandler()
        {
            // Calling again while running does nothing, so the handler is registered once.
            if (m_locationMgr != null)
            {
                return;
            }
            m_locationMgr = new LocationMgr(this);
            // Each update stores the fix and then tells the current BaseActivity, if it is one, so
            // the screen reads fields that are already set.
            m_locationMgr.LocationChanged += (sender, location) =>
            {
                SetCurrentLocation(location);
                BaseActivity ba = CurrentActivity as BaseActivity;
                if (ba != null)
                {
                    ba.LocationUpdateReceived();
                }
            };
            m_locationMgr.StartUpdates();
            // Seeds the fields from the last known fix, so they hold a value before the first live
            // update arrives.
            if (m_locationMgr.LastLocation != null)
            {
                SetCurrentLocation(m_locationMgr.LastLocation);
            }
        }

        public void StopLocationHandler()
        {
            if (m_locationMgr != null)
            {
                // Nulling the manager lets StartLocationHandler build a fresh one later.
                m_locationMgr.StopUpdates();
                m_locationMgr = null;
            }
        }

        private void SetCurrentLocation(Android.Locations.Location location)
        {
            // location must not be null; the three number fields copy its values so they no longer
            // read -1000.
            CurrentLocation = location;
            CurrentLatitude = location.Latitude;
            CurrentLongitude = location.Longitude;
            CurrentAccuracy = location.Accuracy;
        }

        // While "CloserLocation" is on, offers the location nearest the device when it is not the picked one
        public void StartCloserLocationTimer()
        {
            if (m_closerLocationTimer != null)
            {
                return;
            }
            m_closerLocationTimer = new System.Timers.Timer(5000);
            m_closerLocationTimer.Elapsed += (sender, e) =>
            {
                // Switching to 300000 ms on the first tick makes the first check about 5 seconds
                // after start and each later one 5 minutes apart.
                m_closerLocationTimer.Interval = 300000;
                Activity a = CurrentActivity;
                // Offers only on MainActivity, only with two or more locations, and only while the
                // "CloserLocation" setting (true by default) is on.
                if (!(a is MainActivity) || DataFiles.LocationCount < 2 || Data.GetBool("CloserLocation", this, true) == false)
                {
                    return;
                }
                a.RunOnUiThread(() =>
                {
                    // The check runs on the UI thread; only a granted coarse-location permission
                    // starts updates and the offer, so a refusal just waits for the next tick.
                    PermissionUtility.CheckPermission(a, Android.Manifest.Permission.AccessCoarseLocation, (PermissionUtility.PermissionUtilityResponse response) =>
                    {
                        if (response == PermissionUtility.PermissionUtilityResponse.PermissionGranted)
                        {
                            StartLocationHandler();
                            OfferCloserLocation(a);
                        }
                    });
                });
            };
            m_closerLocationTimer.Start();
        }

        private void OfferCloserLocation(Activity a)
        {
            // Takes the first child of the content frame as the root layout; if it is not a
            // RelativeLayout, or there is no fix yet, nothing is shown and the next tick tries
            // again.
            RelativeLayout rl = a.Window.DecorView.FindViewById<FrameLayout>(Android.Resource.Id.Content).GetChildAt(0) as RelativeLayout;
            if (CurrentLocation == null || rl == null)
            {
                return;
            }

            // Finds the nearest merchant by an equirectangular estimate and compares squared
            // distances, which keeps the same order without a square root.
            MerchantInfo closest = null;
            double dClosest = double.MaxValue;
            foreach (MerchantInfo mi in LoadLocationInfo())
            {
                double dLat = 0;
                double dLng = 0;
                // Entries whose coordinates do not parse are skipped.
                if (double.TryParse(mi.Latitude, out dLat) && double.TryParse(mi.Longitude, out dLng))
                {
                    // Longitude degrees shrink with latitude, so the east-west gap is scaled by
                    // cos(latitude); at 60° (cos 0.5) a merchant 0.2° east scores 0.01 and one
                    // 0.15° north scores 0.0225, so the east one wins.
                    double dX = (dLng - CurrentLocation.Longitude) * Math.Cos(CurrentLocation.Latitude * Math.PI / 180);
                    double dY = dLat - CurrentLocation.Latitude;
                    if (dX * dX + dY * dY < dClosest)
                    {
                        dClosest = dX * dX + dY * dY;
                        closest = mi;
                    }
                }
            }
            // No offer when nothing parsed or when the nearest one is already the stored
            // LocationID, which is compared as text.
            if (closest == null || closest.DTOID.Equals(Data.GetInt("LocationID", this).ToString()))
            {
                return;
            }

            View mask = ((BaseActivity)a).CreateMask();
            rl.AddView(mask);
            LocationBox lb = new LocationBox(a);
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams((int)DPToPixels(280), ViewGroup.LayoutParams.WrapContent);
            rlp.AddRule(LayoutRules.CenterInParent);
            lb.LayoutParameters = rlp;
            lb.Title = "Closer Location";
            lb.Message = "You are closer to " + closest.MerchantName + ". Would you like to use this location?";
            lb.OKButtonText = "Use Location";
            lb.CancelButtonText = "Not Now";
            lb.NeverAskButtonText = "Never Ask";
            // The box and mask are removed first for every choice; 1 switches location, -1 turns
            // the offer off for good, and any other value just closes it.
            lb.ButtonAction = (int iAction) =>
            {
                rl.RemoveView(lb);
                rl.RemoveView(mask);
                if (iAction == 1)
                {
                    // DTOID must be integer text, or int.Parse throws.
                    int iLocation = int.Parse(closest.DTOID);
                    Data.SetInt("LocationID", iLocation, this);
                    Data.SetInt("DTOID", iLocation, this);
                    Data.SetBool("LocationPicked", true, this);
                    // Passing true tells the download that the location is changing.
                    StartDownload(true);
                }
                else if (iAction == -1)
                {
                    // Turning the setting off makes every later timer tick return early.
                    Data.SetBool("CloserLocation", false, this);
                }
            };
            rl.AddView(lb);
        }
    }

    /// <summary>
    /// Counts the app as registered when a non-empty token is stored under "GCMToken".
    /// </summary>
    public class GCMUtility
    {
        private Context m_context;

        public GCMUtility(Context context)
        {
            m_context = context;
        }

        public bool IsGCMRegistered()
        {
            return !string.IsNullOrEmpty(Data.GetString("GCMToken", m_context, ""));
        }
    }

    /// <summary>
    /// WebView calls these methods on a background thread, not the UI thread, so anything that
    /// touches views is posted with RunOnUiThread; each Export name is the name page JavaScript
    /// calls.
    /// </summary>
    public class JSHTMLHooks : Java.Lang.Object
    {
        private Android.App.Activity m_a;
        private Android.Webkit.WebView m_wv;

		public JSHTMLHooks(Android.App.Activity a, Android.Webkit.WebView wv) : base(){
            m_a = a;
            m_wv = wv;
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("refresh")]
        public void Refresh()
        {
            m_a.RunOnUiThread(delegate ()
            {
                // Reloads the WebView given to the constructor, not the one with id 9999.
                m_wv.Reload();
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("debug")]
        public void Debug(string sOutput)
        {
            Log.Debug("SampleDiner", sOutput);
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("setvar")]
        public void SetVar(string sVarName, string sVarValue)
        {
            // Writes into the same store that native code reads, such as the "email" and "uname"
            // values used by DevOpts.
            Data.SetString(sVarName, sVarValue, m_a.ApplicationContext);
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("getvar")]
        public string GetVar(string sVarName)
        {
            return Data.GetString(sVarName, m_a.ApplicationContext, "");
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("getvars")]
        public string GetVars(string sVarNames)
        {
            // Names are separated by '~', and values come back comma-joined inside braces with no
            // keys or quotes; for example "a~b" with a = "1" and b unset returns "{1,}".
            string[] varList = sVarNames.Split('~');
            List<string> lResp = new List<string>();
            foreach (string var in varList)
            {
                String value = Data.GetString(var, m_a.ApplicationContext, "");
                if (String.IsNullOrEmpty(value))
                {
                    value = "";
                }
                lResp.Add(value);
            }
            string sOutput = String.Join(",", lResp);

            return "{" + sOutput + "}";
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("setvars")]
        public void SetVars(string sVars)
        {
            // A null or empty string stores nothing.
            if (String.IsNullOrEmpty(sVars))
                return;
            string[] varList = sVars.Split('~');
            // Reads name~value pairs; a trailing name with no value is dropped, so "x~1~y~2~z"
            // sets x and y and ignores z.
            for (int i = 0; i + 1 < varList.Length; i += 2)
            {
                string varName = varList[i];
                string varValue = varList[i + 1];

                Data.SetString(varName, varValue, m_a.ApplicationContext);
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("devopts")]
        public string DevOpts()
        {
            // Builds the JSON by string concatenation, with each value placed between quotes as it
            // is; the "features" object repeats what Features returns.
            List<String> options = new List<string>();
            options.Add("\"pushtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
            options.Add("\"gcmtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
            options.Add("\"deviceid\":\"" + ((AppDelegate)m_a.ApplicationContext).DeviceID + "\"");
            options.Add("\"appverid\":\"" + ((AppDelegate)m_a.ApplicationContext).AppVersionID + "\"");
            options.Add("\"optInSeen\":\"" + Data.GetBool("optInSeen", m_a, false) + "\"");
            options.Add("\"email\":\"" + Data.GetString("email", m_a, "") + "\"");
            options.Add("\"uname\":\"" + Data.GetString("uname", m_a, "") + "\"");
            // The country is a fixed value, not read from the device.
            options.Add("\"currentCountry\":\"US\"");
            options.Add("\"param\":\"" + Data.GetString("htmlmodparam", m_a, "") + "\"");
            // LocationID is the value OfferCloserLocation writes when a closer location is
            // accepted.
            options.Add("\"currentLocationID\":\"" + Data.GetInt("LocationID", m_a) + "\"");

            List<String> features = new List<string>();
            // Feature flags are lowered to "true" or "false" and still sent as quoted strings.
            features.Add("\"camera\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower() + "\"");
            features.Add("\"frontcamera\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower() + "\"");
            features.Add("\"flash\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower() + "\"");
            features.Add("\"location\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower() + "\"");
            features.Add("\"telephony\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower() + "\"");
            features.Add("\"network\":\"" + ((AppDelegate)m_a.ApplicationContext).HasNetwork().ToString().ToLower() + "\"");
            features.Add("\"platform\":\"android\"");
            features.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release + "\"");
            features.Add("\"displayScale\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.Density + "\"");
            features.Add("\"appversion\":\"" + ((AppDelegate)m_a.ApplicationContext).AppVersionID + "\"");
            features.Add("\"pushtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
            // Points at the installed package folder:
            // Personal/packages/<ProjectKey>-v2/contents/files/HTMLfiles.
            features.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", ((AppDelegate)m_a.ApplicationContext).ProjectKey + "-v2", "contents", "files", "HTMLfiles") + "\"");
            features.Add("\"screenWidth\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.WidthPixels + "\"");
            features.Add("\"screenHeight\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.HeightPixels + "\"");

            string sOut = "{" + String.Join(",", options) + ",\"features\":{" + String.Join(",", features) + "}}";
            return (sOut);
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("features")]
        public string Features()
        {
            // Returns only the device and feature object, with the same keys and values as the
            // "features" part of DevOpts.
            List<String> features = new List<string>();
            features.Add("\"camera\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower() + "\"");
            features.Add("\"frontcamera\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower() + "\"");
            features.Add("\"flash\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower() + "\"");
            features.Add("\"location\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower() + "\"");
            features.Add("\"telephony\":\"" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower() + "\"");
            features.Add("\"network\":\"" + ((AppDelegate)m_a.ApplicationContext).HasNetwork().ToString().ToLower() + "\"");
            features.Add("\"platform\":\"android\"");
            features.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release + "\"");
            features.Add("\"displayScale\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.Density + "\"");
            features.Add("\"appversion\":\"" + ((AppDelegate)m_a.ApplicationContext).AppVersionID + "\"");
            features.Add("\"pushtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
            features.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", ((AppDelegate)m_a.ApplicationContext).ProjectKey + "-v2", "contents", "files", "HTMLfiles") + "\"");
            features.Add("\"screenWidth\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.WidthPixels + "\"");
            features.Add("\"screenHeight\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.HeightPixels + "\"");

            string sOut = "{" + String.Join(",", features) + "}";
            return (sOut);

        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("back")]
        public void Back()
        {
            m_a.RunOnUiThread(delegate ()
            {
                // Goes through the activity's back handling; in URLActivity that finishes the
                // screen.
                m_a.OnBackPressed();
            });
        }
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("request")]
        public void Request(string url, string callbackFunction)
        {
            // Downloads with a new WebClient and replies by calling callbackFunction in the
            // WebView with id 9999, which must exist in m_a.
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += delegate (object sender, DownloadStringCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    m_a.RunOnUiThread(delegate ()
                    {
                        // Apostrophes in the message are escaped, so it fits inside the
                        // single-quoted JavaScript string passed to the callback.
                        m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
                    });
                    return;
                }
                string result = "";
                // A null or empty body becomes "", so the callback always gets a string.
                if (!String.IsNullOrEmpty(e.Result))
                {
                    result = e.Result;
                }

                // JsonConvert.ToString with a single quote produces an escaped single-quoted
                // JavaScript literal, so the body passes as one argument whatever it contains.
                string sCode = callbackFunction + "(" + JsonConvert.ToString(result, '\'') + ")";
                m_a.RunOnUiThread(delegate ()
                {
                    m_a.FindViewById<WebView>(9999).EvaluateJavascript(sCode, null);
                });
            };
            try
            {
                wc.DownloadStringAsync(new System.Uri("http://" + url));
            }
            catch (Exception e)
            {
                string sMsg = e.Message.Replace("'", "\\'");
                if (e.InnerException != null)
                {
                    // The inner exception's message is added, escaped the same way, so the
                    // callback sees the underlying cause.
                    sMsg = sMsg + " : Inner Exception: " + e.InnerException.Message.Replace("'", "\\'");
                }
                m_a.RunOnUiThread(delegate ()
                {
                    m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + sMsg + "\"}')");
                });
            }
        }
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("requests")]
        public void Requests(string url, string callbackFunction)
        {
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += delegate (object sender, DownloadStringCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    m_a.RunOnUiThread(delegate ()
                    {
                        m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
                    });
                    return;
                }
                string result = "";
                if (!String.IsNullOrEmpty(e.Result))
                {
                    result = e.Result;
                }
                string sCode = callbackFunction + "(" + JsonConvert.ToString(result, '\'') + ")";

                m_a.RunOnUiThread(delegate ()
                {
                    m_a.FindViewById<WebView>(9999).EvaluateJavascript(sCode, null);
                });
            };
            try
            {
                wc.DownloadStringAsync(new System.Uri("http://" + url));
            }
            catch (Exception e)
            {
                string sMsg = e.Message.Replace("'", "\\'");
                if (e.InnerException != null)
                {
                    sMsg = sMsg + " : Inner Exception: " + e.InnerException.Message.Replace("'", "\\'");
                }
                m_a.RunOnUiThread(delegate ()
                {
                    m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + sMsg + "\"}')");
                });
            }
        }
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("showconfirm")]
        public void ShowConfirm(string sMessage, string sCallback)
        {
            m_a.RunOnUiThread(delegate {
                // The dialog cannot be dismissed without OK, and only OK calls sCallback, passing
                // the callback's own name as its argument.
                Dialog d = new AlertDialog.Builder(m_a).SetTitle("Alert").SetMessage(sMessage).SetCancelable(false).SetPositiveButton(Android.Resource.String.Ok,
                 delegate (object sender, DialogClickEventArgs args)
                 {
                     m_a.RunOnUiThread(delegate ()
                     {
                         m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + sCallback + "('" + sCallback + "')");
                     });
                 }).Create(); d.Show();
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("showalert")]
        public void ShowAlert(string sMessage)
        {
            m_a.RunOnUiThread(delegate {
                // A null listener lets OK simply close the dialog without calling back into the
                // page.
                Dialog d = new AlertDialog.Builder(m_a).SetTitle("Alert").SetMessage(sMessage).SetCancelable(false).SetPositiveButton(Android.Resource.String.Ok,
                 (Android.Content.IDialogInterfaceOnClickListener)null).Create(); d.Show();
            });
        }
    }

    /// <summary>
    /// Locked to portrait, and orientation changes are handled in place, so the activity and its
    /// WebView are not recreated.
    /// </summary>
    [Activity(Label = "URLActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class URLActivity : BaseActivity
    {
        URLModule m_um;
        View vMask;
        StatusBox sb;
        WebView wv;
		protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // m_sModuleID must name a URLModule in AppData, or the cast throws.
            m_um = (URLModule)((AppDelegate)Application).AppData.GetModuleById(m_sModuleID);
            // "external", in any case, hands the URL to the system browser and closes this screen
            // at once.
            if (m_um.Browser.ToLower().Equals("external"))
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse(m_um.URL);
                Intent browserIntent = new Intent(Intent.ActionView, uri);
                StartActivity(browserIntent);
                Finish();
                return;
            }
            // The theme must contain both keys; Find returns null for a missing key, and reading
            // Text then throws.
            String sHeadingText = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
            String sBackColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            RelativeLayout rl = new RelativeLayout(this);
            rl.SetFitsSystemWindows(true);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sBackColor));

            var rlButtonBar = this.CreateRelativeToolbar();

            // The back arrow stays grey until a finished page has history to go back to.
            Button btnLeft = new Button(this);
            btnLeft.SetBackgroundColor(Android.Graphics.Color.Transparent);
            RelativeLayout.LayoutParams rlpLeft = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            rlpLeft.AddRule(LayoutRules.AlignParentLeft);
            rlpLeft.SetMargins(10, 0, 0, 0);
            btnLeft.LayoutParameters = rlpLeft;
            btnLeft.Text = "◄";
            btnLeft.SetTextColor(Color.Gray);
            btnLeft.SetPadding(0, 0, 0, 0);
            btnLeft.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
            // Reads wv when clicked, which is assigned further down, before any page can load.
            btnLeft.Click += delegate {
                if (wv.CanGoBack())
                {
                    wv.GoBack();
                }
            };
            rlButtonBar.AddView(btnLeft);

            Button btnRight = new Button(this);
            btnRight.SetBackgroundColor(Android.Graphics.Color.Transparent);
            RelativeLayout.LayoutParams rlpRight = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            rlpRight.AddRule(LayoutRules.AlignParentRight);
            rlpRight.SetMargins(0, 0, 10, 0);
            btnRight.LayoutParameters = rlpRight;
            btnRight.Text = "►";
            btnRight.SetTextColor(Color.Gray);
            btnRight.SetPadding(0, 0, 0, 0);
            btnRight.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
            btnRight.Click += delegate {
                if (wv.CanGoForward())
                {
                    wv.GoForward();
                }
            };
            rlButtonBar.AddView(btnRight);


            rl.AddView(rlButtonBar);
            // The title bar's callback returns true with no other work.
            rl.AddView(this.CreateTitleBar(() => { return true; }));

            wv = new WebView(this);
            RelativeLayout.LayoutParams rlpwv = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The WebView fills the space below the view with id 1 and above the view with id 3.
            rlpwv.AddRule(LayoutRules.Below, 1);
            rlpwv.AddRule(LayoutRules.Above, 3);
            wv.LayoutParameters = rlpwv;
            wv.Id = 100;
            wv.SetBackgroundColor(Color.White);
            wv.Settings.JavaScriptEnabled = true;
            wv.Settings.JavaScriptCanOpenWindowsAutomatically = false;
            wv.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            rl.AddView(wv);
            // Runs when the client reports a finished page: links with target _blank are set to
            // open in the same frame and get a "newtab:" prefix, initScript, which the page must
            // define, gets the display width and WebView height, and the loading box and mask are
            // removed.
            wv.SetWebViewClient(new WVWebViewClient(this, () => {
                string sScript = "javascript: var allLinks = document.getElementsByTagName('a'); if (allLinks) {var i;for (i=0; i<allLinks.length; i++) {var link = allLinks[i];var target = link.getAttribute('target'); if (target && target == '_blank') {link.setAttribute('target','_self');link.href = 'newtab:'+link.href;}}}";

                wv.EvaluateJavascript(sScript, null);
                wv.EvaluateJavascript("initScript(" + ((AppDelegate)Application).DisplayWidth + "," + wv.Height + ")", null);
                rl.RemoveView(sb);
				rl.RemoveView(vMask);
                // White arrows mean the WebView can move in that direction, grey means it cannot,
                // so the colours follow the history after each page.
                if (wv.CanGoBack())
                {
                    btnLeft.SetTextColor(Color.White);
                }
                else
                {
                    btnLeft.SetTextColor(Color.Gray);
                }
                if (wv.CanGoForward())
                {
                    btnRight.SetTextColor(Color.White);
                }
                else
                {
                    btnRight.SetTextColor(Color.Gray);
                }
            }));

			wv.LoadUrl(m_um.URL);

            SetContentView(rl);

			// The mask and status box are added after the WebView, so they draw above it until the
			// page callback removes them.
			vMask = this.CreateMask(null);
			rl.AddView(vMask);

            sb = new StatusBox(this, true);
            // 180 px narrower than the display, 160 dp tall, and placed 100 px below the top.
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 180, (int)((AppDelegate)Application).DPToPixels(160));
            rlp.AddRule(LayoutRules.AlignParentTop);
            rlp.AddRule(LayoutRules.CenterHorizontal);
            rlp.SetMargins(0, 100, 0, 0);
            sb.LayoutParameters = rlp;
            sb.Radius = ((AppDelegate)Application).DPToPixels(12);
            // Elevation exists only from Lollipop on, so older versions skip the shadow.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                sb.Elevation = ((AppDelegate)Application).DPToPixels(18);
            sb.Title = m_sModuleTitle;
            sb.Message = "Loading content data, please wait...";
            sb.BackgroundColor = ((AppDelegate)Application).GetColorFromRGB("E8D097");
            sb.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            sb.TitleColor = Android.Graphics.Color.White;
            rl.AddView(sb);
        }

        public override void OnBackPressed()
        {
            // Closes the screen whatever the WebView history holds; moving back inside the page is
            // done only with the left arrow, and the push-right animation is used for the exit.
            Finish();
            this.OverridePendingTransition(Resource.Animation.push_right_in, Resource.Animation.push_right_out);
        }
    }
}
