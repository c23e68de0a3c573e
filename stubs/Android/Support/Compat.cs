// Stand-in for the Android Support v4 compat helpers: permissions are granted unless the Device
// (or a test) denies them; answers reach the activity on the UI thread.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Permission[] results = permissions.Select(p => Host.DeniedPermissions.Contains(p) ? Permission.Denied : Permission.Granted).ToArray();
            Host.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return Host.DeniedPermissions.Contains(permission);
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) { return new NotificationManagerCompat(); }
        public bool AreNotificationsEnabled() { return NotificationManager.Enabled; }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Host.DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
        }
    }
}
