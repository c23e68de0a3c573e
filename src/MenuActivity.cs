/*
 * Activity that lists the items of one loaded menu in a sticky-header list. A bottom toolbar's
 * left button opens a slide-up panel for switching between menus, plus an optional Specials entry,
 * and its right button opens a panel that filters by item group. OnCreate builds the layout and
 * calls CreateMenus, which builds both panels through CreateMenuMenu and CreateGroupMenu;
 * HideShowMenu slides them in and out, and a transparent mask view closes whichever panel is open
 * when tapped. Picking a menu or group swaps in a new AllMenuItemAdapter built from the shared
 * m_iCurrentMenu index, and tapping a list item fades in a full-screen HTML detail overlay from
 * DisplayItemDetails. OnBackPressed unwinds these layers in order: detail overlay, menu panel,
 * group panel, then the activity itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Graphics;

namespace ixnolor
{
    [Activity(Label = "MenuActivity", ConfigurationChanges = ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MenuActivity : BaseActivity
    {
        Module m_m;
        List<Menu> m_menu;
        /// <summary>
        /// Root layout set as the content view; the detail overlay and both panels are added to it
        /// or looked up in it.
        /// </summary>
        RelativeLayout m_rl;
        /// <summary>
        /// Slide-up panel of group buttons for the current menu; null until CreateGroupMenu runs,
        /// and replaced each time another menu is picked.
        /// </summary>
        RelativeLayout m_groupMenu;
        Button m_LeftButton;
        Button m_rightButton;

        /// <summary>
        /// Slide-up panel listing every menu, plus Specials when that data exists; it is Visible
        /// while open or opening and Gone once its hide animation ends.
        /// </summary>
        RelativeLayout m_menuMenu;
        /// <summary>
        /// Transparent full-screen layer shown while a panel is open, so a tap anywhere outside the
        /// panel closes it.
        /// </summary>
        RelativeLayout m_menuMask;
        StickyListHeaders.StickyListHeadersListView m_lv;
        /// <summary>
        /// Index into m_menu of the menu being shown; it starts at the int default 0, so the first
        /// loaded menu is shown until another is picked.
        /// </summary>
        int m_iCurrentMenu;
        /// <summary>
        /// True while the menu panel is sliding; HideShowMenu ignores new requests for that panel
        /// until the end action clears it.
        /// </summary>
        bool m_bInLeftAnimation;
        bool m_bInRightAnimation;

        /// <summary>
        /// Builds the screen in layer order: the list first, then the mask, then the two panels,
        /// and the toolbar last so it is drawn over the hidden panels.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            m_m = ((AppDelegate)ApplicationContext).AppData.GetModuleById(m_sModuleID);

            m_menu = ((AppDelegate)ApplicationContext).AppData.LoadMenuData(Data.MenuType.Menu);
            // With no menus there is nothing to list, and later code indexes m_menu[0], so the
            // activity closes at once.
            if (m_menu == null || m_menu.Count == 0)
            {
                Finish();
                return;
            }

            string sCaptionColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
            string sBackgroundColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            int captionHeight = (int)((AppDelegate)ApplicationContext).DPToPixels(30);

            RelativeLayout rl = new RelativeLayout(this);
            rl.SetFitsSystemWindows(true);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)ApplicationContext).GetColorFromRGB(sBackgroundColor));

            rl.AddView(CreateTitleBar(() =>
            {
                return true;
            }));

            RelativeLayout mc = CreateRelativeToolbar();

            m_lv = new StickyListHeaders.StickyListHeadersListView(this);
            RelativeLayout.LayoutParams l2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The list fills the space between the view with id 1 and the view with id 3, which
            // both panels also use as their anchor.
            l2.AddRule(LayoutRules.Below, 1);
            l2.AddRule(LayoutRules.Above, 3);
            m_lv.LayoutParameters = l2;
            m_lv.SetBackgroundColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));

            m_lv.Divider = new ColorDrawable(((AppDelegate)ApplicationContext).GetColorFromRGB("000000"));
            m_lv.DividerHeight = (int)((AppDelegate)ApplicationContext).DPToPixels(2);
            // Group argument -1 is the same value the All Sections entry passes, while group
            // buttons pass their 0-based position.
            AllMenuItemAdapter adapter = new AllMenuItemAdapter(this, m_menu, m_iCurrentMenu, -1);
            m_lv.Adapter = adapter;

            m_lv.ItemClick += (sender, e) =>
            {
                // Closes the menu panel before the overlay appears; when that panel is already
                // Gone, HideShowMenu takes neither branch and does nothing.
                HideShowMenu(true, false);
                // The sticky list wraps the adapter, so the item is read from WrappedAdapter at
                // the clicked position.
                DisplayItemDetails(((AllMenuItemAdapter)((StickyListHeaders.StickyListHeadersListView)sender).WrappedAdapter)[e.Position]);
            };

            rl.AddView(m_lv);

            m_rl = rl;
            SetContentView(rl);

            if (m_menu == null)
            {
                Finish();
                return;
            }

            m_menuMask = new RelativeLayout(this);
            RelativeLayout.LayoutParams l3 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Sits below the view with id 1 only, so the top bar above it stays usable while a
            // panel is open.
            l3.AddRule(LayoutRules.Below, 1);
            m_menuMask.LayoutParameters = l3;
            m_menuMask.SetBackgroundColor(Android.Graphics.Color.Transparent);
            // Closes whichever panel is open; HideShowMenu(false, …) simply returns when no group
            // panel was built.
            m_menuMask.Click += (object sender, EventArgs e) =>
            {
                if (m_menuMenu.Visibility == ViewStates.Visible)
                {
                    HideShowMenu(true, false);
                }

                if (m_groupMenu != null && m_groupMenu.Visibility == ViewStates.Visible)
                {
                    HideShowMenu(false, false);
                }

                m_menuMask.Visibility = ViewStates.Gone;
            };
            m_menuMask.Visibility = ViewStates.Gone;

            m_rl.AddView(m_menuMask);


            // Passes both the root and the toolbar: the panels go into the root, while the bottom
            // buttons go into the toolbar.
            CreateMenus(rl, mc);

            // Added after the panels so the toolbar covers them while they rest at their hidden
            // offset.
            rl.AddView(mc);

        }

        /// <summary>
        /// Back closes the topmost layer first: the detail overlay (id 4), then the menu panel,
        /// then the group panel, and only then the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_rl.FindViewById(4) != null)
            {
                // The overlay is removed only after its 500 ms fade ends, so it stays found by id
                // 4 until then.
                System.Action action = () => { m_rl.RemoveView(m_rl.FindViewById(4)); };
                FindViewById(4).Animate().Alpha(0).SetDuration(500).WithEndAction(new Java.Lang.Runnable(action)).Start();
                return;
            }

            if (m_menuMenu != null
                && m_menuMenu.Visibility == ViewStates.Visible)
            {
                HideShowMenu(true, false);
                m_menuMask.Visibility = ViewStates.Gone;
                return;
            }

            if (m_groupMenu != null
                && m_groupMenu.Visibility == ViewStates.Visible)
            {
                HideShowMenu(false, false);
                m_menuMask.Visibility = ViewStates.Gone;
                return;
            }
            Finish();
            OverridePendingTransition(2130771983, 2130771988);
        }

        /// <summary>
        /// Builds a full-screen overlay with id 4 and Z 1001, above the toolbar's 1000, holding a
        /// caption bar with a back button and a WebView that shows the item from an HTML template.
        /// </summary>
        public void DisplayItemDetails(MenuItem item)
        {
            string sCaptionColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            RelativeLayout rl = new RelativeLayout(this);
            rl.SetZ(1001);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(Color.White);
            rl.Id = 4;

            RelativeLayout nav = new RelativeLayout(this);
            RelativeLayout.LayoutParams l = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)ApplicationContext).DPToPixels(36));
            l.AddRule(LayoutRules.AlignParentTop);
            nav.LayoutParameters = l;
            nav.SetBackgroundColor(((AppDelegate)ApplicationContext).GetColorFromRGB(sCaptionColor));
            // Id 15 lets the WebView below be placed under this caption bar.
            nav.Id = 15;
            rl.AddView(nav);

            TextView tv = new TextView(this);
            l = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, m_iCaptionHeight);
            l.AddRule(LayoutRules.CenterInParent);
            tv.LayoutParameters = l;
            tv.SetBackgroundColor(Color.Transparent);
            tv.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
            tv.TextAlignment = TextAlignment.Center;
            tv.Gravity = GravityFlags.CenterHorizontal;
            tv.SetPadding(0, 4, 4, 8);
            tv.SetTextSize(ComplexUnitType.Sp, 18);
            // The caption uses the currently selected menu's name, not anything from the clicked
            // item.
            tv.Text = " " + m_menu[m_iCurrentMenu].Name + " - " + Data.GetCurrentLocationTitle(this);
            nav.AddView(tv);

            ImageButton backButton = new ImageButton(this);
            l = new RelativeLayout.LayoutParams(m_iCaptionHeight, m_iCaptionHeight);
            l.AddRule(LayoutRules.AlignParentLeft);
            backButton.LayoutParameters = l;
            backButton.SetBackgroundColor(Color.Transparent);
            backButton.Id = 1235;
            backButton.SetImageResource(2131165276);
            backButton.SetColorFilter(((AppDelegate)ApplicationContext).GetColorFromRGB("000000"), PorterDuff.Mode.SrcAtop);
            // Fades the overlay out and removes it when the fade ends, the same as the first
            // branch of OnBackPressed.
            backButton.Click += (object sender, EventArgs e) =>
            {
                System.Action action = () => { m_rl.RemoveView(rl); };
                rl.Animate().Alpha(0).SetDuration(500).WithEndAction(new Java.Lang.Runnable(action)).Start();
            };
            nav.AddView(backButton);

            WebView wv = new WebView(this);
            l = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            l.AddRule(LayoutRules.Below, 15);
            wv.LayoutParameters = l;
            wv.SetBackgroundColor(Color.Transparent);
            // The callback passes the display width and the WebView's height at the moment it runs
            // to a page script function named initScript.
            wv.SetWebViewClient(new MenuItemWebViewClient(this, () =>
            {
                int nHeight = wv.Height;
                wv.EvaluateJavascript("initScript(" + ((AppDelegate)ApplicationContext).DisplayWidth.ToString() + "," + nHeight.ToString() + ")", null);
            }));
            rl.AddView(wv);

            string sTemplate = "<!-- Menu--5-Menu module item detail HTML template with picture --><html><style>img {height:auto;width:100%;}</style><body style='padding:0; margin:0;'><div style='padding:10px;'>  <div style='height:56%; width:100%; margin:0 auto; overflow:hidden;'>{{image}}</div>  <div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left; margin-top:10px;'>{{name}}</div>  <div style='font-size:14px; font-family:Arial; font-weight:normal; text-align:left; margin:10px 0px;'>{{description}}</div>  <div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left;'>{{price}}</div></div></body></html>";
            string sTemplateNoPicture = "<!-- Menu--6 - Menu module item detail HTML template without picture --><html><body style='padding:0; margin:0;'><div style='padding:10px;'><div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left; margin-top:10px;'>{{name}}</div><div style='font-size:14px; font-family:Arial; font-weight:normal; text-align:left; margin:10px 0px;'>{{description}}</div><div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left;'>{{price}}</div></div></body></html>";
            // Only the template with an image area contains the {{image}} slot; the Replace calls
            // below leave the other template unchanged where a slot is absent.
            string sHTML = (item.MenuItemImages.Count == 0 ? sTemplateNoPicture : sTemplate);


            // Item text is HTML-encoded before insertion, so characters such as < or & show as
            // text instead of changing the markup.
            sHTML = sHTML.Replace("{{name}}", WebUtility.HtmlEncode(item.MenuItemName));
            sHTML = sHTML.Replace("{{description}}", WebUtility.HtmlEncode(item.MenuItemDescription));
            // A null or empty price becomes an empty string, which leaves the price line blank.
            sHTML = sHTML.Replace("{{price}}", (!String.IsNullOrEmpty(item.MenuItemPrice) ? WebUtility.HtmlEncode(item.MenuItemPrice) : ""));

            if (item.MenuItemImages != null && item.MenuItemImages.Count != 0)
            {
                // Only the first image is shown, as an inline data URI built from its declared
                // type and base64 data.
                sHTML = sHTML.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + WebUtility.HtmlEncode(item.MenuItemImages[0].Base64Type) + ";base64, " + WebUtility.HtmlEncode(item.MenuItemImages[0].Base64) + "' />");
            }
            else
            {
                sHTML = sHTML.Replace("{{image}}", "");
            }

            wv.LoadDataWithBaseURL(null, sHTML, "text/html", "utf-8", null);

            m_rl.AddView(rl);
            // Added fully transparent and faded to opaque over 500 ms, which mirrors the fade-out
            // on close.
            rl.Alpha = 0;
            rl.Animate().Alpha(1).SetDuration(500).Start();
        }

        /// <summary>
        /// Fills the bottom toolbar with the left menu button and the right group button, builds
        /// the menu panel, and builds the group panel only when the first menu has more than one
        /// group.
        /// </summary>
        public void CreateMenus(RelativeLayout parent, RelativeLayout rl)
        {
            bool bSpecialsExist = ((AppDelegate)ApplicationContext).AppData.DoesMenuDataExist(Data.MenuType.Specials);

            // Z 1000 keeps the toolbar above the panels (the group panel uses 900) so they stay
            // hidden while translated behind it.
            rl.SetZ(1000);
            string sCaptionColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            Button btnLeft = CreateBottomBarButton(true);
            // With several menus the left button shows the current menu's name and opens the menu
            // picker; with one menu it is labelled Specials and opens that module directly.
            if (m_menu.Count > 1)
            {
                btnLeft.Text = m_menu[m_iCurrentMenu].Name;
            }
            else
            {
                btnLeft.Text = "Specials";
            }

            btnLeft.Id = 5;
            btnLeft.Click += (object sender, EventArgs e) =>
            {
                string sMenuName = ((Button)sender).Text;

                // The handler picks its behaviour from the button's current text, so the label set
                // above decides what a tap does.
                if (sMenuName.Equals("Specials"))
                {
                    var menuModules = ((AppDelegate)ApplicationContext).AppData.GetModulesByType("va-specials");
                    if (menuModules != null && menuModules.Count != 0)
                    {
                        ((AppDelegate)this.ApplicationContext).NavigateTo(this, menuModules[0].ID,
                            menuModules[0].Type, menuModules[0].Options.Find(o => o.Key.Equals("title")).Text, true, 998);
                    }

                    return;
                }

                // Opening the menu panel first closes an open group panel, so only one panel is
                // open at a time.
                if (m_menuMenu.Visibility == ViewStates.Gone)
                {
                    if (m_groupMenu != null && m_groupMenu.Visibility == ViewStates.Visible)
                    {
                        HideShowMenu(false, false);
                    }
                    HideShowMenu(true, true);
                    m_menuMask.Visibility = ViewStates.Visible;
                }
                else
                {
                    HideShowMenu(true, false);
                    m_menuMask.Visibility = ViewStates.Gone;
                }
            };
            // The button is added only when it has something to offer: another menu to switch to,
            // or Specials data.
            if (m_menu.Count > 1 || bSpecialsExist)
                rl.AddView(btnLeft);


            // Each entry pairs a menu UID (used to find the menu when picked) with its display
            // name.
            List<KeyValuePair<string, string>> menuNames = new List<KeyValuePair<string, string>>();
            foreach (var menu in m_menu)
            {
                menuNames.Add(new KeyValuePair<string, string>(menu.UID, menu.Name));
            }


            CreateMenuMenu(parent, menuNames);

            m_LeftButton = btnLeft;

            Button btnRight = CreateBottomBarButton(false);
            btnRight.Id = 6;
            btnRight.Text = "All Sections";
            btnRight.Click += (object sender, EventArgs e) =>
            {
                if (m_groupMenu != null && m_groupMenu.Visibility == ViewStates.Gone)
                {
                    if (m_menuMenu.Visibility == ViewStates.Visible)
                    {
                        HideShowMenu(true, false);
                    }
                    m_menuMask.Visibility = ViewStates.Visible;
                    HideShowMenu(false, true);
                }
                else
                {
                    m_menuMask.Visibility = ViewStates.Gone;
                    if (m_groupMenu != null)
                    {
                        m_menuMask.Visibility = ViewStates.Gone;
                        HideShowMenu(false, false);
                    }
                }
            };
            rl.AddView(btnRight);
            // At this point m_iCurrentMenu is still 0, so this checks the menu being shown; a
            // single group needs no filter button.
            btnRight.Visibility = m_menu[0].MenuItemGroups.Count > 1 ? ViewStates.Visible : ViewStates.Gone;

            if (m_menu[0].MenuItemGroups.Count > 1)
            {
                List<KeyValuePair<string, string>> groupNames = new List<KeyValuePair<string, string>>();
                foreach (var grp in m_menu[m_iCurrentMenu].MenuItemGroups)
                {
                    groupNames.Add(new KeyValuePair<string, string>(grp.UID, grp.Name));
                }

                CreateGroupMenu(parent, groupNames);
            }

            m_rightButton = btnRight;
        }

        /// <summary>
        /// Slides the menu panel (bLeft true) or group panel (bLeft false) up to show it or down to
        /// hide it. Both panels start translated down by their own height, so a shift of -height
        /// shows one and +height hides it again.
        /// </summary>
        public void HideShowMenu(bool bLeft, bool bShow)
        {
            // TranslationYBy is relative, so a second call during a slide would stack offsets and
            // leave the panel misplaced; such calls are dropped.
            if ((bLeft && m_bInLeftAnimation) || (!bLeft && m_bInRightAnimation))
            {
                Android.Util.Log.Debug("TorroVia", "Already running animation");
                return;
            }

            if (bLeft)
            {
                bool bSpecialsExist = ((AppDelegate)ApplicationContext).AppData.DoesMenuDataExist(Data.MenuType.Specials);

                // The height must match the one CreateMenuMenu used: one 50 dp row per menu plus
                // one for Specials. For example, 3 menus and Specials give 4 rows, or 200 dp.
                int nButtonCount = m_menu.Count + (bSpecialsExist ? 1 : 0);
                int nHeight = (int)(nButtonCount * ((AppDelegate)ApplicationContext).DPToPixels(50));

                // When bShow is true but the panel is already visible, this fails and the else
                // branch hides it, so a repeated show request acts as a toggle.
                if (bShow && m_menuMenu.Visibility != ViewStates.Visible)
                {
                    m_bInLeftAnimation = true;
                    m_menuMenu.Visibility = ViewStates.Visible;
                    m_menuMenu.Animate().TranslationYBy(0 - nHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() => { m_bInLeftAnimation = false; }));
                }
                else if (m_menuMenu.Visibility != ViewStates.Gone)
                {
                    m_bInLeftAnimation = true;
                    // Visibility is set to Gone only after the slide ends, so the panel stays
                    // visible while it moves down.
                    m_menuMenu.Animate().TranslationYBy(nHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() => { m_bInLeftAnimation = false; m_menuMenu.Visibility = ViewStates.Gone; }));
                }
            }
            else
            {
                if (m_groupMenu == null)
                    return;

                // The extra row is the All Sections entry; this matches CreateGroupMenu's
                // groupNames.Count + 1 as long as the panel was built from the current menu's
                // groups.
                int nButtonCount = m_menu[m_iCurrentMenu].MenuItemGroups.Count + 1;
                int nHeight = (int)(nButtonCount * ((AppDelegate)ApplicationContext).DPToPixels(50));

                if (bShow && m_groupMenu.Visibility != ViewStates.Visible)
                {
                    m_bInRightAnimation = true;
                    m_groupMenu.Visibility = ViewStates.Visible;
                    m_groupMenu.Animate().TranslationYBy(0 - nHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() => { m_bInRightAnimation = false; }));
                }
                else if (m_groupMenu.Visibility != ViewStates.Gone)
                {
                    m_bInRightAnimation = true;
                    m_groupMenu.Animate().TranslationYBy(nHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() => { m_bInRightAnimation = false; m_groupMenu.Visibility = ViewStates.Gone; }));
                }
            }
        }

        /// <summary>
        /// Builds the menu panel as a half-width rounded box anchored above the view with id 3 on
        /// the left, with one 50 dp button per menu and an optional Specials button, then hides it
        /// one panel-height down.
        /// </summary>
        public void CreateMenuMenu(RelativeLayout parent, List<KeyValuePair<string, string>> menuNames)
        {
            string sCaptionColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            RelativeLayout mr = new RelativeLayout(this);

            bool bSpecialsExist = ((AppDelegate)ApplicationContext).AppData.DoesMenuDataExist(Data.MenuType.Specials);

            int nButtonCount = menuNames.Count + (bSpecialsExist ? 1 : 0);
            int nHeight = (int)(nButtonCount * ((AppDelegate)ApplicationContext).DPToPixels(50));

            RelativeLayout.LayoutParams l = new RelativeLayout.LayoutParams(((AppDelegate)ApplicationContext).DisplayWidth/2, nHeight);

            l.AddRule(LayoutRules.Above, 3);
            l.AddRule(LayoutRules.AlignParentLeft);
            mr.LayoutParameters = l;


            GradientDrawable imgDrawable = new GradientDrawable();
            float nRadius = ((AppDelegate)ApplicationContext).DPToPixels(8);
            // Radii come in corner pairs starting top-left and going clockwise, so only the
            // top-right corner is rounded, on the side facing the screen centre.
            imgDrawable.SetCornerRadii(new float[] { 0, 0, nRadius, nRadius, 0, 0, 0, 0 });
            string cColor = null;
            try
            {
                // If the theme lookup fails, for example because no toolbar-color entry exists and
                // Text is read from a null result, the catch uses a fixed fallback color.
                cColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("toolbar-color")).Text;
            }
            catch (Exception)
            {
                cColor = "#006600";
            }
            imgDrawable.SetColor((int)((AppDelegate)ApplicationContext).GetColorFromRGB(cColor));
            mr.Background = imgDrawable;

            LinearLayout ll = new LinearLayout(this);
            ll.Orientation = Orientation.Vertical;
            ll.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            mr.AddView(ll);


            foreach (var menuName in menuNames)
            {
                Button menu = new Button(this);
                l = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)ApplicationContext).DPToPixels(50));
                menu.LayoutParameters = l;
                menu.SetBackgroundColor(Color.Transparent);
                menu.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
                menu.SetTextSize(ComplexUnitType.Sp, 16);
                menu.Text = menuName.Value;
                menu.SetPadding(12, 0, 0, 0);
                menu.SetAllCaps(false);
                menu.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                // Picking a menu updates m_iCurrentMenu, reloads the list, and rebuilds the group
                // panel, because each menu has its own groups.
                menu.Click += (object sender, EventArgs e) =>
                {
                    string sMenuID = menuName.Key;

                    HideShowMenu(true, false);
                    m_menuMask.Visibility = ViewStates.Gone;

                    m_LeftButton.Text = menuName.Value;

                    // Linear search for the clicked UID. For example, with UIDs a, b, c, clicking
                    // b stops when nCount is 1.
                    int nCount = 0;
                    foreach (Menu m in m_menu)
                    {
                        if (m.UID.Equals(sMenuID))
                            break;

                        nCount++;
                    }

                    m_iCurrentMenu = nCount;

                    AllMenuItemAdapter ami = new AllMenuItemAdapter(this, m_menu, m_iCurrentMenu, -1);
                    m_lv.Adapter = ami;
                    m_lv.Invalidate();

                    // The old group panel is removed before a new one replaces it, so stale panels
                    // do not build up in the parent.
                    if (m_groupMenu != null)
                    {
                        parent.RemoveView(m_groupMenu);
                    }

                    List<KeyValuePair<string, string>> groupNames = new List<KeyValuePair<string, string>>();
                    foreach(var grp in m_menu[m_iCurrentMenu].MenuItemGroups)
                    {
                        groupNames.Add(new KeyValuePair<string, string>(grp.UID, grp.Name));
                    }

                    CreateGroupMenu(parent, groupNames);
                    m_rightButton.Text = "All Sections";
                    // The button label is reset and the button is shown only when the new menu has
                    // more than one group, the same rule used at startup.
                    m_rightButton.Visibility = m_menu[m_iCurrentMenu].MenuItemGroups.Count > 1 ? ViewStates.Visible : ViewStates.Gone;
                };

                ll.AddView(menu);
            }

            if (bSpecialsExist)
            {
                Button specials = new Button(this);
                l = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)ApplicationContext).DPToPixels(50));
                specials.LayoutParameters = l;
                specials.SetBackgroundColor(Color.Transparent);
                specials.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
                specials.SetTextSize(ComplexUnitType.Sp, 16);
                specials.Text = "Specials";
                specials.SetPadding(12, 0, 0, 0);
                specials.SetAllCaps(false);
                specials.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                specials.Click += (object sender, EventArgs e) =>
                {
                    HideShowMenu(true, false);
                    m_menuMask.Visibility = ViewStates.Gone;

                    List<Module> menuModules = ((AppDelegate)ApplicationContext).AppData.GetModulesByType("va-specials");
                    if (menuModules != null && menuModules.Count != 0)
                    {
                        // Unlike the toolbar's Specials shortcut, which goes through NavigateTo,
                        // this entry starts SpecialsActivity directly with the module's title,
                        // type, and id.
                        Intent intent = new Intent(this, typeof(SpecialsActivity));
                        intent.PutExtra("title", menuModules[0].Options.Find(o => o.Key.Equals("title")).Text);
                        intent.PutExtra("type", menuModules[0].Type);
                        intent.PutExtra("id", menuModules[0].ID);
                        // Scene transitions need Lollipop or later; earlier versions start the
                        // activity plainly.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                        {
                            StartActivity(intent,
                                ActivityOptions.MakeSceneTransitionAnimation(this, null).ToBundle());
                        }
                        else
                        {
                            StartActivity(intent);
                        }
                    }
                };

                ll.AddView(specials);
            }



            // Created Gone and pushed down by its own height, the resting position that
            // HideShowMenu's -height shift undoes.
            mr.Visibility = ViewStates.Gone;
            parent.AddView(mr);
            mr.Animate().TranslationY(nHeight);
            m_menuMenu = mr;
        }

        /// <summary>
        /// Builds the right-hand group panel the same way as the menu panel, mirrored to the right
        /// with its top-left corner rounded. The first row is All Sections, which clears the
        /// filter, followed by one row per group.
        /// </summary>
        public void CreateGroupMenu(RelativeLayout parent, List<KeyValuePair<string, string>> groupNames)
        {
            string sCaptionColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            RelativeLayout gr = new RelativeLayout(this);

            int nButtonCount = groupNames.Count + 1;
            int nHeight = (int)(nButtonCount * ((AppDelegate)ApplicationContext).DPToPixels(50));


            RelativeLayout.LayoutParams l = new RelativeLayout.LayoutParams(((AppDelegate)ApplicationContext).DisplayWidth/2, nHeight);

            l.AddRule(LayoutRules.Above, 3);
            l.AddRule(LayoutRules.AlignParentRight);
            gr.SetZ(900);
            gr.LayoutParameters = l;

            GradientDrawable imgDrawable = new GradientDrawable();
            float nRadius = ((AppDelegate)ApplicationContext).DPToPixels(8);
            imgDrawable.SetCornerRadii(new float[] { nRadius, nRadius, 0, 0, 0, 0, 0, 0 });
            string cColor = null;
            try
            {
                cColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("toolbar-color")).Text;
            }
            catch (Exception)
            {
                cColor = "#006600";
            }
            imgDrawable.SetColor((int)((AppDelegate)ApplicationContext).GetColorFromRGB(cColor));
            gr.Background = imgDrawable;

            LinearLayout ll = new LinearLayout(this);
            ll.Orientation = Orientation.Vertical;
            ll.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            gr.AddView(ll);


            Button group = new Button(this);
            l = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)ApplicationContext).DPToPixels(50));
            group.LayoutParameters = l;
            group.SetBackgroundColor(Color.Transparent);
            group.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
            group.SetTextSize(ComplexUnitType.Sp, 16);
            group.Text = "All Sections";
            group.SetPadding(12, 0, 0, 0);
            group.SetAllCaps(false);
            group.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            // Clears the filter by rebuilding the adapter with group -1 for the current menu.
            group.Click += (object sender, EventArgs e) =>
            {
                string sGroupID = "All Sections";
                HideShowMenu(false, false);
                m_menuMask.Visibility = ViewStates.Gone;
                m_rightButton.Text = sGroupID;

                AllMenuItemAdapter ami = new AllMenuItemAdapter(this, m_menu, m_iCurrentMenu, -1);
                m_lv.Adapter = ami;
                m_lv.Invalidate();
            };
            ll.AddView(group);


            int nGroupID = 0;
            foreach (var groupName in groupNames)
            {
                Button group2 = new Button(this);
                l= new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)ApplicationContext).DPToPixels(50));
                group2.LayoutParameters = l;
                group2.SetBackgroundColor(Color.Transparent);
                group2.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
                group2.SetTextSize(ComplexUnitType.Sp, 16);
                group2.Text = groupName.Value;
                group2.SetPadding(12, 0, 0, 0);
                group2.SetAllCaps(false);
                group2.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                // The tag stores the button's 0-based position in groupNames, which the click
                // handler passes to the adapter as the group index. For example, the second group
                // button carries 1.
                group2.Tag = nGroupID;
                nGroupID++;
                group2.Click += (object sender, EventArgs e) =>
                {
                    int nGrpID = (int)((Button)sender).Tag;

                    HideShowMenu(false, false);
                    m_menuMask.Visibility = ViewStates.Gone;

                    m_rightButton.Text = groupName.Value;

                    AllMenuItemAdapter ami = new AllMenuItemAdapter(this, m_menu, m_iCurrentMenu, nGrpID);
                    m_lv.Adapter = ami;
                    m_lv.Invalidate();
                };

                ll.AddView(group2);
            }

            gr.Visibility = ViewStates.Gone;
            parent.AddView(gr);
            m_groupMenu = gr;
            // Same hidden starting offset as the menu panel; it is set after m_groupMenu is
            // assigned, so HideShowMenu can already find the panel.
            gr.Animate().TranslationY(nHeight);
        }
    }
}
