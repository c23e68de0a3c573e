// Stand-in: the part of the Android host that Android has no API for. It installs and launches
// the app, runs its one UI thread, keeps the activity stack, and lets the Device (and the tests)
// touch the screen and read it back as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android
{
    public static class Host
    {
        public static string DataDir { get; private set; }
        public static string AppDir = AppContext.BaseDirectory;
        public static Assembly AppAssembly;
        public static Application App;
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<string> Opened = new List<string>();
        public static readonly List<Intent> OpenedIntents = new List<Intent>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Crashes = new List<string>();
        public static readonly List<string> Vibrations = new List<string>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly HashSet<string> DeniedPermissions = new HashSet<string>();
        public static readonly List<Action<string>> Scanners = new List<Action<string>>();
        public static bool Network = true;
        public static bool Closed;

        private static BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
        private static Thread s_uiThread;
        private static int s_iBusy;
        private static int s_iDelayed;
        private static DateTime s_lastWork = DateTime.Now;
        // The proxies the device's requests go through while the network is on: HTTP_PROXY and
        // HTTPS_PROXY by default (a closed local port when unset), so that nothing leaves the machine.
        public static IWebProxy LiveProxy = Proxy(System.Environment.GetEnvironmentVariable("HTTP_PROXY"), System.Environment.GetEnvironmentVariable("HTTPS_PROXY"));

        public static IWebProxy Proxy(string sHttp, string sHttps)
        {
            return new DeviceProxy { Http = new Uri(sHttp ?? "http://127.0.0.1:9"), Https = new Uri(sHttps ?? "http://127.0.0.1:9") };
        }

        private class DeviceProxy : IWebProxy
        {
            public Uri Http;
            public Uri Https;
            public ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) { return destination.Scheme == "https" ? Https : Http; }
            public bool IsBypassed(Uri host) { return false; }
        }

        static Host()
        {
            // the device trusts the back end stand-in's own certificate, as a phone trusts its CAs
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                errors == System.Net.Security.SslPolicyErrors.None || (cert != null && cert.Subject == "CN=ixnolor stand-in");
        }

        public static bool IsUiThread { get { return Thread.CurrentThread == s_uiThread; } }

        public static Activity Top
        {
            get
            {
                lock (Stack)
                {
                    return Stack.LastOrDefault(a => !a.IsFinishing) ?? Stack.LastOrDefault();
                }
            }
        }

        // How many times the app was installed (each install is a new process)
        internal static int Installs;

        // Installs the app in a data folder (fresh unless given) and starts its UI thread.
        public static void Install(Assembly app, string dataDir = null)
        {
            Installs++;
            AppAssembly = app;
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "ixnolor-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", DataDir);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            lock (Stack) { Stack.Clear(); }
            Opened.Clear(); OpenedIntents.Clear(); Toasts.Clear(); Crashes.Clear(); Vibrations.Clear(); Dialogs.Clear();
            DeniedPermissions.Clear(); Scanners.Clear();
            Android.Locations.LocationManager.Reset();
            Firebase.Iid.FirebaseInstanceId.Reset();
            Android.Content.SharedPreferences.Reset();
            Closed = false;
            SetNetwork(true);
            if (s_uiThread == null)
            {
                s_uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                s_uiThread.Start();
            }
        }

        // Creates the [Application] class, then the MainLauncher activity.
        public static void Launch()
        {
            Type appType = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            Type mainType = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() =>
            {
                App = (Application)Activator.CreateInstance(appType);
                Application.Context = App;
                App.OnCreate();
            });
            Post(() => StartActivity(App, new Intent(App, mainType), -1));
            WaitIdle();
        }

        // Async callbacks started on the UI thread (WebClient's completed events) come back to it, as on Android.
        private class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Host.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) { Host.Run(() => d(state)); }
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (Action a in s_queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref s_iBusy);
                try
                {
                    a();
                }
                catch (Exception ex)
                {
                    // An exception in posted work is only recorded, and the loop goes on with the
                    // next item. On Android, an uncaught exception on the main thread ends the
                    // app's process.
                    Crash(ex);
                }
                finally
                {
                    s_lastWork = DateTime.Now;
                    Interlocked.Decrement(ref s_iBusy);
                }
            }
        }

        public static void Crash(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            lock (Crashes) { Crashes.Add(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace); }
        }

        public static void Post(Action a)
        {
            s_lastWork = DateTime.Now;
            s_queue.Add(a);
        }

        // WaitIdle waits for the posts due within a second (a dialog closing), not for later ones (a prompt's reset).
        public static void PostDelayed(Action a, long lMs)
        {
            bool bSoon = lMs <= 1000;
            if (bSoon) Interlocked.Increment(ref s_iDelayed);
            System.Threading.Timer t = null;
            t = new System.Threading.Timer(_ =>
            {
                t.Dispose();
                Post(a);
                if (bSoon) Interlocked.Decrement(ref s_iDelayed);
            }, null, Math.Max(0, lMs), Timeout.Infinite);
        }

        // Runs on the UI thread and waits for it.
        public static void Run(Action a)
        {
            if (IsUiThread)
            {
                a();
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { a(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                Crash(error);
            }
        }

        // Waits until the UI queue has been empty for a while (delayed posts due within a second included).
        public static void WaitIdle(int iTimeoutMs = 20000, int iQuietMs = 300)
        {
            DateTime end = DateTime.Now.AddMilliseconds(iTimeoutMs);
            while (DateTime.Now < end)
            {
                if (s_queue.Count == 0 && s_iBusy == 0 && s_iDelayed == 0 && (DateTime.Now - s_lastWork).TotalMilliseconds >= iQuietMs)
                {
                    return;
                }
                Thread.Sleep(20);
            }
        }

        public static bool WaitFor(Func<bool> condition, int iTimeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(iTimeoutMs);
            while (DateTime.Now < end)
            {
                bool b = false;
                Run(() =>
                {
                    try { b = condition(); }
                    catch (Exception) { b = false; }
                });
                if (b)
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        // ---- activities ----

        internal static void StartActivity(Context from, Intent intent, int iRequestCode)
        {
            Type t = intent.ComponentType;
            if (t == null)
            {
                // Android throws when no installed app matches an intent. Here, any intent with an
                // action or data counts as handled: it is only recorded in Opened, and no other
                // app is started.
                if (string.IsNullOrEmpty(intent.Action) && intent.Data == null)
                {
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                }
                lock (Opened) { Opened.Add(intent.Describe()); OpenedIntents.Add(intent); }
                return;
            }
            Activity caller = from as Activity;
            Post(() =>
            {
                Activity a = (Activity)Activator.CreateInstance(t);
                a.Attach(intent, caller, iRequestCode);
                Activity old = Top;
                lock (Stack) { Stack.Add(a); }
                // Only the pause is sent to the activity underneath. Android also stops it once
                // the new activity is shown, and there is no OnStop call here.
                old?.PerformPause();
                a.PerformCreate();
                if (!a.IsFinishing)
                {
                    a.PerformResume();
                }
            });
        }

        internal static void Finished(Activity a)
        {
            Post(() =>
            {
                bool bWasTop;
                lock (Stack)
                {
                    if (!Stack.Contains(a))
                    {
                        return;
                    }
                    bWasTop = Stack.Where(x => !x.IsFinishing || x == a).LastOrDefault() == a;
                    Stack.Remove(a);
                }
                a.PerformPause();
                a.PerformDestroy();
                Activity top = Top;
                if (top == null)
                {
                    Closed = true;
                    return;
                }
                // Android keeps a result for the calling activity and delivers it when that
                // activity next comes back to the front. Here the result is delivered only if the
                // caller is the activity now on top; otherwise it is dropped.
                if (a.RequestCode >= 0 && a.Caller == top)
                {
                    top.PerformActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
                }
                if (bWasTop && !top.IsFinishing)
                {
                    top.PerformResume();
                }
            });
        }

        // ---- device parts ----

        public static void SetNetwork(bool bOn)
        {
            Network = bOn;
            WebRequest.DefaultWebProxy = bOn ? LiveProxy : new WebProxy("http://127.0.0.1:9");
            System.Net.Http.HttpClient.DefaultProxy = WebRequest.DefaultWebProxy;
        }

        public static void Deny(string sPermission, bool bDenied = true)
        {
            if (bDenied) DeniedPermissions.Add(sPermission); else DeniedPermissions.Remove(sPermission);
        }

        public static bool Scan(string sText)
        {
            Action<string> scanner = null;
            lock (Scanners)
            {
                scanner = Scanners.LastOrDefault();
            }
            if (scanner == null)
            {
                return false;
            }
            Post(() => scanner(sText));
            WaitIdle();
            return true;
        }

        public static void SetGps(double dLat, double dLng)
        {
            Android.Locations.LocationManager.SetPosition(dLat, dLng);
            WaitIdle();
        }

        // ---- touches ----

        private static IEnumerable<View> Roots()
        {
            Activity a = Top;
            if (a == null)
            {
                yield break;
            }
            foreach (Dialog d in Dialogs.ToArray().Reverse())
            {
                if (d.IsShowing && d.Owner == a)
                {
                    yield return d.Root;
                }
            }
            yield return a.Window.DecorView;
        }

        // Top-most first: later children lie over earlier ones, but list rows keep their order.
        private static IEnumerable<View> TopDown(View v)
        {
            if (v.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            ViewGroup g = v as ViewGroup;
            if (g != null)
            {
                List<View> children = g.Children.ToList();
                if (!(g is AdapterView) && !(g is Android.Support.V7.Widget.RecyclerView))
                {
                    children.Reverse();
                }
                foreach (View c in children)
                {
                    foreach (View x in TopDown(c))
                    {
                        yield return x;
                    }
                }
            }
            yield return v;
        }

        // The name of one of the app's resources (Resource.Drawable.menu -> "menu"), or null.
        public static string ResourceName(int iId)
        {
            if (AppAssembly == null || iId == 0) return null;
            foreach (Type t in AppAssembly.GetTypes())
            {
                if (t.DeclaringType == null || t.DeclaringType.Name != "Resource") continue;
                foreach (FieldInfo f in t.GetFields())
                {
                    if (f.IsLiteral && f.FieldType == typeof(int) && (int)f.GetRawConstantValue() == iId) return f.Name;
                }
            }
            return null;
        }

        public static string TextOf(View v)
        {
            if (v is ImageView)
            {
                return ResourceName(((ImageView)v).ImageResource) ?? "";
            }
            if (v is TextView)
            {
                return ((TextView)v).Text ?? "";
            }
            if (v is WebView)
            {
                return ((WebView)v).VisibleText;
            }
            return "";
        }

        public static View Find(string sText)
        {
            foreach (View root in Roots())
            {
                foreach (View v in TopDown(root))
                {
                    if ((!(v is ViewGroup) || v is WebView) && TextOf(v).IndexOf(sText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return v;
                    }
                }
            }
            return null;
        }

        public static View FindId(int iId)
        {
            foreach (View root in Roots())
            {
                foreach (View v in TopDown(root))
                {
                    if (v.Id == iId)
                    {
                        return v;
                    }
                }
            }
            return null;
        }

        public static bool Tap(string sText)
        {
            bool b = false;
            Run(() =>
            {
                View v = Find(sText);
                b = v != null && Tap(v);
                if (!b) b = Roots().SelectMany(TopDown).OfType<Android.Gms.Maps.MapView>().Any(m => m.TapMarker(sText));
            });
            WaitIdle();
            return b;
        }

        public static bool TapId(int iId)
        {
            bool b = false;
            Run(() =>
            {
                View v = FindId(iId);
                b = v != null && Tap(v);
            });
            WaitIdle();
            return b;
        }

        // A tap goes to the view, or the nearest parent that takes it; a list row raises the list's ItemClick.
        public static bool Tap(View v)
        {
            for (View x = v; x != null; x = x.Parent as View)
            {
                // A clickable view laid over this one (same layout params) takes the tap first.
                ViewGroup p = x.Parent as ViewGroup;
                if (p != null && x.LayoutParameters != null)
                {
                    View over = p.Children.Skip(p.Children.IndexOf(x) + 1).LastOrDefault(c => c.LayoutParameters == x.LayoutParameters && c.HasClickHandlers && c.Visibility == ViewStates.Visible);
                    if (over != null)
                    {
                        over.PerformClick();
                        return true;
                    }
                }
                if (x.Parent is AdapterView && ((AdapterView)x.Parent).TapRow(x))
                {
                    return true;
                }
                if (x.PerformTouch(MotionEventActions.Down) | x.PerformTouch(MotionEventActions.Up))
                {
                    return true;
                }
                if (x.HasClickHandlers && x.Enabled)
                {
                    x.PerformClick();
                    return true;
                }
            }
            return false;
        }

        // The top-most field with the id (#0: a field the app made without one).
        public static bool Type(int iId, string sText)
        {
            bool b = false;
            Run(() =>
            {
                View v = Roots().SelectMany(TopDown).FirstOrDefault(x => x.Id == iId && (x is EditText || x is DatePicker));
                if (v is EditText)
                {
                    ((EditText)v).Text = sText;
                    b = true;
                }
                else if (v is DatePicker)
                {
                    b = ((DatePicker)v).SetDate(sText);
                }
            });
            WaitIdle();
            return b;
        }

        public static void Back()
        {
            Run(() =>
            {
                if (Top == null) return;
                Dialog d = Dialogs.LastOrDefault(x => x.IsShowing && x.Owner == Top);
                if (d != null)
                {
                    if (d.Cancelable) d.Cancel();
                    return;
                }
                foreach (View v in TopDown(Top.Window.DecorView))
                {
                    if (v is Android.Support.V4.Widget.DrawerLayout && ((Android.Support.V4.Widget.DrawerLayout)v).HandleBack())
                    {
                        return;
                    }
                }
                Top?.OnBackPressed();
            });
            WaitIdle();
        }

        // A swipe through the cards of the first list of cards on the screen.
        public static bool Scroll(int iPosition)
        {
            bool b = false;
            Run(() =>
            {
                Android.Support.V7.Widget.RecyclerView rv = Roots().SelectMany(TopDown).OfType<Android.Support.V7.Widget.RecyclerView>().FirstOrDefault();
                if (rv != null)
                {
                    rv.ScrollTo(iPosition);
                    b = true;
                }
            });
            WaitIdle();
            return b;
        }

        public static WebView CurrentWebView()
        {
            foreach (View root in Roots())
            {
                foreach (View v in TopDown(root))
                {
                    if (v is WebView)
                    {
                        return (WebView)v;
                    }
                }
            }
            return null;
        }

        // What a page does when the user follows a link.
        public static bool Link(string sUrl)
        {
            bool b = false;
            Run(() =>
            {
                WebView wv = CurrentWebView();
                if (wv != null)
                {
                    wv.FollowLink(sUrl);
                    b = true;
                }
            });
            WaitIdle();
            return b;
        }

        // What page script does: calls a method of an object added with AddJavascriptInterface,
        // or window.alert / confirm / prompt through the WebChromeClient.
        public static string Js(string sNameMethod, string[] args)
        {
            string sResult = null;
            WebView wv = null;
            Run(() => { wv = CurrentWebView(); });
            if (wv == null)
            {
                return "no page";
            }
            string[] parts = sNameMethod.Split('.');
            if (parts[0] == "window")
            {
                Run(() => { sResult = wv.PageDialog(parts[1], args); });
                WaitIdle();
                return sResult;
            }
            object target;
            if (!wv.JavascriptInterfaces.TryGetValue(parts[0], out target))
            {
                return "no object " + parts[0];
            }
            MethodInfo m = target.GetType().GetMethods().FirstOrDefault(x =>
                (x.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? x.Name) == parts[1] && x.GetParameters().Length == args.Length);
            if (m == null)
            {
                return "no method " + parts[1];
            }
            // Page script calls an interface on a background thread of the WebView.
            try
            {
                object r = m.Invoke(target, args);
                sResult = r == null ? null : r.ToString();
            }
            catch (Exception ex)
            {
                Crash(ex);
            }
            WaitIdle();
            return sResult;
        }

        // ---- the screen as text ----

        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            Run(() =>
            {
                Activity a = Top;
                if (a == null || Closed)
                {
                    sb.AppendLine("[app closed]");
                }
                else
                {
                    sb.AppendLine("== " + a.GetType().Name + " ==");
                    Print(a.Window.DecorView, sb, 0);
                    foreach (Dialog d in Dialogs.Where(x => x.IsShowing && x.Owner == a))
                    {
                        sb.AppendLine("[Dialog]");
                        Print(d.Root, sb, 1);
                    }
                }
                WebView wv = CurrentWebView();
                if (wv != null)
                {
                    lock (wv.Scripts)
                    {
                        foreach (string s in wv.Scripts.Skip(wv.ScriptsShown)) sb.AppendLine("[Script] " + (s.Length > 300 ? s.Substring(0, 300) + "…" : s));
                        wv.ScriptsShown = wv.Scripts.Count;
                    }
                }
                lock (Toasts) { foreach (string s in Toasts) sb.AppendLine("[Toast] " + s); Toasts.Clear(); }
                lock (Opened) { foreach (string s in Opened) sb.AppendLine("[Opened] " + s); Opened.Clear(); }
                foreach (string s in Vibrations) sb.AppendLine("[Vibrate] " + s);
                Vibrations.Clear();
                lock (Crashes) { foreach (string s in Crashes) sb.AppendLine("[Crash] " + s); }
            });
            return sb.ToString();
        }

        private static void Print(View v, StringBuilder sb, int iDepth)
        {
            if (v.Visibility != ViewStates.Visible)
            {
                return;
            }
            string sLine = v.Describe();
            if (!string.IsNullOrEmpty(sLine))
            {
                sb.Append(new string(' ', Math.Min(iDepth, 12) * 2)).Append(v.Id > 0 ? "#" + v.Id + " " : "").AppendLine(sLine);
            }
            ViewGroup g = v as ViewGroup;
            if (g != null)
            {
                foreach (View c in g.Children.ToList())
                {
                    Print(c, sb, iDepth + (string.IsNullOrEmpty(sLine) ? 0 : 1));
                }
            }
        }

        public static string StripTags(string sHtml)
        {
            if (string.IsNullOrEmpty(sHtml))
            {
                return "";
            }
            string s = Regex.Replace(sHtml, "<(script|style|head)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<br\\s*/?>|</p>|</div>|</h[1-6]>|</li>|</tr>", " | ", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]*>", " ");
            s = WebUtility.HtmlDecode(s);
            s = Regex.Replace(s, "\\s+", " ");
            s = Regex.Replace(s, "(\\s*\\|\\s*)+", " | ");
            return s.Trim(' ', '|');
        }
    }
}
