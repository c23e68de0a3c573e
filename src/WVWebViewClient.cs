/*
 * Serves local package files to a WebView and turns custom URL schemes, opened by page JavaScript,
 * into native actions. Both ShouldOverrideUrlLoading overloads pass the URL to UrlInterpreter. It
 * matches a lowercased copy against scheme prefixes, does the work (stored settings, app data,
 * HTTP calls, permissions, navigation, a QR scanner overlay), and replies by building a JavaScript
 * call string that runs on the UI thread through Callback or LoadUrl. Arguments are cut from the
 * original URL, so their case is kept. LoadLocationInfo and GetSafeNodeString turn the locations
 * XML into MerchantInfo records, and DoScanner lays a scanner overlay over the activity's content
 * layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Timers;
using System.Xml;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Newtonsoft.Json;

using ZXing.Mobile;

namespace ixnolor
{
    /// <summary>
    /// Every handler reaches app-wide data by casting the activity's application, its
    /// ApplicationContext, or Application.Context to AppDelegate, so the class assumes that
    /// application type is in use.
    /// </summary>
    public class WVWebViewClient : WebViewClient
    {
        /// <summary>
        /// Hosting activity. It is used for UI-thread dispatch, stored settings through Data,
        /// starting intents and permission requests. The scanner and camera handlers also cast it
        /// to BaseActivity to store state on it.
        /// </summary>
        private Activity m_a;
        private Object m_objRequestLock;
        /// <summary>
        /// Optional hook run after every OnPageFinished. When it is null, page loads finish with
        /// nothing extra.
        /// </summary>
        private Action m_LoadFinished;

        /// <summary>
        /// LoadFinished may be omitted. The activity must not be null, because every handler and
        /// Callback dereference it.
        /// </summary>
        public WVWebViewClient(Activity activity, Action LoadFinished = null)
        {
            m_a = activity;
            m_LoadFinished = LoadFinished;
            m_objRequestLock = new Object();
        } 

        /// <summary>
        /// Runs a complete JavaScript expression in the page, such as "done('x');". Handlers build
        /// sOutput as a callback name followed by quoted arguments. The result of the script is
        /// discarded.
        /// </summary>
        public void Callback(Android.Webkit.WebView view, string sOutput)
        {
            // Marshals to the UI thread because some callers run elsewhere, such as the timer's
            // Elapsed event and WebClient completion handlers. WebView methods must be called on
            // the UI thread.
            m_a.RunOnUiThread(() => 
            {
                // EvaluateJavascript exists from KitKat (API 19) on. Older releases run the same
                // text by loading it as a javascript: URL.
                if(Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    view.EvaluateJavascript(sOutput, null);
                }
                else
                {
                    view.LoadUrl("javascript:" + sOutput);
                }
            });
        }

        public override Android.Webkit.WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
        {
            // The base result is the fallback. WebViewClient returns null here, which lets the
            // WebView load the request itself.
            Android.Webkit.WebResourceResponse retval = base.ShouldInterceptRequest(view, request);
            string url = request.Url.ToString();
            //check for a local file request
            if (!String.IsNullOrEmpty(url) && url.StartsWith("htmlimg://"))
            {
                string sFilename = url.Substring(10);
                // The package folder is named from the AppDelegate's ProjectKey plus "-v2", under
                // Personal/packages.
                string sFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", ((AppDelegate)m_a.ApplicationContext).ProjectKey + "-v2", "contents", "files", "HTMLfiles");
                // GetFullPath collapses ".." segments before the check below. For example,
                // "../x.png" resolves to a path outside HTMLfiles.
                string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(sFolder, sFilename));
                // The separator is appended so a sibling folder whose name merely begins with
                // "HTMLfiles" does not pass. A resolved path outside the folder, or a file that
                // does not exist, falls through to the base response.
                if (fullPath.StartsWith(sFolder + System.IO.Path.DirectorySeparatorChar) && File.Exists(fullPath))
                {
                    // The MIME type comes from the text after the last dot, lowercased, so
                    // "a.JPEG" becomes image/jpeg. A missing or unlisted extension keeps
                    // text/html.
                    string sMimeType = "text/html"; //default to trying regular html
                    //try to decide what type of content to return
                    int dotPos = sFilename.LastIndexOf('.');
                    if(dotPos != -1)
                    {
                        string sExtension = sFilename.Substring(dotPos + 1).ToLower();
                        if (sExtension.Equals("png"))
                            sMimeType = "image/png";
                        if (sExtension.Equals("jpg") || sExtension.Equals("jpeg"))
                            sMimeType = "image/jpeg";
                        if (sExtension.Equals("gif"))
                            sMimeType = "image/gif";
                        if (sExtension.Equals("js"))
                            sMimeType = "text/javascript";
                        if (sExtension.Equals("css"))
                            sMimeType = "text/css";
                    }
                    // The whole file is read into memory and handed over as a MemoryStream. The
                    // encoding argument is passed as the literal "binary".
                    retval = new Android.Webkit.WebResourceResponse(sMimeType, "binary", new System.IO.MemoryStream(File.ReadAllBytes(fullPath)));
                }
            }
            return retval;
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request, Android.Webkit.WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }

        /// <summary>
        /// The base handler runs first, then the optional hook, once for each finished page.
        /// </summary>
        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            if(m_LoadFinished != null)
                m_LoadFinished();
        }

        // For anything >= Android N
        [Android.Annotation.TargetApi(Value = 24)]
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
        {
            if (request == null || request.Url == null)
                return false;
            string url = request.Url.ToString();
            return UrlInterpreter(view, url);
        }

        // For anything < Android N
        [Obsolete]
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            if (String.IsNullOrEmpty(url) || view == null)
                return true;
            return UrlInterpreter(view, url);
        }

        /// <summary>
        /// Returns true when the URL matches a handled scheme, which stops the WebView from loading
        /// it. Returns false when nothing matches, when tel: fails, or when any handler throws,
        /// because the outer catch swallows the exception. Each prefix ends in its own "://" (or
        /// "tel:"), so no two prefixes match the same URL and the order of the checks does not
        /// change which handler runs.
        /// </summary>
        public bool UrlInterpreter(Android.Webkit.WebView view, string url)
        {
            try
            {

                //certain URL's will open up native screens.
                //right now the supported ones are:
                //scanner:// - opens the built in scanner that can be JS callback'd into with the passed function
                //timer://FUNCTION #MS  - sets a one shot timer and calls the given function after the given number of MS
                //getmodules://FUNCTION  - passes the modules information into the given function
                //appname://FUNCTION - passes the app name into the given function
                //getlocationtitle://FUNCTION - passes the current location title into the given function

                
                //certain custom URLs will open up modules instead of webpages
                // e.g.:  folio://modules/gallery
                //        folio://modules/menu
                //        folio://modules/fan_wall
                //are all valid folio relational directives that the webview will understand.
                //each of those options is the title of their given module with any spaces changed to underscores(title is lowercased by the server automatically to make it work nicer with this system, keep this in mind when making the titles
                //va- type prefixes are optional

                String sLowerURL = url.ToLower();
                if (sLowerURL.StartsWith("getlocationtitle://", StringComparison.Ordinal))
                {
                    string sFunction = url.Substring(19); //jump past Getlocationtitle://
                    string sOutput = Data.GetCurrentLocationTitle(Android.App.Application.Context);
                    Callback(view, sFunction + "('" + sOutput + "')");
                    return true;
                }
                if (sLowerURL.StartsWith("timer://", StringComparison.Ordinal))
                {
                    string[] sParts = url.Substring(8).Split('#'); //chop off timer://
                    if (sParts.Length == 2)
                    {
                        int parsedMilliseconds = 0;
                        if (Int32.TryParse(sParts[1], out parsedMilliseconds))
                        {
                            // System.Timers.Timer throws for an interval of zero or less. That
                            // exception reaches the outer catch and the method returns false.
                            // Elapsed is raised on a thread-pool thread, which is why Callback
                            // dispatches to the UI thread.
                            var t = new System.Timers.Timer(parsedMilliseconds);
                            // AutoReset false makes the timer fire once. The handler's Stop then
                            // leaves it idle.
                            t.AutoReset = false;
                            t.Elapsed += (a, b) =>
                            {
                                t.Stop();
                                Callback(view, sParts[0] + "();");
                            };
                            t.Start();
                        }
                    }
                    return true;
                }



                if (sLowerURL.StartsWith("getmodules://"))
                {
                    string sFunction = url.Substring(13); //jump past getmodules://
                    string sModules = ((AppDelegate)Android.App.Application.Context).AppData.GetEnabledModuleTitlesAndIDsAsJSON();
                    // Single quotes are backslash-escaped so the JSON stays one string inside the
                    // '...' argument.
                    sModules = sModules.Replace("\'", "\\\'");
                    Callback(view, sFunction + "('" + sModules + "');");
                    return true;
                }
                if (sLowerURL.StartsWith("appname://"))
                {
                    string sFunction = url.Substring(10); //jump past appname://
                    string title = "Sunrise Bakery";
                    Callback(view, sFunction + "('" + title.Replace("\'", "\\\'") + "')");
                    return true;
                }
                if (sLowerURL.StartsWith("getmodule://"))
                {
                    string[] sParts = url.Substring(12).Split('#'); //jump past getmodule://
                    if(sParts.Length == 2)
                    {
                        Module module = ((AppDelegate)Android.App.Application.Context).AppData.GetModuleById(sParts[1]);
                        if(module.Type.Equals("va-html")) //modify html module data
                        { 
                            var clone = ((HTMLModule)module).Clone(); //clone modules so we modify them instead of modifying the HTML model in memory permanently
                            string html = clone.HTML;
                            // These steps let the HTML sit inside JSON within a single-quoted
                            // JavaScript argument. Double quotes get a backslash, apostrophes
                            // become &#39;, and CR/LF are removed. For example, <p
                            // class="a">it's</p> becomes <p class=\"a\">it&#39;s</p> on one line.
                            html = html.Replace("\"", "\\\"");
                            html = html.Replace("'", "&#39;");
                            html = html.Replace("\n", "");
                            html = html.Replace("\r", "");
                            clone.HTML = html;
                            module = clone;
                        }
                        // The module, or its cloned copy for va-html, is serialized with
                        // Newtonsoft.Json and passed as fn('json');.
                        string sModuleJSON = JsonConvert.SerializeObject(module);
                        Callback(view, sParts[0] + "('" + sModuleJSON + "');");
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("locationid://"))
                {
                    string sFunction = url.Substring(13); //jump past locationid://
                    string sLocationID = Data.GetInt("LocationID", m_a).ToString();
                    Callback(view, sFunction + "(" + sLocationID + ")");
                    return true;
                }
                if (sLowerURL.StartsWith("getpunchcards://"))
                {
                    string sFunction = url.Substring(16); //jump past getpunchcards://
                    //get punchcard module
                    PunchcardModule punchcard_module = (PunchcardModule)((AppDelegate)Android.App.Application.Context).AppData.GetModuleById("va-punchcards1");
                    string sJSON = punchcard_module != null ? JsonConvert.SerializeObject(punchcard_module.Punchcards) : "[]";
                    Callback(view, sFunction + "('" + sJSON + "');");
                    return true;
                }
                if (sLowerURL.StartsWith("getpunchcount://"))
                {
                    string[] sParts = url.Substring(16).Split('#'); //jump past getpunchcount://
                    // The endpoint path includes the AppDelegate's AppVersionID.
                    string URI = "https://services.loyalty-service.example/vanity/1.0/" + ((AppDelegate)Android.App.Application.Context).AppVersionID + "/punch/getpunchcount";
                    if (sParts.Length >= 2)
                    {
                        try
                        {
                            // A fixed guest address stands in when no email is stored.
                            string userEmail = Data.GetString("email", Android.App.Application.Context, "");
                            if (String.IsNullOrEmpty(userEmail))
                                userEmail = "guest@mail.example";
                            // The body starts as "email=<e>&gid=<deviceId>". Each non-empty part
                            // after the callback adds one punchId. For example, parts
                            // ["cb","7","","9"] give "&punchId=7&punchId=9".
                            string stringData = "email=" + userEmail + "&gid=" + ((AppDelegate)Android.App.Application.Context).DeviceID;

                            for (int i = 1; i < sParts.Length; i++)
                            {
                                if (!String.IsNullOrEmpty(sParts[i])) //since we gotta have the callback in the spot 0
                                    stringData += "&punchId=" + sParts[i];
                            }
                            // GetRequestStream and GetResponse are synchronous, so the handler
                            // returns only after the server answers or an exception is thrown.
                            WebRequest wrGETURL = WebRequest.Create(URI);
                            wrGETURL.ContentType = "application/x-www-form-urlencoded";
                            wrGETURL.Method = "POST";

                            // The body is ASCII-encoded, and ContentLength is set from the byte
                            // count so it matches what is written.
                            byte[] bytes = Encoding.ASCII.GetBytes(stringData);

                            wrGETURL.ContentLength = bytes.Length;

                            var stream = wrGETURL.GetRequestStream();
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Close();

                            var response = wrGETURL.GetResponse();

                            var sr = new StreamReader(response.GetResponseStream());
                            var jsonResponse = sr.ReadToEnd();
                            sr.Close();

                            // The reply is deserialized into PunchStatus items and serialized
                            // again, so the callback receives the JSON shape of PunchStatus. A
                            // literal "null" reply makes data null, and the foreach then throws
                            // into the inner catch.
                            var data = JsonConvert.DeserializeObject<List<PunchStatus>>(jsonResponse);
                            List<PunchStatus> dData = new List<PunchStatus>();
                            foreach(var stat in data)
                            {
                                dData.Add(stat);
                            }
                            jsonResponse = JsonConvert.SerializeObject(dData);
                            Callback(view, sParts[0] + "('" + jsonResponse + "');");
                        }
                        catch (Exception ex)
                        {
                            // Any failure in the request, the read or the JSON handling is
                            // reported to the page as the string 'error'.
                            Callback(view, sParts[0] + "('error');");
                        }
                    }
                    return true;

                }
                if (sLowerURL.StartsWith("getcoupons://"))
                {
                    string[] sParts = url.Substring(13).Split('#'); //jump past getcoupons://
                    string userName = Data.GetString("email", Android.App.Application.Context, "");
                    if (String.IsNullOrEmpty(userName))
                        userName = "guest@mail.example";
                    // The theme's background-color option is sent to the server with its '#'
                    // removed, so "#FF0000" becomes bgcolor=FF0000.
                    Option op = ((AppDelegate)Android.App.Application.Context).AppData.Theme.Find(o => o.Key.Equals("background-color"));
                    string background_color = op.Text;
                    int iLocationID = Data.GetInt("LocationID", ((AppDelegate)Android.App.Application.Context).CurrentActivity);
                    string URL = ((AppDelegate)Android.App.Application.Context).ServiceRootURL + ((AppDelegate)Android.App.Application.Context).AppVersionID + "/couponCarousel/" + iLocationID + "?bgcolor=" + background_color.Replace("#", "") + "&email=" + userName + "&did=" + ((AppDelegate)Android.App.Application.Context).DeviceID;
                    // DownloadString blocks until the page arrives. A failure sends cb('error');
                    // and returns at once.
                    WebClient client = new WebClient();
                    string downloadString = null;
                    try
                    {
                        downloadString = client.DownloadString(URL);
                    }
                    catch(Exception ex)
                    {
                        Callback(view, sParts[0] + "('error');");
                        return true;
                    }
                    List<CouponData> data = new List<CouponData>();
                    if (!String.IsNullOrEmpty(downloadString))
                    {
                        // The scan looks for each "<div data-couponid" and reads that tag up to
                        // its closing '>'.
                        int iStart = downloadString.IndexOf("<div data-couponid");
                        while (iStart != -1)
                        {
                            // 20 is the length of <div data-couponid=" including the equals sign
                            // and the opening quote, so iStart lands on the first character of the
                            // id.
                            iStart += 20; //jump past <div data-couponid="
                            int iEnd = downloadString.IndexOf(">", iStart);
                            // When no '>' follows, IndexOf gives -1, the element is skipped, and
                            // the search below moves on from iStart.
                            if (iEnd > iStart) //didn't hit end of file...
                            {
                                CouponData data_element = new CouponData();
                                // sData runs from the id to the end of the opening tag. Every
                                // attribute lookup below searches only within it.
                                string sData = downloadString.Substring(iStart, iEnd - iStart);
                                //parse out data-couponid
                                iEnd = sData.IndexOf("\"");
                                // The id ends at the first double quote, which closes the
                                // data-couponid value.
                                data_element.ID = sData.Substring(0, iEnd);
                                // Both flags are plain substring tests on the whole tag, so they
                                // also match when the words appear in a class attribute.
                                data_element.Redeemable = sData.Contains("redeemable");
                                data_element.HasText = sData.Contains("has-coupon-text");
                                //look for data-coupontext - title and text are separated by a double space when the coupon has text
                                int text_pos = sData.IndexOf("data-coupontext=\"");
                                if(text_pos != -1)
                                {
                                    // 17 is the length of data-coupontext=" with its opening
                                    // quote, which puts text_pos on the first character of the
                                    // value.
                                    text_pos += 17;
                                    iEnd = sData.IndexOf("\"", text_pos + 1);
                                    string sCouponText = sData.Substring(text_pos, iEnd - text_pos);
                                    if (data_element.HasText)
                                    {
                                        // With coupon text, the title and text are separated by
                                        // two spaces. For example, "Free Coffee  With any pastry"
                                        // gives Title "Free Coffee" and Text "With any pastry".
                                        string[] sTextParts = sCouponText.Split(new string[] { "  " }, StringSplitOptions.None);
                                        data_element.Title = sTextParts[0];
                                        data_element.Text = sTextParts[1];
                                    }
                                    else
                                    {
                                        data_element.Title = sCouponText;
                                        data_element.Text = "";
                                    }
                                }
                                else
                                {
                                    data_element.Title = "";
                                    data_element.Text = "";
                                }
                                //look for data-couponexp="For a limited time only" as expiration date
                                int exp_pos = sData.IndexOf("data-couponexp=\"");
                                if (exp_pos != -1)
                                {
                                    // 16 is the length of data-couponexp=" with its opening quote.
                                    // The value runs to the next double quote.
                                    exp_pos += 16;
                                    iEnd = sData.IndexOf("\"", exp_pos);
                                    data_element.Expiration = sData.Substring(exp_pos, iEnd - exp_pos);
                                }
                                else
                                {
                                    data_element.Expiration = "";
                                }
                                data.Add(data_element);
                            }
                            // The next search starts past the current id, so the loop always
                            // advances and ends when IndexOf returns -1.
                            iStart = downloadString.IndexOf("<div data-couponid", iStart);

                        }
                    }
                    // With no download or no matching divs, the list is empty and the callback
                    // receives '[]'.
                    string result = JsonConvert.SerializeObject(data);
                    Callback(view, sParts[0] + "('" + result + "');");
                    return true;

                }
                if (sLowerURL.StartsWith("getvar://"))
                {
                    string[] sParts = url.Substring(9).Split('#');
                    if (sParts.Length == 2)
                    {
                        string sValue = Data.GetString(sParts[0], m_a, "");
                        Callback(view, sParts[1] + "('" + sValue + "')");
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("getvars://"))
                {
                    //will return a JSON array of the variables it found - this function returns 1 less result than it gets passed (because the first one is a callback)
                    string[] sParts = url.Substring(10).Split('#');
                    if (sParts.Length > 1)
                    {
                        string sCallback = sParts[0];
                        List<string> values = new List<string>();
                        string sResult;

                        foreach (string sEntry in sParts)
                        {
                            // The comparison is by value, so besides part 0, any key spelled
                            // exactly like the callback name is also left out of the result.
                            if(!sEntry.Equals(sCallback))
                            {
                                string sValue = Data.GetString(sEntry, m_a, "");
                                if (sValue == null)
                                    sValue = "";
                                values.Add("'" + sEntry + "':'" + sValue + "'");
                            }
                        }
                        sResult = String.Join(",", values);
                        Callback(view, sCallback + "(\"{" + sResult + "}\")");
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("setvar://"))
                {
                    string[] sParts = url.Substring(9).Split('#');
                    if (sParts.Length == 2)
                    {
                        Data.SetString(sParts[0], sParts[1], m_a);
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("configdata://"))
                {
                    string sFunction = url.Substring(13); //jump past ConfigData://
                    //return a json struct of the config data
                    string json = ((AppDelegate)Android.App.Application.Context).AppData.GetConfigDataAsJSON();
                    Callback(view, sFunction + "('" + json + "');");
                    return true;
                }
                if (sLowerURL.StartsWith("getdashboardmetadata://"))
                {
                    string sFunction = url.Substring(23); //jump past getdashboardmetadata://
                    //return a json struct of the dashboard metadata
                    string json = ((AppDelegate)Android.App.Application.Context).AppData.GetDashboardMetadataAsJSON();
                    Callback(view, sFunction + "('" + json + "');");
                    return true;
                }
                if (sLowerURL.StartsWith("getmerchantdata://"))
                {
                    string sFunction = url.Substring(18); //jump past getmerchantdata://
                    //return a json struct of the merchant data
                    string json = ((AppDelegate)Android.App.Application.Context).AppData.GetMerchantDataAsJSON();
                    Callback(view, sFunction + "('" + json + "');");
                    return true;
                }
                if(sLowerURL.StartsWith("getlocations://"))
                {
                    //return an array of merchant info's
                    string sFunction = url.Substring(15);
                    //build an array of MerchantLocations to match ALL locations for multi sites
                    string sLocationFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages");
                    // Only the first path that Directory.GetFiles returns is read, even when
                    // several locations.*.xml files are present.
                    string[] sPossibleLocationsFiles = Directory.GetFiles(sLocationFile, "locations.*.xml");
                    if(sPossibleLocationsFiles.Length > 0)
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null XmlResolver keeps Load from fetching external resources that the
                        // file refers to.
                        doc.XmlResolver = null;
                        doc.Load(sPossibleLocationsFiles[0]);
                        XmlNodeList locations = doc.SelectNodes("/locations/location");
                        List<MerchantLocation> ml = new List<MerchantLocation>();
                        foreach(XmlNode location in locations)
                        {
                            MerchantLocation mloc = new MerchantLocation();
                            // The id attribute and dto_location must parse as integers. The other
                            // reads assume each named child element exists. A failure throws into
                            // the outer catch.
                            mloc.ID = Int32.Parse(location.Attributes["id"].Value);
                            mloc.DTOLocationID = Int32.Parse(location.SelectSingleNode("dto_location").InnerText); //int
                            mloc.Title = (String.IsNullOrEmpty(location.SelectSingleNode("title").InnerText)) ? "" : location.SelectSingleNode("title").InnerText;
                            mloc.Address = (String.IsNullOrEmpty(location.SelectSingleNode("restaurant_info/address_1").InnerText)) ? "" : location.SelectSingleNode("restaurant_info/address_1").InnerText;
                            mloc.City = (String.IsNullOrEmpty(location.SelectSingleNode("restaurant_info/city_town").InnerText)) ? "" : location.SelectSingleNode("restaurant_info/city_town").InnerText;
                            mloc.State = (String.IsNullOrEmpty(location.SelectSingleNode("restaurant_info/state_province").InnerText)) ? "" : location.SelectSingleNode("restaurant_info/state_province").InnerText;
                            mloc.Zip = (String.IsNullOrEmpty(location.SelectSingleNode("restaurant_info/postal_code").InnerText)) ? "" : location.SelectSingleNode("restaurant_info/postal_code").InnerText;
                            mloc.Phone = (String.IsNullOrEmpty(location.SelectSingleNode("restaurant_info/phone").InnerText)) ? "" : location.SelectSingleNode("restaurant_info/phone").InnerText;
                            mloc.HiddenText = (String.IsNullOrEmpty(location.SelectSingleNode("hidelocationtext").InnerText)) ? "" : location.SelectSingleNode("hidelocationtext").InnerText;

                            string slat = location.SelectSingleNode("lat").InnerText;
                            string slng = location.SelectSingleNode("lng").InnerText;
                            //ensure they're doubles
                            double dParsed = 0.0;
                            // Coordinates that do not parse fall back to 0.0. For example, "41.5"
                            // gives 41.5 and "" gives 0.0. Double.TryParse uses the current
                            // culture.
                            if (Double.TryParse(slat, out dParsed))
                                mloc.Latitude = dParsed;
                            else
                                mloc.Latitude = 0.0;
                            if (Double.TryParse(slng, out dParsed))
                                mloc.Longitude = dParsed;
                            else
                                mloc.Longitude = 0.0;

                            ml.Add(mloc);
                        }
                        string json = JsonConvert.SerializeObject(ml);
                        json = json.Replace("'", "\\'"); //Java Required Script escaping to ensure no name-with-apostrophe issues effect the callback JSON structure
                        Callback(view, sFunction + "('" + json + "');");
                    }
                    else
                    {
                        Callback(view, sFunction + "('');");
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("folio://modules/"))
                {
                    string sModule = sLowerURL.Substring(16);
                    if (!sModule.StartsWith("va-"))
                        sModule = "va-" + sModule;
                    Module m = ((AppDelegate)m_a.Application).AppData.GetModuleById(sModule);
                    // An unknown module does nothing. A module without a title option navigates
                    // with a null title.
                    if(m != null)
                    {
                        ((AppDelegate)m_a.Application).NavigateTo(m_a, m.ID, m.Type, m.Options.Find(o => o.Key.Equals("title"))?.Text, false, 0);
                    }

                    return true;
                }
                if (sLowerURL.StartsWith("navigateto://"))
                {
                    m_a.RunOnUiThread(() => 
                    {
                        //navigates directly to a module and view in your webview

                        string[] sParts = url.Substring(13).Split('#'); //jump past NavigateTo://
                        if (sParts.Length == 1)
                        {
                            Module m = ((AppDelegate)Android.App.Application.Context).AppData.GetModuleById(sParts[0]);
                            if (m != null)
                            {
                                string title = m.Options.Find(o => o.Key.Equals("title"))?.Text;
                                if (!String.IsNullOrEmpty(title))
                                {
                                    ((AppDelegate)Android.App.Application.Context).NavigateTo(m_a, m.ID, m.Type, title, false, 0);
                                }

                            }
                        }
                    });
                    return true;
                }
                if (sLowerURL.StartsWith("getdata://"))
                {

                    string[] sParts = url.Substring(10).Split('#'); //jump past GetData://
                    if (sParts.Length == 2)
                    {
                        string sData = null;
                        // The four text kinds have single quotes escaped. The events list is
                        // serialized as JSON without that step.
                        if (sParts[1].Equals("menu"))
                            sData = ((AppDelegate)Android.App.Application.Context).GetMenuData().Replace("\'", "\\\'");
                        if (sParts[1].Equals("services"))
                            sData = ((AppDelegate)Android.App.Application.Context).GetServicesData().Replace("\'", "\\\'");
                        if (sParts[1].Equals("products"))
                            sData = ((AppDelegate)Android.App.Application.Context).GetProductsData().Replace("\'", "\\\'");
                        if (sParts[1].Equals("specials"))
                            sData = ((AppDelegate)Android.App.Application.Context).GetSpecialsData().Replace("\'", "\\\'");
                        if (sParts[1].Equals("events"))
                        {
                            var events = ((AppDelegate)Android.App.Application.Context).AppData.LoadCalendarData();
                            sData = Newtonsoft.Json.JsonConvert.SerializeObject(events);
                        }
                        Callback(view, sParts[0] + "('" + sData + "');"); //proper callback
                    }
                    return true;
                }
                // Opens the dialer with the number filled in through ACTION_DIAL, which does not
                // place the call. If starting the activity throws, false lets the WebView try the
                // URL itself.
                if (sLowerURL.StartsWith("tel:"))
                {
                    try
                    {
                        Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
                        m_a.StartActivity(intent);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
                if (sLowerURL.StartsWith("setvarc://"))
                {
                    string[] sParts = url.Substring(10).Split('#');
                    if (sParts.Length == 3)
                    {
                        Data.SetString(sParts[0], sParts[1], m_a);
                        Callback(view, sParts[2] + "()");
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("setvars://"))
                {
                    List<string> setend = new List<string>();
                    string[] sParts = url.Substring(10).Split('#');
                    foreach (string s in sParts)
                        setend.Add(s);
                    if (setend.Count > 2)
                    {
                        string sCallback = setend[0];
                        setend.RemoveAt(0);
                        // For example, ["a","1","b"] sets a=1. At i=2, i+1 equals Count, so "b" is
                        // skipped.
                        for (int i = 0; i + 1 < setend.Count; i += 2) //continually overwrite the previous one until we've written the last one
                        {
                            Data.SetString(setend[i], setend[i + 1], m_a);
                        }
                        Callback(view, sCallback + "()");
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("addlog://"))
                {
                    string[] sParts = url.Substring(9).Split('#'); //jump past AddLog://
                    if (sParts.Length == 2)
                    {
                        if (sParts[0].ToLower().Equals("html"))
                            Data.SendLogData(185, m_a);
                        if (sParts[0].ToLower().Equals("url"))
                            Data.SendLogData(184, m_a);
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("features://"))
                {
                    string sFunction = url.Substring(11); //jump past Features://
                    if (sFunction.Length > 0)
                    {
                        string pushtoken = Data.GetString("GCMToken", m_a.ApplicationContext, "");
                        List<string> ia = new List<string>();
                        ia.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower()); //return Java boolean lower case word matching true or false
                        ia.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower());
                        ia.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower());
                        ia.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower());
                        ia.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower());
                        // Network is reported as a constant true here. The devopts handler reports
                        // HasNetwork() instead.
                        ia.Add("\"network\":true");
                        ia.Add("\"platform\":\"android\"");
                        ia.Add("\"systemVersion\":\"" + Build.VERSION.SdkInt.ToString() + "\""); //absolutely returns API # (which translates to Android OS version when documentation is queried)
                        ia.Add("\"displayScale\":\"" + m_a.Resources.DisplayMetrics.Density.ToString() + "\"");
                        ia.Add("\"dataversion\":\"" + ((AppDelegate)m_a.Application).AppData.DataVersion + "\"");
                        ia.Add("\"appversion\":\"" + ((AppDelegate)m_a.Application).AppData.ConfigData.AppVersionID + "\"");
                        ia.Add("\"pushtoken\":\"" + pushtoken + "\"");
                        string sFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", ((AppDelegate)m_a.ApplicationContext).ProjectKey + "-v2");
                        ia.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(sFolder, "contents", "files", "HTMLfiles") + "\"");
                        ia.Add("\"screenWidth\":" + ((AppDelegate)m_a.Application).DisplayWidth.ToString());
                        ia.Add("\"screenHeight\":" + ((AppDelegate)m_a.Application).DisplayHeight.ToString());
                        string sOut = String.Join(",", ia);
                        // The object is wrapped in single quotes so the page receives one JSON
                        // string, for example fn('{"camera":true,...}').
                        Callback(view, sFunction + "('{" + sOut + "}')");
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("location://"))
                {
                    string sFunction = url.Substring(11); //jump past Location://
                    if (sFunction.Length > 0)
                    {
                        double dLng = ((AppDelegate)m_a.Application).CurrentLongitude;
                        double dLat = ((AppDelegate)m_a.Application).CurrentLatitude;
                        m_a.RunOnUiThread(() => {
                            view.LoadUrl("javascript:" + sFunction + "(" + dLng.ToString() + "," + dLat.ToString() + ",0)");
                        });

                    }
                    return true;
                }
                if (sLowerURL.StartsWith("merchant://"))
                {
                    string sFunction = url.Substring(11); //jump past Merchant://
                    if (sFunction.Length > 0)
                    {
                        List<MerchantInfo> lLocationInfo = LoadLocationInfo();
                        List<string> items = new List<string>();
                        int DTOID = Data.GetInt("DTOID", m_a);
                        items.Add("\"locations\":" + lLocationInfo.Count.ToString());
                        MerchantInfo mi = null;
                        foreach (MerchantInfo m in lLocationInfo) //find correct DTOID
                        {
                            // DTOID is stored as an int and compared as text, so a stored 42
                            // matches "42" exactly.
                            if (m.DTOID.Equals(DTOID.ToString()))
                            {
                                mi = m;
                                break;
                            }
                        }
                        items.Add("\"name\":\"" + m_a.Application.ApplicationInfo.Name.Replace("\'", "\\\'").Replace("&", "&amp;") + "\"");//we HAVE to escape these otherwise the callback handling the response on the web side breaks
                        // The title comes from the "title" option of the first module whose type
                        // is va-locations.
                        items.Add("\"title\":\"" + ((AppDelegate)m_a.Application).AppData.Modules.Find(o => o.Type.Equals("va-locations")).Options.Find(n => n.Key.Equals("title")).Text + "\"");
                        items.Add("\"description\":\"" + mi.BriefDescription + "\"");
                        // Latitude and longitude are the raw XML strings, inserted without quotes
                        // so the page reads them as numbers.
                        items.Add("\"latitude\":" + mi.Latitude);
                        items.Add("\"longitude\":" + mi.Longitude);
                        items.Add("\"distance\":0");
                        items.Add("\"address1\":\"" + mi.Address1 + "\"");
                        items.Add("\"address2\":\"" + mi.Address2 + "\"");
                        items.Add("\"city\":\"" + mi.City + "\"");
                        items.Add("\"state\":\"" + mi.State + "\"");
                        items.Add("\"zip\":\"" + mi.ZipCode + "\"");
                        items.Add("\"id\":\"" + mi.LocationID + "\"");



                        m_a.RunOnUiThread(() => {
                            view.LoadUrl("javascript:" + sFunction + "('{" + String.Join(",", items) + "}')");
                        });

                    }
                    return true;
                }
                if (sLowerURL.StartsWith("cameraok://"))
                {
                    string sFunction = url.Substring(11); //jump past CameraOK://
                    if(ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.Camera) == Permission.Granted)
                        view.LoadUrl("javascript:" + sFunction + "(true);"); //explicit call back for now (didn't want to modify the callback JS function
                    else
                    {
                        //save off the arguments
                        ((BaseActivity)m_a).m_javascriptScannerWebview = view;
                        ((BaseActivity)m_a).m_javascriptScannerCallback = sFunction;
                        ActivityCompat.RequestPermissions(m_a, new string[] { Android.Manifest.Permission.Camera }, 1003);
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("scanner://"))
                {
                    string sFunction = url.Substring(10); //jump past Scanner://
                    //guardian android permission gate

                    bool fHasCamera = m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera); //<uses-feature android:name="android.hardware.camera" android:required="true" />
                    if (fHasCamera)
                    {
                        m_a.RunOnUiThread(() => {
                            if (ContextCompat.CheckSelfPermission(m_a, Android.Manifest.Permission.Camera) != Permission.Granted)
                            {
                                //stash it in the activity for the permission result
                                ((BaseActivity)m_a).m_CameraAction = (bool bCanUseCamera) => {
                                    DoScanner(m_a, (result) => {
                                        view.LoadUrl("javascript:" + sFunction + "('" + result + "')");
                                    });
                                };
                                ActivityCompat.RequestPermissions(m_a, new String[] { Android.Manifest.Permission.Camera }, 1001);
                            }
                            else
                            {

                                //we can do it.
                                DoScanner(m_a, (result) => {
                                    view.LoadUrl("javascript:" + sFunction + "('" + result + "')");
                                });

                            }
                        });

                    }
                    return true;
                }
                if (sLowerURL.StartsWith("request://"))
                {
                    string[] sData = url.Substring(10).Split('#'); //GET URL #callback
                    //prepare for dynamic header presense - Authorization
                    if (sData.Length == 2 || sData.Length == 4) //URL #callback
                    {
                        WebClient webClient = new WebClient();
                        // The handler is attached before DownloadStringAsync starts. Completion
                        // can arrive off the UI thread, hence the RunOnUiThread.
                        webClient.DownloadStringCompleted += (object sender, DownloadStringCompletedEventArgs e) =>
                        {
                            m_a.RunOnUiThread(() =>
                            {
                                if (e.Error != null)
                                    Callback(view, sData[1] + "('{\"error\":\"" + e.Error.Message.Replace("\'", "\\\'") + "\"}')");
                                else
                                {
                                    // JsonConvert.ToString with '\'' produces a single-quoted,
                                    // escaped JavaScript string literal, so a body of it's is
                                    // passed as cb('it\'s').
                                    Callback(view, sData[1] + "(" + JsonConvert.ToString(e.Result, '\'') + ")");
                                }
                            });

                        };
                        if (sData.Length == 4)
                        {
                            // The extra header is added only when both the name and the value are
                            // non-empty.
                            if (!String.IsNullOrEmpty(sData[2]) && !String.IsNullOrEmpty(sData[3]))
                                webClient.Headers.Add(sData[2], sData[3]);
                        }
                        webClient.DownloadStringAsync(new Uri("http://" + sData[0]));
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("requests://"))
                {

                    string[] sPart = url.Substring(11).Split('#'); //secure version of the request:// call (callback #URL)
                    if (sPart.Length == 2 || sPart.Length == 4)
                    {
                        WebClient webClient = new WebClient();
                        webClient.DownloadStringCompleted += (object sender, DownloadStringCompletedEventArgs e) =>
                        {
                            m_a.RunOnUiThread(() =>
                            {

                                if (e.Error != null)
                                    Callback(view, sPart[0] + "('{\"error\":\"" + e.Error.Message.Replace("\'", "\\\'") + "\"}')");
                                else
                                {
                                    Callback(view, sPart[0] + "(" + JsonConvert.ToString(e.Result, '\'') + ")");
                                }
                            });
                        };
                        if (sPart.Length == 4)
                        {
                            if (!String.IsNullOrEmpty(sPart[2]) && !String.IsNullOrEmpty(sPart[3]))
                                webClient.Headers.Add(sPart[2], sPart[3]);
                        }
                        webClient.DownloadStringAsync(new Uri("https://" + sPart[1]));

                    }
                    return true;
                }
                if (sLowerURL.StartsWith("configoptions://"))
                {
                    string sCallback;
                    string sValue;

                    string[] sParts = url.Substring(16).Split('#'); //jump past Configoptions://
                    if (sParts.Length == 2)
                    {
                        sCallback = sParts[1];
                        sValue = ((AppDelegate)m_a.Application).AppData.ConfigData.AppVersionID;
                        m_a.RunOnUiThread(() => {
                            view.LoadUrl("javascript:" + sCallback + "('" + sValue.Replace("\'", "\\\'") + "')");
                        });
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("deviceid://"))
                {
                    string sFunction = url.Substring(11); //jump past deviceid://
                    if (sFunction.Length > 0)
                    {
                        String s = "javascript:" + sFunction + "('" + ((AppDelegate)m_a.Application).DeviceID + "')";
                        m_a.RunOnUiThread(()=> {
                            view.LoadUrl(s);
                        });
                    }

                    return true;
                }
                if (sLowerURL.StartsWith("pushtoken://"))
                {
                    string sFunction = url.Substring(12); //jump past pushtoken://
                    if (sFunction.Length > 0)
                    {
                        string TOKEN = Data.GetString("GCMToken", m_a, "");
                        String s = "javascript:" + sFunction + "('" + TOKEN + "')";
                        m_a.RunOnUiThread(() =>
                        {
                            view.LoadUrl(s);
                        });
                    }
                    return true;
                }
                if (sLowerURL.StartsWith("devopts://")) //get a super set of developer related options (push token, deviceid, appid, etc)
                {
                    string sFunction = url.Substring(10); //jump past devopts://
                    if (!String.IsNullOrEmpty(sFunction))
                    {
                        var sJSON = new List<String>();
                        sJSON.Add("\"pushtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
                        sJSON.Add("\"gcmtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
                        sJSON.Add("\"deviceid\":\"" + ((AppDelegate)m_a.ApplicationContext).DeviceID + "\"");
                        sJSON.Add("\"appverid\":\"" + ((AppDelegate)m_a.ApplicationContext).AppVersionID + "\"");
                        // optInSeen is lowercased, so a stored "True" is sent as "true".
                        sJSON.Add("\"optInSeen\":\"" + Data.GetString("optInSeen", m_a.ApplicationContext, "").ToLower() + "\"");
                        sJSON.Add("\"email\":\"" + Data.GetString("email", m_a.ApplicationContext, "") + "\"");
                        sJSON.Add("\"uname\":\"" + Data.GetString("uname", m_a.ApplicationContext, "") + "\"");
                        sJSON.Add("\"currentCountry\":\"US\"");
                        sJSON.Add("\"param\":\"" + Data.GetString("htmlmodparam", m_a.ApplicationContext, "") + "\""); //pull the special HTML param - allowing HTML mods to talk between themselves via segues

                        sJSON.Add("\"currentLocationID\":\"" + Data.GetInt("LocationID", m_a.ApplicationContext).ToString() + "\"");
                        sJSON.Add("\"businessid\":" + ((AppDelegate)m_a.ApplicationContext).BusinessID.ToString()); 
                        //features
                        var sFeats = new List<String>();
                        sFeats.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower()); //return Java boolean lower case word matching true or false
                        sFeats.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower());
                        sFeats.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower());
                        sFeats.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower());
                        sFeats.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower());
                        sFeats.Add("\"network\":" + ((AppDelegate)m_a.ApplicationContext).HasNetwork().ToString().ToLower());
                        sFeats.Add("\"platform\":\"android\"");
                        sFeats.Add("\"systemVersion\":\"" + Build.VERSION.Release + "\"");
                        sFeats.Add("\"displayScale\":\"" + ((AppDelegate)m_a.ApplicationContext).Metrics.Density.ToString() + "\"");

                        sFeats.Add("\"appversion\":\"" + ((AppDelegate)m_a.ApplicationContext).AppVersionID + "\"");
                        sFeats.Add("\"pushtoken\":\"" + Data.GetString("GCMToken", m_a, "") + "\"");
                        sFeats.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", ((AppDelegate)m_a.ApplicationContext).ProjectKey + "-v2", "contents", "files", "HTMLfiles") + "\"");
                        sFeats.Add("\"screenWidth\":" + ((AppDelegate)m_a.ApplicationContext).Metrics.WidthPixels.ToString());
                        sFeats.Add("\"screenHeight\":" + ((AppDelegate)m_a.ApplicationContext).Metrics.HeightPixels.ToString());

                        // The top-level entries and the nested features object are joined into one
                        // JSON string literal.
                        string s = "javascript:" + sFunction + "('{" + String.Join(",", sJSON) + ",\"features\":{" + String.Join(",", sFeats) + "}}');";
                        m_a.RunOnUiThread(() =>
                        {
                            view.LoadUrl(s);
                        });
                    }
                    return true;
                }
                    

                //support old school simple back navigation from button callbacks.
                if (sLowerURL.StartsWith("back://"))
                {
                    m_a.OnBackPressed();
                    return true;
                }

                if (sLowerURL.StartsWith("haptic://"))
                {
                    m_a.RunOnUiThread(() => { 
                        Vibrator v = (Vibrator)m_a.GetSystemService(Context.VibratorService);
                        v.Vibrate(50);
                    });

                    return true;
                }

            }
            catch (Exception ex)
            {

            }
            // Reached when no prefix matched or when a handler threw. The WebView then loads the
            // URL itself.
            return false;
        }

        /// <summary>
        /// Lays a full-screen QR scanner over the activity. The overlay holds the camera view,
        /// white side bars, two labels at the top and a Cancel/Flash bar at the bottom. callback
        /// receives the scanned text, or "" on Cancel. Both paths stop scanning and remove the
        /// overlay first.
        /// </summary>
        public static void DoScanner(Activity a, Action<string> callback)
        {
            RelativeLayout rlParent = new RelativeLayout(a);
            rlParent.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rlParent.SetBackgroundColor(Android.Graphics.Color.Transparent);
            // Being clickable lets the overlay take touches, so they do not reach the views
            // underneath it.
            rlParent.Clickable = true;
            
            // Only QR_CODE is decoded.
            MobileBarcodeScanningOptions opts = new MobileBarcodeScanningOptions()
            {
                PossibleFormats = new List<ZXing.BarcodeFormat>{
                    ZXing.BarcodeFormat.QR_CODE
                },
                AutoRotate = false, //never auto rotate - causes an AsyncTask exception eventually
            };
            ZXingSurfaceView zView = new ZXingSurfaceView(a, opts); //fullscreen!
            zView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rlParent.AddView(zView);

            // The activity's content frame must have a RelativeLayout as its first child. Any
            // other layout makes these casts throw.
            var fl = (FrameLayout)a.Window.DecorView.FindViewById(Android.Resource.Id.Content);
            var rl = (RelativeLayout)fl.GetChildAt(0);
            rl.AddView(rlParent);

            // The scan result is handled on the UI thread, where the overlay is removed and the
            // text handed to callback.
            zView.StartScanning((result) => {
                a.RunOnUiThread(() => {
                    zView.StopScanning();
                    var fl2 = (FrameLayout)a.Window.DecorView.FindViewById(Android.Resource.Id.Content);
                    var rl2 = (RelativeLayout)fl2.GetChildAt(0);
                    rl2.RemoveView(rlParent);
                    callback(result.Text);
                });
            });

            // The side bars are added after the camera view, so they draw on top of it, covering
            // 20 dp on each edge.
            View vline = new View(a);
            var lp = new RelativeLayout.LayoutParams((int)((AppDelegate)Android.App.Application.Context).DPToPixels(20), RelativeLayout.LayoutParams.MatchParent);
            lp.AddRule(LayoutRules.AlignParentLeft);
            vline.LayoutParameters = lp;
            vline.SetBackgroundColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("FFFFFF"));
            rlParent.AddView(vline);

            vline = new View(a);
            lp = new RelativeLayout.LayoutParams((int)((AppDelegate)Android.App.Application.Context).DPToPixels(20), RelativeLayout.LayoutParams.MatchParent);
            lp.AddRule(LayoutRules.AlignParentRight);
            vline.LayoutParameters = lp;
            vline.SetBackgroundColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("FFFFFF"));
            rlParent.AddView(vline);

            TextView label = new TextView(a);
            lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentTop);
            label.LayoutParameters = lp;
            // Id 2000 is the anchor for the LayoutRules.Below rule on the second label.
            label.Id = 2000;
            label.TextAlignment = TextAlignment.Center; 
            label.Gravity = GravityFlags.Center;
            label.SetTextColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("800000"));
            label.SetBackgroundColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("FFFFFF"));
            label.Text = "scan";
            label.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
            rlParent.AddView(label);

            label = new TextView(a);
            lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.Below, 2000);
            label.LayoutParameters = lp;
            label.Id = 2001;
            label.TextAlignment = TextAlignment.Center;
            label.Gravity = GravityFlags.Center;
            label.SetTextColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("333333"));
            label.SetBackgroundColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("FFFFFF"));

            string sLine1 =  "Place the code within the viewing area.";
            string sLine2 = "It will be scanned automatically.";

            label.SetPadding(0, 0, 0, (int)((AppDelegate)Android.App.Application.Context).DPToPixels(10));
            label.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            // sLine2 is non-empty, so the instructions show as two lines.
            var sText = sLine1 + (String.IsNullOrEmpty(sLine2) ? "" : "\n" + sLine2);
            label.Text = sText;
            rlParent.AddView(label);
            RelativeLayout buttons = new RelativeLayout(a);
            lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentBottom);
            buttons.SetPadding(0, (int)((AppDelegate)Android.App.Application.Context).DPToPixels(10), 0, 0);
            buttons.LayoutParameters = lp;
            buttons.Id = 2002;
            buttons.SetBackgroundColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("FFFFFF"));
            rlParent.AddView(buttons);

            GradientDrawable gd = new GradientDrawable();
            float corners = ((AppDelegate)Android.App.Application.Context).DPToPixels(8);
            gd.SetCornerRadius(corners);
            gd.SetColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("800000"));

            TextView cancel = new TextView(a);
            cancel.Clickable = true;
            cancel.SetBackgroundColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("800000"));
            cancel.SetTextColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("FFFFFF"));
            // Assigning Background replaces the plain color set above, so the button shows the
            // rounded 8 dp shape.
            cancel.Background = gd;
            cancel.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            cancel.Text = "Cancel";
            cancel.Gravity = GravityFlags.Center;
            lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentLeft);
            lp.LeftMargin = (int)((AppDelegate)Android.App.Application.Context).DPToPixels(40);
            lp.BottomMargin = (int)((AppDelegate)Android.App.Application.Context).DPToPixels(10);

            cancel.SetPadding((int)((AppDelegate)Android.App.Application.Context).DPToPixels(10), (int)((AppDelegate)Android.App.Application.Context).DPToPixels(4), (int)((AppDelegate)Android.App.Application.Context).DPToPixels(10), (int)((AppDelegate)Android.App.Application.Context).DPToPixels(4));
            cancel.LayoutParameters = lp;
            // Cancel does the same teardown as a scan result and passes "" to callback.
            cancel.Click += delegate {
                a.RunOnUiThread(() => {
                    zView.StopScanning();
                    var fl2 = (FrameLayout)a.Window.DecorView.FindViewById(Android.Resource.Id.Content);
                    var rl2 = (RelativeLayout)fl2.GetChildAt(0);
                    rl2.RemoveView(rlParent);
                    callback("");
                });
            };
            buttons.AddView(cancel);

            // Each button gets its own drawable, because one drawable shared by two views would
            // share its state.
            gd = new GradientDrawable();
            corners = ((AppDelegate)Android.App.Application.Context).DPToPixels(8);
            gd.SetCornerRadius(corners);
            gd.SetColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("800000"));

            TextView flash = new TextView(a);
            flash.Clickable = true;
            flash.SetBackgroundColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("800000"));
            flash.SetTextColor(((AppDelegate)Android.App.Application.Context).GetColorFromRGB("FFFFFF"));
            flash.Background = gd;
            flash.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            flash.Text = "Flash";
            lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentRight);
            lp.RightMargin = (int)((AppDelegate)Android.App.Application.Context).DPToPixels(40);
            lp.BottomMargin = (int)((AppDelegate)Android.App.Application.Context).DPToPixels(10);

            flash.SetPadding((int)((AppDelegate)Android.App.Application.Context).DPToPixels(10), (int)((AppDelegate)Android.App.Application.Context).DPToPixels(4), (int)((AppDelegate)Android.App.Application.Context).DPToPixels(10), (int)((AppDelegate)Android.App.Application.Context).DPToPixels(4));
            flash.LayoutParameters = lp;
            flash.Click += (sender, e) => {
                zView.ToggleTorch();
            };            
            // Without a flash, the button is Gone, which takes no space in the bar.
            if (!a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash))
                flash.Visibility = ViewStates.Gone;
            buttons.AddView(flash);
        }





        /// <summary>
        /// Every SSL error cancels the load, so pages with certificate problems do not load.
        /// </summary>
        public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            handler.Cancel();
        }

        /// <summary>
        /// Returns the InnerText of the first node that the XPath sID selects under node, or ""
        /// when there is none. For example, a missing &lt;fax&gt; gives "". node itself must not be
        /// null.
        /// </summary>
        public string GetSafeNodeString(XmlNode node, string sID)
        {
            string retval = "";
            var temp = node.SelectSingleNode(sID);
            if (temp == null)
                return retval;
            retval = temp.InnerText;
            if (retval == null)
                retval = "";
            return retval;
        }

        /// <summary>
        /// Reads each location in the first locations.*.xml file into a MerchantInfo, including
        /// address, environment, opening days and contacts. Returns an empty list when no file
        /// exists. Each location must contain restaurant_info with an environment child and an id
        /// attribute, or the lookups throw.
        /// </summary>
        public List<MerchantInfo> LoadLocationInfo()
        {
            //there can be more than one location FILE in the file system, DTO ID will be included for every location info to distinguish between restaurants
            //we loop over the locations of the first one

            string sFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages");
            string[] sDataFiles = Directory.GetFiles(sFolder, "locations.*.xml");
            List<MerchantInfo> lMerchants = new List<MerchantInfo>();

            if (sDataFiles.Length > 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sDataFiles[0]);

                XmlNodeList locations = doc.SelectNodes("/locations/location");
                foreach (XmlNode location in locations)
                {
                    MerchantInfo mi = new MerchantInfo();
                    
                    mi.LocationID = location.Attributes["id"].Value;
                    mi.MerchantName = GetSafeNodeString(location, "title");

                    mi.Latitude = GetSafeNodeString(location, "lat"); //double
                    mi.Longitude = GetSafeNodeString(location, "lng"); //double
                    mi.HideLocationText = GetSafeNodeString(location, "hidelocationtext");
                    mi.DTOID = GetSafeNodeString(location, "dto_location"); //int
                    XmlNode rnode = location.SelectSingleNode("restaurant_info");
                    
                    mi.Address1 = GetSafeNodeString(rnode, "address_1");
                    mi.Address2 = GetSafeNodeString(rnode, "address_2");
                    mi.City = GetSafeNodeString(rnode, "city_town");
                    mi.State = GetSafeNodeString(rnode, "state_province");
                    mi.ZipCode = GetSafeNodeString(rnode, "postal_code");
                    mi.Country = GetSafeNodeString(rnode, "country");
                    mi.Phone = GetSafeNodeString(rnode, "phone");
                    mi.WebsiteURL = GetSafeNodeString(rnode, "website_url");
                    mi.Fax = GetSafeNodeString(rnode, "fax");
                    XmlNode environment = rnode.SelectSingleNode("environment");
                    mi.Environment.SeatingQty = GetSafeNodeString(environment, "seating_qty");
                    mi.Environment.MaxGroupSize = GetSafeNodeString(environment, "max_group_size");
                    mi.Environment.AgeLevelPreference = GetSafeNodeString(environment, "age_level_preference");
                    mi.Environment.SmokingAllowed = GetSafeNodeString(environment, "smoking_allowed");
                    mi.Environment.TakeoutAvailable = GetSafeNodeString(environment, "takeout_available");
                    mi.Environment.DeliveryAvailable = GetSafeNodeString(environment, "delivery_available");
                    mi.Environment.CateringAvailable = GetSafeNodeString(environment, "catering_available");
                    mi.Environment.Reservations = GetSafeNodeString(environment, "reservations");
                    mi.Environment.AlcoholType = GetSafeNodeString(environment, "alcohol_type");
                    mi.Environment.MusicType = GetSafeNodeString(environment, "music_type");
                    mi.Environment.PetsAllowed = GetSafeNodeString(environment, "pets_allowed");
                    mi.Environment.WheelchairAccessible = GetSafeNodeString(environment, "wheelchair_accessible");
                    mi.Environment.DressCode = GetSafeNodeString(environment, "dress_code");
                    mi.Environment.CuisineType1 = GetSafeNodeString(environment, "cuisine_type_primary");
                    mi.Environment.CuisineType2 = GetSafeNodeString(environment, "cuisine_type_secondary");
                    // The repeated elements are appended in document order, one entry per matching
                    // child.
                    XmlNodeList seatingLocations = environment.SelectNodes("seating_locations/seating_location");
                    foreach (XmlNode seatingLocation in seatingLocations)
                    {
                        mi.Environment.SeatingLocations.Add(seatingLocation.InnerText);
                    }
                    XmlNodeList acceptedCurrencies = environment.SelectNodes("accepted_currencies/accepted_currency");
                    foreach (XmlNode acceptedCurrency in acceptedCurrencies)
                    {
                        mi.Environment.AcceptedCurrencies.Add(acceptedCurrency.InnerText);
                    }
                    mi.Environment.OnlineReservations = GetSafeNodeString(environment, "online_reservations");
                    mi.Environment.OnlineOrdering = GetSafeNodeString(environment, "online_ordering");
                    mi.Environment.Parking = GetSafeNodeString(environment, "parking");
                    mi.Environment.DisplayAmenities = GetSafeNodeString(environment, "display_amenities");
                    XmlNodeList operatingDays = environment.SelectNodes("operating_days/operating_day");
                    foreach (XmlNode operatingDay in operatingDays)
                    {
                        OperatingDay od = new OperatingDay();
                        od.DayOfWeek = GetSafeNodeString(operatingDay, "day_of_week");
                        od.OpenTime = GetSafeNodeString(operatingDay, "open_time");
                        od.CloseTime = GetSafeNodeString(operatingDay, "close_time");
                        mi.Environment.OperatingDays.Add(od);
                    }
                    XmlNodeList contacts = rnode.SelectNodes("contacts/contact");
                    foreach (XmlNode contact in contacts)
                    {
                        Contact c = new Contact();
                        // Each contact must carry a type attribute. Its other fields fall back to
                        // "" when missing.
                        c.ContactType = contact.Attributes["type"].Value;
                        c.FirstName = GetSafeNodeString(contact, "first_name");
                        c.LastName = GetSafeNodeString(contact, "last_name");
                        c.Email = GetSafeNodeString(contact, "email");
                        c.Phone = GetSafeNodeString(contact, "phone");
                        mi.Contacts.Add(c);
                    }
                    lMerchants.Add(mi);
                }
            }
            return lMerchants;
        }
    }
}
