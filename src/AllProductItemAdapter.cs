/*
 * Shows one menu's items as a sticky-header list in which each row is a WebView that renders an
 * HTML template filled with the item's name, price, description and first image. The constructor
 * walks the menu's groups once and records each group's title and description, plus the group
 * index of every item. GetHeaderId and GetHeaderView read those lists to build section headers.
 * When Group is negative, positions run across all groups in order; otherwise they index into the
 * one selected group, and every row shares that group's header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;

using StickyListHeaders;

namespace ixnolor
{
	public class AllProductItemAdapter : BaseAdapter<MenuItem>, IStickyListHeadersAdapter
	{
		List<Menu> m_menu = null;
		Activity m_context = null;

		List<string> m_headerText = null;
		List<string> m_headerDescription = null;
		/// <summary>
		/// Maps each flat item position to the index of the group holding it; for example, groups
		/// of sizes 2 and 3 give [0,0,1,1,1].
		/// </summary>
		List<int> m_itemSection = null;

		/// <summary>
		/// Total number of items across all groups, counted once in the constructor; Count returns
		/// it when Group is negative.
		/// </summary>
		int m_itemCount = 0;
		int m_iCurrentMenu = 0;
		/// <summary>
		/// A negative value selects all groups; zero or more selects a single group by index.
		/// </summary>
		int m_iGroup = -1;

		public AllProductItemAdapter(Activity context, List<Menu> menu, int iMenu, int iGroup)
		{
			m_menu = menu;
			m_context = context;
			m_iCurrentMenu = iMenu;
			m_iGroup = iGroup;

			m_headerText = new List<string>();
			m_headerDescription = new List<string>();
			int iSection = 0;
			m_itemSection = new List<int>();

			// A group with no items still adds a title and a description, so the header lists keep
			// one entry per group even when no position maps to that group.
			foreach (MenuItemGroup menuItemGroup in m_menu[m_iCurrentMenu].MenuItemGroups)
			{
				m_headerText.Add(menuItemGroup.Name);
				m_headerDescription.Add(menuItemGroup.MenuGroupDescription);

				foreach (MenuItem item in menuItemGroup.MenuItems)
				{
					m_itemCount++;
					m_itemSection.Add(iSection);
				}

				iSection++;
			}
		}

		public int Group
		{
			get { return m_iGroup; }
			// Invalidating makes the list query Count and rebuild its views, because both depend
			// on the group index.
			set { m_iGroup = value; NotifyDataSetInvalidated(); }
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		/// <summary>
		/// In all-groups mode the group index is the header id, so consecutive rows of a group
		/// share one sticky header; in single-group mode every row returns 0 and one header covers
		/// the list.
		/// </summary>
		public long GetHeaderId(int position)
		{
			if (m_iGroup < 0)
				return m_itemSection[position];

			return 0;
		}

		public override MenuItem this[int position]
		{
			get 
			{
				if (m_iGroup < 0)
				{
					// Counts through the groups in order until the flat position is reached; with
					// group sizes 2 and 3, position 3 returns the second item of the second group,
					// and a position past the end returns null.
					int iIndex = 0;

					foreach (MenuItemGroup menuItemGroup in m_menu[m_iCurrentMenu].MenuItemGroups)
					{
						foreach (MenuItem item in menuItemGroup.MenuItems)
						{
							if (iIndex == position)
							{
								return item;
							}

							iIndex++;
						}
					}

					return null;
				}

				return m_menu[m_iCurrentMenu].MenuItemGroups[m_iGroup].MenuItems[position]; 
			}
		}

		public override int Count
		{
			get 
			{ 
				if (m_iGroup < 0)
				{
					return m_itemCount;
				}

				return m_menu[m_iCurrentMenu].MenuItemGroups[m_iGroup].MenuItems.Count; 
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled view here comes from this method's own earlier output, so it is a
			// WebView, and its settings and client are kept on reuse.
			WebView wv = (WebView)convertView;

			if (wv == null)
			{
				wv = new UnclickableWebView(m_context);

				// Each row has a fixed height of 100dp, and the same pixel value is passed to
				// initScript as the height argument.
				wv.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)m_context.Application).DPToPixels(100));
				wv.Focusable = false;
				wv.FocusableInTouchMode = false;
				wv.Clickable = false;
				wv.LongClickable = false;

				wv.SetBackgroundColor(Color.Transparent);
				wv.Settings.SetRenderPriority(WebSettings.RenderPriority.High);

				if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
				{
					wv.SetLayerType(LayerType.Hardware, null);
				}
				else
				{
					wv.SetLayerType(LayerType.Software, null);
				}

				wv.Settings.CacheMode = CacheModes.NoCache;
				// After each page load the client callback runs initScript with the display width,
				// which sets the name div to that width minus 50 so long names get an ellipsis.
				wv.SetWebViewClient(new MenuItemWebViewClient(m_context, delegate { 
					wv.EvaluateJavascript("initScript(" + ((AppDelegate)m_context.Application).DisplayWidth + "," + ((AppDelegate)m_context.Application).DPToPixels(100) + ")", null); 
				}));
			}

			// The placeholders {{name}}, {{price}}, {{description}} and {{image}} are replaced per
			// item; the divs are placed absolutely within the row's fixed height.
			string strHtml = "<!-- Products -1 - Products module item listing HTML template with picture (all menus) --><html><script> function initScript(w,h) { document.getElementById('name').style.width=(w - 50); }</script><style>img {height:100%;width:auto;}.line-clamp {  display: -webkit-box;  -webkit-line-clamp: 3;  -webkit-box-orient: vertical;  }</style><body><div id='name' style='position: absolute; left: 2%; top: 10px; width: 75%; height: 20px; font-size: 18px; font-family: Arial; font-weight: bold; text-align: left; white-space: nowrap; overflow: hidden; text-overflow: ellipsis;'>{{name}}</div><div style='position:absolute; left:80%; top:10px; width:18%; height:20px; font-size:18px; font-family:Arial; font-weight:bold; text-align:right;'>{{price}}</div><div class='line-clamp' style='position:absolute; left:2%; top:35px; width:75%; height:50px; line-height:1.15em; font-size:14px; font-family:Arial; font-weight:normal; overflow:hidden; text-overflow: ellipsis;'>{{description}}</div><div style='position:absolute; left:80%; top:35px; width:18%; height:50px; text-align:right;'>{{image}}</div></body></html>";

			int iIndex = 0;

			if (m_iGroup < 0)
			{
				bool bFound = false;

				foreach (MenuItemGroup menuItemGroup in m_menu[m_iCurrentMenu].MenuItemGroups)
				{
					foreach (MenuItem item in menuItemGroup.MenuItems)
					{
						if (iIndex == position)
						{
							// All item text is HTML-encoded before it is inserted; a null or empty
							// price becomes an empty string, so the price cell stays blank.
							string strCurMenuHtml = strHtml.Replace("{{name}}", WebUtility.HtmlEncode(item.MenuItemName)).Replace("{{description}}", WebUtility.HtmlEncode(item.MenuItemDescription)).Replace("{{price}}", !string.IsNullOrEmpty(item.MenuItemPrice) ? WebUtility.HtmlEncode(item.MenuItemPrice) : "");

							if (item.MenuItemImages != null && item.MenuItemImages.Count > 0)
							{
								// Only the first image is shown, embedded as a base64 data URI
								// built from its type and data, so no network fetch is needed.
								strCurMenuHtml = strCurMenuHtml.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + WebUtility.HtmlEncode(item.MenuItemImages[0].Base64Type) + ";base64, " + WebUtility.HtmlEncode(item.MenuItemImages[0].Base64) + "' />");
							}
							else
							{
								strCurMenuHtml = strCurMenuHtml.Replace("{{image}}", "");
							}

							// The base URL is null because the page only uses inline script,
							// inline style and data-URI images.
							wv.LoadDataWithBaseURL(null, strCurMenuHtml, "text/html", "utf-8", null);

							bFound = true;

							break;
						}

						iIndex++;
					}

					// The flag carries the match out of the inner loop, so the outer loop stops as
					// well once the row is loaded.
					if (bFound)
					{
						break;
					}
				}
			}
			else
			{
				// In single-group mode the position counts only within the selected group,
				// matching Count and the indexer.
				foreach (MenuItem item in m_menu[m_iCurrentMenu].MenuItemGroups[m_iGroup].MenuItems)
				{
					if (iIndex == position)
					{
						string strCurMenuHtml = strHtml.Replace("{{name}}", WebUtility.HtmlEncode(item.MenuItemName)).Replace("{{description}}", WebUtility.HtmlEncode(item.MenuItemDescription)).Replace("{{price}}", !string.IsNullOrEmpty(item.MenuItemPrice) ? WebUtility.HtmlEncode(item.MenuItemPrice) : "");

						if (item.MenuItemImages != null && item.MenuItemImages.Count > 0)
						{
							strCurMenuHtml = strCurMenuHtml.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + WebUtility.HtmlEncode(item.MenuItemImages[0].Base64Type) + ";base64, " + WebUtility.HtmlEncode(item.MenuItemImages[0].Base64) + "' />");
						}
						else
						{
							strCurMenuHtml = strCurMenuHtml.Replace("{{image}}", "");
						}

						wv.LoadDataWithBaseURL(null, strCurMenuHtml, "text/html", "utf-8", null);

						break;
					}

					iIndex++;
				}
			}

			return wv;
		}

		public View GetHeaderView(int position, View convertView, ViewGroup parent)
		{
			View vHeader = convertView;
			TextView tvHeaderText = null;

			if (vHeader == null)
			{
				vHeader = new RelativeLayout(m_context);
				vHeader.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				vHeader.SetBackgroundColor(Android.Graphics.Color.Red);

				TextView tv1 = new TextView(m_context);
				tv1.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)m_context.Application).DPToPixels(30));
				tv1.SetBackgroundColor(((AppDelegate)m_context.Application).GetColorFromRGB("333333"));
				tv1.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
				tv1.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
				// Ids 1 and 2 let the lookups below find the title and description views in a
				// recycled header, and they anchor the description below the title.
				tv1.Id = 1;
				tv1.SetPadding(8, 0, 0, 0);
				((RelativeLayout)vHeader).AddView(tv1);

				tvHeaderText = new TextView(m_context);
				RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				rlp.AddRule(LayoutRules.Below, 1);
				tvHeaderText.LayoutParameters = rlp;
				tvHeaderText.SetBackgroundColor(((AppDelegate)m_context.Application).GetColorFromRGB("333333"));
				tvHeaderText.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
				tvHeaderText.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
				tvHeaderText.SetPadding(8, 0, 0, 0);
				tvHeaderText.Id = 2;
				((RelativeLayout)vHeader).AddView(tvHeaderText);
			}

			if (m_iGroup < 0)
			{
				// The item position is turned into its group index, so headers from any row of a
				// group show the same title and description.
				position = m_itemSection[position];

				if (position < m_headerText.Count)
				{
					((RelativeLayout)vHeader).FindViewById<TextView>(1).Text = m_headerText[position];

					// An empty description is hidden with Gone, so the header shrinks to the title
					// line alone.
					if (!string.IsNullOrEmpty(m_headerDescription[position]))
					{
						((RelativeLayout)vHeader).FindViewById<TextView>(2).Text = m_headerDescription[position];
						((RelativeLayout)vHeader).FindViewById<TextView>(2).Visibility = ViewStates.Visible;
					}
					else
					{
						((RelativeLayout)vHeader).FindViewById<TextView>(2).Text = "";
						((RelativeLayout)vHeader).FindViewById<TextView>(2).Visibility = ViewStates.Gone;
					}
				}
			}
			else
			{
				// The title and description lists are filled together in the constructor, so
				// checking one count bounds both.
				if (m_iGroup < m_headerDescription.Count)
				{
					try
					{
						((RelativeLayout)vHeader).FindViewById<TextView>(1).Text = m_headerText[m_iGroup];

						if (!string.IsNullOrEmpty(m_headerDescription[m_iGroup]))
						{
							((RelativeLayout)vHeader).FindViewById<TextView>(2).Text = m_headerDescription[m_iGroup];
							((RelativeLayout)vHeader).FindViewById<TextView>(2).Visibility = ViewStates.Visible;
						}
						else
						{
							((RelativeLayout)vHeader).FindViewById<TextView>(2).Text = "";
							((RelativeLayout)vHeader).FindViewById<TextView>(2).Visibility = ViewStates.Gone;
						}
					}
					catch (Exception)
					{

					}
				}
			}

			return vHeader;
		}
	}
}
