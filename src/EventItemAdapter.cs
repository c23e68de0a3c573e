/*
 * Feeds the events of one selected calendar into a list with sticky day headers, drawing each
 * event as a small HTML card in a WebView. The constructor walks the events once and gives each
 * position a section number that changes whenever the calendar day changes. GetHeaderId hands
 * those numbers to the list, so rows of the same day share a header. Setting Date switches Count,
 * the indexer, GetView and GetHeaderView to the events of that day from EventsOnDate, with every
 * row reporting header 0, and setting it back to null returns to the full sectioned list.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Webkit;

using System.Globalization;
using System.Net;
using StickyListHeaders;

namespace ixnolor
{


    public class EventItemAdapter : Android.Widget.BaseAdapter<CalendarEvent>, IStickyListHeadersAdapter
    {
        /// <summary>
        /// Shared calendar list; only the entry at m_iCurrentCalendar is read, and the order of its
        /// Events decides the sections.
        /// </summary>
        List<Calendars> m_calendars;
        Activity m_context;
        List<string> m_headerText;
        /// <summary>
        /// Section number for each event position, built once in the constructor and read by
        /// GetHeaderId.
        /// </summary>
        List<int> m_itemSection;
        int m_iCurrentCalendar;
        /// <summary>
        /// Null shows all events grouped by day; a value limits the list to that day's events.
        /// </summary>
        DateTime? m_dtDate;


        public EventItemAdapter(Activity context, List<Calendars> calendars, int iCalendar)
        {
            m_calendars = calendars;
            m_context = context;
            m_iCurrentCalendar = iCalendar;

            m_headerText = new List<string>();
            int iHeaderIndex = -1;
            
            
            m_itemSection = new List<int>();
            // Starting a century back means the first event opens section 0 unless it falls on
            // that very day.
            DateTime prevDate = DateTime.Now.AddYears(-100);

            foreach(CalendarEvent cEvent in m_calendars[m_iCurrentCalendar].Events)
            {
                DateTime date = DateTime.Parse(cEvent.When);

                // Only the calendar day is compared, so different times on one day stay in one
                // section. Sections follow list order, so days A, A, B, A give sections 0, 0, 1,
                // 2.
                if (prevDate.Year != date.Year || prevDate.Month != date.Month || prevDate.Day!=date.Day)
                {
                    iHeaderIndex++;
                    m_headerText.Add(cEvent.When);
                    prevDate = date;
                }

                // Each event gets an entry, so m_itemSection holds one entry per event as the list
                // stood at construction.
                m_itemSection.Add(iHeaderIndex);
            }
        }

        public DateTime? Date
        {
            get { return m_dtDate; }
            set
            {
                m_dtDate = value;
                // Makes the list query Count, headers and views again under the new filter.
                this.NotifyDataSetChanged();
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public long GetHeaderId(int position)
        {
            if (!m_dtDate.HasValue)
            {
                // Positions past the sections built at construction fall under header 0 instead of
                // throwing.
                return (position < m_itemSection.Count) ? m_itemSection[position] : 0;
            }
            else
            {
                // The filtered list covers a single day, so all rows share one header id.
                return 0;
            }
        }

        public override CalendarEvent this[int position]
        {
            get
            {
                if (!m_dtDate.HasValue)
                {
                    return m_calendars[m_iCurrentCalendar].Events[position];
                }
                else
                {
                    // The filtered list is rebuilt on each access, and position indexes the day's
                    // matches, not Events.
                    List<CalendarEvent> events = EventsOnDate(m_dtDate.Value);
                    return events[position];
                }
            }
        }

        /// <summary>
        /// Scans every event of the current calendar and keeps those whose parsed When has the same
        /// year, month and day as dateTime. The time of day is ignored on both sides, so an event
        /// at 14:30 matches a dateTime at midnight of that day. The result keeps the order of
        /// Events and is empty when nothing matches.
        /// </summary>
        public List<CalendarEvent> EventsOnDate(DateTime dateTime)
        {
            List<CalendarEvent> lstEvents = new List<CalendarEvent>();
            
            foreach (CalendarEvent cEvent in m_calendars[m_iCurrentCalendar].Events)
            {
                DateTime eventDate = DateTime.Parse(cEvent.When);

                if (eventDate.Month == dateTime.Month &&
                    eventDate.Day == dateTime.Day &&
                    eventDate.Year == dateTime.Year)
                {
                    lstEvents.Add(cEvent);
                }
            }

            return lstEvents;
        }

        public override int Count
        {
            get
            {
                if (m_dtDate == null)
                {
                    return m_calendars[m_iCurrentCalendar].Events.Count;
                }
                else
                {
                    // Recomputed on each call so the count follows the same filter the indexer and
                    // GetView use.
                    return EventsOnDate(m_dtDate.Value).Count;
                }
            }
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {

            // Recycled rows are WebViews made below, so the cast holds for views this adapter
            // produced.
            WebView wv = (WebView)convertView;

            if (wv == null)
            {
                // New rows are 68 dp tall and take no focus or clicks, so touches go to the list
                // itself.
                wv = new UnclickableWebView(m_context);
                wv.LayoutParameters = new Android.Widget.AbsListView.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent,
                                                                                     (int)((AppDelegate)m_context.Application).DPToPixels(68.0f));
                wv.Focusable = false;
                wv.FocusableInTouchMode = false;
                wv.Clickable = false;
                wv.LongClickable = false;
                wv.SetBackgroundColor(Color.Transparent);

                // Hardware layers from KitKat on, software layers on older releases.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    wv.SetLayerType(Android.Views.LayerType.Hardware, null);
                }
                else
                {
                    wv.SetLayerType(Android.Views.LayerType.Software, null);
                }
                wv.SetWebViewClient(new MenuItemWebViewClient(m_context, () =>
                {
                    // Passes the display width and the 68 row height to the page's initScript.
                    wv.EvaluateJavascript("initScript(" + ((AppDelegate)m_context.Application).DisplayWidth.ToString() + ",68)", null);

                }));
            }
            

                
            // Template with {{datetime}}, {{title}} and {{description}} placeholders, each filled
            // by the Replace calls below.
            string strHtml = "<html><body style='padding:0; margin:0;'><div style='position:absolute; left:8px; top:6px; font-size:10pt; font-weight:normal; font-family:sans-serif'>{{datetime}}</div><div style='position:absolute; left:8px; top:24px; left:8px; font-size:11pt; font-weight:bold; font-family:sans-serif'>{{title}}</div><div style='position:absolute; left:8px; top:44px; left:8px; font-size:11pt; font-weight:normal; font-family:sans-serif'>{{description}}</div></body></html>";

            if (!m_dtDate.HasValue)
            { 
                DateTime dtCal = DateTime.Parse(m_calendars[m_iCurrentCalendar].Events[position].When);

                // Hour without a leading zero plus an invariant AM/PM marker, so 14:05 shows as
                // "2:05 PM".
                strHtml = strHtml.Replace("{{datetime}}", dtCal.ToString("h:mm") + " " + dtCal.ToString("tt", CultureInfo.InvariantCulture));
                    
                // Title and description are HTML-encoded, so characters such as < or & show as
                // text rather than markup.
                strHtml = strHtml.Replace("{{title}}", WebUtility.HtmlEncode(m_calendars[m_iCurrentCalendar].Events[position].Title));
                strHtml = strHtml.Replace("{{description}}", WebUtility.HtmlEncode(m_calendars[m_iCurrentCalendar].Events[position].Description));
            }
            else
            {
                // The same placeholders are filled from the day's filtered events, with position
                // indexing that list.
                List<CalendarEvent> lstEvents = EventsOnDate(m_dtDate.Value);

                DateTime dtCal = DateTime.Parse(lstEvents[position].When);
                strHtml = strHtml.Replace("{{datetime}}", dtCal.ToString("h:mm") + " " + dtCal.ToString("tt", CultureInfo.InvariantCulture));
                strHtml = strHtml.Replace("{{title}}", WebUtility.HtmlEncode(lstEvents[position].Title));
                strHtml = strHtml.Replace("{{description}}", WebUtility.HtmlEncode(lstEvents[position].Description));

            }


            // Replaces whatever page the recycled WebView held with this row's HTML.
            wv.LoadDataWithBaseURL(null, strHtml, "text/html", "utf-8", null);

            
            return wv;
        }

        public View GetHeaderView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                // New headers are a 30 dp RelativeLayout holding one TextView with white text on a
                // dark background.
                view = new Android.Widget.RelativeLayout(m_context);
                view.LayoutParameters = new Android.Widget.RelativeLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent,
                                                                                    (int)((AppDelegate)m_context.Application).DPToPixels(30));
                
                Android.Widget.TextView textView = new Android.Widget.TextView(m_context);
                textView.LayoutParameters = new Android.Widget.AbsListView.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent,
                                                                                       (int)((AppDelegate)m_context.Application).DPToPixels(30));
                textView.SetBackgroundColor(((AppDelegate)m_context.Application).GetColorFromRGB("333333"));
                textView.SetTextColor(((AppDelegate)m_context.Application).GetColorFromRGB("FFFFFF"));
                textView.SetTextSize(Android.Util.ComplexUnitType.Dip, 22.0f);
                // The fixed id lets a recycled header find its TextView through FindViewById
                // below.
                textView.Id = 1;
                textView.SetPadding(8, 0, 0, 0);
                ((Android.Widget.RelativeLayout)view).AddView(textView);

            }



            if(!m_dtDate.HasValue)
            {
                // The heading comes from the event at this position; all rows of a section share a
                // day, so any of them gives the same text. It is formatted in the current culture
                // as day name, month name and day number.
                DateTime dtHeader = DateTime.Parse(m_calendars[m_iCurrentCalendar].Events[position].When);
                DateTimeFormatInfo mfi = CultureInfo.CurrentCulture.DateTimeFormat;
                string strMonthName = mfi.GetMonthName(dtHeader.Month);

                string strDayName = CultureInfo.CurrentCulture.DateTimeFormat.DayNames[(int)dtHeader.DayOfWeek];

                view.FindViewById<TextView>(1).Text = strDayName + ", " + strMonthName + " " + dtHeader.Day.ToString();
            }
            else
            {
                // In filtered mode the heading is the chosen date itself.
                DateTime dtHeader = m_dtDate.Value;
                DateTimeFormatInfo mfi = CultureInfo.CurrentCulture.DateTimeFormat;
                string strMonthName = mfi.GetMonthName(dtHeader.Month);

                string strDayName = CultureInfo.CurrentCulture.DateTimeFormat.DayNames[(int)dtHeader.DayOfWeek];

                view.FindViewById<TextView>(1).Text = strDayName + ", " + strMonthName + " " + dtHeader.Day.ToString();
            }
            
            return view;
        }
    }
}
