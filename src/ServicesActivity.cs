/*
 * Builds a services screen with three parts: a sticky-header list of items from the selected menu,
 * a bottom bar whose two buttons slide up pop-ups, and a full-screen HTML detail overlay that
 * opens when an item is tapped. The left pop-up picks a menu and the right one picks a group
 * within it. OnCreate loads the menu data and builds the list and a transparent tap mask, then
 * CreateMenus builds the buttons and pop-ups before the bottom bar is added. The menu pop-up sets
 * m_iCurrentMenu and rebuilds the list adapter and the group pop-up from it. HideShowMenu slides a
 * pop-up by its own height, guarded by per-pop-up animation flags. Back closes the overlay first,
 * then any open pop-up, then the activity.
 */
using System;
using System.Collections.Generic;

using Android.Widget;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.Views;
using Android.Content.PM;
using Android.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using StickyListHeaders;

namespace ixnolor
{
	/// <summary>
	/// Locked to portrait; declaring orientation changes as handled keeps Android from recreating
	/// the activity for them.
	/// </summary>
	[Activity(Label = "ServicesActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
	public class ServicesActivity : BaseActivity
	{
		private Module m_m;
		/// <summary>
		/// Every index into this list (m_iCurrentMenu, m_menu[0]) relies on OnCreate finishing the
		/// activity when it is null or empty.
		/// </summary>
		private List<Menu> m_menu;

		private RelativeLayout m_rl;
		/// <summary>
		/// Null until CreateGroupMenu runs, which at start-up happens only when the first menu has
		/// more than one group, so each use checks for null.
		/// </summary>
		private RelativeLayout m_groupMenu;
		private Button m_LeftButton;
		private Button m_rightButton;
		/// <summary>
		/// Created by CreateMenus; while closed it is Gone and shifted down by its own height.
		/// </summary>
		private RelativeLayout m_menuMenu;

		/// <summary>
		/// Full-screen transparent layer below view 1, shown while a pop-up is open so that a tap
		/// outside the pop-up closes it.
		/// </summary>
		private RelativeLayout m_menuMask;

		private StickyListHeadersListView m_lv;
		/// <summary>
		/// Index into m_menu of the menu being shown; it starts at 0 and only the menu pop-up's
		/// buttons change it.
		/// </summary>
		private int m_iCurrentMenu;

		/// <summary>
		/// Set when a slide of the left (menu) or right (group) pop-up starts and cleared in its
		/// end action; while one is set, HideShowMenu ignores calls for that pop-up.
		/// </summary>
		private Boolean m_bInLeftAnimation = false;
		private Boolean m_bInRightAnimation = false;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			this.m_m = ((AppDelegate)this.Application).AppData.GetModuleById(m_sModuleID);
			this.m_menu = ((AppDelegate)this.Application).AppData.LoadMenuData(Data.MenuType.Services);
			// With no menus the screen has nothing to show, and the later m_menu[m_iCurrentMenu]
			// lookups would throw.
			if (this.m_menu == null || this.m_menu.Count == 0)
			{
				Finish();
				return;
			}

			// The theme must contain this key, or reading Text from the missing entry throws.
			string captionColor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
			string backgroundColor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

			int padding = (int)((AppDelegate)this.Application).DPToPixels(30);

			var rl = new RelativeLayout(this);
			rl.SetFitsSystemWindows(true);
			rl.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			rl.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB(backgroundColor));

			// Create titlebar
			rl.AddView(this.CreateTitleBar(() => { return true; }));

			RelativeLayout bottomBar = CreateRelativeToolbar();

			m_lv = new StickyListHeadersListView(this);
			var p = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			// Fills the space between the views with ids 1 and 3; RelativeLayout resolves these
			// ids at layout time, so the bottom bar can be added after the list.
			p.AddRule(LayoutRules.Below, 1);
			p.AddRule(LayoutRules.Above, 3);
			m_lv.LayoutParameters = p;
			m_lv.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB("FFFFFF"));
			m_lv.Divider = new ColorDrawable(((AppDelegate)this.Application).GetColorFromRGB("000000"));
			m_lv.DividerHeight = (int)((AppDelegate)this.Application).DPToPixels(2);

			// -1 is the same group value the All Sections button passes, while the group buttons
			// pass a group position.
			var adapter = new AllServiceItemAdapter(this, m_menu, m_iCurrentMenu, -1);
			m_lv.Adapter = adapter;

			m_lv.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
			{
				// Closes the menu pop-up first; HideShowMenu does nothing when it is already Gone.
				HideShowMenu(true, false);

				// The sticky list wraps the adapter, so WrappedAdapter returns the
				// AllServiceItemAdapter set most recently, and e.Position indexes the current menu
				// and group.
				var list = (AllServiceItemAdapter)((StickyListHeadersListView)sender).WrappedAdapter;

				DisplayItemDetails(list[e.Position]);
			};

			rl.AddView(m_lv);

			m_rl = rl;
			SetContentView(rl);

			// Added after the list but before the pop-ups and the bottom bar, so it covers the
			// list yet lies under the views added later.
			m_menuMask = new RelativeLayout(this);

			var paramsMask = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			paramsMask.AddRule(LayoutRules.Below, 1);
			m_menuMask.LayoutParameters = paramsMask;

			m_menuMask.SetBackgroundColor(Color.Transparent);
			// Closes whichever pop-up is open, then hides itself.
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

			// Both pop-ups go into rl before bottomBar, and CreateMenus gives the bar Z 1000 so it
			// draws over them while they slide out from behind it.
			CreateMenus(rl, bottomBar);

			rl.AddView(bottomBar);
		}

		public override void OnBackPressed()
		{
			// Id 4 is the detail overlay made by DisplayItemDetails; it fades out over 500 ms and
			// is removed in the end action, and this check comes before the pop-up checks.
			if (m_rl.FindViewById(4) != null)
			{
				FindViewById(4).Animate().Alpha(0).SetDuration(500).WithEndAction(new Java.Lang.Runnable(() =>
				{
					m_rl.RemoveView(m_rl.FindViewById(4));
				})).Start();

				return;
			}

			if (m_menuMenu != null && m_menuMenu.Visibility == ViewStates.Visible)
			{
				HideShowMenu(true, false);
				m_menuMask.Visibility = ViewStates.Gone;
				return;
			}

			if (m_groupMenu != null && m_groupMenu.Visibility == ViewStates.Visible)
			{
				HideShowMenu(false, false);
				m_menuMask.Visibility = ViewStates.Gone;
				return;
			}

			// Only reached when nothing else is open; the slide animation replaces the default
			// exit transition.
			Finish();
			OverridePendingTransition(Resource.Animation.abc_slide_in_left, Resource.Animation.abc_slide_out_right);
		}

		/// <summary>
		/// Builds the overlay with id 4 at Z 1001, above the bottom bar's 1000, holding a title
		/// bar, a back arrow and a WebView filled from an HTML template.
		/// </summary>
		public void DisplayItemDetails(MenuItem item)
		{
			string captionColor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

			RelativeLayout rl = new RelativeLayout(this);
			rl.SetZ(1001);
			rl.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			rl.SetBackgroundColor(Color.White);
			rl.Id = 4;

			RelativeLayout titleBar = new RelativeLayout(this);
			var tbp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)((AppDelegate)this.Application).DPToPixels(36));
			tbp.AddRule(LayoutRules.AlignParentTop);
			titleBar.LayoutParameters = tbp;
			titleBar.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB(captionColor));
			// Id 15 is the anchor that the WebView is laid out below.
			titleBar.Id = 15;
			rl.AddView(titleBar);

			TextView tv = new TextView(this);
			var eventParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, m_iCaptionHeight);
			eventParams.AddRule(LayoutRules.CenterInParent);
			tv.LayoutParameters = eventParams;
			tv.SetBackgroundColor(Color.Transparent);
			tv.SetTextColor(((AppDelegate)this.Application).GetColorFromRGB("FFFFFF"));
			tv.TextAlignment = TextAlignment.Center;
			tv.Gravity = GravityFlags.CenterHorizontal;
			tv.SetPadding(0, 4, 4, 8);
			tv.SetTextSize(ComplexUnitType.Sp, 18);

			// The title joins the current menu's name and the current location title, for example
			// " Spa - Lobby".
			tv.Text = " " + m_menu[m_iCurrentMenu].Name + " - " + Data.GetCurrentLocationTitle(this);
			titleBar.AddView(tv);

			ImageButton b = new ImageButton(this);
			eventParams = new RelativeLayout.LayoutParams(m_iCaptionHeight, m_iCaptionHeight);
			eventParams.AddRule(LayoutRules.AlignParentLeft);
			b.LayoutParameters = eventParams;
			b.SetBackgroundColor(Color.Transparent);
			b.Id = 1235;
			b.SetImageResource(Resource.Drawable.arrow_left);
			b.SetColorFilter(((AppDelegate)this.Application).GetColorFromRGB("000000"), PorterDuff.Mode.SrcAtop);
			// Fades and removes this overlay, the same way OnBackPressed does.
			b.Click += delegate {
				rl.Animate().Alpha(0).SetDuration(500).WithEndAction(new Java.Lang.Runnable(() =>
				{
					m_rl.RemoveView(rl);
				})).Start();
			};
			titleBar.AddView(b);

			WebView wv = new WebView(this);
			eventParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			eventParams.AddRule(LayoutRules.Below, 15);
			wv.LayoutParameters = eventParams;
			wv.SetBackgroundColor(Color.Transparent);

			// The callback given to MenuItemWebViewClient reads wv.Height when it runs and calls
			// the page function initScript with the display width and that height, e.g.
			// initScript(1080,1500).
			wv.SetWebViewClient(new MenuItemWebViewClient(this, () =>
			{
				var height = wv.Height;
				wv.EvaluateJavascript("initScript(" + ((AppDelegate)this.Application).DisplayWidth + "," + height + ")", null);
			}));

			rl.AddView(wv);

			string templatePicture = "<!-- Services--5-Services module item detail HTML template with picture --><html><style>img {height:auto;width:100%;}</style><body style='padding:0; margin:0;'><div style='padding:10px;'>" +
									  "  <div style='height:56%; width:100%; margin:0 auto; overflow:hidden;'>{{image}}</div>" +
									  "  <div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left; margin-top:10px;'>{{name}}</div>" +
							          "  <div style='font-size:14px; font-family:Arial; font-weight:normal; text-align:left; margin:10px 0px;'>{{description}}</div>" +
									  "  <div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left;'>{{price}}</div>" +
									  "</div></body></html>";

			string templateNoPicture = "<!-- Services--6 - Services module item detail HTML template without picture --><html><body style='padding:0; margin:0;'><div style='padding:10px;'>" +
									  "<div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left; margin-top:10px;'>{{name}}</div>" +
							          "<div style='font-size:14px; font-family:Arial; font-weight:normal; text-align:left; margin:10px 0px;'>{{description}}</div>" +
									  "<div style='font-size:18px; font-family:Arial; font-weight:bold; text-align:left;'>{{price}}</div>" +
									  "</div></body></html>";

			// Only the picture template has an {{image}} placeholder, so the empty replacement
			// further down changes nothing for the other template.
			string template = item.MenuItemImages.Count == 0 ? templateNoPicture : templatePicture;
			// Plain string replacement puts the item's text into the markup verbatim; a null or
			// empty price becomes an empty string.
			string htmlData = template.Replace("{{name}}", item.MenuItemName)
									  .Replace("{{description}}", item.MenuItemDescription)
									  .Replace("{{price}}", !string.IsNullOrEmpty(item.MenuItemPrice) ? item.MenuItemPrice : "");

			if (item.MenuItemImages != null && item.MenuItemImages.Count > 0)
			{
				// Only the first image is embedded, as a data URI; a Base64Type of "png" gives
				// src='data:image/png;base64, ...'.
				htmlData = htmlData.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + item.MenuItemImages[0].Base64Type + ";base64, " + item.MenuItemImages[0].Base64 + "' />");
			}
			else
			{
				htmlData = htmlData.Replace("{{image}}", "");
			}

			// The content is loaded directly as UTF-8 text/html with no base URL.
			wv.LoadDataWithBaseURL(null, htmlData, "text/html", "utf-8", null);

			// Added last, so it sits over everything; it starts fully transparent and fades in
			// over 500 ms.
			m_rl.AddView(rl);

			rl.Alpha = 0.0f;
			rl.Animate().Alpha(1).SetDuration(500).Start();
		}

		/// <summary>
		/// parent is the root layout and rl is the bottom bar; the buttons go on the bar and the
		/// pop-ups go on the root.
		/// </summary>
		public void CreateMenus(RelativeLayout parent, RelativeLayout rl)
		{
			// Keeps the bar above the pop-ups, which slide up from behind it.
			rl.SetZ(1000);

			string captionColor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

			Button leftButton = CreateBottomBarButton(true);
			leftButton.Text = m_menu[m_iCurrentMenu].Name;
			leftButton.Id = 5;
			// Toggles the menu pop-up and closes the group pop-up first, so only one pop-up is
			// open at a time.
			leftButton.Click += (object sender, EventArgs e) =>
			{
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

			// The button only shows when there is a choice of menus, but the menu pop-up is still
			// built and m_LeftButton still set, because pop-up handlers update its text.
			if (m_menu.Count > 1)
			{
				rl.AddView(leftButton);
			}

			// Each entry pairs a menu's UID with its name; the UID is used later to find the
			// menu's index again.
			List<KeyValuePair<string, string>> lsNames = new List<KeyValuePair<string, string>>();
			foreach (var menu in m_menu)
			{
				lsNames.Add(new KeyValuePair<string, string>(menu.UID, menu.Name));
			}

			CreateMenuMenu(parent, lsNames);

			m_LeftButton = leftButton;

			Button rightButton = CreateBottomBarButton(false);
			rightButton.Id = 6;
			rightButton.Text = "All Sections";
			// When m_groupMenu is null the first branch is skipped and the else branch only hides
			// the mask.
			rightButton.Click += (object sender, EventArgs e) =>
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

			rl.AddView(rightButton);
			// At this point m_iCurrentMenu is still 0, so m_menu[0] is the current menu.
			rightButton.Visibility = m_menu[0].MenuItemGroups.Count > 1 ? ViewStates.Visible : ViewStates.Gone;

			if (m_menu[0].MenuItemGroups.Count > 1)
			{
				lsNames = new List<KeyValuePair<string, string>>();
				foreach (var menuHeading in m_menu[m_iCurrentMenu].MenuItemGroups)
				{
					lsNames.Add(new KeyValuePair<string, string>(menuHeading.UID, menuHeading.Name));
				}

				CreateGroupMenu(parent, lsNames);
			}

			m_rightButton = rightButton;
		}

		/// <summary>
		/// bLeft picks the menu pop-up (true) or the group pop-up (false), and bShow picks the
		/// direction. Each pop-up rests at a TranslationY equal to its height, so showing moves it
		/// by minus that height and hiding moves it back. If DPToPixels(50) is 150 and there are 3
		/// menus, the menu pop-up moves -450 px to show and +450 px to hide.
		/// </summary>
		public void HideShowMenu(Boolean bLeft, Boolean bShow)
		{
			if (bLeft && m_bInLeftAnimation || (!bLeft && m_bInRightAnimation))
			{
				Android.Util.Log.Debug("TorroVia", "Already running animation");
				return;
			}

			if (bLeft)
			{
				var c = m_menu.Count;

				int iHeight = (int)(c * ((AppDelegate)this.Application).DPToPixels(50));

				// Showing only happens when the pop-up is not Visible and hiding only when it is
				// not Gone, so repeated calls do not move it twice. Visibility becomes Visible
				// before sliding in but Gone only after sliding out.
				if (bShow && m_menuMenu.Visibility != ViewStates.Visible)
				{
					m_bInLeftAnimation = true;
					m_menuMenu.Visibility = ViewStates.Visible;
					m_menuMenu.Animate().TranslationYBy(0 - iHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() => { m_bInLeftAnimation = false; }));
				}
				else if (m_menuMenu.Visibility != ViewStates.Gone)
				{
					m_bInLeftAnimation = true;
					m_menuMenu.Animate().TranslationYBy(iHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
					{
						m_bInLeftAnimation = false;
						m_menuMenu.Visibility = ViewStates.Gone;
					}));
				}
			}
			else
			{
				if (m_groupMenu == null)
				{
					return;
				}

				// Matches the height CreateGroupMenu uses, which counts its All Sections row.
				var c = m_menu[m_iCurrentMenu].MenuItemGroups.Count + 1; // +1 for All Sections button

				int iHeight = (int)(c * ((AppDelegate)this.Application).DPToPixels(50));

				if (bShow && m_groupMenu.Visibility != ViewStates.Visible)
				{
					m_bInRightAnimation = true;
					m_groupMenu.Visibility = ViewStates.Visible;
					m_groupMenu.Animate().TranslationYBy(0 - iHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() => { m_bInRightAnimation = false; }));
				}
				else if (m_groupMenu.Visibility != ViewStates.Gone)
				{
					m_bInRightAnimation = true;
					m_groupMenu.Animate().TranslationYBy(iHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(() =>
					{
						m_bInRightAnimation = false;
						m_groupMenu.Visibility = ViewStates.Gone;
					}));
				}
			}
		}

		/// <summary>
		/// The pop-up is half the display wide and 50 dp tall per menu, aligned left above view 3.
		/// The corner radii run top-left, top-right, bottom-right, bottom-left as x,y pairs, so
		/// only the top-right corner is rounded.
		/// </summary>
		public void CreateMenuMenu(RelativeLayout parent, List<KeyValuePair<string, string>> menuNames)
		{
			string captionColor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

			var rl = new RelativeLayout(this);

			var c = menuNames.Count;

			int iHeight = (int)(c * ((AppDelegate)this.Application).DPToPixels(50));

			var p = new RelativeLayout.LayoutParams(((AppDelegate)this.Application).DisplayWidth / 2, iHeight);
			p.AddRule(LayoutRules.Above, 3);
			p.AddRule(LayoutRules.AlignParentLeft);
			rl.LayoutParameters = p;

			GradientDrawable gd = new GradientDrawable();
			var cr = ((AppDelegate)this.Application).DPToPixels(8);
			gd.SetCornerRadii(new float[] {
				0, 0, cr, cr, 0,0, 0, 0
			});

			string toolbarColor = null;

			// A missing toolbar-color entry makes Find return null, and the exception thrown on
			// reading Text falls through to the fixed color.
			try
			{
				toolbarColor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("toolbar-color")).Text;
			}
			catch (Exception)
			{
				toolbarColor = "#006600";
			}
			gd.SetColor(((AppDelegate)this.Application).GetColorFromRGB(toolbarColor));
			rl.Background = gd;

			LinearLayout llMenu = new LinearLayout(this);
			llMenu.Orientation = Android.Widget.Orientation.Vertical;
			llMenu.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			rl.AddView(llMenu);

			foreach (var menuName in menuNames)
			{
				var menuButton = new Button(this);
				p = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)((AppDelegate)this.Application).DPToPixels(50));

				menuButton.LayoutParameters = p;
				menuButton.SetBackgroundColor(Color.Transparent);
				menuButton.SetTextColor(((AppDelegate)this.Application).GetColorFromRGB("FFFFFF"));
				menuButton.SetTextSize(ComplexUnitType.Sp, 16);
				menuButton.Text = menuName.Value;
				menuButton.SetPadding(12, 0, 0, 0);
				menuButton.SetAllCaps(false);
				menuButton.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;

				// The UID comes from m_menu itself, so the search always finds it; with duplicate
				// UIDs the first match wins.
				menuButton.Click += (object sender, EventArgs e) =>
				{
					var checkUID = menuName.Key;

					HideShowMenu(true, false);
					m_menuMask.Visibility = ViewStates.Gone;

					m_LeftButton.Text = menuName.Value;

					int iIndex = 0;
					foreach (var m in m_menu)
					{
						if (m.UID.Equals(checkUID))
						{
							break;
						}
						iIndex++;
					}

					m_iCurrentMenu = iIndex;

					var adapter = new AllServiceItemAdapter(this, m_menu, m_iCurrentMenu, -1);
					m_lv.Adapter = adapter;
					m_lv.Invalidate();

					// The group pop-up is always rebuilt for the new menu, even with one group or
					// none. The right button is then reset to All Sections and hidden unless the
					// menu has more than one group.
					if (m_groupMenu != null)
					{
						parent.RemoveView(m_groupMenu);
					}

					List<KeyValuePair<string, string>> lsNames = new List<KeyValuePair<string, string>>();
					foreach (var menuHeading in m_menu[m_iCurrentMenu].MenuItemGroups)
					{
						lsNames.Add(new KeyValuePair<string, string>(menuHeading.UID, menuHeading.Name));
					}

					CreateGroupMenu(parent, lsNames);

					m_rightButton.Text = "All Sections";
					m_rightButton.Visibility = m_menu[m_iCurrentMenu].MenuItemGroups.Count > 1 ? ViewStates.Visible : ViewStates.Gone;
				};

				llMenu.AddView(menuButton);
			}

			rl.Visibility = ViewStates.Gone;
			parent.AddView(rl);
			// Starts the pop-up pushed down by its own height, which is the resting offset
			// HideShowMenu moves it from and back to.
			rl.Animate().TranslationY(iHeight);

			m_menuMenu = rl;
		}

		/// <summary>
		/// Works like CreateMenuMenu with two differences: an extra All Sections row comes first,
		/// and the pop-up is aligned right with only its top-left corner rounded.
		/// </summary>
		public void CreateGroupMenu(RelativeLayout parent, List<KeyValuePair<string, string>> groupNames)
		{
			string captionColor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

			var rl = new RelativeLayout(this);

			var c = groupNames.Count + 1; // +1 for the "All Sections" button

			int iHeight = (int)(c * ((AppDelegate)this.Application).DPToPixels(50));

			var p = new RelativeLayout.LayoutParams(((AppDelegate)this.Application).DisplayWidth / 2, iHeight);
			p.AddRule(LayoutRules.Above, 3);
			p.AddRule(LayoutRules.AlignParentRight);
			rl.LayoutParameters = p;

			GradientDrawable gd = new GradientDrawable();
			var cr = ((AppDelegate)this.Application).DPToPixels(8);
			gd.SetCornerRadii(new float[] {
				cr, cr, 0, 0, 0,0, 0, 0
			});
			string toolbarColor = null;
			try
			{
				toolbarColor = ((AppDelegate)this.Application).AppData.Theme.Find(o => o.Key.Equals("toolbar-color")).Text;
			}
			catch (Exception)
			{
				toolbarColor = "#006600";
			}
			gd.SetColor(((AppDelegate)this.Application).GetColorFromRGB(toolbarColor));
			rl.Background = gd;

			LinearLayout llMenu = new LinearLayout(this);
			llMenu.Orientation = Android.Widget.Orientation.Vertical;
			llMenu.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			rl.AddView(llMenu);

			var allSectionsButton = new Button(this);
			p = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)((AppDelegate)this.Application).DPToPixels(50));

			allSectionsButton.LayoutParameters = p;
			allSectionsButton.SetBackgroundColor(Color.Transparent);
			allSectionsButton.SetTextColor(((AppDelegate)this.Application).GetColorFromRGB("FFFFFF"));
			allSectionsButton.SetTextSize(ComplexUnitType.Sp, 16);
			allSectionsButton.Text = "All Sections";
			allSectionsButton.SetPadding(12, 0, 0, 0);
			allSectionsButton.SetAllCaps(false);
			allSectionsButton.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;

			// Shows every group of the current menu again by passing -1 as the group.
			allSectionsButton.Click += (object sender, EventArgs e) =>
			{
				string strTitle = "All Sections";

				HideShowMenu(false, false);
				m_menuMask.Visibility = ViewStates.Gone;

				m_rightButton.Text = strTitle;

				var adapter = new AllServiceItemAdapter(this, m_menu, m_iCurrentMenu, -1);
				m_lv.Adapter = adapter;
				m_lv.Invalidate();
			};

			llMenu.AddView(allSectionsButton);

			int iMenuListCount = 0;
			foreach (var groupName in groupNames)
			{
				var menuButton = new Button(this);
				p = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);

				menuButton.LayoutParameters = p;
				menuButton.SetBackgroundColor(Color.Transparent);
				menuButton.SetTextColor(((AppDelegate)this.Application).GetColorFromRGB("FFFFFF"));
				menuButton.SetTextSize(ComplexUnitType.Sp, 16);
				menuButton.Text = groupName.Value;
				menuButton.SetPadding(12, 0, 0, 0);
				menuButton.SetAllCaps(false);
				menuButton.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
				// The position in groupNames follows MenuItemGroups order, e.g. 0 for the first
				// group; the handler reads it back from the clicked button.
				menuButton.Tag = iMenuListCount;
				iMenuListCount++;

				menuButton.Click += (object sender, EventArgs e) =>
				{
					var checkItemPosition = (int)((Button)sender).Tag;

					HideShowMenu(false, false);
					m_menuMask.Visibility = ViewStates.Gone;

					m_rightButton.Text = groupName.Value;

					// Rebuilds the list for the current menu, restricted by the group position
					// read from the Tag.
					var adapter = new AllServiceItemAdapter(this, m_menu, m_iCurrentMenu, checkItemPosition);
					m_lv.Adapter = adapter;
					m_lv.Invalidate();
				};

				llMenu.AddView(menuButton);
			}

			rl.Visibility = ViewStates.Gone;
			parent.AddView(rl);

			m_groupMenu = rl;
			// Same hidden starting offset as the menu pop-up, so HideShowMenu's relative moves
			// line up.
			rl.Animate().TranslationY(iHeight);
		}
	}
}
