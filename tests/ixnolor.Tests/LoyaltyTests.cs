/*
 * These facts run punch cards, coupons, the location and e-mail gates and the page scanner against
 * a Server. They seed or read its state files under DataDir (punches.json, registrations.json,
 * punchcards.json). Start installs the app with the server's Url, marks a location picked, seeds
 * UpdateMinuteCounter 60 and an optional e-mail, and launches; the caller disposes the server.
 * Card walks the current window's views inside Host.Run to read a card row's web view, and Punches
 * builds the escaped text that Card's output is searched for.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Xunit;

namespace ixnolor.Tests
{
    // Punch cards, coupons, the e-mail and location gates and the scanner, against the back end.
    public class LoyaltyTests
    {
        /// <summary>
        /// Yields the view itself first and then each child's subtree, depth first in child order.
        /// A view that is not a ViewGroup yields only itself.
        /// </summary>
        private static IEnumerable<View> Views(View v)
        {
            yield return v;
            ViewGroup g = v as ViewGroup;
            for (int i = 0; g != null && i < g.ChildCount; i++)
            {
                foreach (View c in Views(g.GetChildAt(i))) yield return c;
            }
        }

        // The last initCard(...) the card's page got, or "" before it got one.
        private static string Card(int iCard)
        {
            // The value is filled inside Host.Run and read after it returns. It stays "" when
            // there is no RecyclerView, no row at that child index, or no WebView with id 1. A
            // missing initCard script adds only the space.
            string s = "";
            Host.Run(() =>
            {
                View row = Views(Host.Top.Window.DecorView).OfType<Android.Support.V7.Widget.RecyclerView>().FirstOrDefault()?.GetChildAt(iCard);
                WebView wv = row?.FindViewById<WebView>(1);
                if (wv != null) s = wv.Html + " " + wv.Scripts.LastOrDefault(o => o.StartsWith("initCard("));
            });
            return s;
        }

        /// <summary>
        /// Builds the fragment with literal backslashes, as it appears inside the script's quoted
        /// argument. For example, Punches(9) gives \"punches\":\"9\".
        /// </summary>
        private static string Punches(int n) { return "\\\"punches\\\":\\\"" + n + "\\\""; }

        /// <summary>
        /// Taps the control with id 5, types the PIN into field 1001 and confirms.
        /// </summary>
        private static void Punch(string sPin)
        {
            Assert.True(Host.TapId(5));
            Assert.True(Host.Type(1001, sPin));
            Assert.True(Host.Tap("Continue"));
        }

        private static Server Start(string sEmail = "bob@example.com")
        {
            Server s = new Server();
            Phone.Install(s.Url);
            Phone.Picked();
            // packages checked a moment ago: no update runs under the taps
            Phone.Prefs().PutInt("UpdateMinuteCounter", 60).Commit();
            // Passing null leaves no e-mail stored, so the e-mail prompt appears;
            // EmailPromptRefusesAnInvalidAddressAndRegistersAValidOne relies on this.
            if (sEmail != null) Phone.Prefs().PutString("email", sEmail).Commit();
            Phone.Launch();
            return s;
        }

        [Fact]
        public void GatesAskForALocationThenForAnEmail()
        {
            using (Server s = new Server())
            {
                Phone.Install(s.Url);
                Phone.Prefs().PutInt("NotTimesAsked", 3).PutInt("UpdateMinuteCounter", 60).Commit();
                Phone.Launch();
                Assert.True(Host.WaitFor(() => Host.Top is LocationsActivity));
                // Not Now on the download prompt leaves no location taken, which is what makes the
                // punch card gate appear.
                Host.Tap("Harbor"); Host.Tap("Use Location"); Host.Tap("Not Now");
                Host.Tap("menu"); Host.Tap("Punch Cards");
                Assert.Contains("You must select a specific location before proceeding", Host.Screen());
                Assert.True(Host.Tap("Not Now"));
                Assert.IsType<MainActivity>(Host.Top);

                Host.Tap("menu"); Host.Tap("Coupons");
                Assert.True(Host.Tap("Yes"));
                Assert.IsType<LocationsActivity>(Host.Top);
                // Yes downloads the location's data. No e-mail is seeded in this fact, so Coupons
                // then asks for one.
                Host.Tap("Harbor"); Host.Tap("Use Location"); Host.Tap("Yes");
                Assert.True(Host.WaitFor(() => Host.Top is CouponsActivity));
                Assert.Contains("An email address is required to access coupons", Host.Screen());
                Assert.True(Host.Tap("Close"));
                Assert.True(Host.WaitFor(() => Host.Top is MainActivity));
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void EmailPromptRefusesAnInvalidAddressAndRegistersAValidOne()
        {
            using (Server s = Start(null))
            {
                Host.Tap("menu"); Host.Tap("Punch Cards");
                Assert.True(Host.Type(0, "bob@nowhere"));
                // the message shows for 2.5 s; the screen is printed before it goes
                Assert.True(Host.Tap("Continue"));
                Assert.Contains("That doesn't appear to be a valid email address", Host.Screen());
                // The refused address is not stored: the e-mail preference is still empty.
                Assert.Equal("", Data.GetString("email", Host.App, ""));

                Assert.True(Host.Type(0, "bob@example.com"));
                Host.Tap("Continue");
                Assert.Equal("bob@example.com", Data.GetString("email", Host.App, ""));
                string sRegs = Path.Combine(s.DataDir, "state", "registrations.json");
                // Registration reaches the server asynchronously, so the fact polls its
                // registrations.json for the address.
                Assert.True(Host.WaitFor(() => File.Exists(sRegs) && File.ReadAllText(sRegs).Contains("bob@example.com")));
                Assert.True(Host.WaitFor(() => Host.Screen().Contains("1 of 2")));
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void PunchCardsPunchScanRedeemRefreshAndInvalidate()
        {
            using (Server s = Start())
            {
                // card 1002 (10 punches, one a day) already has 9 punches from earlier days
                string sState = Path.Combine(s.DataDir, "state", "punches.json");
                Directory.CreateDirectory(Path.GetDirectoryName(sState));
                // Builds nine timestamps, "2020-01-01T00:00:00Z" through "2020-01-09T00:00:00Z".
                // They are written before Punch Cards opens, so the first load shows card 1002
                // with 9 punches.
                string sDays = string.Join(",", Enumerable.Range(1, 9).Select(i => "\"2020-01-0" + i + "T00:00:00Z\""));
                File.WriteAllText(sState, "{\"bob@example.com\":{\"1002\":{\"Punches\":[" + sDays + "],\"Redeemed\":0}}}");
                Host.Tap("menu"); Host.Tap("Punch Cards");
                // Row 0 is card 1001 and row 1 is card 1002; the server-side punch on 1001 later
                // shows up on row 0.
                Assert.True(Host.WaitFor(() => Card(0).Contains(Punches(0)) && Card(1).Contains(Punches(9))));
                Assert.Contains("1 of 2", Host.Screen());

                Punch("1234");
                Assert.True(Host.WaitFor(() => Card(0).Contains(Punches(1))));
                // "1234" punches card 1001, while "1111" is refused with "Incorrect PIN".
                Punch("1111");
                Assert.True(Host.WaitFor(() => Host.Screen().Contains("Incorrect PIN")));
                Host.Tap("OK");

                Host.Scroll(1);
                Assert.Contains("2 of 2", Host.Screen());
                Assert.True(Host.TapId(5));
                Assert.True(Host.Tap("Scan with Camera"));
                // Scanning "4321" adds the tenth punch to card 1002, which then reports itself
                // full. Entering the PIN once more brings it back to 0.
                Assert.True(Host.Scan("4321"));
                Assert.True(Host.WaitFor(() => Card(1).Contains("Your card is full") && Card(1).Contains(Punches(10))));
                Punch("4321");
                Assert.True(Host.WaitFor(() => Card(1).Contains(Punches(0)) && !Card(1).Contains("Your card is full")));

                // a punch made elsewhere shows after Refresh
                s.Post("http://services.example/vanity/1.0/ixnolor/punch/setpunchwpin", "email=bob%40example.com&punchId=1001&pin=1234");
                Assert.True(Host.TapId(6));
                Assert.True(Host.WaitFor(() => Card(0).Contains(Punches(2))));

                Host.Scroll(0);
                // The button without text is found by walking the views inside Host.Run. Entering
                // "9999" and OK then returns card 0 to zero punches, and the pager still shows "1
                // of 2".
                Host.Run(() => Host.Tap(Views(Host.Top.Window.DecorView).OfType<Button>().Single(b => b.Text == "")));
                Assert.True(Host.Type(0, "9999"));
                Assert.True(Host.Tap("OK"));
                Assert.True(Host.WaitFor(() => Card(0).Contains(Punches(0))));
                Assert.Contains("[Text] 1 of 2", Host.Screen());
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void PunchCardsShowServerRefusalsAndAnOutage()
        {
            using (Server s = Start())
            {
                Host.Tap("menu"); Host.Tap("Punch Cards");
                Assert.True(Host.WaitFor(() => Host.Screen().Contains("1 of 2")));
                Host.Scroll(1);
                Punch("4321");
                Assert.True(Host.WaitFor(() => Card(1).Contains(Punches(1))));
                // A second punch on card 1002 the same day is refused by the server with "Allowed
                // punches exceeded".
                Punch("4321");
                Assert.True(Host.WaitFor(() => Host.Screen().Contains("Allowed punches exceeded")));
                Host.Tap("OK");

                // With the network off, Refresh reports the failure and closes back to the
                // dashboard.
                Host.SetNetwork(false);
                Assert.True(Host.TapId(6));
                Assert.True(Host.WaitFor(() => Host.Screen().Contains("Unable to retrieve punchcard data")));
                Host.Tap("OK");
                Assert.IsType<MainActivity>(Host.Top);
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void PunchCardWithNoCardLeftAfterARefreshIsNotFound()
        {
            using (Server s = Start())
            {
                // the server offers card 1001 only, then card 1002 only: the refresh leaves no card
                string sCards = Path.Combine(s.DataDir, "punchcards.json");
                string sAll = File.ReadAllText(sCards);
                // sAll keeps the original file, so each write starts from it. The first write
                // renames 1002 so only 1001 matches ("1 of 1"); the second renames 1001 instead,
                // and after it the refresh finds no card.
                File.WriteAllText(sCards, sAll.Replace("\"1002\"", "\"1003\""));
                Host.Tap("menu"); Host.Tap("Punch Cards");
                Assert.True(Host.WaitFor(() => Host.Screen().Contains("1 of 1")));
                File.WriteAllText(sCards, sAll.Replace("\"1001\"", "\"1003\""));
                Assert.True(Host.TapId(6));
                Assert.True(Host.WaitFor(() => Host.Screen().Contains("There are no available punchcards")));

                Punch("1234");
                Assert.True(Host.WaitFor(() => Host.Screen().Contains("This card cannot be found")));
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void CouponsShowThePickedLocationsCarouselAndNeedTheNetwork()
        {
            using (Server s = Start())
            {
                Host.Tap("menu"); Host.Tap("Coupons");
                // One snapshot is checked three times: the picked location's coupon shows, another
                // is absent, and loading has finished.
                string sScreen = Host.Screen();
                Assert.Contains("Free Coffee", sScreen);
                Assert.DoesNotContain("Buy One Get One", sScreen);
                Assert.DoesNotContain("Loading coupons", sScreen);

                Host.Back();
                Host.SetNetwork(false);
                Host.Tap("menu"); Host.Tap("Coupons");
                Assert.Contains("A network connection is required to use coupons.", Host.Screen());
                Host.Tap("OK");
                Assert.IsType<MainActivity>(Host.Top);
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void PageScannerCallsBackWithTheScannedTextAndCameraCheckAnswers()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();
            // Each link returns true when handled. The scan is then delivered to the page as
            // cb('TEXT 1'), and the camera check as ok(true);.
            Assert.True(Host.Link("scanner://cb"));
            Assert.True(Host.Scan("TEXT 1"));
            Assert.True(Host.Link("cameraok://ok"));
            Assert.Contains("cb('TEXT 1')", Host.CurrentWebView().Scripts);
            Assert.Contains("ok(true);", Host.CurrentWebView().Scripts);
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void WithoutTheCameraPermissionNothingIsScanned()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();
            // With Camera denied, the check answers ok(false);, Scan returns false and the camera
            // view reports no permission.
            Host.Deny(Manifest.Permission.Camera);
            Assert.True(Host.Link("cameraok://ok"));
            Assert.Contains("ok(false);", Host.CurrentWebView().Scripts);
            Assert.True(Host.Link("scanner://cb"));
            Assert.False(Host.Scan("TEXT"));
            Assert.Contains("[Camera] no permission", Host.Screen());
        }
    }
}
