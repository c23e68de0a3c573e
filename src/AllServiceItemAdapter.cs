/*
 * Feeds a sticky-header Android list with the items of one menu, drawing each item as a WebView
 * filled from an HTML template and each section header as a two-line RelativeLayout. The
 * constructor walks the chosen menu's groups once and records each group's name and description,
 * plus the group index of every item, so that a flat list position can later be mapped to its
 * group. When Group is negative, the items of all groups run in one flat sequence with a header
 * per group. Otherwise only that group's items are listed under a single header. Setting Group
 * invalidates the data set, so the list queries Count, items and views again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.OS;
using Android.Webkit;
using Android.Locations;

using Android.Support.V7.Widget;

using Android.Gms.Maps;
using Android.Gms.Maps.Model;

using Newtonsoft.Json;

namespace ixnolor
{
    public class AllServiceItemAdapter : BaseAdapter<MenuItem>, StickyListHeaders.IStickyListHeadersAdapter
    {

        /// <summary>
        /// Only the menu at m_iCurrentMenu is ever read from this list.
        /// </summary>
        List<Menu> m_menu;

        Activity m_context;

        /// <summary>
        /// Parallel to m_headerDescription: both are indexed by group position within the current
        /// menu's MenuItemGroups.
        /// </summary>
        List<string> m_headerText;

        List<string> m_headerDescription;

        /// <summary>
        /// Holds one entry per item across all groups, giving the group it belongs to. For example,
        /// groups of 2 and 3 items give [0,0,1,1,1].
        /// </summary>
        List<int> m_itemSection;

        /// <summary>
        /// Starts at zero by default and is filled by the constructor. Count returns it only in
        /// all-groups mode.
        /// </summary>
        int m_itemCount;

        /// <summary>
        /// iMenu must be a valid index into menu. The section tables are always built from every
        /// group, whatever iGroup is, so switching Group later does not require rebuilding them.
        /// </summary>
        public AllServiceItemAdapter(Activity context, List<Menu> menu, int iMenu, int iGroup)
        {

            m_menu = menu;


            m_context = context;

            m_iCurrentMenu = iMenu;

            m_iGroup = iGroup;

            m_headerText = new List<string>();

            m_headerDescription = new List<string>();

            // Tags each item with the index of the group being walked.
            Int32 iSection = 0;

            m_itemSection = new List<int>();

            foreach (MenuItemGroup mig in m_menu[m_iCurrentMenu].MenuItemGroups)
            {

                m_headerText.Add(mig.Name);

                m_headerDescription.Add(mig.MenuGroupDescription);

                foreach (MenuItem mi in mig.MenuItems)
                {

                    m_itemCount++;

                    m_itemSection.Add(iSection);

                }

                // Advances even for a group with no items, so header lists and section numbers
                // stay aligned with MenuItemGroups indexes.
                iSection++;

            }

        }

        Int32 m_iCurrentMenu;

        /// <summary>
        /// The -1 initializer runs before the constructor body, so the value passed to the
        /// constructor is the one in effect.
        /// </summary>
        Int32 m_iGroup = -1;

        public int Group
        {

            get
            {

                return m_iGroup;

            }

            set
            {

                m_iGroup = value;

                // Forces the list to re-read Count and rebuild rows and headers for the new mode.
                NotifyDataSetInvalidated();

            }

        }

        public override long GetItemId(Int32 position)
        {

            // Ids are only positions, so an id does not follow an item when Group changes.
            return position;

        }

        public long GetHeaderId(int position)
        {

            // Items with equal header ids share one header. With [0,0,1,1,1], positions 0–1 fall
            // under header 0 and positions 2–4 under header 1. In single-group mode every item
            // returns 0, so one header is shown.
            if (m_iGroup < 0)
            {

                return m_itemSection[position];

            }

            else
            {

                return 0;

            }

        }

        public override MenuItem this[int position]
        {

            get
            {

                // All-groups mode counts items across groups until reaching position, so each
                // lookup costs time linear in the position. A position past the total yields null.
                if (m_iGroup < 0)
                {

                    Int32 iIndex = 0;

                    foreach (MenuItemGroup mig in m_menu[m_iCurrentMenu].MenuItemGroups)
                    {

                        foreach (MenuItem mi in mig.MenuItems)
                        {

                            if (iIndex == position)
                            {

                                return mi;

                            }

                            iIndex++;

                        }

                    }

                    return null;

                }

                // Single-group mode indexes the group's item list directly by position.
                return m_menu[m_iCurrentMenu].MenuItemGroups[m_iGroup].MenuItems[position];

            }

        }

        public override Int32 Count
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

        public override View GetView(Int32 position, View convertView, ViewGroup parent)
        {

            // Recycled views always come from this method, so they are WebViews. A new one is
            // built only when nothing is recycled.
            WebView wv = (WebView)convertView;
            if (wv == null)
            {

                wv = new UnclickableWebView(m_context);

                // Row height is 100dp in pixels, the same value later passed to initScript as h.
                wv.LayoutParameters = new AbsListView.LayoutParams(LinearLayout.LayoutParams.MatchParent, (Int32)((AppDelegate)m_context.Application).DPToPixels(100));
                // Disabling focus and clicks on the web view leaves focus and clicks to the list
                // row itself.
                wv.Focusable = false;
                wv.FocusableInTouchMode = false;
                wv.Clickable = false;
                wv.LongClickable = false;

                wv.SetBackgroundColor(Color.Transparent);

                wv.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
                // Devices on KitKat and later render the web view on a hardware layer. Older ones
                // use a software layer.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {

                    wv.SetLayerType(LayerType.Hardware, null);

                }

                else
                {

                    wv.SetLayerType(LayerType.Software, null);

                }
                wv.Settings.CacheMode = CacheModes.NoCache;

                // The client is attached only when the WebView is created, so recycled rows keep
                // it. Its callback calls initScript with the display width and the 100dp row
                // height in pixels. The script then sets the name div's width to w - 50.
                wv.SetWebViewClient(new MenuItemWebViewClient(m_context, () =>
                {

                    wv.EvaluateJavascript("initScript(" + (((AppDelegate)m_context.Application).DisplayWidth).ToString() + "," + ((AppDelegate)m_context.Application).DPToPixels(100).ToString() + ")", null);

                }));

            }

            // The placeholders {{name}}, {{price}}, {{description}} and {{image}} are filled per
            // item. The name stays on one ellipsized line, and the description is clamped to three
            // lines.
            String template = "<!-- Services--1 - Services module item listing HTML template with picture (all menus) --><html><script> function initScript(w,h) { document.getElementById('name').style.width=(w - 50); }</script><style>img {height:100%;width:auto;}.line-clamp {  display: -webkit-box;  -webkit-line-clamp: 3;  -webkit-box-orient: vertical;  }</style><body><div id='name' style='position: absolute; left: 2%; top: 10px; width: 75%; height: 20px; font-size: 18px; font-family: Arial; font-weight: bold; text-align: left; white-space: nowrap; overflow: hidden; text-overflow: ellipsis;'>{{name}}</div><div style='position:absolute; left:80%; top:10px; width:18%; height:20px; font-size:18px; font-family:Arial; font-weight:bold; text-align:right;'>{{price}}</div><div class='line-clamp' style='position:absolute; left:2%; top:35px; width:75%; height:50px; line-height:1.15em; font-size:14px; font-family:Arial; font-weight:normal; overflow:hidden; text-overflow: ellipsis;'>{{description}}</div><div style='position:absolute; left:80%; top:35px; width:18%; height:50px; text-align:right;'>{{image}}</div></body></html>";

            // Counts the flat position while the loops walk items in the same order as the
            // indexer.
            Int32 iIndex = 0;
            if (m_iGroup < 0)
            {
                // Carries the inner loop's break out to the outer loop once the row has been
                // filled.
                Boolean fBreak = false;
                foreach (MenuItemGroup mig in m_menu[m_iCurrentMenu].MenuItemGroups)
                {

                    foreach (MenuItem mi in mig.MenuItems)
                    {
                        if (iIndex == position)
                        {
                            // Text is HTML-encoded before substitution, so characters such as <
                            // and & appear as text rather than markup. A null or empty price
                            // leaves the price cell blank.
                            String html = template.Replace("{{name}}", WebUtility.HtmlEncode(mi.MenuItemName)).Replace("{{description}}", WebUtility.HtmlEncode(mi.MenuItemDescription)).Replace("{{price}}", !String.IsNullOrEmpty((mi.MenuItemPrice)) ? WebUtility.HtmlEncode(mi.MenuItemPrice) : "");
                            // Only the first image is shown, inlined as a data URI built from its
                            // type and base64 text. With no images, the image cell is emptied.
                            if (mi.MenuItemImages != null && mi.MenuItemImages.Count > 0)
                            {
                                html = html.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + WebUtility.HtmlEncode(mi.MenuItemImages[0].Base64Type) + ";base64, " + WebUtility.HtmlEncode(mi.MenuItemImages[0].Base64) + "' />");
                            }
                            else
                            {
                                html = html.Replace("{{image}}", "");
                            }

                            // A null base URL is passed because the page carries everything it
                            // needs inline.
                            wv.LoadDataWithBaseURL(null, html, "text/html", "utf-8", null);

                            fBreak = true;
                            break;
                        }

                        iIndex++;

                    }

                    if (fBreak)
                    {
                        break;
                    }

                }

            }

            else
            {

                // Single-group mode walks only that group's items to the requested position.
                foreach (MenuItem mi in m_menu[m_iCurrentMenu].MenuItemGroups[m_iGroup].MenuItems)
                {

                    if (iIndex == position)
                    {

                        String html = template.Replace("{{name}}", WebUtility.HtmlEncode(mi.MenuItemName)).Replace("{{description}}", WebUtility.HtmlEncode(mi.MenuItemDescription)).Replace("{{price}}", !String.IsNullOrEmpty((mi.MenuItemPrice)) ? WebUtility.HtmlEncode(mi.MenuItemPrice) : "");
                        if (mi.MenuItemImages != null && mi.MenuItemImages.Count > 0)
                        {
                            html = html.Replace("{{image}}", "<img width='100%' height='100%' src='data:image/" + WebUtility.HtmlEncode(mi.MenuItemImages[0].Base64Type) + ";base64, " + WebUtility.HtmlEncode(mi.MenuItemImages[0].Base64) + "' />");
                        }
                        else
                        {
                            html = html.Replace("{{image}}", "");
                        }

                        wv.LoadDataWithBaseURL(null, html, "text/html", "utf-8", null);

                        break;
                    }

                    iIndex++;

                }

            }

            return wv;
        }


        /// <summary>
        /// The header is built once per new view: a title TextView with id 1 and a description
        /// TextView with id 2 placed below it. Recycled headers are refilled by looking up those
        /// ids.
        /// </summary>
        public View GetHeaderView(int position, View convertView, ViewGroup parent)
        {

            View layout = convertView;

            TextView description = null;

            if (layout == null)
            {

                layout = new RelativeLayout(m_context);

                layout.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);

                layout.SetBackgroundColor(Color.Red);

                TextView tv = new TextView(m_context);

                tv.LayoutParameters = new AbsListView.LayoutParams(AbsListView.LayoutParams.MatchParent, (Int32)((AppDelegate)m_context.Application).DPToPixels(30));
                tv.SetBackgroundColor(((AppDelegate)m_context.Application).GetColorFromRGB("333333"));
                tv.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
                tv.SetTextSize(ComplexUnitType.Sp, 22);

                // The fixed id lets the description be positioned below the title and lets both be
                // found again on a recycled layout.
                tv.Id = 1;

                tv.SetPadding(8, 0, 0, 0);

                ((RelativeLayout)layout).AddView(tv);



                description = new TextView(m_context);

                RelativeLayout.LayoutParams descriptionParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);

                // Places the description under the view with id 1, the title.
                descriptionParams.AddRule(LayoutRules.Below, 1);

                description.LayoutParameters = descriptionParams;
                description.SetBackgroundColor(((AppDelegate)m_context.Application).GetColorFromRGB("333333"));
                description.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
                description.SetTextSize(ComplexUnitType.Sp, 16);

                description.SetPadding(8, 0, 0, 0);

                description.Id = 2;

                ((RelativeLayout)layout).AddView(description);

            }



            if (m_iGroup < 0)
            {
                // Converts the item position to its section index. For example, with [0,0,1,1,1],
                // position 4 becomes section 1.
                position = m_itemSection[position];

                // Skips refilling when the section index has no header entry, leaving whatever the
                // recycled layout showed.
                if (position < m_headerText.Count)
                {
                    (layout as RelativeLayout).FindViewById<TextView>(1).Text = m_headerText[position];
                    // An empty description hides the second line with Gone, so the header shrinks
                    // to the title alone.
                    if (!String.IsNullOrEmpty(m_headerDescription[position]))
                    {
                        (layout as RelativeLayout).FindViewById<TextView>(2).Text = m_headerDescription[position];
                        (layout as RelativeLayout).FindViewById<TextView>(2).Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        (layout as RelativeLayout).FindViewById<TextView>(2).Text = "";
                        (layout as RelativeLayout).FindViewById<TextView>(2).Visibility = ViewStates.Gone;
                    }
                }

            }
            else
            {

                (layout as RelativeLayout).FindViewById<TextView>(1).Text = m_headerText[m_iGroup];
                // In single-group mode, the group index itself selects the header text and
                // description.
                if (!String.IsNullOrEmpty(m_headerDescription[m_iGroup]))
                {
                    (layout as RelativeLayout).FindViewById<TextView>(2).Text = m_headerDescription[m_iGroup];
                    (layout as RelativeLayout).FindViewById<TextView>(2).Visibility = ViewStates.Visible;
                }
                else
                {
                    (layout as RelativeLayout).FindViewById<TextView>(2).Text = "";
                    (layout as RelativeLayout).FindViewById<TextView>(2).Visibility = ViewStates.Gone;
                }


            }

            return layout;
        }

    }

}
