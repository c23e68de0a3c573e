using System;
using System.Net;
using Android;
using Android.Content;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ixnolor.Tests
{
    // Starts the app on a fresh device, as the Device does; prefs set before the start are what a
    // user left on the phone. With no server given, requests fail as if offline.
    public static class Phone
    {
        public static void Install(string sServer = null, string sHttpsServer = null)
        {
            // the last test's app stops its timers before the next device is installed
            AppDelegate old = Android.App.Application.Context as AppDelegate;
            if (old != null)
            {
                old.StopUpdateTimer();
                old.StopLocationHandler();
                // Lets callbacks already queued by the stopped timers finish before the next
                // device replaces this one.
                Host.WaitIdle();
            }
            // Set before installing, so the new app's requests use it from its first start; with
            // no servers given it stays offline.
            Host.LiveProxy = Host.Proxy(sServer, sHttpsServer);
            Host.Install(typeof(AppDelegate).Assembly);
        }

        public static ISharedPreferencesEditor Prefs()
        {
            return Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(null).Edit();
        }

        // A user who has already picked location 101 and answered the notifications question.
        public static void Picked(int iLocation = 101)
        {
            // DTOID is stored with the same id as LocationID.
            Prefs().PutBoolean("LocationPicked", true).PutInt("LocationID", iLocation).PutInt("DTOID", iLocation)
                .PutInt("NotTimesAsked", 3).Commit();
        }

        // Opens the dashboard's drawer and reads its entries.
        public static string[] DrawerEntries()
        {
            Host.Tap("menu");
            // Drawer rows are the lines prefixed "#1 [Text] "; Substring(10) drops exactly those
            // ten characters.
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(Host.Screen().Split('\n'), l => l.StartsWith("#1 [Text] ")), l => l.Substring(10).Trim()));
        }

        // Waits until the screen shows a view, list row or dialog with this text.
        public static bool Shows(string sText)
        {
            return Host.WaitFor(() => Host.Find(sText) != null);
        }

        public static void Launch()
        {
            Host.Launch();
            Host.WaitIdle();
        }
    }
}
