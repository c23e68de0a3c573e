/*
 * Shows the events of one calendar at a time in a sticky-header list, building its whole view tree
 * in code on a RelativeLayout root kept in m_rl. The bottom toolbar has two buttons. One slides a
 * menu of calendars up or down; BuildLeftMenu builds that menu only when there is more than one
 * calendar. The other opens a date panel that filters the list adapter by day. Tapping a row opens
 * a full-screen detail overlay with id 4 that shows the event in a WebView. Its "Add to Calendar"
 * button checks the write-calendar permission, using request code 1001 and
 * OnRequestPermissionsResult, before AddToCalendar shows the reminder prompt and inserts the event
 * and its reminder through the calendar content provider. Every mask, alert, panel and overlay is
 * added to m_rl and later removed from it.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.App;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Content.PM;
using Android.Views;
using Android.Graphics;
using Android.Content;
using StickyListHeaders;
using Android.Webkit;
using Java.Util;
using Android.Provider;
using Android.Net;
using Android.Database;
using Android.Support.V4.Content;
using Android;
using Android.Support.V4.App;
using Android.Runtime;

namespace ixnolor
{
	/// <summary>
	/// Locked to portrait. Listing ScreenSize in ConfigurationChanges tells Android not to recreate
	/// the activity when only the screen size changes, so the views built in OnCreate are kept.
	/// </summary>
	[Activity (Label="EventsActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges=ConfigChanges.ScreenSize )]			
    public class EventsActivity : BaseActivity
    {
        /// <summary>
        /// Calendars loaded in OnCreate; may be null or empty, which OnCreate reports with an alert
        /// before finishing. Indexed by m_iCurrentEvent.
        /// </summary>
        List<Calendars> m_cals;
        /// <summary>
        /// Module looked up in OnCreate by the module id field this class inherits.
        /// </summary>
        Module m_m;
        /// <summary>
        /// Event list. Its WrappedAdapter is cast back to EventItemAdapter to filter by date and to
        /// look up the event at a clicked position.
        /// </summary>
        StickyListHeadersListView m_lv;
        /// <summary>
        /// Root layout given to SetContentView. Every overlay in this class (masks, alert boxes,
        /// date panel, detail view, reminder prompt) is added to it and later removed from it.
        /// </summary>
        RelativeLayout m_rl;
        /// <summary>
        /// Index into m_cals of the calendar being listed. Starts at 0 and changes only when a row
        /// of the calendar menu is tapped.
        /// </summary>
        int m_iCurrentEvent=0;
        /// <summary>
        /// Transparent view shown while the calendar menu is open and hidden when it closes.
        /// </summary>
        View m_menuMask;
        /// <summary>
        /// Sliding calendar menu. It stays null when there are fewer than two calendars, so every
        /// handler that moves it checks for null first.
        /// </summary>
        RelativeLayout m_eventMenu;
        /// <summary>
        /// Event kept while the write-calendar permission is requested, so
        /// OnRequestPermissionsResult can add it once the permission is granted.
        /// </summary>
        CalendarEvent m_PermissionRequiredCalendarEvent;
        /// <summary>
        /// True while the calendar menu's open or close slide is running. The calendar button
        /// ignores taps until the slide's end action clears it.
        /// </summary>
        bool m_bInAnimation = false;
        /// <summary>
        /// Builds the screen in a fixed order: the title bar, then the list, the menu mask and the
        /// calendar menu, then the toolbar. If there is nothing to show, it then overlays an alert.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
         
            // Looked up by the inherited module id; nothing else in this class reads it.
            m_m = (Application as AppDelegate).AppData.GetModuleById(m_sModuleID);

            m_cals=(Application as AppDelegate).AppData.LoadCalendarData();

            // List.Find returns null when no theme item has the key, so reading Text would throw.
            // Only BuildLeftMenu guards its lookup with a try/catch.
            string sCaptionColor=(Application as AppDelegate).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
            string sBGColor=(Application as AppDelegate).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            int iDPI=(int)(Application as AppDelegate).DPToPixels(22);

            RelativeLayout rl=new RelativeLayout(this);
            rl.SetFitsSystemWindows(true);
            rl.LayoutParameters=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB(sBGColor));

            rl.AddView(CreateTitleBar(() => true));

            // The toolbar is filled by BuildBottomBar here but added to rl only after the list,
            // the mask and the menu. In a RelativeLayout, later children draw on top, so the
            // toolbar stays above the menu as it slides.
            RelativeLayout rlToolbar=CreateRelativeToolbar();

            BuildBottomBar(rlToolbar);

            //create an actionbar row
            m_lv=new StickyListHeadersListView(this);
            RelativeLayout.LayoutParams lp=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Places the list between the views with ids 1 and 3. BuildLeftMenu anchors the
            // calendar menu above the same id 3.
            lp.AddRule(LayoutRules.Below, 1);
            lp.AddRule(LayoutRules.Above, 3);
            m_lv.LayoutParameters=lp;
            m_lv.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
            m_lv.Divider=new ColorDrawable((Application as AppDelegate).GetColorFromRGB("000000"));
            m_lv.DividerHeight=(int)(Application as AppDelegate).DPToPixels(2);

            // The adapter gets all calendars plus the index to show. BuildLeftMenu replaces it
            // with a new adapter when another calendar is picked.
            EventItemAdapter ma=new EventItemAdapter(this, m_cals, m_iCurrentEvent);

            m_lv.Adapter=ma;
            // The clicked position is passed as is to ViewEventDetails, which uses the adapter's
            // indexer to map it to its event.
            m_lv.ItemClick+=delegate(object sender, AdapterView.ItemClickEventArgs e) {
                ViewEventDetails(e.Position);
            };

            rl.AddView(m_lv);

            m_menuMask=new View(this);
            lp=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.AlignParentLeft);
            // The bottom margin is in raw pixels, not converted from dp like the other sizes here.
            lp.BottomMargin=100;
            m_menuMask.LayoutParameters=lp;
            m_menuMask.SetBackgroundColor(Color.Transparent);
            // Stays hidden until the calendar button opens the menu. It is added before
            // BuildLeftMenu so the menu draws above it.
            m_menuMask.Visibility=ViewStates.Gone;

            rl.AddView(m_menuMask);
            // Must be set before the empty-data check below, because that check and every later
            // handler add their overlays through m_rl.
            m_rl=rl;

            BuildLeftMenu(rl);

            // Added last so it draws over the list, the mask and the calendar menu.
            rl.AddView(rlToolbar);

            SetContentView(rl);

            // Only calendar 0 is tested for events. That is the calendar shown at start, since
            // m_iCurrentEvent is still 0 here.
            if(m_cals==null || (m_cals.Count==0) || (m_cals[0].Events.Count==0))
            {
                // The mask goes in first so the alert box, added after it, draws on top. Together
                // they block the screen until OK is pressed.
                View mask=CreateMask(null);
                m_rl.AddView(mask);

                AlertBox ab=new AlertBox(this);
                RelativeLayout.LayoutParams param=new RelativeLayout.LayoutParams((int)(this.Application as AppDelegate).DPToPixels(280), ViewGroup.LayoutParams.WrapContent);
                param.AddRule(LayoutRules.AlignParentTop);
                param.AddRule(LayoutRules.CenterHorizontal);
                // Top margin in raw pixels, 160 px from the top of the root layout.
                param.TopMargin=160;
                ab.LayoutParameters=param;
                GradientDrawable gd = new GradientDrawable();
                float dPValue=(Application as AppDelegate).DPToPixels(4);
                gd.SetCornerRadius(dPValue);
                gd.SetColor((int)(Application as AppDelegate).GetColorFromRGB("E8D097"));
                ab.ButtonBackgroundColor=(Application as AppDelegate).GetColorFromRGB("CCCCCC");
                ab.ButtonTextColor=(Application as AppDelegate).GetColorFromRGB("000000");
                ab.MessageColor=(Application as AppDelegate).GetColorFromRGB("000000");
                ab.Background=gd;
                ab.OKButtonText="OK";
                ab.MessageAlignment=GravityFlags.Center;
                ab.Message="There are no events to display, please try again later.";
                ab.ButtonAction = delegate {
                    m_rl.RemoveView(mask);
                    m_rl.RemoveView(ab);

                    // OK removes the mask and the alert, then closes the activity, since it has no
                    // events to show.
                    Finish();
                };

                m_rl.AddView(ab);
            }
        }
        /// <summary>
        /// Back first closes the event detail overlay if one is open. Only when none is open does
        /// it finish the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            // Id 4 is given only to the detail overlay built by ViewEventDetails. It fades to
            // transparent over 500 ms and is removed from m_rl when the fade ends.
            if(m_rl.FindViewById(4) != null)
            {
                FindViewById(4).Animate().Alpha(0).SetDuration(500).WithEndAction(new Java.Lang.Runnable(delegate {
                    m_rl.RemoveView(FindViewById(4));
                })).Start();
            }
            else
            {
                this.Finish();
                // Called right after Finish so the slide animations apply to leaving this screen.
                OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.push_out_left);
            }
        }
        // builds bottom toolbar
        public void BuildBottomBar(RelativeLayout rl)
        {
            string sCaptionColor=(Application as AppDelegate).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            Button bCats=CreateBottomBarButton(true);
            // Id 100 lets the calendar menu's row handler find this button and put the new
            // calendar's name on it.
            bCats.Id=100;
            // Shows an empty caption when there are no calendars or the index is out of range,
            // instead of throwing.
            bCats.Text=(m_cals!=null && m_cals.Count>m_iCurrentEvent) ? m_cals[m_iCurrentEvent].Name : "";
            bCats.TextAlignment=TextAlignment.Center;
            bCats.Click+=delegate(object sender, EventArgs e) {
                if(m_eventMenu!=null)
                {
                    // Both slides use TranslationYBy, which moves relative to where the menu is
                    // now. Starting a second slide before the first ends would leave the menu at a
                    // wrong offset.
                    if(m_bInAnimation == true)
                    {
                        return;
                    }
                    int iCnt=m_cals.Count;
                    // This is the menu's own height: one 50 dp row per calendar. For example, 3
                    // calendars give 150 dp in pixels. The menu rests pushed down by this amount
                    // (see BuildLeftMenu), so -iHeight brings it to 0 and +iHeight puts it back.
                    int iHeight=(int)(iCnt*(Application as AppDelegate).DPToPixels(50));
                    if(m_eventMenu.Visibility==ViewStates.Gone)
                    {
                        m_bInAnimation = true;
                        m_menuMask.Visibility=ViewStates.Visible;

                        // Made visible before the slide so the move up can be seen.
                        m_eventMenu.Visibility=ViewStates.Visible;
                        m_eventMenu.Animate().TranslationYBy(0-iHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(delegate {
                            m_bInAnimation = false;
                        }));
                    }
                    else
                    { // hide event menu
                        m_bInAnimation = true;
                        // The mask hides at once. The menu is hidden only in the end action, after
                        // it has slid back down.
                        m_menuMask.Visibility=ViewStates.Gone;
                        m_eventMenu.Animate().TranslationYBy(iHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(delegate {
                            m_bInAnimation = false;
                            m_eventMenu.Visibility=ViewStates.Gone;
                        }));
                    }
                }
            };

            rl.AddView(bCats);

            bCats=CreateBottomBarButton(false);
            bCats.Id=101;
            bCats.Text="Select Date";
            bCats.TextAlignment=TextAlignment.Center;
            bCats.Click+=delegate(object sender, EventArgs e) {

                // if event menu is open, close it
                if(m_eventMenu!=null && m_eventMenu.Visibility==ViewStates.Visible)
                {
                    int iCnt=m_cals.Count;
                    int iHeight=(int)(iCnt*(Application as AppDelegate).DPToPixels(50));
                    m_eventMenu.Animate().TranslationYBy(iHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(delegate {
                        m_eventMenu.Visibility=ViewStates.Gone;
                    }));
                }
                // apply mask to cover screen, click on mask closes window
                RelativeLayout mask=new RelativeLayout(this);
                mask.LayoutParameters=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                mask.SetBackgroundColor(Color.Black);
                mask.Alpha=(float)0.3;
                mask.Clickable=true;
                m_rl.AddView(mask);

                RelativeLayout pnl=new RelativeLayout(this);
                // Panel 220 dp tall, pinned to the bottom. It is added after the mask so it draws
                // above it.
                RelativeLayout.LayoutParams lp=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(Application as AppDelegate).DPToPixels(220));
                lp.AddRule(LayoutRules.AlignParentBottom);
                pnl.LayoutParameters=lp;
                pnl.SetBackgroundColor((this.ApplicationContext as AppDelegate).GetColorFromRGB("E8D097"));
                m_rl.AddView(pnl);

                // The handler is empty, so tapping the mask leaves the panel open. Only the
                // panel's three buttons remove the mask and the panel.
                mask.Click+= delegate {
                };
                LayoutInflater l=LayoutInflater.From(this);
                // rl here is the toolbar passed in. Because attachToRoot is false, it only
                // supplies layout params, and the picker is added to pnl instead.
                DatePicker dp=(DatePicker)l.Inflate(Resource.Layout.datepicker, rl, false);
                // Id 200 lets the button row below position itself under the picker.
                dp.Id=200;
                // Limits the picker to the range from now to one month ahead. The limits are
                // milliseconds counted from 1970-01-01, taken from local DateTime values with no
                // time-zone conversion.
                dp.MinDate=(long)((DateTime.Now - new DateTime(1970,1,1)).TotalMilliseconds);
                dp.MaxDate=(long)((DateTime.Now.AddMonths(1) - new DateTime(1970,1,1)).TotalMilliseconds);
                pnl.AddView(dp);

                LinearLayout ll=new LinearLayout(this);
                lp=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                lp.AddRule(LayoutRules.Below, 200);
                lp.AddRule(LayoutRules.AlignParentBottom);
                // Keeps 8 dp between the button row and the bottom of the panel.
                lp.SetMargins(0, 0, 0, (int)(Application as AppDelegate).DPToPixels(8));
                ll.LayoutParameters=lp;
                ll.Orientation=Android.Widget.Orientation.Horizontal;
                ll.SetGravity(GravityFlags.CenterHorizontal);
                ll.SetBackgroundColor(Color.Transparent);
                pnl.AddView(ll);

                // Date    
                GradientDrawable gd = new GradientDrawable();
                float dPValue=(Application as AppDelegate).DPToPixels(4);
                gd.SetCornerRadius(dPValue);
                Button b=new Button(this);
                b.LayoutParameters=new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                gd.SetColor((int)(ApplicationContext as AppDelegate).GetColorFromRGB("CCCCCC"));
                gd.SetStroke((int)(ApplicationContext as AppDelegate).DPToPixels(2), (ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
                b.SetTextColor((ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
                b.Background=gd;
                b.Text="Select Date";
                b.SetAllCaps(false);
                b.Click+= delegate {
                    DateTime dt=dp.DateTime;

                    // Asks the adapter which events fall on the picked day. The adapter's filter
                    // is changed only if that list is not empty.
                    List<CalendarEvent>  dateEvents=((EventItemAdapter)m_lv.WrappedAdapter).EventsOnDate(dt);

                    // With no matching events, an alert is laid over the panel and the panel stays
                    // open, so another date can be picked after OK.
                    if(dateEvents.Count == 0)
                    {
                        // display alert box
                        View amask=CreateMask(null);
                        m_rl.AddView(amask);

                        AlertBox ab=new AlertBox(this);
                        RelativeLayout.LayoutParams param=new RelativeLayout.LayoutParams((int)(this.ApplicationContext as AppDelegate).DPToPixels(280), ViewGroup.LayoutParams.WrapContent);
                        param.AddRule(LayoutRules.AlignParentTop);
                        param.AddRule(LayoutRules.CenterHorizontal);
                        // The alert box sits 100 px below the top, in raw pixels.
                        param.TopMargin=100;
                        ab.LayoutParameters=param;
                        GradientDrawable agd = new GradientDrawable();
                        float aDPValue=(Application as AppDelegate).DPToPixels(4);
                        agd.SetCornerRadius(aDPValue);
                        agd.SetColor((int)(Application as AppDelegate).GetColorFromRGB("E8D097"));
                        ab.ButtonBackgroundColor=(Application as AppDelegate).GetColorFromRGB("CCCCCC");
                        ab.ButtonTextColor=(Application as AppDelegate).GetColorFromRGB("000000");
                        ab.MessageColor=(Application as AppDelegate).GetColorFromRGB("000000");
                        ab.Background=agd;
                        ab.OKButtonText="OK";
                        ab.MessageAlignment=GravityFlags.Center;
                        ab.Message="There are no events on the selected date.";
                        ab.ButtonAction = delegate {
                            m_rl.RemoveView(amask);
                            m_rl.RemoveView(ab);
                        };

                        m_rl.AddView(ab);
                    }
                    else
                    {
                        ((EventItemAdapter)m_lv.WrappedAdapter).Date=dt;

                        m_lv.SmoothScrollToPosition(0);

                        m_rl.RemoveView(mask);
                        m_rl.RemoveView(pnl);
                    }
                };
                ll.AddView(b);

                View sep=new View(this);
                // Spacer 12 dp wide and 10 raw pixels tall between the buttons.
                sep.LayoutParameters=new LinearLayout.LayoutParams((int)(Application as AppDelegate).DPToPixels(12),10);
                ll.AddView(sep);

                // View All Button
                b=new Button(this);
                b.LayoutParameters=new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                gd = new GradientDrawable();
                gd.SetCornerRadius(dPValue);
                gd.SetColor((int)(ApplicationContext as AppDelegate).GetColorFromRGB("CCCCCC"));
                gd.SetStroke((int)(ApplicationContext as AppDelegate).DPToPixels(2), (ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
                b.SetTextColor((ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
                b.Background=gd;
                b.Text="All Events";
                b.SetAllCaps(false);
                b.Click+= delegate {
                    ((EventItemAdapter)m_lv.WrappedAdapter).Date=null;

                    m_lv.Invalidate();

                    m_rl.RemoveView(mask);
                    m_rl.RemoveView(pnl);
                };
                ll.AddView(b);

                sep=new View(this);
                sep.LayoutParameters=new LinearLayout.LayoutParams((int)(Application as AppDelegate).DPToPixels(12),10);
                ll.AddView(sep);
                // cancel button
                b=new Button(this);
                b.LayoutParameters=new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                gd = new GradientDrawable();
                gd.SetCornerRadius(dPValue);
                gd.SetColor((int)(ApplicationContext as AppDelegate).GetColorFromRGB("CCCCCC"));
                gd.SetStroke((int)(ApplicationContext as AppDelegate).DPToPixels(2), (ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
                b.SetTextColor((ApplicationContext as AppDelegate).GetColorFromRGB("000000"));
                b.Background=gd;
                b.Text="Cancel";
                b.SetAllCaps(false);
                // Closes the panel without touching the adapter's date filter.
                b.Click+= delegate {
                    m_rl.RemoveView(mask);
                    m_rl.RemoveView(pnl);
                };
                ll.AddView(b);
            };

            rl.AddView(bCats);


        }
        /// <summary>
        /// Builds the calendar menu only when there are at least two calendars. It has one 50 dp
        /// button per calendar and starts hidden, pushed down by its own height so the calendar
        /// button can slide it up into view.
        /// </summary>
        public void BuildLeftMenu(RelativeLayout parent)
        {
            if(m_cals!=null && m_cals.Count>1)
            {
                string sCaptionColor=(Application as AppDelegate).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

                RelativeLayout rl=new RelativeLayout(this);

                int iCnt=m_cals.Count;
                int iHeight=(int)(iCnt*(Application as AppDelegate).DPToPixels(50));
                // layout settings
                var layoutParams = new RelativeLayout.LayoutParams((Application as AppDelegate).DisplayWidth/2, iHeight);

                layoutParams.AddRule(LayoutRules.Above, 3); 
                layoutParams.AddRule(LayoutRules.AlignParentLeft);
                rl.LayoutParameters=layoutParams;

                GradientDrawable gd = new GradientDrawable();
                float dPValue=(Application as AppDelegate).DPToPixels(8);
                // The eight values are x/y radius pairs for the top-left, top-right, bottom-right
                // and bottom-left corners, so only the top-right corner is rounded.
                gd.SetCornerRadii(new float[] { 0, 0, dPValue, dPValue, 0, 0, 0, 0 });
                gd.SetColor((int)Color.White);
                rl.Background=gd;
                m_eventMenu=rl;

                LinearLayout ll=new LinearLayout(this);
                ll.Orientation=Android.Widget.Orientation.Vertical;
                ll.LayoutParameters=new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                gd = new GradientDrawable();
                gd.SetCornerRadii(new float[] { 0, 0, dPValue, dPValue, 0, 0, 0, 0 });
                string sColor=null;
                // A missing "toolbar-color" entry makes Find return null, and reading Text then
                // throws. The catch falls back to a fixed green.
                try
                {
                    sColor=(Application as AppDelegate).AppData.Theme.Find(o=>o.Key.Equals("toolbar-color")).Text;
                }
                catch(Exception)
                {
                    sColor="#006600"; // default merchant color
                }
                gd.SetColor((int)(Application as AppDelegate).GetColorFromRGB(sColor));

                ll.Background=gd;

                rl.AddView(ll);

                int iRow=0;
                foreach(Calendars c in m_cals)
                {
                    Button b=new Button(this);
                    layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, (int)(Application as AppDelegate).DPToPixels(50));

                    b.LayoutParameters=layoutParams;

                    b.SetBackgroundColor(Color.Transparent);
                    b.SetTextColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
                    b.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                    b.Text=c.Name;
                    b.SetPadding(12,0,0,0);
                    b.SetAllCaps(false);
                    b.Gravity=GravityFlags.Left | GravityFlags.CenterVertical;
                    // The tag holds the button's index in m_cals. The click handler reads it back,
                    // so each button selects its own calendar.
                    b.Tag=iRow;

                    iRow++;
                    b.Click+= delegate {
                        int iCnt2=m_cals.Count;
                        int iHeight2=(int)(iCnt2*(Application as AppDelegate).DPToPixels(50));
                        // Slides the menu down by its full height so it ends at its resting offset
                        // for the next open.
                        m_eventMenu.Animate().TranslationYBy(iHeight2).SetDuration(250).WithEndAction(new Java.Lang.Runnable(delegate {
                            m_eventMenu.Visibility=ViewStates.Gone;
                        }));

                        int iIndex=(int)b.Tag;

                        // Hidden at once, so the slide is not seen, but the translation still runs
                        // to completion.
                        m_eventMenu.Visibility=ViewStates.Gone;
                        m_menuMask.Visibility=ViewStates.Gone;
                        m_iCurrentEvent=iIndex;
                        // A fresh adapter is built for the chosen calendar rather than changing
                        // the current one.
                        EventItemAdapter ma=new EventItemAdapter(this, m_cals, m_iCurrentEvent);

                        m_lv.Adapter=ma;
                        m_lv.Invalidate();
                        var btn=m_rl.FindViewById<Button>(100);
                        // Updates the toolbar button with id 100 to name the calendar now shown.
                        btn.Text=m_cals[iIndex].Name;
                    };

                    ll.AddView(b);
                }

                rl.Visibility=ViewStates.Gone;
                parent.AddView(rl);

                // Moves the menu down by its own height, which is where the calendar button
                // expects it before sliding it up.
                rl.Animate().TranslationY(iHeight);
            }
        }
        /// <summary>
        /// Shows one event in a full-screen overlay: a title bar with a close button, a toolbar
        /// with "Add to Calendar", and a WebView between them. It closes an open calendar menu
        /// first.
        /// </summary>
        public void ViewEventDetails(int iPosition)
        {
            // close the event list if open
            if(m_eventMenu!=null && m_eventMenu.Visibility==ViewStates.Visible)
            {
                int iCnt=m_cals.Count;
                int iHeight=(int)(iCnt*(Application as AppDelegate).DPToPixels(50));
                m_eventMenu.Animate().TranslationYBy(iHeight).SetDuration(250).WithEndAction(new Java.Lang.Runnable(delegate {
                    m_eventMenu.Visibility=ViewStates.Gone;
                }));
            }

            // The adapter's indexer turns the list position into its event.
            CalendarEvent ce=((EventItemAdapter)m_lv.WrappedAdapter)[iPosition];

            string sCaptionColor=(Application as AppDelegate).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;

            RelativeLayout rl=new RelativeLayout(this);
            rl.LayoutParameters=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(Color.White);
            // Id 4 is the id OnBackPressed looks for. Being clickable, the overlay takes taps that
            // would otherwise reach the list beneath.
            rl.Id=4;
            rl.Clickable=true;

            RelativeLayout rlTitle=new RelativeLayout(this);
            RelativeLayout.LayoutParams rlParam=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(Application as AppDelegate).DPToPixels(36));
            rlParam.AddRule(LayoutRules.AlignParentTop);
            rlTitle.LayoutParameters=rlParam;
            rlTitle.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB(sCaptionColor));
            // Ids 11015 and 11016 let the WebView sit between the title bar and the toolbar.
            rlTitle.Id=11015;

            rl.AddView(rlTitle);

            RelativeLayout rlToolbar=new RelativeLayout(this);
            rlParam=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(Application as AppDelegate).DPToPixels(36));
            rlParam.AddRule(LayoutRules.AlignParentBottom);
            rlToolbar.LayoutParameters=rlParam;
            // Unlike BuildLeftMenu, this lookup has no fallback, so a missing "toolbar-color"
            // theme entry throws here.
            string sColor=(Application as AppDelegate).AppData.Theme.Find(o => o.Key.Equals("toolbar-color")).Text;
            rlToolbar.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB(sColor));
            rlToolbar.Id=11016;
            rl.AddView(rlToolbar);

            Button bCats=CreateBottomBarButton(true);
            bCats.Text="Add to Calendar";
            bCats.Click+= (a,b) => {
                // From Android 6 (API 23, M) on, write-calendar access must be granted at run
                // time. Below that, it comes with installation, so the event is added directly.
                if(Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteCalendar) != Permission.Granted)
                    {
                        // Kept so the permission result handler knows which event to add once
                        // access is granted.
                        m_PermissionRequiredCalendarEvent=ce;
                        // Should we show an explanation?
                        if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.WriteCalendar))
                        {
                            // Shown when Android says a reason should be given first. The dialog's
                            // OK button then makes the same request with code 1001.
                            ShowExplanation();

                        }
                        else
                        {
                            // No explanation needed, we can request the permission.

                            ActivityCompat.RequestPermissions(this,
                                new String[] { Manifest.Permission.WriteCalendar },
                                1001);
                        }
                    }
                    else
                        AddToCalendar(ce);
                }
                else
                    AddToCalendar(ce);
            };
            rlToolbar.AddView(bCats);

            TextView tv=new TextView(this);
            RelativeLayout.LayoutParams layoutParams=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, m_iCaptionHeight);
            layoutParams.AddRule(LayoutRules.CenterInParent);
            tv.LayoutParameters=layoutParams;
            tv.SetBackgroundColor(Color.Transparent);
            tv.SetTextColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
            tv.TextAlignment=TextAlignment.Center;
            tv.Gravity=GravityFlags.CenterHorizontal;
            tv.SetPadding(0,4,4,8);
            tv.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            tv.Text=" Events - " + Data.GetCurrentLocationTitle(this);
            rlTitle.AddView(tv);

            ImageButton ibMenu=new ImageButton(this);
            layoutParams=new RelativeLayout.LayoutParams(m_iCaptionHeight, m_iCaptionHeight);
            layoutParams.AddRule(LayoutRules.AlignParentLeft);
            ibMenu.LayoutParameters=layoutParams;
            ibMenu.SetBackgroundColor(Color.Transparent);
            // Close icon tinted black. Tapping it fades the overlay out over 500 ms and removes
            // it, like the back button.
            ibMenu.SetImageResource(Resource.Drawable.close);
            ibMenu.SetColorFilter((Application as AppDelegate).GetColorFromRGB("000000"), PorterDuff.Mode.SrcAtop);
            ibMenu.Click+= delegate {
                rl.Animate().Alpha(0).SetDuration(500).WithEndAction(new Java.Lang.Runnable(delegate {
                    m_rl.RemoveView(rl);
                })).Start();
            };
            rlTitle.AddView(ibMenu);

            WebView wv=new WebView(this);
            layoutParams=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layoutParams.AddRule(LayoutRules.Below, 11015);
            layoutParams.AddRule(LayoutRules.Above, 11016);
            wv.LayoutParameters=layoutParams;
            wv.SetBackgroundColor(Color.Transparent);
            // The callback passes the display width and the WebView's current height, in pixels,
            // to the page's initScript function.
            wv.SetWebViewClient(new MenuItemWebViewClient(this, delegate {
                int iHeight=wv.Height;
                wv.EvaluateJavascript("initScript(" + ((Application as AppDelegate).DisplayWidth) + "," + iHeight + ")", null);
            }));
            string sHTML="<html><body style='padding:8px; margin:0;'>";


                sHTML+="<div style='font-family:sans-serif; font-size:18pt; font-weight:bold'>{{title}}</div>";
                sHTML+="<div style='font-family:sans-serif; font-size:14pt; font-weight:normal;margin-top:12px;'>{{datetime}}</div>";
            sHTML+="<div style='font-family:sans-serif; font-size:14pt; font-weight:normal; margin-top:12px;'>{{description}}</div>";

            sHTML+="</body></html>";

            // Title, long date and long description replace the placeholders as is, so any markup
            // they contain is rendered by the WebView.
            sHTML=sHTML.Replace("{{title}}", ce.Title).Replace("{{datetime}}", ce.LongDate).Replace("{{description}}", ce.LongDescription);


            wv.LoadDataWithBaseURL(null, sHTML, "text/html", "utf-8", null);
            rl.AddView(wv);

            // Added last to m_rl so it covers the whole screen. It starts transparent and fades in
            // over 500 ms.
            m_rl.AddView(rl);

            rl.Alpha=0;
            rl.Animate().Alpha(1).SetDuration(500).Start();
        }
        /// <summary>
        /// Asks which reminder to set, then writes the event and its reminder straight to the
        /// device calendar. If that throws, it opens the calendar app's editor prefilled instead,
        /// and shows a toast if that also fails.
        /// </summary>
        public void AddToCalendar(CalendarEvent ce)
        {
            // display reminder alert
            DisplayReminderPrompt(delegate (int item){
                // -1 comes from Cancel, or from OK with no row picked. In both cases nothing is
                // added.
                if(item != -1)
                {
                    // When must be parseable by DateTime.Parse; this runs before the try block.
                    DateTime dt=DateTime.Parse(ce.When);
                    // Java Calendar months count from zero, hence Month-1. For example, 14 March
                    // 14:30 is passed as month 2. The end is one hour later, 15:30.
                    long millis=GetDateTimeMS(dt.Year, dt.Month-1, dt.Day, dt.Hour, dt.Minute);
                    dt=dt.AddHours(1);
                    long millis2=GetDateTimeMS(dt.Year, dt.Month-1, dt.Day, dt.Hour, dt.Minute);

                    try
                    {
                        // Takes the _id of the first calendar the provider returns. With no
                        // calendars, reading row 0 throws and the catch falls back to the intent.
                        ICursor c = ManagedQuery(CalendarContract.Calendars.ContentUri, new String[] { "_id" }, null, null, null);
                        c.MoveToPosition(0);
                        int calID=c.GetInt(0);

                        ContentValues calendarValues = new ContentValues();
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.CalendarId, calID);
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.Title, ce.Title);
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.Description, ce.Description);
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.Dtstart, millis);
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.Dtend, millis2);
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.AllDay, 0);
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.HasAlarm, 1);
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, "UTC");
                        calendarValues.Put(CalendarContract.Events.InterfaceConsts.EventEndTimezone, "UTC");
                        // The URI returned by the insert ends in the new event's id, which the
                        // reminder row must reference.
                        Android.Net.Uri eventUri = ContentResolver.Insert(CalendarContract.Events.ContentUri, calendarValues);
                        long eventid=long.Parse(eventUri.LastPathSegment);
                        int iMinutes=0;
                        // Maps the picked reminder row to minutes before the event: 0→5, 1→15,
                        // 2→30, 3→60, 4→360 (six hours), 5→1440 (one day). Any other index leaves
                        // 0.
                        switch(item)
                        {
                            case 0:
                                iMinutes=5;
                                break;
                            case 1:
                                iMinutes=15;
                                break;
                            case 2:
                                iMinutes=30;
                                break;
                            case 3:
                                iMinutes=60;
                                break;
                            case 4:
                                iMinutes=360;
                                break;
                            case 5:
                                iMinutes=24*60;
                                break;
                        }

                        ContentValues reminderValues = new ContentValues();
      
                        reminderValues.Put (CalendarContract.Reminders.InterfaceConsts.Minutes, iMinutes);
                        reminderValues.Put (CalendarContract.Reminders.InterfaceConsts.EventId, eventid);
                        reminderValues.Put (CalendarContract.Reminders.InterfaceConsts.Method, (int)RemindersMethod.Alert);

                        Android.Net.Uri reminderUri = ContentResolver.Insert(CalendarContract.Reminders.ContentUri, reminderValues);
                    }
                    catch(Exception e)
                    {
                        try
                        {
                            //try with calendar intent if for some reason the database insert didn't work
                            Intent intent = new Intent(Intent.ActionEdit);
                            // Opens an editor for a new event with title, description, location,
                            // start time and alarm filled in. No end time or reminder length is
                            // passed.
                            intent.SetData(CalendarContract.Events.ContentUri);
                            intent.PutExtra("title", ce.Title);
                            intent.PutExtra("description", ce.Description);
                            intent.PutExtra("eventLocation", Data.GetCurrentLocationTitle(this));
                            intent.PutExtra(CalendarContract.ExtraEventBeginTime, millis);
                            intent.PutExtra("hasAlarm", "1");
                            intent.PutExtra("allDay", "0");
                            StartActivity(intent);
                        }
                        catch(Exception e2)
                        {
                            // Reached when no app can take the edit intent or starting it throws.
                            Toast.MakeText(this, "There was an error adding this event to your calendar", ToastLength.Long).Show();
                        }
                    }
                }
            });

        }
        /// <summary>
        /// Explains the calendar permission in a dialog. OK repeats the request with code 1001;
        /// Cancel only closes the dialog and leaves the stored event unused.
        /// </summary>
        public void ShowExplanation()
        {
            AlertDialog.Builder alert  = new AlertDialog.Builder(this);

            AlertDialog dialog = alert.Create();
            dialog.SetTitle("Permission Explanation");
            dialog.SetMessage("May this app access your calendar to add or remove merchant events?");
            dialog.SetButton("OK", (c, ev) =>
                {
                    // Ok button is clicked, close the custom dialog
                    ActivityCompat.RequestPermissions(this,
                                new String[] { Manifest.Permission.WriteCalendar },
                                1001);
                });
            dialog.SetButton2("Cancel", (c, ev) =>
                {

                    // Cancel button is clicked, close the custom dialog
                });
            dialog.Show();    
        }
        /// <summary>
        /// Handles only request code 1001. If the first result is a grant, the event stored before
        /// asking is added. A denial does nothing.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == 1001)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    AddToCalendar(m_PermissionRequiredCalendarEvent);
                }
                
            }
        }
        /// <summary>
        /// Returns the epoch milliseconds of a wall-clock time in the device's default time zone.
        /// Month counts from zero, as in Java Calendar.
        /// </summary>
        long GetDateTimeMS(int yr, int month, int day, int hr, int min)
        {
            // Starts from the current moment. Only day, hour, minute, month and year are set, so
            // seconds and milliseconds carry over from the current clock.
            var c=Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default);
            
            c.Set(Java.Util.CalendarField.DayOfMonth, day);
            c.Set(Java.Util.CalendarField.HourOfDay, hr);
            c.Set(Java.Util.CalendarField.Minute, min);
            c.Set(Java.Util.CalendarField.Month, month);
            c.Set(Java.Util.CalendarField.Year, yr);
            // Reading TimeInMillis makes Calendar work out the instant from the fields set above.
            return c.TimeInMillis;
        }
        // Displays the reminder prompt, gets the user's selection and passes it to the callback
        public void DisplayReminderPrompt(Action<int> btnCallback)
        {
            // Mask and prompt are added to m_rl and are removed together when the slide-out ends.
            View vMask=CreateMask(null);
            m_rl.AddView(vMask);

            RelativeLayout rl=new RelativeLayout(this);
            RelativeLayout.LayoutParams lp=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.CenterHorizontal);
            // Starts 250 dp above the top edge. The slide-in below sets translationY to 300 dp, so
            // the prompt settles 50 dp below the top (-250 + 300). Closing sets it to -300 dp,
            // which puts it 550 dp above the top, off screen.
            lp.TopMargin=(int)(Application as AppDelegate).DPToPixels(-250);
            lp.LeftMargin=(int)(Application as AppDelegate).DPToPixels(8);
            lp.RightMargin=(int)(Application as AppDelegate).DPToPixels(8);
            rl.LayoutParameters=lp;

            float dPValue=(Application as AppDelegate).DPToPixels(8);
            GradientDrawable gd = new GradientDrawable();
            gd.SetColor((int)(Application as AppDelegate).GetColorFromRGB("E8D097"));
            gd.SetStroke((int)(Application as AppDelegate).DPToPixels(2), (Application as AppDelegate).GetColorFromRGB("000000"));
            gd.SetCornerRadius(dPValue);
            rl.Background=gd;
            m_rl.AddView(rl);

            // prompt text
            TextView tv=new TextView(this);
            lp=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.TopMargin=(int)(Application as AppDelegate).DPToPixels(4);
            tv.LayoutParameters=lp;
            // Id 12000 lets the choice list sit below the prompt text.
            tv.Id=12000;
            tv.TextAlignment=TextAlignment.Center;
            tv.Gravity=GravityFlags.CenterHorizontal;
            tv.SetBackgroundColor(Color.Transparent);
            tv.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            tv.Text="Remind me of this event:";
            tv.SetTextColor((Application as AppDelegate).GetColorFromRGB("000000"));
            rl.AddView(tv);

            // reminder choices
            ListView lv=new ListView(this);
            lp=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)(Application as AppDelegate).DPToPixels(140));
            lp.AddRule(LayoutRules.Below, 12000);
            lp.TopMargin=(int)(Application as AppDelegate).DPToPixels(8);
            lp.LeftMargin=(int)(Application as AppDelegate).DPToPixels(16);
            lp.RightMargin=(int)(Application as AppDelegate).DPToPixels(16);
            lv.LayoutParameters=lp;
            // Id 12001 lets the button row sit below the list.
            lv.Id=12001;
            lv.DividerHeight=2;
            lv.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB("FFFFFF"));
            lv.Divider=new ColorDrawable((Application as AppDelegate).GetColorFromRGB("000000"));
            lv.Adapter=new ReminderAdapter(this);
            // Stores the picked position in the list's Tag and highlights that row grey after
            // clearing all visible rows.
            lv.ItemClick+=delegate(object sender, AdapterView.ItemClickEventArgs e) {
                RunOnUiThread(delegate {
                    lv.Tag=e.Position;
                    int iCnt=lv.ChildCount;
                    for(int iChild=0; iChild<iCnt; iChild++)
                    {
                        lv.GetChildAt(iChild).SetBackgroundColor(Color.Transparent);
                    }
                    // GetChildAt counts only the rows on screen, so the position is offset by the
                    // first visible one. For example, position 5 with row 3 first on screen is
                    // child 2.
                    View vSelected=lv.GetChildAt(e.Position - lv.FirstVisiblePosition);
                    vSelected.SetBackgroundColor((Application as AppDelegate).GetColorFromRGB("808080"));
                    lv.InvalidateViews();
                });
            };
            rl.AddView(lv);

            LinearLayout ll=new LinearLayout(this);
            ll.SetGravity(GravityFlags.CenterHorizontal);
            lp=new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.Below, 12001);
            lp.LeftMargin=(int)(Application as AppDelegate).DPToPixels(8);
            lp.RightMargin=(int)(Application as AppDelegate).DPToPixels(8);
            lp.TopMargin=(int)(Application as AppDelegate).DPToPixels(8);
            lp.BottomMargin=(int)(Application as AppDelegate).DPToPixels(8);
            ll.LayoutParameters=lp;
            ll.SetBackgroundColor(Color.Transparent);

            // OK button
            gd = new GradientDrawable();
            gd.SetColor((int)(Application as AppDelegate).GetColorFromRGB("CCCCCC"));
            gd.SetStroke((int)(Application as AppDelegate).DPToPixels(2), (Application as AppDelegate).GetColorFromRGB("000000"));
            gd.SetCornerRadius(dPValue);
            TextView tvOK=new TextView(this);
            LinearLayout.LayoutParams llp=new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            llp.Gravity=GravityFlags.Center;
            llp.RightMargin=(int)(Application as AppDelegate).DPToPixels(18);
            tvOK.LayoutParameters=llp;
            tvOK.SetTextColor((Application as AppDelegate).GetColorFromRGB("000000"));
            tvOK.Background=gd;
            tvOK.SetPadding((int)(Application as AppDelegate).DPToPixels(24), (int)(Application as AppDelegate).DPToPixels(8), (int)(Application as AppDelegate).DPToPixels(24), (int)(Application as AppDelegate).DPToPixels(8));
            tvOK.Clickable=true;
            tvOK.Text="OK";
            tvOK.Click+= delegate {
                RunOnUiThread(delegate {
                    Android.Animation.ObjectAnimator anim=Android.Animation.ObjectAnimator.OfFloat(rl, "translationY", (Application as AppDelegate).DPToPixels(-300));
                    anim.SetDuration(250);
                    anim.AnimationEnd+= delegate {
                        m_rl.RemoveView(rl);
                        m_rl.RemoveView(vMask);
                    };
                    anim.Start();
                });
                // A Tag that is still null means no row was picked, so -1 is passed and
                // AddToCalendar does nothing.
                btnCallback(lv.Tag != null ? (int)lv.Tag : -1);
            };
            ll.AddView(tvOK);

            // Cancel button
            gd = new GradientDrawable();
            gd.SetColor((int)(Application as AppDelegate).GetColorFromRGB("CCCCCC"));
            gd.SetStroke((int)(Application as AppDelegate).DPToPixels(2), (Application as AppDelegate).GetColorFromRGB("000000"));
            gd.SetCornerRadius(dPValue);
            TextView tvCancel=new TextView(this);
            llp=new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            llp.Gravity=GravityFlags.Center;
            llp.LeftMargin=(int)(Application as AppDelegate).DPToPixels(18);
            tvCancel.LayoutParameters=llp;
            tvCancel.SetTextColor((Application as AppDelegate).GetColorFromRGB("000000"));
            tvCancel.Background=gd;
            tvCancel.SetPadding((int)(Application as AppDelegate).DPToPixels(12), (int)(Application as AppDelegate).DPToPixels(8), (int)(Application as AppDelegate).DPToPixels(12), (int)(Application as AppDelegate).DPToPixels(8));
            tvCancel.Clickable=true;
            tvCancel.Text="Cancel";
            tvCancel.Click+= delegate {
                RunOnUiThread(delegate {
                    Android.Animation.ObjectAnimator anim=Android.Animation.ObjectAnimator.OfFloat(rl, "translationY", (Application as AppDelegate).DPToPixels(-300));
                    anim.SetDuration(250);
                    anim.AnimationEnd+= delegate {
                        m_rl.RemoveView(rl);
                        m_rl.RemoveView(vMask);
                    };
                    anim.Start();
                });
                btnCallback(-1);
            };
            ll.AddView(tvCancel);

            rl.AddView(ll);

            // slide the prompt in
            Android.Animation.ObjectAnimator slideIn=Android.Animation.ObjectAnimator.OfFloat(rl, "translationY", (Application as AppDelegate).DPToPixels(300));
            slideIn.SetDuration(250);
            slideIn.Start();
        }
        DateTime m_selectedDate=DateTime.Now;
    }
}
