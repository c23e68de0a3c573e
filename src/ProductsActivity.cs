/*
 * Shows the product catalogue as a scrolling list with section headers, which the user can filter
 * by menu and by group, and opens a detail view for each item. OnCreate loads the menus and builds
 * the screen, then calls CreateMenus, which calls CreateMenuMenu and, if needed, CreateGroupMenu
 * to build two pop-up panels that slide up from above the bottom toolbar. HideShowMenu moves those
 * panels and uses two flags to ignore taps while a slide is running. Several pieces of state are
 * shared across the handlers: the current menu index, the list view, the two bottom buttons and a
 * transparent mask that closes any open panel. DisplayItemDetails lays a fading HTML view with id
 * 4 over everything, and OnBackPressed closes that view, then any open panel, and only then the
 * activity.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables; 
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using System.Collections.Generic;
using StickyListHeaders;
using Android.Util;
using System;

namespace ixnolor
{
	// Item catalog module
	[Activity(Label = "ProductsActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class ProductsActivity : BaseActivity
	{
		private Module m_m;						// module object
		/// <summary>
		/// Every other member indexes into this list; OnCreate finishes the activity before
		/// building anything if it is null or empty.
		/// </summary>
		private List<Menu> m_menu;				// masterlist of menus, groups, and items
		private RelativeLayout m_rl;				// root layout
		/// <summary>
		/// Stays null when the first menu has one group or none; every use of it checks for null
		/// first.
		/// </summary>
		private RelativeLayout m_groupMenu;		// layout that houses the group menu
		private Button m_LeftButton;				// left bottom bar button
		private Button m_rightButton;				// right bottom bar button
		private RelativeLayout m_menuMenu;		// layout that houses the menu menu
		/// <summary>
		/// Transparent, full-size layer below the title bar, shown while a panel is open, so that a
		/// tap anywhere else closes the panel.
		/// </summary>
		private RelativeLayout m_menuMask;		// menu mask
		private StickyListHeadersListView m_lv;	// list view to display menu items
		/// <summary>
		/// Never assigned before CreateMenus runs, so it starts at the int default 0. Only the
		/// click handlers in CreateMenuMenu change it.
		/// </summary>
		private int m_iCurrentMenu;				// hold the current displaying menu index

		/// <summary>
		/// True while the menu panel is sliding; HideShowMenu sets it and the animation end action
		/// clears it.
		/// </summary>
		private bool m_bInLeftAnimation;			// for selecting left menu
		private bool m_bInRightAnimation;			// for selecting right menu

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// get module
			m_m = ((AppDelegate)Application).AppData.GetModuleById(m_sModuleID);

			// get menu
			m_menu = (Application as AppDelegate).AppData.LoadMenuData(Data.MenuType.Products);
			// With no menus there is nothing to index into, so the activity closes before any view
			// is built.
			if (m_menu == null || m_menu.Count == 0)
			{
				Finish();
				return;
			}

			// info
			string sCaptionTextColor = (Application as AppDelegate).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("caption-color"); }).Text;
			string sBackgroundColor = (Application as AppDelegate).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("background-color"); }).Text;
			int iMenuBarButtonSize = (int)(Application as AppDelegate).DPToPixels(30);

			// root layout
			RelativeLayout rl = new RelativeLayout(this);
			rl.SetFitsSystemWindows(true);
			rl.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			rl.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB(sBackgroundColor));
			// The title bar is built first so that the list view and the mask can be placed below
			// the view with id 1.
			rl.AddView(CreateTitleBar(delegate () { return true; }));

			// create toolbar layout
			RelativeLayout rlToolbar = CreateRelativeToolbar();

			// main view to display menu items
			m_lv = new StickyListHeadersListView(this);
			RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			// Fits the list between the view with id 1 and the view with id 3, so neither one
			// covers items.
			param.AddRule(LayoutRules.Below, 1);
			param.AddRule(LayoutRules.Above, 3);
			m_lv.LayoutParameters = param;
			m_lv.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
			m_lv.Divider = new ColorDrawable((Application as AppDelegate).GetColorFromRGB("000000"));
			m_lv.DividerHeight = (int)(Application as AppDelegate).DPToPixels(2);

			// create adapter for listview
			AllProductItemAdapter adapter = new AllProductItemAdapter(this, m_menu, m_iCurrentMenu, -1);
			m_lv.Adapter = adapter;

			// when an item is clicked
			m_lv.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
			{
				// close big menus if open
				HideShowMenu(true, false);

				// open up item detail view
				DisplayItemDetails(((AllProductItemAdapter)(sender as StickyListHeadersListView).WrappedAdapter)[e.Position]);
			};

			// add listview to root
			rl.AddView(m_lv);

			// save
			m_rl = rl;

			// main view
			SetContentView(rl);

			// error check
			if (m_menu == null)
			{
				Finish();
				return;
			}

			// main click panel to make menus go away
			m_menuMask = new RelativeLayout(this);
			RelativeLayout.LayoutParams panelParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			panelParams.AddRule(LayoutRules.Below, 1);
			m_menuMask.LayoutParameters = panelParams;
			m_menuMask.SetBackgroundColor(Android.Graphics.Color.Transparent);
			// m_menuMenu needs no null check because CreateMenus always creates it before the mask
			// can receive a tap.
			m_menuMask.Click += delegate (object sender, EventArgs e)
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
			// The mask is added after the list so it draws over the list, and before CreateMenus
			// so the panels added later draw over the mask.
			m_rl.AddView(m_menuMask);

			// create the bottom bar buttons and menus
			CreateMenus(rl, rlToolbar);

			// add the toolbar
			rl.AddView(rlToolbar);
		}

		/// <summary>
		/// Back closes one layer per press: first the item detail view, then the menu panel, then
		/// the group panel, and only then the activity itself.
		/// </summary>
		public override void OnBackPressed()
		{
			// if a detail view is opened,
			RelativeLayout rl = m_rl.FindViewById<RelativeLayout>(4);
			// Id 4 belongs only to the detail overlay built by DisplayItemDetails. The overlay is
			// removed only when its 500 ms fade ends, so another Back press during the fade finds
			// it again and fades it again.
			if (rl != null)
			{
				// close it
				FindViewById<RelativeLayout>(4).Animate()
					.Alpha(0)
					.SetDuration(500)
					.WithEndAction(new Java.Lang.Runnable(() =>
					{
						m_rl.RemoveView(m_rl.FindViewById<RelativeLayout>(4));
					}))
					.Start();

				return;
			}

			if (m_menuMenu != null && m_menuMenu.Visibility == ViewStates.Visible)
			{
				HideShowMenu(true, false);

				// hide main panel
				m_menuMask.Visibility = ViewStates.Gone;
				return;
			}

			if (m_groupMenu != null && m_groupMenu.Visibility == ViewStates.Visible)
			{
				HideShowMenu(false, false);

				// hide main panel
				m_menuMask.Visibility = ViewStates.Gone;
				return;
			}

			Finish();
			OverridePendingTransition(Resource.Animation.in_left, Resource.Animation.out_right);
		}

		/// <summary>
		/// Builds a full-screen overlay for one item: a title bar with a back button, and a WebView
		/// filled from one of two HTML templates. The overlay fades in over 500 ms and is removed
		/// after a 500 ms fade out.
		/// </summary>
		public void DisplayItemDetails(MenuItem item)
		{
			// info
			string sCaptionTextColor = (Application as AppDelegate).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("caption-color"); }).Text;

			// main layout
			RelativeLayout rl = new RelativeLayout(this);
			// Z 1001 puts the overlay above the toolbar, which sits at 1000, so the bottom bar is
			// hidden while details are shown.
			rl.SetZ(1001);
			rl.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			rl.SetBackgroundColor(Color.White);
			// OnBackPressed looks up this id to find and close the overlay.
			rl.Id = 4;

			{
				// create title bar
				RelativeLayout relTitle = new RelativeLayout(this);
				RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)(Application as AppDelegate).DPToPixels(36));
				param.AddRule(LayoutRules.AlignParentTop);
				relTitle.LayoutParameters = param;
				relTitle.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB(sCaptionTextColor));
				// The WebView is placed below this id.
				relTitle.Id = 15;
				rl.AddView(relTitle);

				// add title text
				TextView labelName = new TextView(this);
				param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, m_iCaptionHeight);
				param.AddRule(LayoutRules.CenterInParent);
				labelName.LayoutParameters = param;
				labelName.SetBackgroundColor(Color.Transparent);
				labelName.SetTextColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
				labelName.TextAlignment = TextAlignment.Center;
				labelName.Gravity = GravityFlags.CenterHorizontal;
				labelName.SetPadding(0, 4, 4, 8);
				labelName.SetTextSize(ComplexUnitType.Sp, 18);

                // The caption is the name of the menu that is currently selected, not the name of
                // the item, joined to the title that Data returns for the current location.
                labelName.Text = " " + m_menu[m_iCurrentMenu].Name + " - " + Data.GetCurrentLocationTitle(this);

				relTitle.AddView(labelName);

				// create x button
				ImageButton btnClose = new ImageButton(this);
				param = new RelativeLayout.LayoutParams(m_iCaptionHeight, m_iCaptionHeight);
				param.AddRule(LayoutRules.AlignParentLeft);
				btnClose.LayoutParameters = param;
				btnClose.SetBackgroundColor(Color.Transparent);
				btnClose.Id = 1235;
				btnClose.SetImageResource(Resource.Drawable.back);
				btnClose.SetColorFilter((Application as AppDelegate).GetColorFromRGB("000000"), PorterDuff.Mode.SrcAtop);
				// Captures this overlay directly rather than looking up id 4, so it removes the
				// overlay it belongs to.
				btnClose.Click += delegate (object a, EventArgs b)
				{
					rl.Animate()
					.Alpha(0)
					.SetDuration(500)
					.WithEndAction(new Java.Lang.Runnable(() =>
					{
						m_rl.RemoveView(rl);
					}))
					.Start();
				};

				relTitle.AddView(btnClose);
			}

			// html webview
			WebView wv = new WebView(this);
			RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			lp.AddRule(LayoutRules.Below, 15);
			wv.LayoutParameters = lp;
			wv.SetBackgroundColor(Android.Graphics.Color.Transparent);

			// The callback runs once the page has loaded, when the WebView has its laid-out
			// height. It passes the display width and that height to the page script, for example
			// initScript(1080,1600).
			wv.SetWebViewClient(new MenuItemWebViewClient(this, delegate () {

				// resize
				int iHeight = wv.Height;
				wv.EvaluateJavascript("initScript(" + ((AppDelegate)Application).DisplayWidth + "," + iHeight + ")", null);
			}));

			rl.AddView(wv);

			// Placeholders in double braces are filled in below. The image box takes 56% of the
			// page height, and CSS makes the image fill the box's width.
			string sHTMLTemplate = "<!-- Products -5- Products module item detail HTML template with picture --><html><style>img {height:auto;width:100%;}</style><body style='padding:0; margin:0;'><div style='padding:10px;'>" +
				"  <div style='height:56%; width:100%; margin:0 auto; overflow:hidden;'>{{image}}</div>" +
				"  <div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left; margin-top:10px;'>{{name}}</div>" +
				"  <div style='font-size:14px; font-family:Arial; font-weight:normal; text-align:left; margin:10px 0px;'>{{description}}</div>" +
				"  <div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left;'>{{price}}</div>" +
				"</div></body></html>";

			string sHTMLTemplateNoPic = "<!-- Products-6 - Products module item detail HTML template without picture --><html><body style='padding:0; margin:0;'><div style='padding:10px;'>" +
				"<div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left; margin-top:10px;'>{{name}}</div>" +
				"<div style='font-size:14px; font-family:Arial; font-weight:normal; text-align:left; margin:10px 0px;'>{{description}}</div>" +
				"<div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left;'>{{price}}</div>" +
				"</div></body></html>";

			// An item with a null or empty image list gets the template that has no image box.
			string sHTML = item.MenuItemImages == null || item.MenuItemImages.Count == 0 ? sHTMLTemplateNoPic : sHTMLTemplate;

			string sHTMLcomplete = sHTML.Replace("{{name}}", item.MenuItemName)
				.Replace("{{description}}", item.MenuItemDescription)
				.Replace("{{price}}", !string.IsNullOrEmpty(item.MenuItemPrice) ? item.MenuItemPrice : "")
				;

			if (item.MenuItemImages != null && item.MenuItemImages.Count != 0)
			{
				// Only the first image is used, embedded as a data URI built from its stored type
				// and base64 text, so no network fetch is needed.
				sHTMLcomplete = sHTMLcomplete.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + item.MenuItemImages[0].Base64Type + ";base64, " + item.MenuItemImages[0].Base64 + "' />");
			}
			else
			{
				// Run on both templates so that no placeholder text stays in the page, even though
				// the no-picture template has no image placeholder.
				sHTMLcomplete = sHTMLcomplete.Replace("{{image}}", "");
			}

			// A null base URL loads the page with no origin, which works here because every image
			// is inline.
			wv.LoadDataWithBaseURL(null, sHTMLcomplete, "text/html", "utf-8", null);

			m_rl.AddView(rl);

			// The overlay starts fully transparent so the animation can fade it in to full
			// opacity.
			rl.Alpha = 0;
			rl.Animate()
				.Alpha(1)
				.SetDuration(500)
				.Start();
		}

		/// <summary>
		/// Fills the toolbar with two buttons, builds the panel that lists the menus and, if
		/// needed, the panel that lists the groups, and stores both buttons for the click handlers
		/// to update later.
		/// </summary>
		public void CreateMenus(RelativeLayout parent, RelativeLayout rl)
		{
			rl.SetZ(1000);

			// info
			string sCaptionTextColor = (Application as AppDelegate).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("caption-color"); }).Text;

			/********** LEFT BOTTOM BAR BUTTON ***********/
			Button btnLeft = CreateBottomBarButton(true);
			// Starts as the name of menu 0, because m_iCurrentMenu is still 0 at this point.
			btnLeft.Text = m_menu[m_iCurrentMenu].Name;
			btnLeft.Id = 5;
			// Toggles the menu panel. Before opening it, the group panel is closed so that the two
			// are never open together, and the mask is shown behind it.
			btnLeft.Click += delegate (object sender, EventArgs e)
			{
				// if invisible, open it
				if (m_menuMenu.Visibility == ViewStates.Gone)
				{
					// close other one
					if (m_groupMenu != null && m_groupMenu.Visibility == ViewStates.Visible)
					{
						HideShowMenu(false, false);
					}

					HideShowMenu(true, true);

					// show main panel
					m_menuMask.Visibility = ViewStates.Visible;
				}
				// if visible, close it
				else
				{
					HideShowMenu(true, false);

					// hide main panel
					m_menuMask.Visibility = ViewStates.Gone;
				}
			};

			// With one menu there is nothing to switch to, so the button is built but never added.
			// The menu panel is still built and the handlers still set its text.
			if (m_menu.Count > 1)
			{
				rl.AddView(btnLeft);
			}

			// create and attach menu menu
			List<KeyValuePair<string, string>> menuNames = new List<KeyValuePair<string, string>>();
			foreach (Menu menu in m_menu)
			{
				menuNames.Add(new KeyValuePair<string, string>(menu.UID, menu.Name));
			}
			CreateMenuMenu(parent, menuNames);

			// save
			m_LeftButton = btnLeft;

			/********** RIGHT BOTTOM BAR BUTTON ***********/
			Button btnRight = CreateBottomBarButton(false);
			// Ids 5 and 6 are given to the two bottom-bar buttons.
			btnRight.Id = 6;
			btnRight.Text = "All Sections";
			// When m_groupMenu is null this always takes the close branch, which only hides the
			// mask. Otherwise the menu panel is closed before the group panel opens.
			btnRight.Click += delegate (object sender, EventArgs e)
			{
				// if invisible, open it
				if (m_groupMenu != null && m_groupMenu.Visibility == ViewStates.Gone)
				{
					// close other one
					if (m_menuMenu.Visibility == ViewStates.Visible)
					{
						HideShowMenu(true, false);
					}

					// show main panel
					m_menuMask.Visibility = ViewStates.Visible;

					HideShowMenu(false, true);
				}
				// if visible, close it
				else
				{
					m_menuMask.Visibility = ViewStates.Gone;

					// hide main panel
					if (m_groupMenu != null)
					{
						m_menuMask.Visibility = ViewStates.Gone;

						HideShowMenu(false, false);
					}
				}
			};

			rl.AddView(btnRight);
			// Both checks read menu 0, which is the current menu at creation time. With one group
			// or none, the button is hidden and no group panel is built.
			btnRight.Visibility = m_menu[0].MenuItemGroups.Count > 1 ? ViewStates.Visible : ViewStates.Gone;

			if (m_menu[0].MenuItemGroups.Count > 1)
			{
				// create and attach group menu
				List<KeyValuePair<string, string>> groupNames = new List<KeyValuePair<string, string>>();
				foreach (MenuItemGroup group in m_menu[m_iCurrentMenu].MenuItemGroups)
				{
					groupNames.Add(new KeyValuePair<string, string>(group.UID, group.Name));
				}
				CreateGroupMenu(parent, groupNames);
			}
			// save
			m_rightButton = btnRight;
		}

		/// <summary>
		/// Slides the menu panel (bLeft true) or the group panel (bLeft false) up into view or back
		/// down out of view. The distance matches the panel's height, 50 dp per row, so the panel
		/// hides exactly below its resting place.
		/// </summary>
		public void HideShowMenu(bool bLeft, bool bShow)
		{
			// sometimes both tap at the same time
			// if so, return doing nothing :3
			if ((bLeft && m_bInLeftAnimation) || (!bLeft && m_bInRightAnimation))
			{
				Android.Util.Log.Debug("SampleEatery", "Already running animation");
				return;
			}

			// left
			if (bLeft == true)
			{
				int iMenuCount = m_menu.Count;
				// Same height formula as CreateMenuMenu: 3 menus at 50 dp give a 150 dp shift in
				// pixels.
				int iPixelShift = (int)(iMenuCount * (Application as AppDelegate).DPToPixels(50));

				// pop it out
				if (bShow == true && m_menuMenu.Visibility != ViewStates.Visible)
				{
					m_bInLeftAnimation = true;

					// The panel is made visible before it slides up, so the slide can be seen; on
					// hide it is set to Gone only in the end action, after it has slid down.
					m_menuMenu.Visibility = ViewStates.Visible;
					m_menuMenu.Animate().TranslationYBy(0 - iPixelShift).SetDuration(250)
						.WithEndAction(new Java.Lang.Runnable(() =>
						{
							m_bInLeftAnimation = false;
					}));
				}
				// hide it
				else if (m_menuMenu.Visibility != ViewStates.Gone)
				{
					m_bInLeftAnimation = true;

					m_menuMenu.Animate().TranslationYBy(iPixelShift).SetDuration(250)
						.WithEndAction(new Java.Lang.Runnable(() =>
						{
							m_bInLeftAnimation = false;
							m_menuMenu.Visibility = ViewStates.Gone;
						}));
				}
			}
			// right
			else
			{
				// There is no group panel when the current menu has one group or none.
				if (m_groupMenu == null)
				{
					return;
				}

				// One extra row for the "All Sections" button that CreateGroupMenu always adds.
				// Two groups give three rows, which is 150 dp.
				int iMenuCount = m_menu[m_iCurrentMenu].MenuItemGroups.Count + 1;
				int iPixelShift = (int)(iMenuCount * (Application as AppDelegate).DPToPixels(50));

				// pop it out
				if (bShow == true && m_groupMenu.Visibility != ViewStates.Visible)
				{
					m_bInRightAnimation = true;

					m_groupMenu.Visibility = ViewStates.Visible;
					m_groupMenu.Animate().TranslationYBy(0 - iPixelShift).SetDuration(250)
						.WithEndAction(new Java.Lang.Runnable(() =>
						{
							m_bInRightAnimation = false;
						}));
				}
				// hide it
				else if (m_groupMenu.Visibility != ViewStates.Gone)
                {
					m_bInRightAnimation = true;

					m_groupMenu.Animate().TranslationYBy(iPixelShift).SetDuration(250)
						.WithEndAction(new Java.Lang.Runnable(() =>
						{ 
							m_bInRightAnimation = false;
							m_groupMenu.Visibility = ViewStates.Gone;
					}));
				}
			}
		}

		/// <summary>
		/// Builds the menu panel from (UID, name) pairs. It is half the display wide, one 50 dp row
		/// per menu tall, and placed above the view with id 3 on the left. It starts hidden and
		/// shifted down by its own height.
		/// </summary>
		public void CreateMenuMenu(RelativeLayout parent, List<KeyValuePair<string, string>> menuNames)
		{
			// info
			string sCaptionTextColor = (Application as AppDelegate).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("caption-color"); }).Text;

			RelativeLayout rl = new RelativeLayout(this);

			// draw menu
			int iMenuCount = menuNames.Count;
			int iMenuSize = (int)(iMenuCount * (Application as AppDelegate).DPToPixels(50));
			RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams((Application as AppDelegate).DisplayWidth / 2, iMenuSize);
			param.AddRule(LayoutRules.Above, 3);
			param.AddRule(LayoutRules.AlignParentLeft);
			rl.LayoutParameters = param;

			// create border
			GradientDrawable gd = new GradientDrawable();
			float fx = (Application as AppDelegate).DPToPixels(8);
			// Radii run in x,y pairs from top-left clockwise, so only the top-right corner, toward
			// the screen centre, is rounded.
			gd.SetCornerRadii(new float[] { 0, 0, fx, fx, 0, 0, 0, 0 });

			string sToolTipBarColor = null;
			try
			{
				// Find returns null when the theme has no toolbar-color entry, and reading Text
				// then throws. The catch turns that into the fixed default colour.
				sToolTipBarColor = (Application as AppDelegate).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("toolbar-color"); }).Text;
			}
			catch (Exception ex)
			{
				sToolTipBarColor = "#006600";
			}

			gd.SetColor((Application as AppDelegate).GetColorFromRGB(sToolTipBarColor));
			rl.Background = gd;

			// create linear layout
			LinearLayout buttonLayout = new LinearLayout(this);
			buttonLayout.Orientation = Orientation.Vertical;
			buttonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			rl.AddView(buttonLayout);

			// button list
			foreach (KeyValuePair<string, string> pair in menuNames)
			{
				Button btnNewOne = new Button(this);
				param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)(Application as AppDelegate).DPToPixels(50));
				btnNewOne.LayoutParameters = param;

				btnNewOne.SetBackgroundColor(Color.Transparent);
				btnNewOne.SetTextColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
				btnNewOne.SetTextSize(ComplexUnitType.Sp, 16);
				btnNewOne.Text = pair.Value;
				btnNewOne.SetPadding(12, 0, 0, 0);
				btnNewOne.SetAllCaps(false);
				btnNewOne.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
				// Switches to the chosen menu. It renames the left button, shows all groups of
				// that menu in the list, rebuilds the group panel, and resets the right button.
				btnNewOne.Click += delegate (object sender, EventArgs e)
				{
					// menu id
					string sMenuID = pair.Key;

					// hide menu
					HideShowMenu(true, false);

					// hide main panel
					m_menuMask.Visibility = ViewStates.Gone;

					// set title
					m_LeftButton.Text = pair.Value;

					// find index
					int iCurrent = 0;
					// Finds the index by UID with a linear search. If UIDs repeat, the first match
					// wins.
					foreach (Menu menu in m_menu)
					{
						if (menu.UID.Equals(sMenuID))
						{
							break;
						}
						++iCurrent;
					}
					m_iCurrentMenu = iCurrent;

					AllProductItemAdapter adapter = new AllProductItemAdapter(this, m_menu, m_iCurrentMenu, -1);
					m_lv.Adapter = adapter;
					m_lv.Invalidate();

					// delete and reset group menu
					if (m_groupMenu != null)
					{
						// The old group panel belongs to the previous menu, so it is removed and
						// rebuilt for the new menu's groups.
						parent.RemoveView(m_groupMenu);
					}

					// create and attach group menu
					List<KeyValuePair<string, string>> groupNames = new List<KeyValuePair<string, string>>();
					foreach (MenuItemGroup group in m_menu[m_iCurrentMenu].MenuItemGroups)
					{
						groupNames.Add(new KeyValuePair<string, string>(group.UID, group.Name));
					}
					// Unlike CreateMenus, this always builds a panel, even when the new menu has
					// one group or none. Such a panel can still be reached when the group count is
					// above one.
					CreateGroupMenu(parent, groupNames);

					// change title
					m_rightButton.Text = "All Sections";
					// Uses the same rule as CreateMenus, but for the newly selected menu instead
					// of menu 0.
					m_rightButton.Visibility = m_menu[m_iCurrentMenu].MenuItemGroups.Count > 1 ? ViewStates.Visible : ViewStates.Gone;

				};
				buttonLayout.AddView(btnNewOne);
			}

			rl.Visibility = ViewStates.Gone;
			parent.AddView(rl);

			// This sets the starting offset that HideShowMenu's first show undoes: the shift
			// equals iMenuSize, so the panel ends at its laid-out place.
			rl.Animate().TranslationY(iMenuSize);
			m_menuMenu = rl;
		}

		/// <summary>
		/// Builds the group panel on the right, with a fixed "All Sections" row first and one row
		/// per group after it. Each row rebuilds the list adapter for the current menu with a group
		/// index, or with -1 for all groups.
		/// </summary>
		public void CreateGroupMenu(RelativeLayout parent, List<KeyValuePair<string, string>> groupNames)
		{
			// info
			string sCaptionTextColor = (Application as AppDelegate).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("caption-color"); }).Text;

			RelativeLayout rl = new RelativeLayout(this);

			// draw menu
			int iMenuCount = groupNames.Count + 1;
			int iMenuSize = (int)(iMenuCount * (Application as AppDelegate).DPToPixels(50));
			RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams((Application as AppDelegate).DisplayWidth / 2, iMenuSize);
			param.AddRule(LayoutRules.Above, 3);
			param.AddRule(LayoutRules.AlignParentRight);
			rl.LayoutParameters = param;

			// create border
			GradientDrawable gd = new GradientDrawable();
			float fx = (Application as AppDelegate).DPToPixels(8);
			// Only the top-left corner is rounded, the corner that faces the screen centre for a
			// right-aligned panel.
			gd.SetCornerRadii(new float[] { fx, fx, 0, 0, 0, 0, 0, 0 });

			string sToolTipBarColor = null;
			try
			{
				sToolTipBarColor = (Application as AppDelegate).AppData.Theme.Find(delegate (Option o) { return o.Key.Equals("toolbar-color"); }).Text;
			}
			catch (Exception ex)
			{
				sToolTipBarColor = "#006600";
			}

			gd.SetColor((Application as AppDelegate).GetColorFromRGB(sToolTipBarColor));

			rl.Background = gd;

			// create linear layout
			LinearLayout buttonLayout = new LinearLayout(this);
			buttonLayout.Orientation = Orientation.Vertical;
			buttonLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			rl.AddView(buttonLayout);

			// button
			Button btnNewOne = new Button(this);
			param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)(Application as AppDelegate).DPToPixels(50));
			btnNewOne.LayoutParameters = param;

			btnNewOne.SetBackgroundColor(Color.Transparent);
			btnNewOne.SetTextColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
			btnNewOne.SetTextSize(ComplexUnitType.Sp, 16);
			btnNewOne.Text = "All Sections";
			btnNewOne.SetPadding(12, 0, 0, 0);
			btnNewOne.SetAllCaps(false);
			btnNewOne.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
			// Passes -1 to the adapter to show every group again, the same as when the screen
			// first opens.
			btnNewOne.Click += delegate (object sender, EventArgs e)
			{
				// group name
				string sGroupName = "All Sections";

				// hide menu
				HideShowMenu(false, false);

				// hide main panel
				m_menuMask.Visibility = ViewStates.Gone;

				// change title
				m_rightButton.Text = sGroupName;

				// reset list view adapter
				AllProductItemAdapter adapter = new AllProductItemAdapter(this, m_menu, m_iCurrentMenu, -1);
				m_lv.Adapter = adapter;
				m_lv.Invalidate();
			};

			buttonLayout.AddView(btnNewOne);

			// button list
			int iCurrent = 0;
			foreach (KeyValuePair<string, string> pair in groupNames)
			{
				btnNewOne = new Button(this);
				param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)(Application as AppDelegate).DPToPixels(50));
				btnNewOne.LayoutParameters = param;

				btnNewOne.SetBackgroundColor(Color.Transparent);
				btnNewOne.SetTextColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
				btnNewOne.SetTextSize(ComplexUnitType.Sp, 16);
				btnNewOne.Text = pair.Value;
				btnNewOne.SetPadding(12, 0, 0, 0);
				btnNewOne.SetAllCaps(false);
				btnNewOne.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;

				// for the on click function
				btnNewOne.Tag = new Java.Lang.Integer(iCurrent);
				++iCurrent;

				btnNewOne.Click += delegate (object sender, EventArgs e)
				{
					// get group index
					int iGroup = (int)((Android.Widget.Button)sender).Tag;

					// hide menu
					HideShowMenu(false, false);

					// hide main panel
					m_menuMask.Visibility = ViewStates.Gone;

					// change title
					m_rightButton.Text = pair.Value;

					// reset list view
					AllProductItemAdapter adapter = new AllProductItemAdapter(this, m_menu, m_iCurrentMenu, iGroup);
					m_lv.Adapter = adapter;
					m_lv.Invalidate();

				};
				buttonLayout.AddView(btnNewOne);
			}

			rl.Visibility = ViewStates.Gone;
			parent.AddView(rl);

			// Stored before the offset animation, so HideShowMenu and the handlers see the new
			// panel at once.
			m_groupMenu = rl;

			// Shifted down by its full height, which includes the "All Sections" row, matching the
			// distance HideShowMenu moves the right panel.
			rl.Animate().TranslationY(iMenuSize);
		}
	}
}
