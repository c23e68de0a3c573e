/*
 * Tests the Notifications list and the Settings page of a running app. The results are checked
 * from both sides: the screen text, the scripts sent to the web view and the stored prefs on the
 * app side, and the notification list read straight from a Server. Start seeds a token and an
 * update counter before launch. It is called with or without a Server, and without one the list
 * and the update run offline. The static NotificationManager.Enabled switch is flipped in one test
 * and restored in finally so that later tests see notifications on.
 */
using System.IO;
using System.Linq;
using Android;
using Android.Content;
using Android.Widget;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ixnolor.Tests
{
    public class NotifyTests
    {
        /// <summary>
        /// Base of the notification endpoints; appending list/ and the device id yields that
        /// device's notifications as a JSON array.
        /// </summary>
        private const string Logs = "http://logs.example/vanity/1.0/ixnolor/notification/";

        // A picked location and an update check not yet due, so no start-up update runs.
        private static void Start(Server s)
        {
            Phone.Install(s?.Url);
            Phone.Picked();
            // The token is stored so that Settings can print it beside the device id.
            Phone.Prefs().PutInt("UpdateMinuteCounter", 60).PutString("GCMToken", "tok-phone").Commit();
            Phone.Launch();
        }

        /// <summary>
        /// Read from the running AppDelegate, so it is only valid after Launch.
        /// </summary>
        private static string DeviceID { get { return ((AppDelegate)Host.App).DeviceID; } }

        /// <summary>
        /// Queries the server directly, independent of what the app's list shows, so server-side
        /// acknowledgement and dismissal can be checked.
        /// </summary>
        private static JArray ServerList(Server s) { return JArray.Parse(s.Get(Logs + "list/" + DeviceID)); }

        private static string Pref(string sKey) { return Data.GetString(sKey, Host.App); }

        /// <summary>
        /// Counts the row views of the list with id 100.
        /// </summary>
        private static int Rows() { return ((ListView)Host.FindId(100)).ChildCount; }

        private static void OpenFromDrawer(string sEntry)
        {
            // Each tap is asserted, so a missing drawer entry fails here rather than later.
            Assert.True(Host.Tap("menu"));
            Assert.True(Host.Tap(sEntry));
        }

        [Fact]
        public void NotificationsListShowAcknowledgeDismissAndDismissAll()
        {
            using (Server s = new Server())
            {
                Start(s);
                OpenFromDrawer("Notifications");
                // The list fills asynchronously, so the test waits for both rows before reading
                // the screen.
                Assert.True(Host.WaitFor(() => Rows() == 2));
                string sScreen = Host.Screen();
                Assert.Contains("#97 [Button] Notifications are ON", sScreen);
                Assert.Matches(@"\[Web\] \d+/\d+/\d{4} \d+:\d\d:\d\d \| Welcome to Sample Shop!", sScreen);

                Assert.True(Host.Tap("Welcome"));
                sScreen = Host.Screen();
                Assert.Contains("Date Sent: ", sScreen);
                // Opening a message acknowledges it: the dialog says Now at once, and the server
                // records a DateAcknowledged only later, hence the wait.
                Assert.Contains("Acknowledged: Now | Message:Welcome to Sample Shop!", sScreen);
                Assert.True(Host.WaitFor(() => ServerList(s).Any(n => ((string)n["MessageText"]).StartsWith("Welcome") && n["DateAcknowledged"].Type != JTokenType.Null)));
                Assert.True(Host.Tap("Close"));
                Host.Back();
                OpenFromDrawer("Notifications");
                Assert.True(Host.WaitFor(() => Rows() == 2));
                Assert.True(Host.Tap("Welcome"));
                // Once reopened, the acknowledgement comes back from the server as a stamped date
                // instead of Now.
                Assert.Matches(@"Acknowledged: \d+/\d+/\d{4} \d+:\d\d:\d\d \| Message:Welcome", Host.Screen());

                // Dismiss removes the message both from the list and from the server, leaving one
                // of two.
                Assert.True(Host.Tap("Dismiss"));
                Assert.True(Host.WaitFor(() => Rows() == 1));
                Assert.DoesNotContain("Welcome", Host.Screen());
                Assert.Single(ServerList(s));
                Host.Back();
                Assert.True(Host.Tap("menu"));
                // The drawer entry label carries the remaining count.
                Assert.True(Host.WaitFor(() => Host.Find("1 Notifications") != null));
                Host.Back();

                // The admin endpoint queues a new message for this device, so the reopened list
                // has two rows again.
                s.Post("http://admin/admin/notify?device=" + DeviceID + "&text=Fresh%20rolls");
                OpenFromDrawer("Notifications");
                Assert.True(Host.WaitFor(() => Rows() == 2));
                // The lowercase close dismisses all messages, emptying both the list and the
                // server.
                Assert.True(Host.Tap("close"));
                Assert.True(Host.WaitFor(() => Rows() == 0));
                Assert.Empty(ServerList(s));
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void SettingsShowsDataAndItsLinksAndButtonWork()
        {
            using (Server s = new Server())
            {
                Start(s);
                OpenFromDrawer("Settings");
                string sPage = Host.CurrentWebView().VisibleText;
                Assert.Contains("Currently: Sunrise Bakery Main Street (101)", sPage);
                Assert.Contains("v2: 1.0.0", sPage);
                Assert.Contains(DeviceID + " | tok-phone | Last Update Check:", sPage);
                Assert.Contains("Update Timer: 60", sPage);
                // Host.Link stands for a navigation made by the page; the callback's arguments are
                // the notifications state, the closer-location setting and the stored email, which
                // is empty here.
                Host.Link("notcloserenabled://ncallback");
                Assert.Equal("ncallback(true,true,'')", Host.CurrentWebView().Scripts.Last());

                Host.Link("setmail://");
                Assert.True(Host.Type(0, "ann@example.com"));
                Assert.True(Host.Tap("Continue"));
                Assert.Equal("ann@example.com", Pref("email"));
                Assert.Null(Host.Find("Please enter your email"));
                Assert.Contains("ncallback(true,true,'ann\\u0040example\\u002ecom');", Host.CurrentWebView().Scripts);

                Host.Link("closer://false");
                // Each GetBool default is the opposite of the expected value, so a missing key
                // fails the assertion.
                Assert.False(Data.GetBool("CloserLocation", Host.App, true));
                Host.Link("closer://true");
                Assert.True(Data.GetBool("CloserLocation", Host.App, false));

                Host.Link("update://");
                // The update runs in the background; it is done when the version reads 1.0.1 and
                // the mask with id 19998 is gone, and the stored email must survive it.
                Assert.True(Host.WaitFor(() => Host.CurrentWebView().VisibleText.Contains("v2: 1.0.1") && Host.FindId(19998) == null));
                Assert.Contains("Email: ann@example.com |", Host.CurrentWebView().VisibleText);
                Host.Link("setmail://ann@example.com");
                // Sending the address that is already stored clears it, and the callback reports
                // an empty email.
                Assert.Equal("", Pref("email"));
                Assert.Equal("ncallback(true,true,'');", Host.CurrentWebView().Scripts.Last());

                Assert.True(Host.Tap("Send Diagnostic Information"));
                Intent mail = Host.OpenedIntents.Last();
                Assert.Equal(Intent.ActionSend, mail.Action);
                Assert.Equal("message/rfc822", mail.Type);
                Assert.Equal(new[] { "support@rewardsapp.example" }, (string[])mail.ExtraValues[Intent.ExtraEmail]);
                string sLog = File.ReadAllText(Path.Combine(Host.DataDir, "Documents", "debuglog.txt"));
                Assert.Contains("Speed test", sLog);
                // The mail body must contain the whole trimmed debug log, including the speed test
                // entry.
                Assert.Contains(sLog.Trim(), (string)mail.ExtraValues[Intent.ExtraText]);
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void SettingsPromptRefusesAMissingOrInvalidEmailAndKeepsTheStoredOne()
        {
            Start(null);
            Phone.Prefs().PutString("email", "old@example.com").Commit();
            OpenFromDrawer("Settings");
            Assert.Contains("Email: old@example.com |", Host.CurrentWebView().VisibleText);
            Host.Link("setmail://");

            // An empty field is refused with a required-address message, and the prompt stays
            // open.
            Assert.True(Host.Tap("Continue"));
            Assert.NotNull(Host.Find("An email address is required."));
            Assert.True(Host.Type(0, "not-an-email"));
            Assert.True(Host.Tap("Continue"));
            // An invalid address vibrates and shows an error; the stored email is unchanged and no
            // callback reaches the page.
            Assert.Contains("[Vibrate]", Host.Screen());
            Assert.NotNull(Host.Find("That doesn't appear to be a valid email address. Please try again."));
            Assert.Equal("old@example.com", Pref("email"));
            Assert.DoesNotContain(Host.CurrentWebView().Scripts, x => x.StartsWith("ncallback"));

            // Closing the prompt drops the message and still keeps the old address.
            Assert.True(Host.Tap("Close"));
            Assert.Null(Host.Find("Please try again."));
            Assert.Equal("old@example.com", Pref("email"));
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void NotificationsOffOpenSystemSettingsAndOfflineListAndUpdateEnd()
        {
            Start(null);
            Android.App.NotificationManager.Enabled = false;
            try
            {
                OpenFromDrawer("Notifications");
                Assert.Contains("#97 [Button] Notifications are OFF, tap to enable", Host.Screen());
                // Offline, the list ends with an adapter but no rows, so the test waits for the
                // adapter, not a row count.
                Assert.True(Host.WaitFor(() => ((ListView)Host.FindId(100)).Adapter != null));
                Assert.Equal(0, Rows());
                Assert.True(Host.Tap("Notifications are OFF"));
                // Tapping the OFF button opens the app's system settings screen.
                Assert.Equal("android.settings.APPLICATION_DETAILS_SETTINGS", Host.OpenedIntents.Last().Action);
                Assert.True(Host.Tap("close"));
                Assert.Equal(0, Rows());
                Host.Back();

                OpenFromDrawer("Settings");
                Host.Link("notcloserenabled://ncallback");
                // The first callback argument now reports notifications as off.
                Assert.Equal("ncallback(false,true,'')", Host.CurrentWebView().Scripts.Last());
                Host.Link("notsettings://");
                // notsettings opens the same settings screen again, making two such intents in
                // all.
                Assert.Equal(2, Host.OpenedIntents.Count(i => i.Action == "android.settings.APPLICATION_DETAILS_SETTINGS"));
                // a Content update with no network ends with the page redrawn and its mask gone
                Host.Link("update://");
                // Both mask views, ids 19998 and 19999, must be removed even though the update
                // fails offline.
                Assert.True(Host.WaitFor(() => Host.FindId(19998) == null && Host.FindId(19999) == null));
                Assert.Empty(Host.Crashes);
            }
            finally
            {
                Android.App.NotificationManager.Enabled = true;
            }
        }
    }
}
