/*
 * Feeds a sticky-header list with one WebView row per menu item, taken from the single menu chosen
 * by index at construction. When the group index is negative, the items of every group are laid
 * out one after another, and each group gets its own header; otherwise only that group's items are
 * listed, under one header. The constructor walks the groups once to record header texts, the
 * total item count and each flat position's group. The indexer and GetView then re-walk the groups
 * to map a list position to an item. Setting Group switches between modes and invalidates the list
 * so it re-queries Count and headers.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using StickyListHeaders;
using System;
using System.Collections.Generic;
using System.Net;

namespace ixnolor
{
    /// <summary>
    /// Level 2 Menu Item Listing (With/out Menu Group) Adapter
    /// </summary>
    public class AllMenuItemAdapter : BaseAdapter<MenuItem>, IStickyListHeadersAdapter
    {
        /// <summary>
        /// Only the menu at m_iCurrentMenu is ever read.
        /// </summary>
        List<Menu> m_menu;
        Activity m_context;
        /// <summary>
        /// m_headerText and m_headerDescription are indexed by group index, while m_itemSection is
        /// indexed by flat item position and holds that item's group index. For groups holding 2, 0
        /// and 3 items: headers have 3 entries, m_itemSection is [0,0,2,2,2].
        /// </summary>
        List<string> m_headerText;
        List<string> m_headerDescription;
        List<int> m_itemSection;

        /// <summary>
        /// Filled only by the constructor, so items added to the menu later are not counted in
        /// all-groups mode.
        /// </summary>
        int m_itemCount = 0;
        int m_iCurrentMenu = 0;
        /// <summary>
        /// Negative means all groups; zero or more is an index into MenuItemGroups.
        /// </summary>
        int m_iGroup = -1;
        public AllMenuItemAdapter(Activity context, List<Menu> menu, int iMenu, int iGroup) : base()
        {
            m_menu = menu;
            m_context = context;
            m_iCurrentMenu = iMenu;
            m_iGroup = iGroup;
            m_headerText = new List<string>();
            m_headerDescription = new List<string>();

            // i advances once per group, even an empty one, so header lists stay aligned with
            // group indexes.
            int i = 0;
            m_itemSection = new List<int>();
            foreach (MenuItemGroup mig in m_menu[m_iCurrentMenu].MenuItemGroups)
            {
                m_headerText.Add(mig.Name);
                m_headerDescription.Add(mig.MenuGroupDescription);
                foreach (MenuItem mi in mig.MenuItems)
                {
                    m_itemCount++;
                    m_itemSection.Add(i);
                }
                i++;
            }
        }

        /// <summary>
        /// The tables built in the constructor cover every group, so changing the group needs no
        /// rebuild, only the invalidation that makes the list re-read Count and headers.
        /// </summary>
        public int Group
        {
            get { return m_iGroup; }
            set {
                m_iGroup = value;
                NotifyDataSetInvalidated();
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Items that return the same id share a header. In all-groups mode, that id is the item's
        /// group index; in single-group mode, every item returns 0, giving one header.
        /// </summary>
        public long GetHeaderId(int position)
        {
            if (m_iGroup < 0)
            {
                return m_itemSection[position];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// All-groups mode counts across the groups until it reaches position, which costs time
        /// linear in the position; past the end it returns null. Single-group mode indexes the list
        /// directly, which throws for an out-of-range position.
        /// </summary>
        public override MenuItem this[int position]
        {
            get
            {
                if (m_iGroup < 0)
                {
                    int i = 0;
                    foreach (MenuItemGroup mig in m_menu[m_iCurrentMenu].MenuItemGroups)
                    {
                        foreach (MenuItem mi in mig.MenuItems)
                        {
                            if (i == position)
                            {
                                return mi;
                            }
                            i++;
                        }
                    }
                    return null;
                }
                else
                {
                    return m_menu[m_iCurrentMenu].MenuItemGroups[m_iGroup].MenuItems[position];
                }
            }
        }

        /// <summary>
        /// All-groups mode uses the count cached at construction; single-group mode reads the
        /// group's current item count live.
        /// </summary>
        public override int Count
        {
            get
            {
                if (m_iGroup < 0)
                {
                    return m_itemCount;
                }
                else
                {
                    return m_menu[m_iCurrentMenu].MenuItemGroups[m_iGroup].MenuItems.Count;
                }
            }
        }



        /// <summary>
        /// A recycled convertView is reused as is; only a new view is configured here, 100 dp tall
        /// and not focusable or clickable.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            WebView wv = (WebView)convertView;
            if (wv == null)
            {
                wv = new UnclickableWebView(m_context);
                wv.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)m_context.Application).DPToPixels(100));
                wv.Focusable = false;
                wv.FocusableInTouchMode = false;
                wv.Clickable = false;
                wv.LongClickable = false;
                wv.SetBackgroundColor(Android.Graphics.Color.Transparent);

                wv.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
                // KitKat and later use a hardware layer; older versions use a software layer.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    wv.SetLayerType(LayerType.Hardware, null); //For a generic View
                }
                else
                {
                    wv.SetLayerType(LayerType.Software, null); //For a generic View
                }
                wv.Settings.CacheMode = CacheModes.NoCache;
                // The callback given to MenuItemWebViewClient runs initScript with the display
                // width and the 100 dp height in pixels. The template defines initScript to set
                // the name div's width to w - 50. The lambda captures this newly created wv.
                wv.SetWebViewClient(new MenuItemWebViewClient(m_context, () =>
                {
                    wv.EvaluateJavascript("initScript(" + ((AppDelegate)m_context.Application).DisplayWidth.ToString() + "," + ((AppDelegate)m_context.Application).DPToPixels(100).ToString() + ")", null);
                }));
            }

            // The placeholders {{name}}, {{price}}, {{description}} and {{image}} are replaced
            // below. The line-clamp class cuts the description off after three lines.
            string html = "<!-- Menu--1 - Menu module item listing HTML template with picture (all menus) --><html><script> function initScript(w,h) { document.getElementById('name').style.width=(w - 50); }</script><style>img {height:100%;width:auto;}.line-clamp {  display: -webkit-box;  -webkit-line-clamp: 3;  -webkit-box-orient: vertical;  }</style><body><div id='name' style='position: absolute; left: 2%; top: 10px; width: 75%; height: 20px; font-size: 18px; font-family: Arial; font-weight: bold; text-align: left; white-space: nowrap; overflow: hidden; text-overflow: ellipsis;'>{{name}}</div><div style='position:absolute; left:80%; top:10px; width:18%; height:20px; font-size:18px; font-family:Arial; font-weight:bold; text-align:right;'>{{price}}</div><div class='line-clamp' style='position:absolute; left:2%; top:35px; width:75%; height:50px; line-height:1.2em; font-size:14px; font-family:Arial; font-weight:normal; overflow:hidden; text-overflow: ellipsis;'>{{description}}</div><div style='position:absolute; left:80%; top:35px; width:18%; height:50px; text-align:right;'>{{image}}</div></body></html>";

            int i = 0;
            // The flag lets the inner loop's break also end the outer group loop once the item is
            // found.
            if (m_iGroup < 0)
            {
                bool valid = false;
                foreach (MenuItemGroup mig in m_menu[m_iCurrentMenu].MenuItemGroups)
                {
                    foreach (MenuItem mi in mig.MenuItems)
                    {
                        if (i == position)
                        {
                            // Each value is HTML-encoded before substitution. A null or empty
                            // price becomes an empty string instead of being encoded.
                            string sTemp = html.Replace("{{name}}", WebUtility.HtmlEncode(mi.MenuItemName)).Replace("{{description}}", WebUtility.HtmlEncode(mi.MenuItemDescription)).Replace("{{price}}", string.IsNullOrEmpty(mi.MenuItemPrice) == false ? WebUtility.HtmlEncode(mi.MenuItemPrice) : "");
                            // Only the first image is shown, inlined as a data URI; the type fills
                            // the part after "data:image/". With no images, the placeholder is
                            // removed.
                            if (mi.MenuItemImages != null && mi.MenuItemImages.Count != 0)
                            {
                                sTemp = sTemp.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + WebUtility.HtmlEncode(mi.MenuItemImages[0].Base64Type) + ";base64, " + WebUtility.HtmlEncode(mi.MenuItemImages[0].Base64) + "' />");
                            }
                            else
                            {
                                sTemp = sTemp.Replace("{{image}}", "");
                            }
                            // If no item matches position, nothing is loaded, and a recycled view
                            // keeps whatever it last showed.
                            wv.LoadDataWithBaseURL(null, sTemp, "text/html", "utf-8", null);
                            valid = true;
                            break;
                        }
                        i++;
                    }
                    if(valid == true)
                    {
                        break;
                    }
                }
            }
            else
            {
                // In single-group mode, the position indexes directly into this group's items,
                // counted by i.
                foreach (MenuItem mi in m_menu[m_iCurrentMenu].MenuItemGroups[m_iGroup].MenuItems)
                {
                    if (i == position)
                    {
                        string sTemp = html.Replace("{{name}}", WebUtility.HtmlEncode(mi.MenuItemName)).Replace("{{description}}", WebUtility.HtmlEncode(mi.MenuItemDescription)).Replace("{{price}}", string.IsNullOrEmpty(mi.MenuItemPrice) == false ? WebUtility.HtmlEncode(mi.MenuItemPrice) : "");
                        if (mi.MenuItemImages != null && mi.MenuItemImages.Count != 0)
                        {
                            sTemp = sTemp.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + WebUtility.HtmlEncode(mi.MenuItemImages[0].Base64Type) + ";base64, " + WebUtility.HtmlEncode(mi.MenuItemImages[0].Base64) + "' />");
                        }
                        else
                        {
                            sTemp = sTemp.Replace("{{image}}", "");
                        }
                        wv.LoadDataWithBaseURL(null, sTemp, "text/html", "utf-8", null);
                        break;
                    }
                    i++;
                }
            }
            return wv;
        }

        /// <summary>
        /// Header ids 1 and 2 are assigned to the title and description views here, and later
        /// lookups find them by those ids. The description is placed below id 1 in the
        /// RelativeLayout.
        /// </summary>
        public View GetHeaderView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // Set only while building a new header; reused headers find the view by id 2.
            TextView txtDescription = null;
            if (view == null)
            {
                view = new RelativeLayout(m_context);
                view.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                var txtGroup = new TextView(m_context);
                txtGroup.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)m_context.Application).DPToPixels(30));
                txtGroup.SetBackgroundColor(((AppDelegate)m_context.Application).GetColorFromRGB("333333"));
                txtGroup.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
                txtGroup.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
                txtGroup.Id = 1;
                txtGroup.SetPadding(8, 0, 0, 0);
                ((RelativeLayout)view).AddView(txtGroup);

                txtDescription = new TextView(m_context);
                RelativeLayout.LayoutParams txtDescriptionLayoutParameter = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                txtDescriptionLayoutParameter.AddRule(LayoutRules.Below, 1);
                txtDescription.LayoutParameters = txtDescriptionLayoutParameter;
                txtDescription.SetBackgroundColor(((AppDelegate)m_context.Application).GetColorFromRGB("333333"));
                txtDescription.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
                txtDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                txtDescription.SetPadding(8, 0, 0, 0);
                txtDescription.Id = 2;
                ((RelativeLayout)view).AddView(txtDescription);
            }

            // In all-groups mode, the incoming item position is mapped to its group index.
            // Example: with m_itemSection [0,0,2,2,2], position 3 becomes group 2. The Count check
            // skips filling a header for an index with no stored header.
            if (m_iGroup < 0)
            {
                position = m_itemSection[position];
                if (position < m_headerText.Count)
                {
                    ((RelativeLayout)view).FindViewById<TextView>(1).Text = m_headerText[position];
                    // An empty description is hidden with Gone, so the header shrinks to just the
                    // title row.
                    if (string.IsNullOrEmpty(m_headerDescription[position]) == false)
                    {
                        ((RelativeLayout)view).FindViewById<TextView>(2).Text = m_headerDescription[position];
                        ((RelativeLayout)view).FindViewById<TextView>(2).Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        ((RelativeLayout)view).FindViewById<TextView>(2).Text = "";
                        ((RelativeLayout)view).FindViewById<TextView>(2).Visibility = ViewStates.Gone;
                    }
                }
            }
            else
            {
                ((RelativeLayout)view).FindViewById<TextView>(1).Text = m_headerText[m_iGroup];
                // In single-group mode, every header shows m_iGroup's title and description,
                // whatever the item position.
                if (string.IsNullOrEmpty(m_headerDescription[m_iGroup]) == false)
                {
                    ((RelativeLayout)view).FindViewById<TextView>(2).Text = m_headerDescription[m_iGroup];
                    ((RelativeLayout)view).FindViewById<TextView>(2).Visibility = ViewStates.Visible;
                }
                else
                {
                    ((RelativeLayout)view).FindViewById<TextView>(2).Text = "";
                    ((RelativeLayout)view).FindViewById<TextView>(2).Visibility = ViewStates.Gone;
                }
            }
            // A reused header has both texts and the description's visibility reset above, so no
            // stale group data remains except in the skipped out-of-range case.
            return view;
        }
    }
}
