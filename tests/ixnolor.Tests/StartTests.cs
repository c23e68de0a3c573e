/*
 * Drives the app through Phone and Host: install, optionally mark a location as picked, launch,
 * then inspect the activity stack, the screen text, the drawer and the scripts the dashboard
 * WebView ran. Several tests edit the installed content.xml by plain string replacement, reinstall
 * over the same Host.DataDir and launch again to see how the app copes with the changed package.
 * Where a test checks Host.Crashes, the joined crash list becomes the failure message.
 */
using System.IO;
using System.Linq;
using Android;
using Android.Webkit;
using Xunit;

namespace ixnolor.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Builds a path inside the installed package folder, Documents/packages/ixnolor-v2 under
        /// Host.DataDir.
        /// </summary>
        private static string PackageFile(params string[] parts)
        {
            return Path.Combine(new[] { Host.DataDir, "Documents", "packages", "ixnolor-v2" }.Concat(parts).ToArray());
        }

        [Fact]
        public void FirstStartCopiesThePackageAndShowsTheDashboard()
        {
            Phone.Install();
            Phone.Launch();

            // The first launch must have copied the package into the data folder.
            Assert.True(File.Exists(PackageFile("content.xml")));
            // two locations and none picked: the dashboard hands over to Locations at once
            Assert.True(Host.WaitFor(() => Host.Top is LocationsActivity));
            // Locations is expected above the dashboard in the stack, not in its place.
            Assert.Equal(new[] { "MainActivity", "LocationsActivity" }, Host.Stack.Select(a => a.GetType().Name));
            Assert.True(Host.Crashes.Count == 0, string.Join("\n", Host.Crashes));
        }

        [Fact]
        public void DashboardShowsPageScriptMenuButtonAndLocationBanner()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();

            string sScreen = Host.Screen();
            Assert.Contains("== MainActivity ==", sScreen);
            Assert.Contains("[ImageView: background.png]", sScreen);
            Assert.Contains("[ImageButton: menu]", sScreen);
            // With a location picked, the banner carries that location's title.
            Assert.Contains("[Text] Sunrise Bakery Main Street", sScreen);
            WebView wv = Host.CurrentWebView();
            // GetDirectoryName of the contents/files/x path gives the contents/files folder;
            // Single requires exactly one title2.html there.
            Assert.EndsWith("title2.html", Directory.GetFiles(Path.GetDirectoryName(PackageFile("contents", "files", "x")), "title2.html").Single());
            // The dashboard page is started by an initDashboard call whose arguments must include
            // the headline, the location's name and the 555-0100 string.
            Assert.Contains(wv.Scripts, s => s.StartsWith("initDashboard(") && s.Contains("headline") && s.Contains("Sunrise Bakery") && s.Contains("555-0100"));
            Assert.Contains("initScript(0,0);", wv.Scripts);
            Assert.True(Host.Crashes.Count == 0, string.Join("\n", Host.Crashes));

            // app data without a background file: the dashboard starts without its page
            File.WriteAllText(PackageFile("content.xml"), File.ReadAllText(PackageFile("content.xml")).Replace("<option key=\"background-file\">contents/files/title.html</option>", ""));
            // Reinstalling with the same Host.DataDir lets the next launch read the edited
            // content.xml; the test checks only that MainActivity comes up without a crash.
            Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
            Phone.Launch();
            Assert.IsType<MainActivity>(Host.Top);
            Assert.True(Host.Crashes.Count == 0, string.Join("\n", Host.Crashes));
        }

        [Fact]
        public void BannerSaysNoneUntilALocationIsPicked()
        {
            Phone.Install();
            // LocationPicked is set without any LocationID, and NotTimesAsked at 3 keeps the
            // notifications question from coming up; the test expects the banner to read None.
            Phone.Prefs().PutBoolean("LocationPicked", true).PutInt("NotTimesAsked", 3).Commit();
            Phone.Launch();

            Assert.Contains("[Text] None", Host.Screen());
        }

        [Fact]
        public void DrawerListsEnabledModulesInOrderAndOpensThem()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();

            string[] entries = Phone.DrawerEntries();
            // Home and Notifications come first and Locations and Settings last; the module titles
            // in between follow their order options.
            Assert.Equal(new[] { "Home", "Notifications", "Menu", "Products", "Services", "Specials", "Events", "Gallery", "Punch Cards", "Coupons", "About Us", "Website", "Locations", "Settings" }, entries);

            Assert.True(Host.Tap("Gallery"));
            Assert.IsType<GalleriesActivity>(Host.Top);
            // The opened activity records the id of the module whose entry was tapped.
            Assert.Equal("va-images1", ((BaseActivity)Host.Top).m_sModuleID);
            Assert.True(Host.Crashes.Count == 0, string.Join("\n", Host.Crashes));
        }

        [Fact]
        public void DrawerLeavesOutDisabledModulesAndSortsByOrder()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();
            string sContent = File.ReadAllText(PackageFile("content.xml"));
            // Each search string must match content.xml exactly, newline and six-space indent
            // included, or Replace leaves the text unchanged and the drawer assertions fail.
            sContent = sContent.Replace("<option key=\"title\">Events</option>\n      <option key=\"order\">5</option>\n      <option key=\"enabled\">true</option>",
                "<option key=\"title\">Events</option>\n      <option key=\"order\">5</option>\n      <option key=\"enabled\">false</option>");
            // Website's order drops from 10 to 0, which moves it ahead of Menu but still after
            // Home and Notifications.
            sContent = sContent.Replace("<option key=\"title\">Website</option>\n      <option key=\"order\">10</option>", "<option key=\"title\">Website</option>\n      <option key=\"order\">0</option>");
            // an html item without the raw flag, and a module without a title
            sContent = sContent.Replace("<item israw=\"true\">", "<item>").Replace("<option key=\"title\">Coupons</option>", "");
            File.WriteAllText(PackageFile("content.xml"), sContent);

            Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
            Phone.Launch();
            // getmodules must still report the module whose title was removed, with an empty
            // title.
            Host.Link("getmodules://cb");
            Assert.Contains("{\"title\":\"\",\"id\":\"va-coupons1\",\"type\":\"va-coupons\"}", Host.CurrentWebView().Scripts.Last());
            string[] entries = Phone.DrawerEntries();
            // Events is gone because it is disabled, and Coupons because it has no title; the
            // others keep their order.
            Assert.Equal(new[] { "Home", "Notifications", "Website", "Menu", "Products", "Services", "Specials", "Gallery", "Punch Cards", "About Us", "Locations", "Settings" }, entries);
        }

        [Fact]
        public void DashboardBridgeAnswersFromThePackage()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();
            WebView wv = Host.CurrentWebView();

            // The link's scheme names the query and its host names the JavaScript callback; the
            // answer is the last script the WebView ran.
            Host.Link("getmodules://cb");
            Assert.StartsWith("cb('{\"modules\":[", wv.Scripts.Last());
            Assert.Contains("{\"title\":\"Menu\",\"id\":\"va-menu1\",\"type\":\"va-menu\"}", wv.Scripts.Last());
            // getdata takes a table name after the #, and the products rows carry MenuItemName
            // fields.
            Host.Link("getdata://cb#products");
            Assert.Contains("\"MenuItemName\":", wv.Scripts.Last());
            Host.Link("getlocationtitle://cb");
            Assert.Equal("cb('Sunrise Bakery Main Street')", wv.Scripts.Last());
            // setvars stores key and value pairs taken in turn from the # parts; getvars returns
            // the named ones as a single-quoted JSON object inside a double-quoted string.
            Host.Link("setvars://done#color#red#size#9");
            Host.Link("getvars://cb#color#size");
            Assert.Equal("cb(\"{'color':'red','size':'9'}\")", wv.Scripts.Last());
            Host.Link("location://cb");
            // In this setup the location call is expected to answer -1000,-1000,0.
            Assert.Equal("cb(-1000,-1000,0)", wv.Scripts.Last());
            Directory.CreateDirectory(PackageFile("contents", "files", "HTMLfiles"));
            File.WriteAllText(PackageFile("contents", "files", "HTMLfiles", "shop.js"), "var shop;");
            // htmlimg reads the named file from contents/files/HTMLfiles and puts its text in the
            // WebView's Html.
            Host.Link("htmlimg://shop.js");
            Assert.Equal("var shop;", wv.Html);
            // A name that climbs out of that folder with .. must not be served, so Html stays
            // null.
            Host.Link("htmlimg://../../../content.xml");
            Assert.Null(wv.Html);

            // An unknown module id leaves the dashboard on top, while a known one opens its
            // activity.
            Host.Link("folio://modules/nosuchmodule");
            Assert.IsType<MainActivity>(Host.Top);
            Host.Link("folio://modules/menu1");
            Assert.IsType<MenuActivity>(Host.Top);
            Assert.True(Host.Crashes.Count == 0, string.Join("\n", Host.Crashes));
        }
    }
}
