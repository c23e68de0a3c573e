// Stand-in for Android.Webkit. No renderer and no JavaScript engine: a WebView keeps the URL or
// HTML it was given and every script the app sent it, then posts OnPageStarted/OnPageFinished to
// its client. Following a link (what the page would do) goes through ShouldOverrideUrlLoading and,
// if not taken, loads the URL (what the client's ShouldInterceptRequest answers for it, if anything).
// Objects added with AddJavascriptInterface are kept so the Device can call them as page script would.
// The screen shows the page's text with the tags stripped.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Webkit
{
    public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1, CompatibilityMode = 2 }
    public enum CacheModes { Default = -1, NoCache = 2, CacheElseNetwork = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public class WebSettings : Java.Lang.Object
    {
        public enum RenderPriority { Normal = 0, High = 1, Low = 2 }

        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool LoadsImagesAutomatically { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
        public CacheModes CacheMode { get; set; }
        public void SetRenderPriority(RenderPriority priority) { }
        public void SetAppCacheEnabled(bool flag) { }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebView : ViewGroup
    {
        private WebViewClient m_client;
        private WebChromeClient m_chrome;
        private readonly List<string> m_history = new List<string>();
        private int m_iHistory = -1;

        public readonly List<string> Scripts = new List<string>();
        public readonly List<string> Answers = new List<string>();
        internal int ScriptsShown;
        public readonly Dictionary<string, object> JavascriptInterfaces = new Dictionary<string, object>();
        public string Html { get; private set; }
        public string BaseUrl { get; private set; }

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public WebViewClient WebViewClient { get { return m_client; } }

        public string VisibleText
        {
            get
            {
                if (Html != null) return Host.StripTags(Html);
                return Url ?? "";
            }
        }

        public void SetWebViewClient(WebViewClient client) { m_client = client; }
        public void SetWebChromeClient(WebChromeClient client) { m_chrome = client; }
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) { JavascriptInterfaces[name] = obj; }

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                lock (Scripts) { Scripts.Add(url.Substring(11)); }
                return;
            }
            Navigate(url, true);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            BaseUrl = baseUrl;
            Html = data;
            Url = baseUrl ?? "about:blank";
            Loaded(Url);
        }

        public void LoadData(string data, string mimeType, string encoding) { LoadDataWithBaseURL(null, data, mimeType, encoding, null); }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            lock (Scripts) { Scripts.Add(script.StartsWith("javascript:") ? script.Substring(11) : script); }
            // The callback always gets null in this stub; Android passes the script's result as a
            // JSON string.
            if (resultCallback != null) Host.Post(() => resultCallback.OnReceiveValue(null));
        }

        /// <summary>
        /// Nothing is fetched again here: Reload only reposts the page callbacks for the current
        /// URL, while Android reloads the page.
        /// </summary>
        public void Reload() { if (Url != null) Loaded(Url); }
        public bool CanGoBack() { return m_iHistory > 0; }
        public bool CanGoForward() { return m_iHistory >= 0 && m_iHistory < m_history.Count - 1; }
        public void GoBack() { if (CanGoBack()) Navigate(m_history[--m_iHistory], false); }
        public void GoForward() { if (CanGoForward()) Navigate(m_history[++m_iHistory], false); }
        /// <summary>
        /// Does nothing here, since every load in this stub finishes at once.
        /// </summary>
        public void StopLoading() { }

        private void Navigate(string url, bool bPush)
        {
            if (bPush)
            {
                if (m_iHistory < m_history.Count - 1) m_history.RemoveRange(m_iHistory + 1, m_history.Count - m_iHistory - 1);
                m_history.Add(url);
                m_iHistory = m_history.Count - 1;
            }
            Url = url;
            Html = null;
            BaseUrl = null;
            // the page's client may answer the request itself, as WebView asks it for every load
            WebResourceResponse r = m_client?.ShouldInterceptRequest(this, new WebResourceRequest(url));
            if (r != null)
            {
                using (StreamReader sr = new StreamReader(r.Data)) Html = sr.ReadToEnd();
            }
            else if (url.StartsWith("file://"))
            {
                string sPath = url.Substring(7);
                if (File.Exists(sPath)) Html = File.ReadAllText(sPath);
            }
            else if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                // The page comes over the network (the device's proxy); when it cannot be had the URL shows.
                try { using (System.Net.WebClient wc = new System.Net.WebClient()) Html = wc.DownloadString(url); }
                catch (System.Net.WebException) { }
            }
            Loaded(url);
        }

        private void Loaded(string url)
        {
            WebViewClient client = m_client;
            if (client == null) return;
            Host.Post(() =>
            {
                client.OnPageStarted(this, url, null);
                client.OnPageFinished(this, url);
            });
        }

        // What the page does when the user follows a link.
        internal void FollowLink(string url)
        {
            if (m_client != null && m_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)))
            {
                return;
            }
            Navigate(url, true);
        }

        // window.alert / confirm / prompt from page script, through the chrome client.
        internal string PageDialog(string kind, string[] args)
        {
            string message = args.Length > 0 ? args[0] : "";
            string url = Url ?? "about:blank";
            if (m_chrome == null) return "no chrome client";
            switch (kind)
            {
                case "alert":
                    m_chrome.OnJsAlert(this, url, message, new JsResult(this, "alert"));
                    break;
                case "confirm":
                    m_chrome.OnJsConfirm(this, url, message, new JsResult(this, "confirm"));
                    break;
                case "prompt":
                    m_chrome.OnJsPrompt(this, url, message, args.Length > 1 ? args[1] : "", new JsPromptResult(this, "prompt"));
                    break;
            }
            return "shown";
        }

        internal override string Describe() { return "[Web] " + VisibleText; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { handler.Cancel(); }
        /// <summary>
        /// Android's default for this overload asks the string overload below. This stub returns
        /// null, so a client that overrides only the string one is never asked.
        /// </summary>
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) { return null; }
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) { return null; }

        // Android 7+ asks this overload; by default it asks the older one.
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return ShouldOverrideUrlLoading(view, request.Url.ToString());
        }

        [Obsolete]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        /// <summary>
        /// Android's defaults return false without answering, so the WebView shows its own dialog.
        /// These answer at once instead, as recorded in Answers: alert OK, confirm and prompt
        /// cancelled.
        /// </summary>
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) { result.Confirm(); return false; }
        public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result) { result.Cancel(); return false; }
        public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) { result.Cancel(); return false; }
        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) { return false; }
    }

    // What the page gets back from alert/confirm/prompt is kept in the WebView's Answers.
    public class JsResult : Java.Lang.Object
    {
        protected WebView m_view;
        protected string m_kind;
        internal JsResult(WebView view, string kind) { m_view = view; m_kind = kind; }
        public void Confirm() { lock (m_view.Answers) { m_view.Answers.Add(m_kind + " -> " + (m_kind == "alert" ? "ok" : "true")); } }
        public void Cancel() { lock (m_view.Answers) { m_view.Answers.Add(m_kind + " -> " + (m_kind == "prompt" ? "null" : "false")); } }
    }

    public class JsPromptResult : JsResult
    {
        internal JsPromptResult(WebView view, string kind) : base(view, kind) { }
        public void Confirm(string result) { lock (m_view.Answers) { m_view.Answers.Add(m_kind + " -> " + result); } }
    }

    public class ConsoleMessage : Java.Lang.Object
    {
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    internal class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public WebResourceRequest(string url) { Url = Android.Net.Uri.Parse(url); }
        public Android.Net.Uri Url { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
        public string MimeType { get; }
        public string Encoding { get; }
        public Stream Data { get; }
    }

    public class WebResourceError : Java.Lang.Object { }

    public class SslErrorHandler : Java.Lang.Object
    {
        public void Cancel() { }
        public void Proceed() { }
    }

    public static class MimeTypeMap
    {
        public static string GetFileExtensionFromUrl(string url)
        {
            string s = url.Split('?', '#')[0];
            int i = s.LastIndexOf('.');
            return i < 0 || i < s.LastIndexOf('/') ? "" : s.Substring(i + 1);
        }
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object { }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}
