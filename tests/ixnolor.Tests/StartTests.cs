using System.Linq;
using Android;
using Android.Webkit;
using Xunit;

namespace ixnolor.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartCopiesThePackageAndShowsTheDashboard()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();

            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Host.DataDir, "Documents", "packages", "ixnolor-v2", "content.xml")));
            string sScreen = Host.Screen();
            Assert.Contains("== MainActivity ==", sScreen);
            Assert.Contains("[ImageButton: menu]", sScreen);
            Assert.Contains("Sunrise Bakery Main Street", sScreen);
            WebView wv = Host.CurrentWebView();
            Assert.Contains(wv.Scripts, s => s.StartsWith("initDashboard(") && s.Contains("555-0100"));
            Assert.Empty(Host.Crashes);
        }
    }
}
