using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Webkit;
using System.Net;
using System.Collections.Generic;
using Android.Views;
using Android.Provider;
using System.IO;
using Android.Graphics;
using Android.Net;
using Android.Content.Res;
using Android.OS;
using Android.Telephony;


namespace ixnolor
{
    public class JSHTMLHooks : Java.Lang.Object
    {
        private Android.App.Activity m_a;
        private Android.Webkit.WebView m_wv;

		public JSHTMLHooks(Android.App.Activity a, Android.Webkit.WebView wv) : base(){
            m_a = a;
            m_wv = wv;
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("refresh")]
        public void Refresh()
        {
            m_a.RunOnUiThread(delegate ()
            {
                m_wv.Reload();
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("debug")]
        public void Debug(string sOutput)
        {
            Log.Debug("SampleDiner", sOutput);
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("setvar")]
        public void SetVar(string sVarName, string sVarValue)
        {
            Data.SetString(sVarName, sVarValue, m_a.ApplicationContext);
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("getvar")]
        public string GetVar(string sVarName)
        {
            return Data.GetString(sVarName, m_a.ApplicationContext, "");
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("getvars")]
        public string GetVars(string sVarNames)
        {
            string[] varList = sVarNames.Split('~');
            List<string> lResp = new List<string>();
            foreach (string var in varList)
            {
                String value = Data.GetString(var, m_a.ApplicationContext, "");
                if (String.IsNullOrEmpty(value))
                {
                    value = "";
                }
                lResp.Add(value);
            }
            string sOutput = String.Join(",", lResp);

            return "{" + sOutput + "}";
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("setvars")]
        public void SetVars(string sVars)
        {
            if (String.IsNullOrEmpty(sVars))
                return;
            string[] varList = sVars.Split('~');
            for (int i = 0; i + 1 < varList.Length; i += 2)
            {
                string varName = varList[i];
                string varValue = varList[i + 1];

                Data.SetString(varName, varValue, m_a.ApplicationContext);
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("devopts")]
        public string DevOpts()
        {
            List<String> options = new List<string>();
            options.Add("\"pushtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
            options.Add("\"gcmtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
            options.Add("\"deviceid\":\"" + ((AppDelegate)m_a.ApplicationContext).DeviceID + "\"");
            options.Add("\"appverid\":\"" + ((AppDelegate)m_a.ApplicationContext).AppVersionID + "\"");
            options.Add("\"optInSeen\":\"" + Data.GetBool("optInSeen", m_a, false) + "\"");
            options.Add("\"email\":\"" + Data.GetString("email", m_a, "") + "\"");
            options.Add("\"uname\":\"" + Data.GetString("uname", m_a, "") + "\"");
            options.Add("\"currentCountry\":\"US\"");
            options.Add("\"param\":\"" + Data.GetString("htmlmodparam", m_a, "") + "\"");
            options.Add("\"currentLocationID\":\"" + Data.GetInt("LocationID", m_a) + "\"");

            List<String> features = new List<string>();
            features.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower() + "\"");
            features.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower() + "\"");
            features.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower() + "\"");
            features.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower() + "\"");
            features.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower() + "\"");
            features.Add("\"network\":" + ((AppDelegate)m_a.ApplicationContext).HasNetwork().ToString().ToLower() + "\"");
            features.Add("\"platform\":\"android\"");
            features.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release + "\"");
            features.Add("\"displayScale\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.Density + "\"");
            features.Add("\"appversion\":\"" + ((AppDelegate)m_a.ApplicationContext).AppVersionID + "\"");
            features.Add("\"pushtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
            features.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", "files", "HTMLfiles") + "\"");
            features.Add("\"screenWidth\":" + ((AppDelegate)m_a.ApplicationContext).Metrics.WidthPixels + "\"");
            features.Add("\"screenHeight\":" + ((AppDelegate)m_a.ApplicationContext).Metrics.HeightPixels + "\"");

            string sOut = "{" + String.Join(",", options) + ",\"features\":{" + String.Join(",", features) + "}}";
            return (sOut);
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("features")]
        public string Features()
        {
            List<String> features = new List<string>();
            features.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower() + "\"");
            features.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower() + "\"");
            features.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower() + "\"");
            features.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower() + "\"");
            features.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower() + "\"");
            features.Add("\"network\":" + ((AppDelegate)m_a.ApplicationContext).HasNetwork().ToString().ToLower() + "\"");
            features.Add("\"platform\":\"android\"");
            features.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release + "\"");
            features.Add("\"displayScale\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.Density + "\"");
            features.Add("\"appversion\":\"" + ((AppDelegate)m_a.ApplicationContext).AppVersionID + "\"");
            features.Add("\"pushtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
            features.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", "files", "HTMLfiles") + "\"");
            features.Add("\"screenWidth\":" + ((AppDelegate)m_a.ApplicationContext).Metrics.WidthPixels + "\"");
            features.Add("\"screenHeight\":" + ((AppDelegate)m_a.ApplicationContext).Metrics.HeightPixels + "\"");

            string sOut = "{" + String.Join(",", features) + "}";
            return (sOut);

        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("back")]
        public void Back()
        {
            m_a.RunOnUiThread(delegate ()
            {
                m_a.OnBackPressed();
            });
        }
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("request")]
        public void Request(string url, string callbackFunction)
        {
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += delegate (object sender, DownloadStringCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    m_a.RunOnUiThread(delegate ()
                    {
                        m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
                    });
                    return;
                }
                string result = "";
                if (!String.IsNullOrEmpty(e.Result))
                {
                    result = e.Result.Replace("'", "\\'");
                }

                string sCode = "javascript:" + callbackFunction + "('" + result + "')";
                m_a.RunOnUiThread(delegate ()
                {
                    m_a.FindViewById<WebView>(9999).LoadUrl(sCode);
                });
            };
            try
            {
                wc.DownloadStringAsync(new System.Uri("http://" + url));
            }
            catch (Exception e)
            {
                string sMsg = e.Message.Replace("'", "\\'");
                if (e.InnerException != null)
                {
                    sMsg = sMsg + " : Inner Exception: " + e.InnerException.Message.Replace("'", "\\'");
                }
                m_a.RunOnUiThread(delegate ()
                {
                    m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + sMsg + "\"}')");
                });
            }
        }
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("requests")]
        public void Requests(string url, string callbackFunction)
        {
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += delegate (object sender, DownloadStringCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    m_a.RunOnUiThread(delegate ()
                    {
                        m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
                    });
                    return;
                }
                string result = "";
                if (!String.IsNullOrEmpty(e.Result))
                {
                    result = e.Result.Replace("'", "\\'");
                }
                string sCode = "javascript:" + callbackFunction + "('" + result + "')";

                m_a.RunOnUiThread(delegate ()
                {
                    WebView wv = m_a.FindViewById<WebView>(9999);
                    wv.LoadUrl(sCode);
                });
            };
            try
            {
                wc.DownloadStringAsync(new System.Uri("http://" + url));
            }
            catch (Exception e)
            {
                string sMsg = e.Message.Replace("'", "\\'");
                if (e.InnerException != null)
                {
                    sMsg = sMsg + " : Inner Exception: " + e.InnerException.Message.Replace("'", "\\'");
                }
                m_a.RunOnUiThread(delegate ()
                {
                    m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + callbackFunction + "('{\"error\":\"" + sMsg + "\"}')");
                });
            }
        }
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("showconfirm")]
        public void ShowConfirm(string sMessage, string sCallback)
        {
            m_a.RunOnUiThread(delegate {
                Dialog d = new AlertDialog.Builder(m_a).SetTitle("Alert").SetMessage(sMessage).SetCancelable(false).SetPositiveButton(Android.Resource.String.Ok,
                 delegate (object sender, DialogClickEventArgs args)
                 {
                     m_a.RunOnUiThread(delegate ()
                     {
                         m_a.FindViewById<WebView>(9999).LoadUrl("javascript:" + sCallback + "('" + sCallback + "')");
                     });
                 }).Create(); d.Show();
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("showalert")]
        public void ShowAlert(string sMessage)
        {
            m_a.RunOnUiThread(delegate {
                Dialog d = new AlertDialog.Builder(m_a).SetTitle("Alert").SetMessage(sMessage).SetCancelable(false).SetPositiveButton(Android.Resource.String.Ok,
                 (Android.Content.IDialogInterfaceOnClickListener)null).Create(); d.Show();
            });
        }
    }

    [Activity(Label = "URLActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class URLActivity : BaseActivity
    {
        URLModule m_um;
        View vMask;
        StatusBox sb;
        WebView wv;
		protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            m_um = (URLModule)((AppDelegate)Application).AppData.GetModuleById(m_sModuleID);
            if (m_um.Browser.ToLower().Equals("external"))
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse(m_um.URL);
                Intent browserIntent = new Intent(Intent.ActionView, uri);
                StartActivity(browserIntent);
                Finish();
                return;
            }
            String sHeadingText = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("caption-color")).Text;
            String sBackColor = ((AppDelegate)Application).AppData.Theme.Find(o => o.Key.Equals("background-color")).Text;

            RelativeLayout rl = new RelativeLayout(this);
            rl.SetFitsSystemWindows(true);
            rl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetBackgroundColor(((AppDelegate)Application).GetColorFromRGB(sBackColor));

            var rlButtonBar = this.CreateRelativeToolbar();

            Button btnLeft = new Button(this);
            btnLeft.SetBackgroundColor(Android.Graphics.Color.Transparent);
            RelativeLayout.LayoutParams rlpLeft = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            rlpLeft.AddRule(LayoutRules.AlignParentLeft);
            rlpLeft.SetMargins(10, 0, 0, 0);
            btnLeft.LayoutParameters = rlpLeft;
            btnLeft.Text = "◄";
            btnLeft.SetTextColor(Color.Gray);
            btnLeft.SetPadding(0, 0, 0, 0);
            btnLeft.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
            btnLeft.Click += delegate {
                if (wv.CanGoBack())
                {
                    wv.GoBack();
                }
            };
            rlButtonBar.AddView(btnLeft);

            Button btnRight = new Button(this);
            btnRight.SetBackgroundColor(Android.Graphics.Color.Transparent);
            RelativeLayout.LayoutParams rlpRight = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            rlpRight.AddRule(LayoutRules.AlignParentRight);
            rlpRight.SetMargins(0, 0, 10, 0);
            btnRight.LayoutParameters = rlpRight;
            btnRight.Text = "►";
            btnRight.SetTextColor(Color.Gray);
            btnRight.SetPadding(0, 0, 0, 0);
            btnRight.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
            btnRight.Click += delegate {
                if (wv.CanGoForward())
                {
                    wv.GoForward();
                }
            };
            rlButtonBar.AddView(btnRight);


            rl.AddView(rlButtonBar);
            rl.AddView(this.CreateTitleBar(() => { return true; }));

            wv = new WebView(this);
            RelativeLayout.LayoutParams rlpwv = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rlpwv.AddRule(LayoutRules.Below, 1);
            rlpwv.AddRule(LayoutRules.Above, 3);
            wv.LayoutParameters = rlpwv;
            wv.Id = 100;
            wv.SetBackgroundColor(Color.White);
            wv.Settings.JavaScriptEnabled = true;
            wv.Settings.JavaScriptCanOpenWindowsAutomatically = false;
            wv.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            rl.AddView(wv);
            wv.SetWebViewClient(new WVWebViewClient(this, () => {
                string sScript = "javascript: var allLinks = document.getElementsByTagName('a'); if (allLinks) {var i;for (i=0; i<allLinks.length; i++) {var link = allLinks[i];var target = link.getAttribute('target'); if (target && target == '_blank') {link.setAttribute('target','_self');link.href = 'newtab:'+link.href;}}}";

                wv.EvaluateJavascript(sScript, null);
                wv.EvaluateJavascript("initScript(" + ((AppDelegate)Application).DisplayWidth + "," + wv.Height + ")", null);
                rl.RemoveView(sb);
				rl.RemoveView(vMask);
                if (wv.CanGoBack())
                {
                    btnLeft.SetTextColor(Color.White);
                }
                else
                {
                    btnLeft.SetTextColor(Color.Gray);
                }
                if (wv.CanGoForward())
                {
                    btnRight.SetTextColor(Color.White);
                }
                else
                {
                    btnRight.SetTextColor(Color.Gray);
                }
            }));

			wv.LoadUrl(m_um.URL);

            SetContentView(rl);

			vMask = this.CreateMask(null);
			rl.AddView(vMask);

            sb = new StatusBox(this, true);
            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams(((AppDelegate)Application).DisplayWidth - 180, (int)((AppDelegate)Application).DPToPixels(160));
            rlp.AddRule(LayoutRules.AlignParentTop);
            rlp.AddRule(LayoutRules.CenterHorizontal);
            rlp.SetMargins(0, 100, 0, 0);
            sb.LayoutParameters = rlp;
            sb.Radius = ((AppDelegate)Application).DPToPixels(12);
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                sb.Elevation = ((AppDelegate)Application).DPToPixels(18);
            sb.Title = m_sModuleTitle;
            sb.Message = "Loading content data, please wait...";
            sb.BackgroundColor = ((AppDelegate)Application).GetColorFromRGB("E8D097");
            sb.MessageColor = ((AppDelegate)Application).GetColorFromRGB("000000");
            sb.TitleColor = Android.Graphics.Color.White;
            rl.AddView(sb);
        }

        public override void OnBackPressed()
        {
            Finish();
            this.OverridePendingTransition(Resource.Animation.push_right_in, Resource.Animation.push_right_out);
        }
    }
}
