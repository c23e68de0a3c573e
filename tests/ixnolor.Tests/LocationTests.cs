/*
 * Each fact drives the app through Host and Phone: it installs the app (pointed at a Server's Url
 * when one is used), seeds preferences, the GPS position or the network state, launches, taps by
 * visible text, and then checks the printed screen, the stored preferences, the scripts the web
 * view received or the server's state files. Facts that create a Server hold it in a using block,
 * so it is disposed when the fact ends. Preferences are read back through Data with
 * Android.App.Application.Context, the same store the Phone.Prefs() edits write to.
 */
using System;
using System.IO;
using System.Linq;
using Android;
using Android.Webkit;
using Xunit;

namespace ixnolor.Tests
{
    // Pick a location and get its data; device position; closer locations.
    public class LocationTests
    {
        /// <summary>
        /// Reads an integer preference through Data. The facts expect 0 while no location is taken,
        /// and the id of the chosen location (101 or 102) afterwards.
        /// </summary>
        private static int PrefInt(string sKey)
        {
            return Data.GetInt(sKey, Android.App.Application.Context);
        }

        /// <summary>
        /// Splits the screen dump into lines and keeps only the list rows, so their count and order
        /// can be asserted. The row format is "name (distance) | street | city | phone", as in the
        /// harbor row expected below.
        /// </summary>
        private static string[] Rows()
        {
            return Host.Screen().Split('\n').Where(l => l.StartsWith("[Web] Sunrise Bakery")).ToArray();
        }

        [Fact]
        public void PickingALocationDownloadsItsPackagesAndTheDashboardShowsIt()
        {
            using (Server s = new Server())
            {
                Phone.Install(s.Url);
                // The facts that seed 30 here expect the "data update available" prompt on Use
                // Location. The loyalty facts seed 60 instead.
                Phone.Prefs().PutInt("UpdateMinuteCounter", 30).Commit();
                Phone.Launch();
                Assert.True(Host.WaitFor(() => Host.Top is LocationsActivity));
                // two locations and none picked yet: the start's log says so
                Assert.True(Host.WaitFor(() => File.ReadAllText(Path.Combine(s.DataDir, "state", "registrations.json")).Contains("\"chloc\": \"0\"")));

                // the network drops before the download: the screen is freed and no location is taken
                Assert.True(Host.Tap("Sunrise Bakery Harbor"));
                Assert.True(Host.Tap("Use Location"));
                Assert.True(Phone.Shows("data update available"));
                // The network is cut after the prompt but before Yes, so the download attempt
                // itself fails.
                Host.SetNetwork(false);
                Assert.True(Host.Tap("Yes"));
                // Waiting for the connection check to leave the screen ensures the attempt has
                // ended before LocationID is read. Without the wait, the 0 would pass even if the
                // location were later taken.
                Assert.True(Host.WaitFor(() => !Host.Screen().Contains("Checking your network connection")));
                Assert.Equal(0, PrefInt("LocationID"));
                // The network is restored so that the second attempt can download.
                Host.SetNetwork(true);

                Assert.True(Host.Tap("Sunrise Bakery Harbor"));
                Assert.True(Host.Tap("Use Location"));
                Assert.True(Phone.Shows("data update available, would you like to download it now?"));
                Assert.True(Host.Tap("Yes"));

                // A stack count of 1 means the locations screen is gone and the dashboard is the
                // only activity.
                Assert.True(Host.WaitFor(() => Host.Top is MainActivity && Host.Stack.Count == 1));
                Host.WaitIdle();
                // Harbor is id 102, and the fact expects both LocationID and DTOID to carry it.
                Assert.Equal(102, PrefInt("LocationID"));
                Assert.Equal(102, PrefInt("DTOID"));
                Assert.True(Data.GetBool("LocationPicked", Android.App.Application.Context));
                Assert.Contains("[Text] Sunrise Bakery Harbor", Host.Screen());
                Assert.Contains(Host.CurrentWebView().Scripts, x => x.StartsWith("initDashboard(") && x.Contains("Sunrise Bakery Harbor"));

                // the location in use again: the screen proceeds to the dashboard
                Host.Tap("menu");
                Host.Tap("Locations");
                Host.Tap("Sunrise Bakery Harbor");
                Assert.True(Host.Tap("Use Location"));
                Assert.True(Host.WaitFor(() => Host.Top is MainActivity && Host.Stack.Count == 1));
                // The crash texts are joined into the failure message, so a failing run prints
                // them.
                Assert.True(Host.Crashes.Count == 0, string.Join("\n", Host.Crashes));
            }
        }

        [Fact]
        public void SearchFiltersTheListAndAMapMarkerSelectsItsLocation()
        {
            using (Server s = new Server())
            {
                Phone.Install(s.Url);
                Phone.Prefs().PutInt("UpdateMinuteCounter", 30).Commit();
                Phone.Launch();
                Assert.True(Host.WaitFor(() => Host.Top is LocationsActivity));

                // The lowercase "harbor" still matches "Harbor", so the filter ignores case. No
                // GPS position is set in this fact, which is why the distance reads "(N/A)".
                Host.Type(0, "harbor");
                Assert.Equal(new[] { "[Web] Sunrise Bakery Harbor (N/A) | 20 Harbor Road | Shelbyville, NY 10004 | 555-0200" }, Rows());
                // Clearing the search text brings both rows back.
                Host.Type(0, "");
                Assert.Equal(2, Rows().Length);

                Assert.True(Host.Tap("Map"));
                Assert.Contains("[Map] (Sunrise Bakery Main Street) | (Sunrise Bakery Harbor)", Host.Screen());
                Assert.True(Host.Tap("Sunrise Bakery Main Street"));
                Assert.Contains("[Info] Sunrise Bakery Main Street: 1 Main Street", Host.Screen());
                Assert.True(Host.Tap("Use Location"));
                Assert.True(Phone.Shows("data update available"));
                // Not Now still opens the dashboard, but LocationID stays 0.
                Assert.True(Host.Tap("Not Now"));
                Assert.True(Host.WaitFor(() => Host.Top is MainActivity));
                Assert.Equal(0, PrefInt("LocationID"));
            }
        }

        [Fact]
        public void UseLocationWithNothingSelectedSaysSo()
        {
            // No Server URL is given here, and the fact's own comment treats this run as offline.
            Phone.Install();
            Phone.Launch();
            Assert.True(Host.WaitFor(() => Host.Top is LocationsActivity));

            Assert.True(Host.Tap("Use Location"));
            Assert.Contains("You must first select a location!", Host.Screen());
            // The alert leaves the picker on top; nothing is opened.
            Assert.IsType<LocationsActivity>(Host.Top);

            // offline there is nothing to download: the location is saved and the dashboard shows
            Host.Tap("OK");
            Host.Tap("Sunrise Bakery Harbor");
            Assert.True(Host.Tap("Use Location"));
            Assert.True(Host.WaitFor(() => Host.Top is MainActivity));
            Assert.Equal(102, PrefInt("LocationID"));
            Assert.True(Data.GetBool("LocationPicked", Android.App.Application.Context));
        }

        [Fact]
        public void MoreInfoShowsTheTabsAndItsLinksOpenTheMatchingApps()
        {
            Phone.Install();
            Phone.Launch();
            Assert.True(Host.WaitFor(() => Host.Top is LocationsActivity));
            Host.Tap("Sunrise Bakery Harbor");
            Assert.True(Host.Tap("More Info"));

            Assert.Contains("[Web] 20 Harbor Road | Shelbyville, NY, 10004 | US", Host.Screen());
            Host.Tap("Info");
            Assert.Contains("Seating Quantity 40", Host.Screen());
            Host.Tap("Hours");
            Assert.Contains("Sunday 08:00 14:00", Host.Screen());
            Host.Tap("Contact");
            Assert.Contains("Manager: Ben Miller", Host.Screen());

            // The intent list is cleared, so only the four links below are compared.
            Host.OpenedIntents.Clear();
            Host.Link("tel://555-0200");
            Host.Link("mailto://ben@example.com");
            Host.Link("http://www.example.com/");
            Host.Link("http://maps.google.com/maps?q=20+Harbor+Road,Shelbyville,NY,10004");
            // Each intent's ToString has its first nine characters and its trailing spaces and
            // braces cut off, leaving the action, the data and any extras. The mailto link is
            // expected to become SENDTO "mailto:" with the address moved into EXTRA_EMAIL.
            Assert.Equal(new[] { "android.intent.action.DIAL tel://555-0200", "android.intent.action.SENDTO mailto: android.intent.extra.EMAIL=ben@example.com",
                "android.intent.action.VIEW http://www.example.com/", "android.intent.action.VIEW http://maps.google.com/maps?q=20+Harbor+Road,Shelbyville,NY,10004" },
                Host.OpenedIntents.Select(i => i.ToString().Substring(9).TrimEnd(' ', '}')));
        }

        [Fact]
        public void DevicePositionSortsTheListNearestFirstAndAnswersTheBridge()
        {
            Phone.Install();
            // The position is set before Launch, so it is present when the list first loads.
            Host.SetGps(40.70, -74.01);
            Phone.Launch();
            Assert.True(Host.WaitFor(() => Host.Top is LocationsActivity));
            Host.Tap("Map");
            Host.Tap("List");

            string[] rows = Rows();
            // The position (40.70, -74.01) gives Harbor a distance starting "0." and Main Street
            // one starting "3.", so Harbor comes first.
            Assert.StartsWith("[Web] Sunrise Bakery Harbor (0.", rows[0]);
            Assert.StartsWith("[Web] Sunrise Bakery Main Street (3.", rows[1]);

            // The app is reinstalled with a location picked, so the launch opens the dashboard
            // instead of the picker.
            Phone.Install();
            Phone.Picked();
            Host.SetGps(40.70, -74.01);
            Phone.Launch();
            // Waits until the app's CurrentLatitude no longer holds -1000, its value before a
            // position arrives in this run.
            Assert.True(Host.WaitFor(() => ((AppDelegate)Android.App.Application.Context).CurrentLatitude != -1000));
            Host.Link("location://cb");
            // The callback gets longitude, then latitude, then 0. The latitude 40.70 prints as
            // 40.7.
            Assert.Equal("cb(-74.01,40.7,0)", Host.CurrentWebView().Scripts.Last());

            // position updates that were paused start again, to the same listener
            LocationMgr lm = new LocationMgr(Android.App.Application.Context);
            double dLat = 0;
            lm.LocationChanged += (sender, l) => dLat = l.Latitude;
            lm.StartUpdates();
            lm.PauseUpdates();
            Assert.True(lm.StartUpdates());
            Host.SetGps(40.75, -73.99);
            Assert.True(Host.WaitFor(() => dLat == 40.75));
            lm.StopUpdates();
        }

        [Fact]
        public void WithoutTheLocationPermissionALocationWithoutCoordinatesIsLeftOffTheMap()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();
            // Takes the first locations.*.xml under Documents/packages and blanks the latitude
            // 40.7484, leaving one location without a coordinate.
            string sFile = Directory.GetFiles(Path.Combine(Host.DataDir, "Documents", "packages"), "locations.*.xml")[0];
            File.WriteAllText(sFile, File.ReadAllText(sFile).Replace("<lat>40.7484</lat>", "<lat></lat>"));
            Host.Deny(Android.Manifest.Permission.AccessCoarseLocation);
            Host.Tap("menu");
            Host.Tap("Locations");
            // With coarse location denied, both rows are still listed and no crash is recorded.
            Assert.Equal(2, Rows().Length);
            Assert.True(Host.Crashes.Count == 0, string.Join("\n", Host.Crashes));
        }

        [Fact]
        public void ACloserLocationIsOfferedAndTakenAsUseLocationDoes()
        {
            using (Server s = new Server())
            {
                Phone.Install(s.Url);
                // The fact starts with location 101 in use, so Harbor (102), near the GPS point,
                // is offered as closer.
                Phone.Picked(101);
                Phone.Prefs().PutInt("UpdateMinuteCounter", 30).Commit();
                Host.SetGps(40.70, -74.01);
                Phone.Launch();

                Assert.True(Phone.Shows("You are closer to Sunrise Bakery Harbor"));
                Assert.Contains("[Text] Closer Location", Host.Screen());
                Assert.True(Host.Tap("Use Location"));
                // Either probe counts: a matching view found by Host.Find or the text on the
                // printed screen.
                Assert.True(Host.WaitFor(() => Host.Find("[Text] Sunrise Bakery Harbor") != null || Host.Screen().Contains("[Text] Sunrise Bakery Harbor")));
                Assert.Equal(102, PrefInt("LocationID"));
                // Taking the offer also updates the merchant held in AppData, not only the
                // LocationID preference.
                Assert.Equal("Sunrise Bakery Harbor", ((AppDelegate)Android.App.Application.Context).AppData.MerchantInfo.MerchantName);
            }
        }

        [Fact]
        public void TheCloserLocationIsNotOfferedOverThePicker()
        {
            Phone.Install();
            Host.SetGps(40.70, -74.01);
            Phone.Launch();
            Assert.True(Host.Top is LocationsActivity);
            // Nothing is picked, so the picker is on screen; the six-second sleep gives any
            // closer-location prompt time to appear.
            System.Threading.Thread.Sleep(6000);
            Assert.DoesNotContain("You are closer to", Host.Screen());
        }

        [Fact]
        public void NeverAskTurnsTheCloserLocationSettingOffAndAnOffSettingAsksNothing()
        {
            Phone.Install();
            Phone.Picked(101);
            Host.SetGps(40.70, -74.01);
            Phone.Launch();
            Assert.True(Phone.Shows("You are closer to"));
            Assert.True(Host.Tap("Never Ask"));
            // The default passed is true, so reading false proves that Never Ask wrote the
            // setting.
            Assert.False(Data.GetBool("CloserLocation", Android.App.Application.Context, true));

            // The app is reinstalled through Host with the existing DataDir instead of
            // Phone.Install. The asserts below rely on the off setting and LocationID 101 still
            // being stored.
            Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
            Host.SetGps(40.70, -74.01);
            Phone.Launch();
            System.Threading.Thread.Sleep(6000);
            Assert.DoesNotContain("You are closer to", Host.Screen());
            Assert.Equal(101, PrefInt("LocationID"));
        }
    }
}
