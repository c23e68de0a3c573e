/*
 * Covers the calendar, image album, in-app HTML page and website modules. The tests rewrite files
 * inside the installed package, reinstall over the same data directory when content.xml changes,
 * and then drive each screen from the drawer. Event dates are computed relative to today, so the
 * expectations hold on any run date. Calendar inserts are checked from the ContentResolver rows,
 * and opened intents from the screen dump. The HTML test swaps the live proxy to a Server after
 * the page opens, so the page's own requests reach it.
 */
using System;
using System.IO;
using System.Linq;
using Android;
using Android.Content;
using Android.Provider;
using Android.Webkit;
using Xunit;

namespace ixnolor.Tests
{
    // Events, Galleries, HTML and URL screens, opened from the drawer.
    public class ScreensTests
    {
        /// <summary>
        /// Paths resolve inside the installed package folder under the app's Documents directory.
        /// </summary>
        static string Package(string sFile)
        {
            return Path.Combine(Host.DataDir, "Documents", "packages", "ixnolor-v2", sFile);
        }

        static void Start()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();
        }

        // The app started again after the package's content.xml was changed.
        static void Restart(string sFind, string sReplace)
        {
            // Replace changes every occurrence; if sFind is absent the file is rewritten
            // unchanged, and the test then checks the old content.
            File.WriteAllText(Package("content.xml"), File.ReadAllText(Package("content.xml")).Replace(sFind, sReplace));
            // Passing DataDir reinstalls over the existing data, so the edited package and prefs
            // are kept.
            Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
            Phone.Launch();
        }

        static void Open(string sModule)
        {
            Assert.True(Host.Tap("menu"));
            Assert.True(Host.Tap(sModule));
        }

        // Events at noon UTC, days from today; Data keeps only those of the coming month.
        static void WriteEvents(params (string sCal, string sTitle, int iDays)[] events)
        {
            // Two calendars, cal1 and cal2, both at a UTC offset of minus five hours.
            string sXml = "<events><calendars><calendar name='Tastings' id='cal1' timezoneUtcOffset='-05:00' timezoneLabel='EST'/>"
                + "<calendar name='Classes' id='cal2' timezoneUtcOffset='-05:00' timezoneLabel='EST'/></calendars>";
            foreach (var e in events)
            {
                // Every event has eventId 1; the title is repeated into the short description as
                // About plus title and into the long one as All about plus title.
                sXml += "<event><calendarId>" + e.sCal + "</calendarId><eventId>1</eventId><title>" + e.sTitle + "</title><description>About " + e.sTitle
                    + "</description><longdescription>All about " + e.sTitle + "</longdescription><when>" + Day(e.iDays).ToString("yyyy-MM-dd") + "T12:00:00</when></event>";
            }
            File.WriteAllText(Package("contents/data/ixnolor.events.xml"), sXml + "</events>");
        }

        static DateTime Day(int iDays)
        {
            // Midnight UTC of today plus the given days; for example Day(5) is five days ahead at
            // 00:00 UTC.
            return DateTime.UtcNow.Date.AddDays(iDays);
        }

        [Fact]
        public void EventsByDaySwitchCalendarFilterDateAndAddToCalendar()
        {
            Start();
            WriteEvents(("cal1", "Bread Tasting", 2), ("cal1", "Jam Tasting", 5), ("cal2", "Sourdough Class", 5));
            Open("Events");
            string s = Host.Screen();
            // Adding 12 hours gives the event's noon UTC, then local time as the screen shows it;
            // on a machine at UTC-5 that is 7:00 AM.
            DateTime d1 = Day(2).AddHours(12).ToLocalTime(), d2 = Day(5).AddHours(12).ToLocalTime();
            string sDay1 = d1.DayOfWeek + ", " + d1.ToString("MMMM d"), sDay2 = d2.DayOfWeek + ", " + d2.ToString("MMMM d");
            // The index order proves grouping by day: first day header, Bread Tasting's row,
            // second header, then Jam Tasting. Sourdough is absent because only the first calendar
            // is shown at first.
            Assert.True(s.IndexOf(sDay1) < s.IndexOf(d1.ToString("h:mm tt") + " | Bread Tasting | About Bread Tasting") && s.IndexOf("Bread Tasting") < s.IndexOf(sDay2) && s.IndexOf(sDay2) < s.IndexOf("Jam Tasting"));
            Assert.DoesNotContain("Sourdough", s);

            // Id 101 opens the date picker; the date typed into field 200 narrows the list to that
            // day, and All Events clears the filter.
            Assert.True(Host.TapId(101));
            Assert.True(Host.Type(200, d2.ToString("yyyy-MM-dd")));
            Assert.True(Host.Tap("Select Date"));
            s = Host.Screen();
            Assert.Contains("Jam Tasting", s);
            Assert.DoesNotContain("Bread Tasting", s);
            Assert.True(Host.TapId(101));
            Assert.True(Host.Tap("All Events"));
            Assert.Contains("Bread Tasting", Host.Screen());

            // Id 100 switches calendar; Classes holds only the cal2 event.
            Assert.True(Host.TapId(100));
            Assert.True(Host.Tap("Classes"));
            Assert.DoesNotContain("Jam Tasting", Host.Screen());

            Assert.True(Host.Tap("Sourdough Class"));
            Assert.Matches("Events - Sunrise Bakery Main Street(.|\n)*All about Sourdough Class", Host.Screen());
            Assert.True(Host.Tap("Add to Calendar"));
            Assert.True(Host.Tap("15 minutes ahead"));
            Assert.True(Host.Tap("OK"));
            var ev = ContentResolver.Rows(CalendarContract.Events.ContentUri).Last();
            Assert.Equal(new[] { "1", "Sourdough Class", "About Sourdough Class" }, new[] { ev["calendar_id"], ev["title"], ev["description"] });
            // dtstart is cut to whole minutes before comparing; 1000065500 ms, for example,
            // becomes 1000020000 ms.
            Assert.Equal(d2, DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(ev["dtstart"]) / 60000 * 60000).LocalDateTime);
            var rem = ContentResolver.Rows(CalendarContract.Reminders.ContentUri).Single();
            // The reminder must reference the inserted event's _id and carry the chosen 15
            // minutes.
            Assert.Equal(new[] { ev["_id"], "15", "1" }, new[] { rem["event_id"], rem["minutes"], rem["method"] });

            Host.Back();
            Assert.DoesNotContain("Add to Calendar", Host.Screen());
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void AddToCalendarCancelledDeniedOrUnreadable()
        {
            Start();
            WriteEvents(("cal1", "Bread Tasting", 2));
            Open("Events");
            Assert.True(Host.Tap("Bread Tasting"));
            Assert.True(Host.Tap("Add to Calendar"));
            Assert.True(Host.Tap("1 hour ahead"));
            // Cancel on the reminder choice inserts nothing.
            Assert.True(Host.Tap("Cancel"));
            Assert.Empty(ContentResolver.Rows(CalendarContract.Reminders.ContentUri));

            // Without the right to write: the reason is asked for, and nothing is added.
            Host.Deny(Manifest.Permission.WriteCalendar);
            Assert.True(Host.Tap("Add to Calendar"));
            Assert.Contains("May this app access your calendar", Host.Screen());
            Assert.True(Host.Tap("OK"));
            // After the permission reason is dismissed, no reminder choice appears.
            Assert.DoesNotContain("Remind me", Host.Screen());

            // A calendar that cannot be read: the calendar editor opens with the event.
            Host.Deny(Manifest.Permission.WriteCalendar, false);
            // The false flag lifts the write denial while read is denied, so the app opens the
            // system calendar editor with the title and location instead of inserting rows.
            Host.Deny(Manifest.Permission.ReadCalendar);
            Assert.True(Host.Tap("Add to Calendar"));
            Assert.True(Host.Tap("24 hours ahead"));
            Assert.True(Host.Tap("OK"));
            string s = Host.Screen();
            Assert.Contains("[Opened] android.intent.action.EDIT content://com.android.calendar/events title=Bread Tasting", s);
            Assert.Contains("eventLocation=Sunrise Bakery Main Street", s);
            Assert.Empty(ContentResolver.Rows(CalendarContract.Reminders.ContentUri));
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void NoEventsOnTheDateOrInTheComingMonthAreSaid()
        {
            Start();
            WriteEvents(("cal1", "Bread Tasting", 2));
            Open("Events");
            Assert.True(Host.TapId(101));
            Assert.True(Host.Type(200, Day(3).ToString("yyyy-MM-dd")));
            Assert.True(Host.Tap("Select Date"));
            // Day 3 has no event, so a message is shown; OK returns to the date field with id 200.
            Assert.Contains("There are no events on the selected date.", Host.Screen());
            Assert.True(Host.Tap("OK"));
            Assert.Contains("#200 [Date]", Host.Screen());
            Assert.True(Host.Tap("Cancel"));
            Host.Back();

            // One event lies in the past and one beyond the coming month, so neither is kept. The
            // module reports that it is empty, and OK closes it back to MainActivity.
            WriteEvents(("cal1", "Old Tasting", -2), ("cal1", "Far Tasting", 40));
            Open("Events");
            Assert.Contains("There are no events to display, please try again later.", Host.Screen());
            Assert.True(Host.Tap("OK"));
            Assert.Equal("MainActivity", Host.Top.GetType().Name);
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void GalleryShowsImagesSwitchesAndPlaysYouTube()
        {
            Start();
            Open("Gallery");
            string s = Host.Screen();
            Assert.Contains("Morning Bread", s);
            Assert.Contains("Baking Video", s);
            // A video entry gets a thumbnail view with id 102, and the main image with id 100 must
            // hold a decoded bitmap.
            Assert.Contains("#102 [ImageView: ytb]", s);
            Assert.IsType<Android.Graphics.Drawables.BitmapDrawable>(((Android.Widget.ImageView)Host.FindId(100)).Drawable);

            Assert.True(Host.Tap("Morning Bread"));
            // Tapping an image opens nothing, while tapping the video hands its watch URL to a
            // VIEW intent.
            Assert.DoesNotContain("[Opened]", Host.Screen());
            Assert.True(Host.Tap("Baking Video"));
            Assert.Contains("[Opened] android.intent.action.VIEW https://www.youtube.com/watch?v=M7lc1UVf-VE", Host.Screen());

            // Tapping the current album label lets the user pick another, and Cakes replaces the
            // images.
            Assert.True(Host.Tap("Bakery"));
            Assert.True(Host.Tap("Cakes"));
            s = Host.Screen();
            Assert.Contains("Birthday Cake", s);
            Assert.DoesNotContain("Morning Bread", s);
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void AnUntitledImageShowsNoTitleStrip()
        {
            Start();
            // Removing the title attribute leaves Birthday Cake untitled, so the title strip with
            // id 101 must not appear.
            Restart(" title=\"Birthday Cake\"", "");
            Open("Gallery");
            Assert.True(Host.Tap("Bakery"));
            Assert.True(Host.Tap("Cakes"));
            Assert.DoesNotContain("#101", Host.Screen());
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void HtmlPageDialogsAndCallsAnswerThePage()
        {
            using (Server srv = new Server())
            {
                Start();
                Open("About Us");
                // The proxy and network are switched after the page opens, so only the page's
                // later requests go to the server.
                Host.LiveProxy = new System.Net.WebProxy(srv.Url);
                Host.SetNetwork(true);
                WebView wv = Host.CurrentWebView();
                Assert.Contains("Sunrise Bakery has baked fresh bread", Host.Screen());
                Assert.Contains(wv.Scripts, x => x.StartsWith("initScript("));
                Host.Js("window.alert", new[] { "Hello" });
                Assert.True(Host.Tap("OK"));
                Host.Js("window.prompt", new[] { "What is your name?", "" });
                Assert.True(Host.Type(0, "Ann"));
                Assert.True(Host.Tap("OK"));
                Host.Js("window.confirm", new[] { "Join our newsletter?" });
                Assert.True(Host.Tap("Cancel"));
                Host.Js("window.confirm", new[] { "Join our newsletter?" });
                Host.Back();
                Host.Js("window.prompt", new[] { "What is your name?", "" });
                Host.Back();
                // Answers records every dialog result in order: Back on a confirm yields false,
                // and Back on a prompt yields null.
                Assert.Equal(new[] { "alert -> ok", "prompt -> Ann", "confirm -> false", "confirm -> false", "prompt -> null" }, wv.Answers);

                Host.Js("JSHTMLHooks.setvar", new[] { "email", "ann@example.com" });
                // Pairs are separated by tildes: a~1~b~2 sets a to 1 and b to 2, and getvars with
                // a~b returns them as {1,2}.
                Host.Js("JSHTMLHooks.setvars", new[] { "a~1~b~2" });
                Assert.Equal("ann@example.com", Host.Js("JSHTMLHooks.getvar", new[] { "email" }));
                Assert.Equal("{1,2}", Host.Js("JSHTMLHooks.getvars", new[] { "a~b" }));
                var opts = System.Text.Json.JsonDocument.Parse(Host.Js("JSHTMLHooks.devopts", new string[0])).RootElement;
                Assert.Equal("ann@example.com", opts.GetProperty("email").GetString());
                Assert.Equal("true", opts.GetProperty("features").GetProperty("camera").GetString());
                Assert.Equal("android", System.Text.Json.JsonDocument.Parse(Host.Js("JSHTMLHooks.features", new string[0])).RootElement.GetProperty("platform").GetString());

                Host.Js("JSHTMLHooks.showalert", new[] { "Hello from the app" });
                Assert.True(Host.Tap("OK"));
                Host.Js("JSHTMLHooks.showconfirm", new[] { "Are you sure?", "confirmed" });
                // Confirming runs a script with the given name on the page.
                Assert.True(Host.Tap("OK"));
                Assert.Contains("confirmed('confirmed')", wv.Scripts);
                int iInits = wv.Scripts.Count(x => x.StartsWith("initScript("));
                Host.Js("JSHTMLHooks.refresh", new string[0]);
                // refresh must run initScript exactly once more.
                Assert.Equal(iInits + 1, wv.Scripts.Count(x => x.StartsWith("initScript(")));

                Host.Js("JSHTMLHooks.request", new[] { "logs.example/vanity/1.0/ixnolor/notification/list/x", "gotList" });
                Host.Js("JSHTMLHooks.requests", new[] { "logs.example/nothing", "gotNone" });
                // request and requests both answer through the named callback with the body as a
                // quoted string; a failed fetch answers with a JSON error object.
                Assert.True(Host.WaitFor(() => wv.Scripts.Any(x => x.StartsWith("gotList('[")) && wv.Scripts.Any(x => x.StartsWith("gotNone('{\"error\":"))));
                // the website's page has line breaks: they reach the page escaped in its string
                Host.Js("JSHTMLHooks.request", new[] { "www.example.com/", "gotPage" });
                Host.Js("JSHTMLHooks.requests", new[] { "www.example.com/", "gotPage" });
                // Both calls deliver the page, so two matching scripts are expected.
                Assert.True(Host.WaitFor(() => wv.Scripts.Count(x => x.StartsWith("gotPage('<!DOCTYPE html>\\n<html>")) == 2));

                Host.Js("JSHTMLHooks.back", new string[0]);
                Assert.Equal("MainActivity", Host.Top.GetType().Name);
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void InternalUrlLoadsWithBackAndForwardExternalOpensTheBrowser()
        {
            Start();
            Assert.True(Host.Tap("menu"));
            string sLoading = null;
            // The screen is read in a post queued right after the tap, before WaitIdle, so it
            // captures the loading message shown while the page loads.
            Host.Run(() => { Host.Tap(Host.Find("Website")); Host.Post(() => sLoading = Host.Screen()); });
            Host.WaitIdle();
            Assert.Contains("Loading content data, please wait...", sLoading);
            string s = Host.Screen();
            Assert.Contains("[Web] http://www.example.com/", s);
            Assert.DoesNotContain("Loading content data", s);

            // A link on the same site loads in the same view, and the arrow buttons walk back and
            // forward through its history.
            Assert.True(Host.Link("http://www.example.com/about"));
            Assert.True(Host.Tap("◄"));
            Assert.Equal("http://www.example.com/", Host.CurrentWebView().Url);
            Assert.True(Host.Tap("►"));
            Assert.Equal("http://www.example.com/about", Host.CurrentWebView().Url);

            // Switching the browser setting to external makes the entry open a VIEW intent and
            // stay on MainActivity.
            Restart("<browser>internal</browser>", "<browser>external</browser>");
            Open("Website");
            Assert.Contains("[Opened] android.intent.action.VIEW http://www.example.com/", Host.Screen());
            Assert.Equal("MainActivity", Host.Top.GetType().Name);
            Assert.Empty(Host.Crashes);
        }
    }
}
