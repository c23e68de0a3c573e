// Stand-in for Firebase (Firebase, Firebase.Iid): the sign-in/push service is not rebuilt. The
// stand-in issues an instance-ID token for the device (kept in a file in the device's data folder,
// so it lasts across restarts of the same device) and, when it is issued, the app's token service
// is told.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        private static readonly FirebaseApp s_app = new FirebaseApp();

        // Setting the app up for push: Firebase's auto-init gives the device its token (see
        // FirebaseInstanceId.Issue). Setting it up again returns the same app.
        public static FirebaseApp InitializeApp(Context context)
        {
            Firebase.Iid.FirebaseInstanceId.Issue();
            return s_app;
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        private const string TokenRefreshAction = "com.google.firebase.INSTANCE_ID_EVENT";

        private static readonly object s_lock = new object();
        private static string s_sToken;

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        private static string TokenPath { get { return Path.Combine(Android.Host.DataDir, "firebase", "token"); } }

        // The device's token, or null while none has been issued.
        public string Token
        {
            get
            {
                lock (s_lock)
                {
                    if (s_sToken == null && Android.Host.DataDir != null && File.Exists(TokenPath))
                    {
                        s_sToken = File.ReadAllText(TokenPath).Trim();
                    }
                    return s_sToken;
                }
            }
        }

        // What the Firebase library does when the app is set up for push: the device gets a token
        // ("tok-" + a Guid) and the app's [Service] with the INSTANCE_ID_EVENT intent filter is
        // created and its OnTokenRefresh called on the UI thread. A device that already has a token
        // keeps it and is not told again (Firebase refreshes only a new or changed token).
        public static string Issue()
        {
            string sToken;
            lock (s_lock)
            {
                sToken = Instance.Token;
                if (sToken != null)
                {
                    return sToken;
                }
                // The token is made here with no network call, so a token is issued even while
                // Host.Network is off. Firebase gets its tokens from its own servers.
                sToken = "tok-" + Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.GetDirectoryName(TokenPath));
                File.WriteAllText(TokenPath, sToken);
                s_sToken = sToken;
            }
            Type serviceType = Android.Host.AppAssembly?.GetTypes().FirstOrDefault(t =>
                typeof(FirebaseInstanceIdService).IsAssignableFrom(t) &&
                t.GetCustomAttribute<ServiceAttribute>() != null &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains(TokenRefreshAction)));
            if (serviceType != null)
            {
                Android.Host.Post(() => ((FirebaseInstanceIdService)Activator.CreateInstance(serviceType)).OnTokenRefresh());
            }
            return sToken;
        }

        // A new device has no token yet.
        internal static void Reset()
        {
            lock (s_lock)
            {
                s_sToken = null;
            }
        }
    }
}
