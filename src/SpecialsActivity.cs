/*
 * Builds a portrait screen that shows the first loaded specials menu as a horizontally paged,
 * snapping card list and can filter it by item group. OnCreate assembles the root layout, the
 * swipe hint and page counter labels, the RecyclerView with its adapter and scroll listener, a
 * tap-catching mask and the bottom toolbar. CreateMenus and CreateMenuMenu add the bottom buttons
 * and a slide-up group panel. All of these share m_InAnimation, so only one panel slide runs at a
 * time. Tapping a card calls ViewDetail, which maps the visible position back to a MenuItem, and
 * ShowDetails then fades in an HTML detail overlay that OnBackPressed or the title bar button
 * removes.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Util;
using Java.Lang;
using Android.Content;
using Android.Text;
using Android.Graphics.Drawables;
using Android.Webkit;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Util;

namespace ixnolor
{
	[Activity(Label = "SpecialsActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class SpecialsActivity : BaseActivity
    {
        /// <summary>
        /// Menus loaded for the specials type; every method here reads only the first entry,
        /// m_menu[0].
        /// </summary>
        private List<Menu> m_menu;
        /// <summary>
        /// Slide-up panel holding the "All" and per-group buttons; CreateMenuMenu creates it and
        /// starts it hidden, shifted down by its own height.
        /// </summary>
        private RelativeLayout m_menuMenu;
        /// <summary>
        /// Transparent overlay shown while the group panel is open, so a tap outside the panel
        /// closes it instead of reaching the cards.
        /// </summary>
        private View m_menuMask;
        private RecyclerView m_rv;
        private LinearLayoutManager m_llm;
        /// <summary>
        /// Root layout; it also hosts the detail overlay, and the label lookups by id 30 and 31 go
        /// through it.
        /// </summary>
        private RelativeLayout m_rl;
        /// <summary>
        /// Detail overlay currently shown, or null; the title bar callback checks it to decide what
        /// it reports.
        /// </summary>
        private RelativeLayout m_detailView;

        /// <summary>
        /// Set while the group panel slides and cleared in the animation end action; every click
        /// handler that moves the panel returns early while it is set, so a second tap cannot stack
        /// another translation.
        /// </summary>
        private bool m_InAnimation = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The later lookups assume the theme has "caption-color" and "background-color"
            // entries, since .Text is read straight from the Find result.
            m_menu = ((AppDelegate)ApplicationContext).AppData.LoadMenuData(Data.MenuType.Specials);

            var captionColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
            var backgroundColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            var imageSize = (int)((AppDelegate)ApplicationContext).DPToPixels(30);

            RelativeLayout rl = new RelativeLayout(this);
            rl.SetFitsSystemWindows(true);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)ApplicationContext).GetColorFromRGB(backgroundColor));
            // The callback given to the title bar returns true only while no detail overlay is
            // open.
            rl.AddView(CreateTitleBar(() =>
            {
                if (m_detailView != null)
                {
                    return false;
                }
                return true;
            }
            ));

            m_rl = rl;

            var toolbar = CreateRelativeToolbar();

            // With no menu data the activity closes at once; the title bar and toolbar were
            // already created, but the content view is never set.
            if (m_menu == null || m_menu.Count == 0)
            {
                Finish();
                return;
            }

            int itemCnt = 0;
            foreach (var group in m_menu[0].MenuItemGroups)
            {
                foreach (var item in group.MenuItems)
                {
                    itemCnt++;
                }
            }

            // Hint label (id 31) that the scroll listener rewrites to show which directions still
            // have more cards.
            TextView tvSwipe = new TextView(this);
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)ApplicationContext).DPToPixels(22));
            // RelativeLayout keeps one anchor per rule verb, so the Below rule for id 31 added
            // later replaces this one.
            rlp.AddRule(LayoutRules.Below, 1);
            rlp.AddRule(LayoutRules.CenterHorizontal);
            tvSwipe.LayoutParameters = rlp;
            tvSwipe.SetTextSize(ComplexUnitType.Sp, 16);
            tvSwipe.SetBackgroundColor(Color.Transparent);
            tvSwipe.SetTextColor(((AppDelegate)ApplicationContext).GetOppositeColorFromRGB(backgroundColor));
            tvSwipe.Id = 31;
            tvSwipe.Gravity = GravityFlags.Center;
            tvSwipe.Text = "Swipe Left for more ►";
            rl.AddView(tvSwipe);

            // Page counter label (id 30), shown as "n of total" and cleared when there are fewer
            // than two cards.
            TextView tvPage = new TextView(this);
            rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)ApplicationContext).DPToPixels(20));
            rlp.AddRule(LayoutRules.Above, 3);
            rlp.AddRule(LayoutRules.CenterHorizontal);
            rlp.AddRule(LayoutRules.AlignBottom);
            tvPage.LayoutParameters = rlp;
            tvPage.SetTextSize(ComplexUnitType.Sp, 16);
            tvPage.SetBackgroundColor(Color.Transparent);
            tvPage.SetTextColor(((AppDelegate)ApplicationContext).GetOppositeColorFromRGB(backgroundColor));
            tvPage.Id = 30;
            tvPage.Gravity = GravityFlags.Center;
            rl.AddView(tvPage);

            RecyclerView rv = new RecyclerView(this);
            rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The RecyclerView sits between the hint label above and the page counter below and
            // fills the space left over.
            rlp.AddRule(LayoutRules.Below, 1);
            rlp.AddRule(LayoutRules.Above, 30);
            rlp.AddRule(LayoutRules.Below, 31);
            rv.LayoutParameters = rlp;
            rv.SetBackgroundColor(Color.Transparent);

            RecyclerView.LayoutManager lm = new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false);
            rv.SetLayoutManager(lm);
            m_llm = (LinearLayoutManager)lm;

            OnRecycleScrollListener scrollListener = new OnRecycleScrollListener((LinearLayoutManager)lm);
            // Runs when the listener reports a new current item. With five cards, position 0 reads
            // "Swipe Left for more ►" and "1 of 5", position 4 reads "◄ Swipe Right for more" and
            // "5 of 5", and any position in between offers both directions. With one card or none,
            // only the counter is cleared here.
            scrollListener.ItemChanged += () =>
            {
                if (lm.ItemCount > 1)
                {
                    int pos = ((LinearLayoutManager)lm).FindFirstVisibleItemPosition();
                    if (pos == 0)
                    {
                        tvSwipe.Text = "Swipe Left for more ►";
                    }
                    else if (pos == lm.ItemCount - 1)
                    {
                        tvSwipe.Text = "◄ Swipe Right for more";
                    }
                    else
                    {
                        tvSwipe.Text = "◄ Swipe Left or Right for more ►";
                    }
                    tvPage.Text = (pos + 1).ToString() + " of " + m_rv.GetAdapter().ItemCount.ToString();
                    return;
                }

                tvPage.Text = "";
            };
            rv.AddOnScrollListener(scrollListener);

            // The adapter receives the whole menu list and the layout manager; a tap on a card
            // goes to ViewDetail, which reads the first visible position.
            SpecialDataAdapter adapter = new SpecialDataAdapter(this, m_menu, (LinearLayoutManager)lm);
            adapter.ItemTapped += () =>
            {
                ViewDetail();
            };
            rv.SetAdapter(adapter);

            // Snap helper that settles each swipe on a card start, so the first visible position
            // matches the card the user sees.
            SnapHelper snapHelper = new StartSnapHelper();
            snapHelper.AttachToRecyclerView(rv);

            m_rv = rv;

            rl.AddView(rv);

            // Initial labels match the first card; fewer than two cards leaves both labels empty,
            // since there is nothing to swipe to.
            tvPage.Text = "1 of " + m_rv.GetAdapter().ItemCount.ToString();
            if (m_rv.GetAdapter().ItemCount < 2)
            {
                tvSwipe.Text = "";
                tvPage.Text = "";
            }

            m_menuMask = new View(this);
            rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The bottom 36dp stay uncovered so the toolbar buttons remain tappable while the mask
            // is up.
            rlp.BottomMargin = (int)((AppDelegate)ApplicationContext).DPToPixels(36);   
            m_menuMask.LayoutParameters = rlp;
            m_menuMask.SetBackgroundColor(Color.Transparent);
            m_menuMask.Alpha = (float)0.5;

            // Tapping the mask closes the panel: the mask hides at once, the panel slides down by
            // (groups + 1) × 50dp, and it becomes Gone only when the slide ends. With three groups
            // it moves by 4 × 50dp, the same height CreateMenuMenu gave it.
            m_menuMask.Click += (sender, e) =>
            {
                if (m_InAnimation)
                    return;

                m_InAnimation = true;

                m_menuMask.Visibility = Android.Views.ViewStates.Gone;

                var count = m_menu[0].MenuItemGroups.Count + 1;

                var value = (int)((count * ((AppDelegate)ApplicationContext).DPToPixels(50)));

                m_menuMenu  .Animate()
                            .TranslationYBy(value)
                            .SetDuration(250)
                            .WithEndAction(new Java.Lang.Runnable(() =>
                            {
                                m_InAnimation = false;

                                m_menuMenu.Visibility = Android.Views.ViewStates.Gone;
                            })
                            );
            };
            m_menuMask.Visibility = Android.Views.ViewStates.Gone;


            // The mask is added before CreateMenus adds the panel and before the toolbar, so the
            // panel and the toolbar draw above it.
            rl.AddView(m_menuMask);
         
            CreateMenus(toolbar, rl);

            rl.AddView(toolbar);

            SetContentView(rl);
        }

       
        /// <summary>
        /// Adds the bottom toolbar buttons: "All" (id 5) toggles the group panel, and "Menu" (id 6)
        /// appears only when regular menu data exists. It then builds the panel from the group UIDs
        /// and names of m_menu[0].
        /// </summary>
        public void CreateMenus(RelativeLayout parent, RelativeLayout pLayout)
        {
            var captionColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            Button btnAll = CreateBottomBarButton(true);
            btnAll.TextAlignment = Android.Views.TextAlignment.Center;
            btnAll.Text = "All";
            btnAll.Id = 5;

            // Toggles the panel. When it is Gone, the panel and mask are shown first and the panel
            // then slides up by its full height. Otherwise the mask hides and the panel slides
            // down, turning Gone at the end. The shift uses the same (groups + 1) × 50dp as the
            // panel height, so opening and closing cancel out.
            btnAll.Click += (sender, e) =>
            {
                if (m_InAnimation)
                    return;

                var count = m_menu[0].MenuItemGroups.Count + 1;

                var value = (int)((count * ((AppDelegate)ApplicationContext).DPToPixels(50)));

                m_InAnimation = true;

                if (m_menuMenu.Visibility == Android.Views.ViewStates.Gone)
                {
                    m_menuMask.Visibility = Android.Views.ViewStates.Visible;
                    m_menuMenu.Visibility = Android.Views.ViewStates.Visible;

                    m_menuMenu.Animate().TranslationYBy(0 - value).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        m_InAnimation = false;
                    }));
                }
                else
                {
                    m_menuMask.Visibility = Android.Views.ViewStates.Gone;
                    m_menuMenu.Animate().TranslationYBy(value).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        m_InAnimation = false;

                        m_menuMenu.Visibility = Android.Views.ViewStates.Gone;
                    }));
                }


            };
            parent.AddView(btnAll);

            // Each pair maps a group UID, used later as the adapter filter, to the name shown on
            // its button.
            var pairs = new List<KeyValuePair<string, string>>();

            foreach (var mig in m_menu[0].MenuItemGroups)
            {
                pairs.Add(new KeyValuePair<string, string>(mig.UID, mig.Name));
            }

            CreateMenuMenu(pLayout, pairs);

            if (((AppDelegate)ApplicationContext).AppData.DoesMenuDataExist(Data.MenuType.Menu))
            {
                Button btnMenu = CreateBottomBarButton(false);
                btnMenu.TextAlignment = Android.Views.TextAlignment.Center;
                btnMenu.Text = "Menu";
                btnMenu.Id = 6;

                btnMenu.Click += (sender, e) =>
                {
                    // Goes to the first "va-menu" module and passes its "title" option; with no
                    // such module the tap does nothing.
                    var modules = ((AppDelegate)ApplicationContext).AppData.GetModulesByType("va-menu");
                    if (modules != null && modules.Count > 0)
                        ((AppDelegate)ApplicationContext).NavigateTo(this, modules[0].ID, modules[0].Type, modules[0].Options.Find(o => o.Key.Equals("title")).Text);
                };


                parent.AddView(btnMenu);
            }
        }


        /// <summary>
        /// Builds the group panel: a rounded, toolbar-colored block half the display wide and
        /// (names + 1) × 50dp tall, one row for "All" and one for each group. It is left Gone and
        /// shifted down by its own height, so the toolbar handlers can slide it up and back by that
        /// same amount.
        /// </summary>
        public void CreateMenuMenu(RelativeLayout parent, List<KeyValuePair<string, string>> menuNames)
        {
            var captionColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            RelativeLayout rl = new RelativeLayout(this);

            var count = menuNames.Count + 1;
            var value = (int)((count * ((AppDelegate)ApplicationContext).DPToPixels(50)));

            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(((AppDelegate)ApplicationContext).DisplayWidth / 2, value);
            rlp.AddRule(LayoutRules.Above, 3);
            rlp.AddRule(LayoutRules.AlignParentLeft);
            rl.LayoutParameters = rlp;

            GradientDrawable gd = new GradientDrawable();

            float radius = ((AppDelegate)ApplicationContext).DPToPixels(8);

            // The radii come as x/y pairs for top-left, top-right, bottom-right and bottom-left,
            // so only the top-right corner is rounded.
            gd.SetCornerRadii(new float[] { 0, 0, radius, radius, 0, 0, 0, 0, });

            string color = null;

            // A missing "toolbar-color" entry makes the lookup throw, and a fixed fallback color
            // is used instead.
            try
            {
                color = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("toolbar-color")).Text;
            }
            catch (System.Exception)
            {
                color = "#006600";
            }
            gd.SetColor((int)((AppDelegate)ApplicationContext).GetColorFromRGB(color));

            rl.Background = gd;

            LinearLayout ll = new LinearLayout(this);
            ll.Orientation = Orientation.Vertical;
            ll.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            rl.AddView(ll);

            Android.Widget.Button btnAll = new Android.Widget.Button(this);
            rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)((AppDelegate)ApplicationContext).DPToPixels(50));
            btnAll.LayoutParameters = rlp;
            btnAll.SetBackgroundColor(Color.Transparent);
            btnAll.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
            btnAll.SetTextSize(ComplexUnitType.Sp, 16);
            btnAll.Text = "All";
            btnAll.SetPadding(12, 0, 0, 0);
            btnAll.SetAllCaps(false);
            btnAll.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
            // "All" in the panel closes the panel, clears the adapter's group filter, resets the
            // labels for the full count and scrolls back to the first card.
            btnAll.Click += (sender, e) =>
            {
                if (m_InAnimation)
                    return;

                m_InAnimation = true;

                var cnt = m_menu[0].MenuItemGroups.Count + 1;

                var val = (int)((cnt * ((AppDelegate)ApplicationContext).DPToPixels(50)));
                m_menuMenu.Animate().TranslationYBy(val).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
                    {
                    m_InAnimation = false;
                    m_menuMenu.Visibility = Android.Views.ViewStates.Gone;
                }));
                m_menuMask.Visibility = Android.Views.ViewStates.Gone;

                ((SpecialDataAdapter)m_rv.GetAdapter()).GroupID = null;

                int itemCount = m_rv.GetAdapter().ItemCount;

                if (itemCount < 2)
                {
                    m_rl.FindViewById<TextView>(31).Text = "";
                    m_rl.FindViewById<TextView>(30).Text = "";
                }
                else
                {
                    m_rl.FindViewById<TextView>(31).Text = "Swipe Left for more ►";
                    m_rl.FindViewById<TextView>(30).Text = "1 of " + m_rv.GetAdapter().ItemCount.ToString();
                }

                // Scrolling back to the start keeps the reset labels ("1 of …", "Swipe Left")
                // true.
                m_rv.ScrollToPosition(0);
            };

            ll.AddView(btnAll);

            foreach (var menuName in menuNames)
            {
                // Each group button is built like the "All" row, but with wrap-content height and
                // the group name as its text.
                btnAll = new Android.Widget.Button(this);
                rlp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                btnAll.LayoutParameters = rlp;
                btnAll.SetBackgroundColor(Color.Transparent);
                btnAll.SetTextColor(((AppDelegate)ApplicationContext).GetColorFromRGB("FFFFFF"));
                btnAll.SetTextSize(ComplexUnitType.Sp, 16);
                btnAll.Text = menuName.Value;
                btnAll.SetPadding(12, 0, 0, 0);
                btnAll.SetAllCaps(false);
                btnAll.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
                // Selecting a group closes the panel, sets the adapter filter to that group's UID,
                // updates the labels from the adapter's item count after filtering, and returns to
                // the first card.
                btnAll.Click += (sender, e) =>
                {
                    if (m_InAnimation)
                        return;

                    m_InAnimation = true;

                    var cnt = m_menu[0].MenuItemGroups.Count + 1;

                    var val = (int)((cnt * ((AppDelegate)ApplicationContext).DPToPixels(50)));
                    
                    m_menuMenu.Animate().TranslationYBy(val).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
                    {
                        m_InAnimation = false;
                        m_menuMenu.Visibility = Android.Views.ViewStates.Gone;
                    }));
                    m_menuMask.Visibility = Android.Views.ViewStates.Gone;

                    // The filter is set only when the UID still matches a group in m_menu[0]; if
                    // none matches, only the scroll and the closing slide happen.
                    var groupId = menuName.Key;
                    foreach (var group in m_menu[0].MenuItemGroups)
                    {
                        if (group.UID.Equals(groupId))
                        {
                            ((SpecialDataAdapter)m_rv.GetAdapter()).GroupID = groupId;

                            int itemCount = m_rv.GetAdapter().ItemCount;

                            if (itemCount < 2)
                            {
                                m_rl.FindViewById<TextView>(31).Text = "";
                                m_rl.FindViewById<TextView>(30).Text = "";
                            }
                            else
                            {
                                m_rl.FindViewById<TextView>(31).Text = "Swipe Left for more ►";
                                m_rl.FindViewById<TextView>(30).Text = "1 of " + m_rv.GetAdapter().ItemCount.ToString();
                            }
                        }
                    }

                    m_rv.ScrollToPosition(0);
                };

                ll.AddView(btnAll);
            }


            rl.Visibility = ViewStates.Gone;
            parent.AddView(rl);
            // Shifting the panel down by its own height hides it below its anchor; the open and
            // close handlers then move it by relative amounts from this start.
            rl.Animate().TranslationY(value);

            m_menuMenu = rl;
        }


        /// <summary>
        /// Maps the first visible position back to a MenuItem by counting items in the same order
        /// the filter uses. With a group filter, the count runs only inside the matching group, so
        /// position 2 is that group's third item. Without one, it runs across all groups in order,
        /// so with groups of 3 and 4 items, position 4 is the second item of the second group. A
        /// position past the end opens nothing.
        /// </summary>
        public void ViewDetail()
        {
            int pos = m_llm.FindFirstVisibleItemPosition();

            string groupId = ((SpecialDataAdapter)m_rv.GetAdapter()).GroupID;

            int count = 0;
            bool foundIt = false;
            if (!string.IsNullOrEmpty(groupId))
            {
                foreach (var group in m_menu[0].MenuItemGroups)
                {
                    if (group.UID.Equals(groupId))
                    {
                        foreach (var item in group.MenuItems)
                        {
                            // The break leaves only the inner loop; the foundIt check after each
                            // group ends the outer loop.
                            if (count == pos)
                            {
                                ShowDetails(item);
                                foundIt = true;
                                break;
                            }

                            count++;
                        }
                    }

                    if (foundIt == true)
                        return;
                }
            }
            else
            {
                foreach (var group in m_menu[0].MenuItemGroups)
                {
                    foreach (var item in group.MenuItems)
                    {
                        // With no break here, the inner loop runs on after a match, but count has
                        // passed pos, so no second item matches.
                        if (count == pos)
                        {
                            ShowDetails(item);
                            foundIt = true;
                        }

                        count++;
                    }

                    if (foundIt == true)
                        return;
                }
            }
        }


        /// <summary>
        /// Back first closes an open detail overlay (id 4) with a 500ms fade, clearing m_detailView
        /// and removing the view once the fade ends. Only with no overlay does it finish the
        /// activity with the slide-down transition.
        /// </summary>
        public override void OnBackPressed()
        {
            if (FindViewById(4) != null)
            {
                FindViewById(4)
                .Animate()
                .Alpha(0)
                .SetDuration(500)
                .WithEndAction(new Java.Lang.Runnable(() =>
                {

                    m_detailView = null;

                    m_rl.RemoveView(FindViewById(4));
                }))
                .Start();
            }
            else
            {
                Finish();
                OverridePendingTransition(Resource.Animation.stationary, Resource.Animation.slide_down_left);
            }
        }


        /// <summary>
        /// Shows one item as a full-screen overlay (id 4) with its own title bar and a WebView
        /// inset from the root. The item's name, group, description and first image fill an HTML
        /// template, and the overlay then fades in over 500ms.
        /// </summary>
        public void ShowDetails(MenuItem item)
        {
            var backgroundColor = ((AppDelegate)ApplicationContext).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            RelativeLayout rl = new RelativeLayout(this);
            rl.Id = 4;
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)ApplicationContext).GetColorFromRGB(backgroundColor));

            var toolbar = CreateTitleBar(() =>
            {
                return false;
            });
            // The title bar button (id 1234) closes the overlay the same way Back does: it fades
            // out, then the view is removed and m_detailView cleared.
            toolbar.FindViewById<ImageButton>(1234).Click += delegate
              {
                  rl.Animate().Alpha(0).SetDuration(500).WithEndAction(new Java.Lang.Runnable(() =>
                  {
                      m_detailView = null;
                      m_rl.RemoveView(rl);
                  })).Start();
              };

            rl.AddView(toolbar);
            m_detailView = rl;

            // The overlay is added before the bounds are measured; the WebView size comes from the
            // root's current drawing rect.
            m_rl.AddView(rl);

            var rect = new Rect();
            m_rl.GetDrawingRect(rect);

            // Margins are 5% of the root on each side. For a 1000 × 2000 rect, the WebView is 900
            // wide at left margin 50, and 1800 minus the caption height tall, starting 100 plus
            // half the caption down.
            var iWidth = (int)(rect.Width() * 0.05f);
            var iHeight = (int)(rect.Height() * 0.05f);

            WebView webview = new WebView(this);
            webview.SetBackgroundColor(Color.White);
            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(rect.Width() - (iWidth * 2), rect.Height() - (iHeight * 2) - m_iCaptionHeight);
            layoutParams.LeftMargin = iWidth;
            layoutParams.TopMargin = iHeight + (m_iCaptionHeight / 2);
            webview.LayoutParameters = layoutParams;

            var formatSnippetWithimage = "<!doctype html><html><style>body { margin: 0; padding: 0px; font-family: Helvetica, Arial, 'sans-serif';}.image { display: flex; justify-content: center; align-content: center; align-items: center; height: 50vh; overflow: hidden;}.image > img { height: auto; width: 100%;}.group { width: 100%; font-size: 1em; font-weight: bold; margin-top: -4px;}.name { width: 100%; font-size: 1.4em; font-weight: bold; margin-top: 10px;}.desc { width: 100%; font-size: 1em; line-height: 1.3em; margin-top: 10px;}.body-content { position: relative; padding: 20px; z-index: 200; background-color: #ffffff;}</style><body><div class='image'>{{image}}</div><div class='body-content'> <div class='name'>{{name}}</div> <div class='group'>{{group}}</div> <div class='desc'>{{description}}</div></div></body></html>";
            var formatSnippetWithoutimage = "<!doctype html><html><style>body { margin: 0; padding: 0px;font-family: Helvetica, Arial, 'sans-serif';}.image {display: flex; justify-content: center; align-content:center;align-items:center;height:35vh; overflow: hidden;z-index:0; position: sticky;top:0;}.image > img { height: auto; width: 100%;}.group { width:100%; font-size:1em; font-weight:bold; margin-top:-4px; }.name { width: 100%; font-size: 1.4em; font-weight: bold; margin-top: 10px;}.desc { width: 100%; font-size: 1em;line-height:1.3em;margin-top:10px;}.body-content {position:relative;padding:20px;z-index:200;background-color:#ffffff;}</style><body> <div class='image'>{{image}}</div> <div class='body-content'> <div class='name'>{{name}}</div><div class='group'>{{group}}</div><div class='desc'>{{description}}</div></div></body></html>";

            // The template depends only on whether the image list is empty; whether an image tag
            // is filled in is decided separately below.
            var formatSnippet = item.MenuItemImages.Count == 0 ? formatSnippetWithoutimage : formatSnippetWithimage;

            // Every value passes through HtmlText, so markup characters in the menu text show as
            // text and do not change the page.
            var snippet = formatSnippet.Replace("{{name}}", HtmlText(item.MenuItemName))
                .Replace("{{group}}", HtmlText(item.GroupName))
                .Replace("{{description}}", HtmlText(item.MenuItemDescription))
                .Replace("{{price}}", HtmlText(item.MenuItemPrice));

            // An image is embedded only when the list is non-null, non-empty and its first entry
            // is non-null; the first image becomes an inline base64 data URI with its stored type
            // as the subtype.
            if (item.MenuItemImages != null && item.MenuItemImages.Count > 0 && item.MenuItemImages[0] != null)
            {
                snippet = snippet.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + HtmlText(item.MenuItemImages[0].Base64Type) + ";base64, " +
                    HtmlText(item.MenuItemImages[0].Base64) + "' />");
            }
            else
            {
                snippet = snippet.Replace("{{image}}", "");
            }

            // A null base URL with an inline data URI means the page needs no network request to
            // show the image.
            webview.LoadDataWithBaseURL(null, snippet, "text/html", "utf-8", null);
            rl.AddView(webview);

            // The overlay starts fully transparent so the 500ms fade-in runs from nothing to full
            // opacity.
            rl.Alpha = 0;
            rl.Animate().Alpha(1).SetDuration(500).Start();
        }

        /// <summary>
        /// Null or empty input gives an empty string; anything else is HTML-encoded, so "Fish &amp;
        /// Chips" becomes "Fish &amp;amp; Chips".
        /// </summary>
        private static string HtmlText(string value)
        {
            return string.IsNullOrEmpty(value) ? "" : System.Net.WebUtility.HtmlEncode(value);
        }
    }

}
