/*
 * Shows the device's notification centre. It has a title bar whose button dismisses every
 * notification on the server, a button reporting whether the system allows this app's
 * notifications, and a list filled from the log server. Tapping a row overlays a details panel and
 * acknowledges that notification on the server. The dismiss calls mark NotificationCountChanged on
 * the application, fetch the list again and rebuild the adapter on the UI thread.
 * NotificationAdapter draws each notification as a non-interactive WebView row, converting
 * DateSent the same way the details panel does.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Lang;
using ZXing.Mobile;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Exception = System.Exception;
using Android.Util;

namespace ixnolor
{
    /// <summary>
    /// The screen is locked to portrait, and ConfigurationChanges makes the activity handle
    /// orientation changes itself rather than being recreated.
    /// </summary>
    [Activity(Label = "NotificationActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class NotificationActivity : BaseActivity
    {
        /// <summary>
        /// tb and m_notBtn refer to the same status button; OnResume reads tb, so OnCreate must
        /// have created it first.
        /// </summary>
        Button tb;
        ListView m_lv;
        Button m_notBtn;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Both theme keys have to be present; the background-color entry's Text becomes the
            // root layout's colour.
            string sTextTextColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
            string sSideMenuColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            var rl = new RelativeLayout(this);
            rl.SetFitsSystemWindows(true);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)this.Application).GetColorFromRGB(sSideMenuColor));

            var title = CreateTitleBar(() => { return true; });

            rl.AddView(title);
            var imageButton = new ImageButton(this);

            imageButton.SetImageResource(Resource.Drawable.close);
            imageButton.SetBackgroundColor(Color.Transparent);
            var lay = new RelativeLayout.LayoutParams((int)((AppDelegate)Application).DPToPixels(32), (int)((AppDelegate)Application).DPToPixels(32));
            lay.AddRule(LayoutRules.AlignParentRight);
            imageButton.LayoutParameters = lay;
            imageButton.SetScaleType(ImageView.ScaleType.FitXy);
            imageButton.SetPadding(0, 0, 0, 0);
            imageButton.SetColorFilter(Android.Graphics.Color.White, PorterDuff.Mode.SrcAtop);
            // This title-bar button dismisses all notifications on the server instead of closing
            // the screen; OnBackPressed closes it.
            imageButton.Click += delegate 
            {
                DismissAllNotifications();
            };
            // Setting the margin after the params are assigned still takes effect, because the
            // button holds this same params object and layout has not run yet.
            lay.RightMargin = 20;
            title.AddView(imageButton);


            tb = new Button(this);
            var layParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)Application).DPToPixels(32));
            // Below with id 1 places the status button under the sibling view whose id is 1.
            layParam.AddRule(LayoutRules.Below, 1);
            tb.LayoutParameters = layParam;
            // The ListView's Below rule refers to id 97, so the list starts under this button.
            tb.Id = 97;
            tb.SetAllCaps(false);
            tb.SetPadding(0, 0, 0, 0);
            tb.SetTextColor(Android.Graphics.Color.White);
            // A tap only does something while notifications are disabled. It opens this app's
            // details settings page, and if that throws, the general settings screen. When the
            // user comes back, OnResume updates the label.
            tb.Click += delegate
            {
                try
                {
                    NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(this);

                    bool isEnabled = notificationManagerCompat.AreNotificationsEnabled();

                    if (!isEnabled)
                    {
                        StartActivityForResult(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + PackageName)), 0);
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(this);

                        bool isEnabled = notificationManagerCompat.AreNotificationsEnabled();

                        if (!isEnabled)
                        {
                            StartActivityForResult(new Intent("android.settings.SETTINGS"), 0);
                        }
                    }
                    catch (Exception ex2)
                    { 

                    }
                }
            };
            m_notBtn = tb;


            rl.AddView(tb);


            m_lv = new ListView(this);
            // The list's id is set, but its position comes from its Below rule on the status
            // button.
            m_lv.Id = 100;
            var list_params = new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            list_params.AddRule(LayoutRules.Below, tb.Id);

            m_lv.LayoutParameters = list_params;
            m_lv.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB("FFFFFF"));

            m_lv.Divider = new ColorDrawable(((AppDelegate)Application).GetColorFromRGB("000000"));
            m_lv.DividerHeight = (int)((AppDelegate)Application).DPToPixels(2); ;
            m_lv.Divider = new PaintDrawable(Color.Black);
            // The tapped row's full notification goes to DisplayDetails, which overlays the whole
            // root layout rl.
            m_lv.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                ANotification onotification = ((NotificationAdapter)m_lv.Adapter).GetNotificationFromRow(e.Position);

                DisplayDetails(rl, onotification);

            };

            rl.AddView(m_lv);
            SetContentView(rl);

            // The list has no adapter until the server answers; a null result still produces an
            // adapter, and its Count is 0.
            this.GetNotifications((notifications) =>
            {
                m_lv.Adapter = new NotificationAdapter(this, notifications);
            });

           
        }


        public override void OnBackPressed()
        {
            this.Finish();
            // The screen is closed with the hold and slideoutright animations.
            this.OverridePendingTransition(Resource.Animation.hold, Resource.Animation.slideoutright);
        }

        /// <summary>
        /// Method <c>DisplayDetails</c> method to display the details of the newly recieved notification inside the notification center.
        /// </summary>
        /// <param name="rl">The layout that the view is being put into</param>
        /// <param name="notification">The notification that is being displayed</param>
        public void DisplayDetails(RelativeLayout rl, ANotification notification)
        {
            // This translucent gray view covers the screen and is clickable, so taps land on it
            // rather than on the list while the details panel is open.
            var view = new Android.Views.View(this);
            view.SetBackgroundColor(Android.Graphics.Color.Gray);
            view.Alpha = .3f;
            view.Clickable = true;
            var layParams = new RelativeLayout.LayoutParams
                (
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent
                );
            rl.AddView(view);
            var detailsView = new RelativeLayout(this);
           
            // These full-size params with 20dp margins on every side become the details panel's
            // layout; the variable is then reused for each button.
            layParams.AddRule(LayoutRules.AlignParentTop);
            layParams.AddRule(LayoutRules.AlignLeft);
            int iMargins = (int)((AppDelegate)Application).DPToPixels(20);
            layParams.LeftMargin = iMargins;
            layParams.RightMargin = iMargins;
            layParams.TopMargin = iMargins;
            layParams.BottomMargin = iMargins;
            
            detailsView.LayoutParameters = layParams;
            detailsView.SetBackgroundColor(Color.White);
            ////////////////////////////////////////////////////////
            // create cancel button at the bottom left
            var CancelBtn = new Button(this);
            layParams = new RelativeLayout.LayoutParams
                (
                    (int)((AppDelegate)Application).DPToPixels(120),
                    (int)((AppDelegate)Application).DPToPixels(32)
                );
            layParams.AddRule(LayoutRules.AlignParentLeft);
            layParams.AddRule(LayoutRules.AlignParentBottom);
            layParams.BottomMargin = (int)((AppDelegate)Application).DPToPixels(10);
            layParams.LeftMargin = (int)((AppDelegate)Application).DPToPixels(10);
            CancelBtn.LayoutParameters = layParams;
            CancelBtn.SetBackgroundColor(Android.Graphics.Color.Gray);
            CancelBtn.Text = "Dismiss";
            CancelBtn.SetAllCaps(false);
            CancelBtn.SetTextColor(Color.White);
            CancelBtn.SetPadding(0, 0, 0, 0);
            // The WebView's Above rule refers to id 200, so the message area ends above the button
            // row.
            CancelBtn.Id = 200;
            // Dismiss removes this notification on the server, then removes and disposes the
            // overlay. DismissNotification refreshes the list once the server replies.
            CancelBtn.Click += delegate
            {
                DismissNotification(notification.DeviceSendLogId);
                rl.RemoveView(detailsView);
                rl.RemoveView(view);

                detailsView.Dispose();
                view.Dispose();
            };
            detailsView.AddView(CancelBtn);
            ////////////////////////////////////////////////////////
            // create close button at the bottom right
            CancelBtn = new Button(this);
            layParams = new RelativeLayout.LayoutParams
                (
                    (int)((AppDelegate)Application).DPToPixels(120),
                    (int)((AppDelegate)Application).DPToPixels(32)
                );
            layParams.AddRule(LayoutRules.AlignParentRight);
            layParams.AddRule(LayoutRules.AlignParentBottom);
            layParams.BottomMargin = (int)((AppDelegate)Application).DPToPixels(10);
            layParams.RightMargin = (int)((AppDelegate)Application).DPToPixels(10);
            CancelBtn.LayoutParameters = layParams;
            CancelBtn.SetBackgroundColor(Android.Graphics.Color.Gray);
            CancelBtn.Text = "Close";
            CancelBtn.SetAllCaps(false);
            CancelBtn.SetTextColor(Color.White);
            CancelBtn.SetPadding(0, 0, 0, 0);
            // Close only removes and disposes the overlay; the notification stays on the server,
            // already acknowledged when the panel opened.
            CancelBtn.Click += delegate
            {
                rl.RemoveView(detailsView);
                rl.RemoveView(view);
                detailsView.Dispose();
                view.Dispose();
            };
            detailsView.AddView(CancelBtn);

            WebView webview = new WebView(this);
            layParams = new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layParams.AddRule(LayoutRules.Above, 200);
            layParams.BottomMargin = (int)((AppDelegate)Application).DPToPixels(20);
            webview.LayoutParameters = layParams;
            webview.SetBackgroundColor(Color.White);

            // The daylight-saving check uses the current time, not the send date. It adds 4 hours
            // when the device is in daylight saving now and 5 otherwise, then the device's current
            // UTC offset. For example, 10:00 outside daylight saving on a UTC+1 device shows 10:00
            // + 5h + 1h = 16:00.
            bool is_daylight = TimeZone.CurrentTimeZone.IsDaylightSavingTime(System.DateTime.Now);
            int add_hours_for_MST_daylights = is_daylight ? 4 : 5;
            DateTime dateSent = notification.DateSent.AddHours(add_hours_for_MST_daylights); // Add hours for MST
            DateTime? dateAcknowledged = notification.DateAcknowledged;

            if (dateAcknowledged != null)
                dateAcknowledged = new DateTime(((DateTime)dateAcknowledged).AddHours(add_hours_for_MST_daylights).Ticks); // Add hours for MST

            TimeSpan ts = TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now);


            dateSent = dateSent.Add(ts); // Add the local timezone's offset;
            if (dateAcknowledged != null)
                dateAcknowledged = new DateTime(((DateTime)dateAcknowledged).Add(ts).Ticks); // Add the local timezone's offset;


            string msg = "<html><body><div>Date Sent: {{datesent}}</div><div>Acknowledged: {{ackdate}}</div><div>Message:{{messagetext}}</div></body></html>";
            // A null DateAcknowledged is shown as "Now", because the acknowledgement is sent at
            // the end of this method.
            msg = msg.Replace("{{datesent}}", dateSent.ToString()).Replace("{{messagetext}}",
                    notification.MessageText).Replace("{{ackdate}}", dateAcknowledged == null ? "Now" : dateAcknowledged.ToString());
            webview.LoadDataWithBaseURL(null, msg, "text/html", "utf-8", null);

            detailsView.AddView(webview);

            rl.AddView(detailsView);

            // SetZ exists only from API level 21, so it is wrapped. If it fails, the panel stays
            // on top anyway, because it was added to rl last.
            try
            {
                detailsView.SetZ(100);
            }
            catch (Exception ex)
            { 

            }

            // No completion handler is attached, so the list is not refreshed after acknowledging.
            AcknowledgeNotification(notification.DeviceSendLogId);
        }


        /// <summary>
        /// Event <c>OnResume</c> Event that gets called when the notification view is being resumed,
        /// update the notifciations toggle button.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // This runs on every return to the screen, including after the settings page opened by
            // the status button, so the label and colour follow the current system setting.
            NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(this);

            bool isEnabled = notificationManagerCompat.AreNotificationsEnabled();

            if (isEnabled)
            {
                tb.SetBackgroundColor(Android.Graphics.Color.Rgb(0, 64, 0));
                tb.Text = "Notifications are ON";
            }
            else
            {
                tb.SetBackgroundColor(Android.Graphics.Color.Rgb(64, 0, 0));
                tb.Text = "Notifications are OFF, tap to enable";
            }
        }

        /// <summary>
        /// Method <c>GetNotifications</c> Gets the list of current notifications for the device.
        /// </summary>
        /// <param name="NotificationCallback">Callback method to display notfications inside the list after they have been retieved from the server</param>
        public void GetNotifications(Action<List<ANotification>> NotificationCallback)
        {
            // The URL is LogServer, then the app version id, "/notification/list/" and the device
            // id. "/" plus the push token is appended only when a token exists.
            string sURL = Data.LogServer + ((AppDelegate)Application).AppVersionID + "/notification/list/" + ((AppDelegate)Application).DeviceID;

            if (string.IsNullOrEmpty(((AppDelegate)Application).PushToken) == false)
                sURL = sURL + "/" + ((AppDelegate)Application).PushToken;

            WebClient client = new WebClient();

            // The callback is called in every case. It gets the parsed list, or null after a
            // transport error, an empty body or JSON that fails to parse.
            client.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    string sResult = e.Result;

                    if (!string.IsNullOrEmpty(sResult))
                    {
                        List<ANotification> notifications = null;
                        try
                        {
                            notifications = JsonConvert.DeserializeObject<List<ANotification>>(sResult);
                        }
                        catch (Exception)
                        {
                        }

                        NotificationCallback(notifications);
                    }
                    else
                    {
                        NotificationCallback(null);
                    }
                }
                else
                {
                    NotificationCallback(null);
                }
            };

            client.DownloadStringAsync(new System.Uri(sURL));
        }

        public void AcknowledgeNotification(int iDeviceSendLogID)
        {
            // With no push token, that path segment is empty. For example, device ABC and id 42
            // give ".../notification/ack/ABC/?ids=42".
            string sURL = Data.LogServer + ((AppDelegate)Application).AppVersionID + "/notification/ack/" + ((AppDelegate)Application).DeviceID + "/" + (string.IsNullOrEmpty(((AppDelegate)Application).PushToken) == false ? ((AppDelegate)Application).PushToken : "") + "?ids=" + iDeviceSendLogID;

            WebClient client = new WebClient();

            // No completion handler is attached, so the server's response is never read.
            client.DownloadStringAsync(new System.Uri(sURL));
        }

        public void DismissAllNotifications()
        {
            // The URL is built like the acknowledge URL, but ids=all asks the server to dismiss
            // every notification for the device.
            string sURL = Data.LogServer + ((AppDelegate)Application).AppVersionID + "/notification/dismiss/" + ((AppDelegate)Application).DeviceID + "/" + (string.IsNullOrEmpty(((AppDelegate)Application).PushToken) == false ? ((AppDelegate)Application).PushToken : "") + "?ids=all";

            WebClient client = new WebClient();

            // Only a successful, non-empty reply marks the count as changed and triggers a new
            // fetch.
            client.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    string sResult = e.Result;

                    if (!string.IsNullOrEmpty(sResult))
                    {
                        ((AppDelegate)Application).NotificationCountChanged = true;

                        this.GetNotifications((notifcations) =>
                        {
                            // The new adapter is assigned inside RunOnUiThread, because list views
                            // may only be changed on the UI thread.
                            RunOnUiThread(() =>
                            {
                                m_lv.Adapter = new NotificationAdapter(this, notifcations);

                                m_lv.DeferNotifyDataSetChanged();
                            });
                        });
                    }
                }
            };

            // Exceptions thrown while starting the request, such as a malformed URI, are caught
            // here; failures during the download arrive through e.Error instead.
            try
            {
                client.DownloadStringAsync(new System.Uri(sURL));
            }catch(Exception)
            { 

            }
        }

        public void DismissNotification(int iDeviceSendLogID)
        {
            // Same flow as DismissAllNotifications, but for one DeviceSendLogId and without a try
            // around starting the request.
            string sURL = Data.LogServer + ((AppDelegate)Application).AppVersionID + "/notification/dismiss/" + ((AppDelegate)Application).DeviceID + "/" + (string.IsNullOrEmpty(((AppDelegate)Application).PushToken) == false ? ((AppDelegate)Application).PushToken : "") + "?ids=" + iDeviceSendLogID;

            WebClient client = new WebClient();

            client.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    string sResult = e.Result;

                    if (!string.IsNullOrEmpty(sResult))
                    {
                        ((AppDelegate)Application).NotificationCountChanged = true;

                        this.GetNotifications((notifcations)=> {

                            RunOnUiThread(()=> {


                                m_lv.Adapter = new NotificationAdapter(this, notifcations);

                                m_lv.DeferNotifyDataSetChanged();


                            });


                        });
                    }
                }
            };

            client.DownloadStringAsync(new System.Uri(sURL));
        }
    }

    /// <summary>
    /// Class <c>NotificationAdapter</c> Adapter class that is used to set the contents into 
    /// the list view of the notification tab.
    /// </summary>
    public class NotificationAdapter : BaseAdapter<string>
    {
        /// <summary>
        /// notifications may be null, because GetNotifications passes null on failure; Count then
        /// reports 0, so no row is requested.
        /// </summary>
        public NotificationAdapter(Activity context, List<ANotification> notifications) : base()
        {
            m_context = context;
            m_notifications = notifications;

            

        }

        public override long GetItemId(int position)
        {
            // Row ids are the server's DeviceSendLogId rather than the position.
            return m_notifications[position].DeviceSendLogId;
        }

        public override string this[int position]
        {
            // The indexer gives only the message text; ItemClick uses GetNotificationFromRow to
            // get the whole notification.
            get { return m_notifications[position].MessageText; }
        }

        public ANotification GetNotificationFromRow(int iRow)
        {
            return m_notifications[iRow];
        }

        public override int Count
        {
            get
            {
                if (m_notifications != null)
                    return m_notifications.Count;
                else
                    return 0;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row must be a WebView created in the branch below.
            WebView view = (WebView)convertView; 
            
            if (view == null)
            {
                view = new UnclickableWebView(this.m_context);

                view.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)((AppDelegate)m_context.Application).DPToPixels(90));
                view.Focusable = false;
                view.FocusableInTouchMode = false;
                view.Clickable = false;
                view.LongClickable = false;

                view.SetBackgroundColor(Color.Transparent);

                view.Settings.SetRenderPriority(WebSettings.RenderPriority.High);

                // Hardware layers are used above KitKat, and software layers on KitKat and below.
                if (Android.OS.Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
                    view.SetLayerType(LayerType.Hardware, null);
                else
                    view.SetLayerType(LayerType.Software, null);

                // The client is given an action that calls initScript in the page with the display
                // width and the 90dp row height in pixels. MenuItemWebViewClient decides when the
                // action runs.
                view.SetWebViewClient(new MenuItemWebViewClient(m_context, () =>
                {
                    view.EvaluateJavascript("initScript(" + ((AppDelegate)m_context.Application).DisplayWidth + "," + ((AppDelegate)m_context.Application).DPToPixels(90) + ")", null);
                }));
            }

            // Odd positions get light gray and even ones white, so the rows alternate.
            if (position % 2 == 1)
                view.SetBackgroundColor(Color.LightGray);
            else
                view.SetBackgroundColor(Color.White);

            string msg = "<html><body><div>{{datesent}}</div><div>{{messagetext}}</div></body></html>";

            ANotification notification = m_notifications[position];

            // This uses the same arithmetic as DisplayDetails: 4 or 5 hours, depending on whether
            // the device is in daylight saving now, plus the device's current UTC offset.
            bool is_daylight = TimeZone.CurrentTimeZone.IsDaylightSavingTime(System.DateTime.Now);
            int add_hours_for_MST_daylights = is_daylight ? 4 : 5; 
            DateTime dateSent = notification.DateSent.AddHours( add_hours_for_MST_daylights); // Add hours for MST

            TimeSpan ts = TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now);

            dateSent = dateSent.Add(ts); // Add the local timezone's offset;


            // The message text is inserted into the HTML as it is, so any markup it contains is
            // rendered.
            msg = msg.Replace("{{messagetext}}", notification.MessageText).Replace("{{datesent}}", dateSent.ToString());

            view.LoadDataWithBaseURL(null, msg, "text/html", "utf-8", null);

            return view;
        }

        List<ANotification> m_notifications;
        Activity m_context;
    }
}
