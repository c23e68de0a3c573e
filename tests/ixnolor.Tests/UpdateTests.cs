/*
 * Runs the app against a real stub server process. Most tests first edit the server's copied data
 * to stage a case: a newer, broken or equal package, a changed location file or a dead network.
 * They then install the app pointed at the server, launch it and wait with Host.WaitFor for the
 * background update to settle. Results are read back from files under Documents, from the default
 * shared preferences and from the state/registrations.json the server records. Each Server is
 * disposed at the end of its using block, so its process ends with the test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android;
using Android.Webkit;
using Xunit;

namespace ixnolor.Tests
{
    // The jobs that talk to the back end.
    public class UpdateTests
    {
        /// <summary>
        /// Names may use forward slashes, as in packages/ixnolor-v2/ixnolor-v2.mpkg.1.xml.
        /// </summary>
        private static string Documents(string sName)
        {
            return Path.Combine(Host.DataDir, "Documents", sName);
        }

        private static string Pref(string sKey)
        {
            // Turns a stored preference into text: booleans become True or False, ints their
            // digits, and a missing key an empty string, since Convert.ToString of a null object
            // returns String.Empty.
            return Convert.ToString(Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(null).All.TryGetValue(sKey, out object o) ? o : null);
        }

        private static string[] DrawerEntries()
        {
            // Reads the drawer entries, then calls Host.Back so the test carries on from the
            // screen it was on.
            string[] entries = Phone.DrawerEntries();
            Host.Back();
            return entries;
        }

        // The server sends the package folder as a zip of its own, one entry renamed
        private static void Zip(string sFolder, string sEntry, string sName)
        {
            // Writes sFolder.zip beside the folder; ZipArchiveMode.Create opens with CreateNew, so
            // no archive of that name may exist yet.
            using (ZipArchive za = ZipFile.Open(sFolder + ".zip", ZipArchiveMode.Create))
            {
                foreach (string f in Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories))
                {
                    // Entry names are relative paths in the platform's separator form, so sEntry
                    // must be written that way to match. Example: with sEntry
                    // ixnolor-v2.mpkg.1.xml and sName ixnolor-v2.mspec, that one file is stored as
                    // ixnolor-v2.mspec and every other file keeps its path.
                    string sPath = Path.GetRelativePath(sFolder, f);
                    za.CreateEntryFromFile(f, sPath == sEntry ? sName : sPath);
                }
            }
        }

        [Fact]
        public void UpdateCheckInstallsANewerPackageAndTheDashboardRebuilds()
        {
            using (Server s = new Server())
            {
                // the package keeps its metadata as an .mspec file, and the server has no location file
                Zip(Path.Combine(s.DataDir, "packages", "101", "ixnolor-v2"), "ixnolor-v2.mpkg.1.xml", "ixnolor-v2.mspec");
                File.Delete(Path.Combine(s.DataDir, "locations.2.xml"));
                Phone.Install(s.Url);
                Phone.Picked();
                Phone.Launch();

                // The installed metadata reaching 1.0.1 shows that the newer package replaced the
                // 1.0.0 one.
                Assert.True(Host.WaitFor(() => File.ReadAllText(Documents("packages/ixnolor-v2/ixnolor-v2.mpkg.1.xml")).Contains("1.0.1")));
                Host.WaitIdle();
                // The test expects the drawer to carry Our Menu from the new package.
                Assert.Contains("Our Menu", DrawerEntries());
                Assert.Contains("ixnolor-v2", Pref("gData"));
                Assert.True(Host.Crashes.Count == 0, string.Join("\n", Host.Crashes));
            }
        }

        [Fact]
        public void AFailedUpdateKeepsTheDataAndClosesItsProgress()
        {
            using (Server s = new Server())
            {
                string sPackages = Path.Combine(s.DataDir, "packages", "101");
                // An empty ixnolor-v2.zip gives the app a download that cannot be opened as an
                // archive.
                File.WriteAllText(Path.Combine(sPackages, "ixnolor-v2.zip"), "");
                Phone.Install(s.Url);
                Phone.Picked();
                Phone.Launch();
                // The wait ends when gData names the package and IsUpdatingData reads False, so
                // the job has finished though it failed.
                Assert.True(Host.WaitFor(() => Pref("gData").Contains("ixnolor-v2") && Pref("IsUpdatingData") == "False"));
                Host.WaitIdle();
                // The progress message must be gone once the failed job ends.
                Assert.DoesNotContain("new content, please wait", Host.Screen());

                // the next start: a data package fails (an entry that leaves its folder) after the live package installed
                File.Delete(Path.Combine(sPackages, "ixnolor-v2.zip"));
                // The reward page is stored as ../../reward.html; unpacked under
                // Documents/packages/ixnolor-punchcards, it would land at Documents/reward.html,
                // which must not exist afterwards.
                Zip(Path.Combine(sPackages, "ixnolor-punchcards"), "contents/punchcards/standard/reward.html", "../../reward.html");
                Phone.Prefs().PutInt("UpdateMinuteCounter", 0).Commit();
                Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
                Phone.Launch();
                Assert.True(Host.WaitFor(() => Pref("gData").Contains("ixnolor-punchcards") && Pref("IsUpdatingData") == "False"));
                Assert.False(File.Exists(Documents("reward.html")));
                Assert.Contains("1.0.0", File.ReadAllText(Documents("packages/ixnolor-v2/ixnolor-v2.mpkg.1.xml")));
            }
        }

        [Fact]
        public void SameVersionOnTheServerDownloadsNothing()
        {
            using (Server s = new Server())
            {
                // Every package's metadata on the server goes from 1.0.1 to 1.0.0, the version the
                // phone already has, so none is newer.
                foreach (string f in Directory.GetFiles(Path.Combine(s.DataDir, "packages"), "*.mpkg.1.xml", SearchOption.AllDirectories))
                {
                    File.WriteAllText(f, File.ReadAllText(f).Replace("1.0.1", "1.0.0"));
                }
                Phone.Install(s.Url);
                Phone.Picked();
                Phone.Launch();

                // LastUpdate being set and IsUpdatingData reading False mark a finished check.
                Assert.True(Host.WaitFor(() => Pref("LastUpdate") != null && Pref("IsUpdatingData") == "False"));
                // With nothing downloaded, gData is expected to stay empty.
                Assert.Equal("", Pref("gData"));
                Assert.Contains("Menu", DrawerEntries());
            }
        }

        [Fact]
        public void NetworkOffKeepsTheDataAndTheLogWaitsInLogTxt()
        {
            using (Server s = new Server())
            {
                Phone.Install(s.Url);
                Phone.Picked();
                // The network is off before the first launch, so every request of the start-up job
                // fails.
                Host.SetNetwork(false);
                Phone.Launch();

                Assert.True(Host.WaitFor(() => File.Exists(Documents("log.txt"))));
                // The failed call's address, deviceid query included, is kept in log.txt for a
                // later send.
                Assert.Contains("/dirnot3?deviceid=", File.ReadAllText(Documents("log.txt")));
                Assert.Contains("1.0.0", File.ReadAllText(Documents("packages/ixnolor-v2/ixnolor-v2.mpkg.1.xml")));
                Assert.Contains("Menu", DrawerEntries());

                // the next log that gets through sends the waiting one too
                Host.SetNetwork(true);
                // addlog with the network back on sends its own log and the queued one, after
                // which log.txt must be gone.
                Host.Link("addlog://html#cb");
                Assert.True(Host.WaitFor(() => !File.Exists(Documents("log.txt"))));
                string sRegistrations = File.ReadAllText(Path.Combine(s.DataDir, "state", "registrations.json"));
                // Both LogId values, 139 and 185, show that both logs reached the server.
                Assert.Contains("\"LogId\": \"139\"", sRegistrations);
                Assert.Contains("\"LogId\": \"185\"", sRegistrations);
            }
        }

        [Fact]
        public void RegistrationCarriesTheDeviceLocationAndVersion()
        {
            using (Server s = new Server())
            {
                Phone.Install(s.Url);
                // Picked(102) selects location 102, which the registration must carry as
                // locationid.
                Phone.Picked(102);
                Phone.Prefs().PutString("email", "ann@example.com").Commit();
                Phone.Launch();

                // The device id comes from the running application object, so the server's record
                // can be matched against it.
                string sDevice = ((AppDelegate)Android.App.Application.Context).DeviceID;
                Assert.True(Host.WaitFor(() => File.Exists(Path.Combine(s.DataDir, "state", "registrations.json"))));
                string sQuery = File.ReadAllText(Path.Combine(s.DataDir, "state", "registrations.json"));
                Assert.Contains("\"deviceid\": \"" + sDevice + "\"", sQuery);
                Assert.Contains("\"locationid\": \"102\"", sQuery);
                Assert.Contains("\"email\": \"ann@example.com\"", sQuery);
                Assert.Contains("\"logid\": \"139\"", sQuery);
                Assert.Contains("\"chloc\": \"1\"", sQuery);
                // v2 carries the version of the installed package, 1.0.0 in the sample data.
                Assert.Contains("\"v2\": \"1.0.0\"", sQuery);
            }
        }

        [Fact]
        public void ChangedLocationFileReplacesTheLocalOneAndARemovedLocationIsSaid()
        {
            using (Server s = new Server())
            {
                string sFile = Path.Combine(s.DataDir, "locations.2.xml");
                string sXml = File.ReadAllText(sFile);
                // Renaming location 102 to 103 in both places removes the location the phone has
                // picked.
                sXml = sXml.Replace("<location id=\"102\"", "<location id=\"103\"").Replace("<dto_location>102</dto_location>", "<dto_location>103</dto_location>");
                File.WriteAllText(sFile, sXml);
                // The server names the file with a ../ prefix, and the phone must still store it
                // as packages/locations.2.xml.
                File.WriteAllText(Path.Combine(s.DataDir, "locations.name"), "../locations.2.xml");
                Phone.Install(s.Url);
                Phone.Picked(102);
                Phone.Prefs().PutInt("UpdateMinuteCounter", 30).Commit();
                Phone.Launch();

                // With its location gone the app moves to the Locations screen.
                Assert.True(Host.WaitFor(() => Host.Top is LocationsActivity));
                // The downloaded file must be saved unchanged and the older locations.1.xml
                // removed.
                Assert.Equal(sXml, File.ReadAllText(Documents("packages/locations.2.xml")));
                Assert.False(File.Exists(Documents("packages/locations.1.xml")));
                Host.WaitIdle();
                Assert.Contains("Selected location removed. Please choose another.", Host.Screen());
            }
        }

        [Fact]
        public void FreshPhoneKeepsTheServersNewLocationFileWhileItsFirstUpdateRuns()
        {
            using (Server s = new Server())
            {
                // Only one name changes, and the server's file moves from version 2 to version 3.
                string sXml = File.ReadAllText(Path.Combine(s.DataDir, "locations.2.xml")).Replace("Sunrise Bakery Harbor", "Sunrise Bakery Quay");
                File.Delete(Path.Combine(s.DataDir, "locations.2.xml"));
                File.WriteAllText(Path.Combine(s.DataDir, "locations.3.xml"), sXml);
                Phone.Install(s.Url);
                Phone.Launch();

                // The phone has no location picked, and its first update must keep the new file.
                Assert.True(Host.WaitFor(() => Pref("LastUpdate") != null && Pref("IsUpdatingData") == "False"));
                Assert.Equal(sXml, File.ReadAllText(Documents("packages/locations.3.xml")));
                Assert.True(Phone.Shows("Sunrise Bakery Quay"));
                // The removed-location message must not come up for a phone that never picked one.
                Assert.DoesNotContain("Selected location removed", Host.Screen());
                // Picking a location takes three taps: the entry, Use Location, then Yes.
                Assert.True(Host.Tap("Sunrise Bakery Quay"));
                Assert.True(Host.Tap("Use Location"));
                Assert.True(Host.Tap("Yes"));
                // Back on the dashboard, the banner must show the picked name.
                Assert.True(Host.WaitFor(() => Host.Top is MainActivity && Host.Screen().Contains("[Text] Sunrise Bakery Quay")));
                Assert.Empty(Host.Crashes);
            }
        }

        [Fact]
        public void YesToNotificationsRegistersThePushToken()
        {
            using (Server s = new Server())
            {
                Phone.Install(s.Url);
                // LocationID 101 is stored directly and NotTimesAsked is left unset; the test
                // expects the notifications question.
                Phone.Prefs().PutBoolean("LocationPicked", true).PutInt("LocationID", 101).PutInt("UpdateMinuteCounter", 30).Commit();
                Phone.Launch();

                Assert.True(Phone.Shows("Would you like to receive notifications from this merchant?"));
                Assert.True(Host.Tap("Yes"));
                // The token reaches the server as pushtoken and starts with tok-.
                Assert.True(Host.WaitFor(() => File.Exists(Path.Combine(s.DataDir, "state", "registrations.json")) &&
                    File.ReadAllText(Path.Combine(s.DataDir, "state", "registrations.json")).Contains("\"pushtoken\": \"tok-")));
                string sToken = Pref("GCMToken");
                Assert.StartsWith("tok-", sToken);
                // The same token must be in the GCMToken preference and on the application object.
                Assert.Equal(sToken, ((AppDelegate)Android.App.Application.Context).PushToken);
                Assert.Contains("\"PushToken\": \"" + sToken + "\"", File.ReadAllText(Path.Combine(s.DataDir, "state", "registrations.json")));
            }
        }

        [Fact]
        public void NotificationsQuestionIsAskedAtMostThreeTimesFourteenDaysApart()
        {
            Phone.Install();
            // NotTimesAsked starts at 1 and LastNotPrompt is unset, so the first launch asks.
            Phone.Prefs().PutBoolean("LocationPicked", true).PutInt("NotTimesAsked", 1).Commit();
            Phone.Launch();
            Assert.True(Phone.Shows("Not Now"));
            Assert.Contains("[Text] Notifications", Host.Screen());
            Assert.True(Host.Tap("Not Now"));
            // Not Now counts as an ask: the counter goes from 1 to 2.
            Assert.Equal("2", Pref("NotTimesAsked"));

            Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
            // Three days since the last prompt is too soon, so no question is shown; the date is
            // written with DateTime.ToString in the current culture.
            Phone.Prefs().PutString("LastNotPrompt", DateTime.Now.AddDays(-3).ToString()).Commit();
            Phone.Launch();
            Assert.DoesNotContain("Would you like to receive notifications", Host.Screen());

            Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
            // Fifteen days is past the fourteen-day gap, so the question returns and Not Now takes
            // the counter to 3.
            Phone.Prefs().PutString("LastNotPrompt", DateTime.Now.AddDays(-15).ToString()).Commit();
            Phone.Launch();
            Assert.True(Phone.Shows("Not Now"));
            Assert.True(Host.Tap("Not Now"));
            Assert.Equal("3", Pref("NotTimesAsked"));

            Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
            // Thirty days is past the gap too, but three asks are used up, so no question.
            Phone.Prefs().PutString("LastNotPrompt", DateTime.Now.AddDays(-30).ToString()).Commit();
            Phone.Launch();
            Assert.DoesNotContain("Would you like to receive notifications", Host.Screen());
        }

        [Fact]
        public void DrawerShowsTheServersNotificationCount()
        {
            using (Server s = new Server())
            {
                Phone.Install(s.Url);
                Phone.Picked();
                Phone.Prefs().PutInt("UpdateMinuteCounter", 30).Commit();
                Phone.Launch();

                // Opening the drawer must show the server's notification count, 2.
                Host.Tap("menu");
                Assert.True(Phone.Shows("2 Notifications"));
            }
        }

        [Fact]
        public void BridgeCallsAreAnsweredFromTheServices()
        {
            using (Server s = new Server())
            {
                // Both server addresses go to Install, the second one for the calls that go over
                // https.
                Phone.Install(s.Url, s.HttpsUrl);
                Phone.Picked();
                Phone.Prefs().PutInt("UpdateMinuteCounter", 30).Commit();
                Phone.Launch();
                WebView wv = Host.CurrentWebView();

                Host.Link("getcoupons://cb");
                // getcoupons answers with the coupon records the server sends.
                Assert.Contains("\"Title\":\"Free Coffee\",\"Text\":\"With any pastry purchase\"", wv.Scripts.Last());
                // punch counts go over https: they come back when only https gets through
                Host.LiveProxy = Host.Proxy(null, s.HttpsUrl);
                Host.SetNetwork(true);
                // The punch counts are asked for while only the https address gets through the
                // proxy, and the answer must still arrive; the proxy then gets both addresses
                // back.
                Host.Link("getpunchcount://cb#1001#1002");
                Host.LiveProxy = Host.Proxy(s.Url, s.HttpsUrl);
                Host.SetNetwork(true);
                // Two ids after the callback give two records, in the order asked.
                Assert.Equal("cb('[{\"PunchId\":\"1001\",\"PunchableStatus\":1,\"NumPunches\":0},{\"PunchId\":\"1002\",\"PunchableStatus\":1,\"NumPunches\":0}]');", wv.Scripts.Last());
                Host.Link("request://logs.example/vanity/1.0/ixnolor/notification/list/someone#cb");
                Assert.True(Host.WaitFor(() => wv.Scripts.Last().Contains("Welcome to Sample Shop!")));
                Host.Link("request://www.example.com/#cb");
                Assert.True(Host.WaitFor(() => wv.Scripts.Last().StartsWith("cb('<!DOCTYPE html>\\n<html>")));
                // A path the server does not know comes back as an error JSON object.
                Host.Link("request://logs.example/no/such/path#cb");
                Assert.True(Host.WaitFor(() => wv.Scripts.Last().StartsWith("cb('{\"error\":")));
                Host.Link("requests://cb#logs.example/vanity/1.0/ixnolor/notification/list/other#Authorization#Bearer abc");
                Assert.True(Host.WaitFor(() => wv.Scripts.Last().Contains("Welcome to Sample Shop!")));
            }
        }
    }
}
