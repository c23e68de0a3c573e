/*
 * Supplies a ListView with merchant rows. Each row is a translucent strip under a non-interactive
 * WebView that shows name, distance, address and phone as HTML. SortByDistance measures each
 * merchant's distance from the application's current location with GetDistance, orders the list
 * nearest first and reapplies any active filter. Setting Filter to non-empty text builds a
 * case-insensitive subset; while a filter is set, Count, the indexer and GetView all read that
 * subset instead of the full list. SelectedItem names one row position whose strip is drawn black.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.Webkit;
using Android.Widget;
using Java.Lang;
using JObject = Newtonsoft.Json.Linq.JObject;
using Android.Views;

namespace ixnolor
{
    public class LocationAdapter : BaseAdapter<MerchantInfo>
    {
        Context m_context;
        List<MerchantInfo> m_locations = new List<MerchantInfo>();
        /// <summary>
        /// Holds the lower-cased filter text; null or empty means no filter, and every accessor
        /// then reads m_locations.
        /// </summary>
        private string m_sFilter;
        /// <summary>
        /// -1 means no row is highlighted, because no position equals it.
        /// </summary>
        private int m_iSelectedItem = -1;
        /// <summary>
        /// Only the Filter setter rebuilds this list, so it is not read while m_sFilter is empty.
        /// </summary>
        List<MerchantInfo> m_filteredLocations = new List<MerchantInfo>();

        public LocationAdapter(Context context, List<MerchantInfo> locations)
        {
            m_context = context;
            m_locations = locations;

        }

        public void SortByDistance()
        {
            // Without a current location the origin stays at latitude 0, longitude 0, and
            // distances are measured from there.
            double dLatitude = 0;
            double dLongitude = 0;

            if (((AppDelegate)m_context.ApplicationContext).CurrentLocation != null)
            {
                dLatitude = ((AppDelegate)m_context.ApplicationContext).CurrentLocation.Latitude;
                dLongitude = ((AppDelegate)m_context.ApplicationContext).CurrentLocation.Longitude;
            }

            var list = new List<MerchantInfo>();

            foreach (var item in m_locations)
            {
                try
                {
                    var dMerchLatitude = double.Parse(item.Latitude);
                    var dMerchLongitude = double.Parse(item.Longitude);

                    item.Distance = GetDistance(dLatitude, dLongitude, dMerchLatitude, dMerchLongitude);
                    list.Add(item);
                }
                catch (System.Exception)
                { 
                    // -9999 marks a merchant whose coordinates don't parse; GetView shows its
                    // distance as N/A.
                    item.Distance = -9999;
                    list.Add(item);
                }
            }

            // The -9999 marker is mapped to double.MaxValue so these merchants sort last. For
            // example, distances 5, -9999 and 2 order as 2, 5, -9999.
            list = list.OrderBy(o => o.Distance == -9999 ? double.MaxValue : o.Distance).ToList();

            m_locations = list;
            // Assigning the stored filter again rebuilds m_filteredLocations from the re-sorted
            // list, so the filtered rows keep the new order.
            if (!string.IsNullOrEmpty(m_sFilter))
                Filter = m_sFilter;
            NotifyDataSetChanged();
        }
        public string Filter
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    m_sFilter = null;
                }
                else
                {
                    // Matching is a substring test on lower-cased name, street address or city, so
                    // "main" matches a merchant on "Main St".
                    m_sFilter = value.ToLower();

                    m_filteredLocations = new List<MerchantInfo>();
                    foreach (MerchantInfo location in m_locations)
                    {
                        if ((location.MerchantName.ToLower().Contains(m_sFilter)) ||
                            (location.Address1.ToLower().Contains(m_sFilter)) ||
                            (location.City.ToLower().Contains(m_sFilter)))
                        {
                            m_filteredLocations.Add(location);
                        }
                    }
                }
                // Observers are told to drop their data both when a filter is set and when it is
                // cleared.
                NotifyDataSetInvalidated();
            }
        }

        public int SelectedItem
        {
            set
            {
                m_iSelectedItem = value;
            }
            get
            {
                return m_iSelectedItem;
            }
        }

        public override long GetItemId(int position)
        {
            // The id is only the position, so the same merchant gets a different id after sorting
            // or filtering.
            return position;
        }

        public override MerchantInfo this[int position]
        {
            get
            {
                if (!string.IsNullOrEmpty(m_sFilter))
                {
                    return m_filteredLocations[position];
                }

                return m_locations[position];
            }
        }

        public override int Count
        {
            get
            {
                if (!string.IsNullOrEmpty(m_sFilter))
                {
                    return m_filteredLocations.Count;
                }

                return m_locations.Count;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row must be a RelativeLayout built below, with the tint strip at child 0
            // and the WebView at child 1, because the else branch reads them by index.
            var rl = (RelativeLayout)convertView;
            WebView webview = null;
            Android.Views.View view = null;

            if (rl == null)
            {
                rl = new RelativeLayout(m_context);
                rl.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

                view = new Android.Views.View(m_context);
                // Both children share these 80dp-high params, so the WebView sits exactly over the
                // tint strip.
                var webViewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)m_context.ApplicationContext).DPToPixels(80));
                webViewParams.AddRule(LayoutRules.AlignParentTop);
                webViewParams.AddRule(LayoutRules.AlignParentLeft);
                view.LayoutParameters = webViewParams;
                view.SetBackgroundColor(Color.Black);
                // The strip is drawn at 30% opacity; further down, its colour switches between
                // black for the selected row and transparent for all others.
                view.Alpha = .3f;

                rl.AddView(view);

                webview = new UnclickableWebView(m_context);
                webview.LayoutParameters = webViewParams;
                webview.Focusable = false;
                webview.FocusableInTouchMode = false;
                webview.Clickable = false;
                webview.LongClickable = false;
                webview.SetBackgroundColor(Color.Transparent);
                webview.Settings.SetRenderPriority(WebSettings.RenderPriority.High);

                rl.AddView(webview);



            }
            else
            {
                view = rl.GetChildAt(0);
                webview = (WebView)rl.GetChildAt(1);
            }




            if (position == m_iSelectedItem)
            {
                view.SetBackgroundColor(Color.Black);
            }
            else
            {
                view.SetBackgroundColor(Color.Transparent);
            }

            string msg = "<html><body style='padding:0; margin:4px;'><div style='font-family:sans-serif; font-size:12pt; font-weight:bold;'>{{title}}<span style='margin-left:22px; font-weight:normal;'>({{distance}})</span></div><div style='font-family:sans-serif; font-size:10pt; font-weight:normal'>{{address}}</div><div style='font-family:sans-serif; font-size:10pt; font-weight:normal'>{{city}}, {{state}} {{zip}}</div><div style='font-family:sans-serif; font-size:10pt; font-weight:normal'>{{phone}}</div></body></html>";

            string noLocationMsg = "<center><span style='font:16pt sans-serif; margin-top:60px; text-align:left'>{{HiddenText}}</span></center>";

            MerchantInfo oInfo = null;

            if(!string.IsNullOrEmpty(m_sFilter))
            {
                oInfo = m_filteredLocations[position];
            }
            else
            {
                oInfo = m_locations[position];
            }

            // A non-empty HideLocationText replaces the whole card with that text alone. The other
            // placeholders are absent from that template, so their replacements have no effect.
            string sHtmlToSet = string.IsNullOrEmpty(oInfo.HideLocationText) ? msg : noLocationMsg;

            sHtmlToSet = sHtmlToSet.Replace("{{title}}", string.IsNullOrEmpty(oInfo.MerchantName) ? "" : oInfo.MerchantName)
                .Replace("{{address}}", string.IsNullOrEmpty(oInfo.Address1) ? "" : oInfo.Address1)
                .Replace("{{city}}", string.IsNullOrEmpty(oInfo.City) ? "" : oInfo.City)
                .Replace("{{state}}", string.IsNullOrEmpty(oInfo.State) ? "" : oInfo.State)
                .Replace("{{zip}}", string.IsNullOrEmpty(oInfo.ZipCode) ? "" : oInfo.ZipCode)
                .Replace("{{phone}}", string.IsNullOrEmpty(oInfo.Phone) ? "" : oInfo.Phone)
                .Replace("{{HiddenText}}", string.IsNullOrEmpty(oInfo.HideLocationText) ? "" : oInfo.HideLocationText);

            if (oInfo.Distance == -9999)
            {
                sHtmlToSet = sHtmlToSet.Replace("{{distance}}", "N/A");
            }
            else
            {
                // The "0.#" format keeps at most one decimal, so 3.46 shows as "3.5 mi" and 4.0 as
                // "4 mi".
                sHtmlToSet = sHtmlToSet.Replace("{{distance}}", oInfo.Distance.ToString("0.#") + " mi");

            }

            // The HTML is reloaded on every bind, including recycled rows, so a row never keeps
            // the previous merchant's text.
            webview.LoadDataWithBaseURL(null, sHtmlToSet, "text/html", "utf-8", null);


            return rl;
        }

        private double Deg2Rad(double deg)
        {
            return deg * System.Math.PI / 180;
        }

        private double Rad2Deg(double rad)
        {
            return rad * 180 / System.Math.PI;
        }

        /// <summary>
        /// Uses the spherical law of cosines to get the central angle in degrees, then multiplies
        /// by 60 nautical miles per degree and 1.1515 miles per nautical mile. For example, two
        /// points one degree of latitude apart give 1 × 60 × 1.1515 ≈ 69.1 miles.
        /// </summary>
        public double GetDistance(double latitudeFrom, double longitudeFrom, double latitudeTo, double longitudeTo)
        {
            var longDiff = longitudeFrom - longitudeTo;
            var distance = System.Math.Sin(Deg2Rad(latitudeFrom)) * System.Math.Sin(Deg2Rad(latitudeTo)) + System.Math.Cos(Deg2Rad(latitudeFrom)) * System.Math.Cos(Deg2Rad(latitudeTo)) * System.Math.Cos(Deg2Rad(longDiff));
            // Rounding can push the cosine slightly above 1 for identical points, which would make
            // Acos return NaN; clamping to 1.0 yields a distance of 0.
            distance = System.Math.Acos(System.Math.Min(distance, 1.0));
            distance = Rad2Deg(distance);
            distance = distance * 60 * 1.1515;

            return distance;
        }
    }
}
