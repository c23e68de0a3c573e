/*
 * Drives the drawer's menu-style modules through the emulated host and checks what each screen
 * renders, using the text dumps from Host.Screen(). Each test starts from a fresh install with a
 * location already picked. It then taps through the list, detail, group and section filters and
 * the Specials carousel, and ends by asserting that no crash was recorded. The Views helper walks
 * the live view tree when a label alone cannot single out the view to tap.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android;
using Android.Views;
using Android.Widget;
using Xunit;

namespace ixnolor.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Installs, commits the picked-location prefs and launches, in that order, because the
        /// prefs must already be stored when the app starts for the dashboard to open directly;
        /// then opens the drawer and taps the named entry.
        /// </summary>
        private static void Open(string sModule)
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();
            Host.Tap("menu");
            Host.Tap(sModule);
        }

        [Fact]
        public void MenuListsGroupsShowsDetailSwitchesMenuFiltersAndOpensSpecials()
        {
            Open("Menu");
            string s = Host.Screen();
            Assert.Contains("== MenuActivity ==", s);
            // Carriage returns are stripped so the multi-line expectation matches whatever line
            // endings Screen produces; the rows run group header, subtitle, then the item line of
            // name, price and description.
            Assert.Contains("#1 [Text] Coffee\n#2 [Text] Freshly ground\n[Web] Latte | 3.50 | Espresso with steamed milk", s.Replace("\r", ""));
            // The item's HTML must carry a base64 PNG data URI, so the picture reaches the web
            // view embedded in the markup.
            Assert.Contains("data:image/png;base64", ((Android.Webkit.WebView)Host.Find("Latte")).Html);

            // The detail title joins the group name and the location name; Back must close it and
            // return to the list.
            Host.Tap("Latte");
            Assert.Contains("Breakfast - Sunrise Bakery Main Street", Host.Screen());
            Host.Back();
            Assert.DoesNotContain("Breakfast - Sunrise", Host.Screen());

            // Tapping the current group label opens the group picker; choosing Lunch replaces the
            // list, so a Breakfast item such as Latte disappears.
            Host.Tap("Breakfast");
            Host.Tap("Lunch");
            s = Host.Screen();
            Assert.Contains("Ham and Cheese", s);
            Assert.DoesNotContain("Latte", s);

            // The section filter applies within the chosen group: Soups hides the Lunch
            // sandwiches, and picking All Sections again brings them back without leaving Lunch.
            Host.Tap("All Sections");
            Host.Tap("Soups");
            s = Host.Screen();
            Assert.Contains("Tomato Soup", s);
            Assert.DoesNotContain("Ham and Cheese", s);
            Host.TapId(6);
            Host.Tap("All Sections");
            Assert.Contains("Ham and Cheese", Host.Screen());

            // The view with id 5 offers other modules, and Specials switches activity; its title
            // view carries id 990.
            Host.TapId(5);
            Host.Tap("Specials");
            s = Host.Screen();
            Assert.Contains("== SpecialsActivity ==", s);
            Assert.Contains("#990 [Text] Specials", s);
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void ProductsAndServicesListShowDetailAndFilter()
        {
            Open("Products");
            Assert.Contains("[Web] Sourdough Loaf | 6.00 | Slow fermented", Host.Screen());
            Host.Tap("Rye Loaf");
            Assert.Contains("Products - Sunrise Bakery Main Street", Host.Screen());
            Host.Back();
            Host.Tap("All Sections");
            Host.Tap("Jams");
            string s = Host.Screen();
            Assert.Contains("Apricot Jam", s);
            Assert.DoesNotContain("Rye Loaf", s);
            Host.Back();

            Host.Tap("menu");
            Host.Tap("Services");
            Host.Tap("Party Platter");
            // Services lay out their fields in a different order from Products: name, subtitle,
            // then price.
            Assert.Contains("[Web] Party Platter | Sandwiches for 12 | 60.00", Host.Screen());
            Host.Back();
            Host.Tap("All Sections");
            Host.Tap("Classes");
            s = Host.Screen();
            Assert.Contains("Cake Class", s);
            Assert.DoesNotContain("Office Breakfast", s);
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void SpecialsCountsSwipesFiltersShowsDetailAndOpensMenu()
        {
            Open("Specials");
            string s = Host.Screen();
            // A fresh carousel is on page 1 of 4, with the hint pointing left, and there is one
            // touchable per special, so four.
            Assert.Contains("#31 [Text] Swipe Left for more ►", s);
            Assert.Contains("#30 [Text] 1 of 4", s);
            Assert.Equal(4, Regex.Matches(s, @"\[Touchable\]").Count);

            // Three scrolls reach the last special, where the counter reads 4 of 4 and the hint
            // flips to point right.
            Host.Scroll(3);
            Host.Tap("Cake Slice");
            s = Host.Screen();
            Assert.Contains("4 of 4", s);
            Assert.Contains("◄ Swipe Right for more", s);
            Assert.Contains("[Web] Cake Slice and Tea | Afternoon Deals | Any cake with tea", s);
            Host.Back();
            Assert.DoesNotContain("Afternoon Deals |", Host.Screen());

            // an entry tapped while the menu still slides in is not taken, and the menu keeps working
            Host.Run(() => { Host.Tap(Host.FindId(5)); Host.Tap(Host.Find("Morning Deals")); });
            // After the slide-in settles, the same entry is tapped again and must report success,
            // which shows the menu still responds.
            Host.WaitIdle();
            Assert.True(Host.Tap("Morning Deals"));
            s = Host.Screen();
            // Morning Deals leaves two specials, and the counter is recomputed from the filtered
            // set.
            Assert.Contains("1 of 2", s);
            Assert.DoesNotContain("Soup and Bread", s);
            Host.TapId(5);
            View all = null;
            // Several views read All; excluding id 5 picks the other one, and the tree is searched
            // inside Host.Run so the views are read on the UI thread.
            Host.Run(() => all = Views(Host.Top.Window.DecorView).First(v => v is Button && ((Button)v).Text == "All" && v.Id != 5));
            Host.Run(() => Host.Tap(all));
            Host.WaitIdle();
            Assert.Contains("1 of 4", Host.Screen());

            // From Specials, id 6 switches to the menu module.
            Host.TapId(6);
            Assert.Contains("== MenuActivity ==", Host.Screen());
            Assert.Empty(Host.Crashes);
        }

        /// <summary>
        /// The menu file is deleted and the specials file is emptied after launch, so the drawer
        /// still lists both entries.
        /// </summary>
        [Fact]
        public void ModuleWithoutMenusIsLeftOutAndClosesWhenOpened()
        {
            Phone.Install();
            Phone.Picked();
            Phone.Launch();
            string sData = Path.Combine(Host.DataDir, "Documents", "packages", "ixnolor-v2", "contents", "data");
            File.Delete(Path.Combine(sData, "ixnolor.omf.xml"));
            // An omf root with no children leaves Specials with a file that exists but holds no
            // menus.
            File.WriteAllText(Path.Combine(sData, "ixnolor.specials.xml"), "<?xml version=\"1.0\"?>\n<omf>\n</omf>\n");

            // The drawer was built before the files changed: opening them closes the screen.
            Host.Tap("menu");
            Host.Tap("Menu");
            Assert.Contains("== MainActivity ==", Host.Screen());
            Host.Tap("menu");
            Host.Tap("Specials");
            Assert.Contains("== MainActivity ==", Host.Screen());
            Assert.Empty(Host.Crashes);

            // Reinstalling over the same data directory and relaunching rebuilds the drawer from
            // the changed files.
            Host.Install(typeof(AppDelegate).Assembly, Host.DataDir);
            Phone.Launch();
            Host.Tap("menu");
            string s = Host.Screen();
            Assert.Contains("[Text] Products", s);
            // The newline anchors the match to an entry labelled exactly Menu.
            Assert.DoesNotContain("[Text] Menu\n", s.Replace("\r", ""));
            Assert.DoesNotContain("[Text] Specials", s);
        }

        /// <summary>
        /// Yields views depth-first, each parent before its children, recursing into every
        /// ViewGroup; a leaf yields only itself. The enumeration is lazy, so the caller runs it
        /// inside Host.Run.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<View> Views(View v)
        {
            yield return v;
            ViewGroup g = v as ViewGroup;
            for (int i = 0; g != null && i < g.ChildCount; i++)
            {
                foreach (View c in Views(g.GetChildAt(i))) yield return c;
            }
        }
    }
}
