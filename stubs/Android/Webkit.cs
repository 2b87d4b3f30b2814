// Stands in for Mono.Android's Android.Webkit and Android.Net.Uri: a web view that fetches pages over HTTP and hands each tapped link and redirect to its WebViewClient first, as Android does.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;

        Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => value;
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    class WebResourceRequest : IWebResourceRequest
    {
        public Android.Net.Uri Url { get; set; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool DomStorageEnabled { get; set; }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        internal CookieContainer Cookies { get; private set; } = new CookieContainer();

        public void RemoveAllCookies(IValueCallback callback)
        {
            Cookies = new CookieContainer();
            callback?.OnReceiveValue(null);
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return ShouldOverrideUrlLoading(view, request.Url.ToString());
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }
    }

    public class WebView : Views.ViewGroup
    {
        static readonly Regex linkPattern = new Regex("<a\\s[^>]*?href\\s*=\\s*([\"'])(.*?)\\1[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex titlePattern = new Regex("<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        WebViewClient client;
        int load;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public string Title { get; private set; }

        internal List<KeyValuePair<string, string>> Links { get; private set; } = new List<KeyValuePair<string, string>>();

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        public void StopLoading()
        {
            Interlocked.Increment(ref load);
        }

        public void LoadUrl(string url)
        {
            var id = Interlocked.Increment(ref load);
            Title = null;
            Links = new List<KeyValuePair<string, string>>();
            Task.Run(() => Fetch(url, id));
        }

        // A user tapping a link: its URL goes to the client before the view loads it.
        internal void Click(string href)
        {
            if (!Override(href))
            {
                LoadUrl(href);
            }
        }

        bool Override(string url)
        {
            return client != null && client.ShouldOverrideUrlLoading(this, new WebResourceRequest { Url = Android.Net.Uri.Parse(url) });
        }

        async Task Fetch(string url, int id)
        {
            try
            {
                while (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = CookieManager.Instance.Cookies }))
                    using (var response = await http.GetAsync(url))
                    {
                        var location = response.Headers.Location;
                        if ((int)response.StatusCode / 100 != 3 || location == null)
                        {
                            Show(id, url, await response.Content.ReadAsStringAsync(), null);
                            return;
                        }
                        url = location.IsAbsoluteUri ? location.OriginalString : new System.Uri(new System.Uri(url), location).AbsoluteUri;
                        if (id != load || await Phone.OnMainThread(() => Override(url)) || id != load)
                        {
                            return;
                        }
                    }
                }
                Show(id, url, "", "net::ERR_UNKNOWN_URL_SCHEME");
            }
            catch (HttpRequestException ex)
            {
                Show(id, url, "", ex.Message);
            }
            catch (Exception ex)
            {
                Phone.Crash(ex);
            }
        }

        void Show(int id, string url, string html, string error)
        {
            Phone.Post(() =>
            {
                if (id != load)
                {
                    return;
                }
                var links = new List<KeyValuePair<string, string>>();
                foreach (Match link in linkPattern.Matches(html))
                {
                    var href = WebUtility.HtmlDecode(link.Groups[2].Value);
                    var text = WebUtility.HtmlDecode(Regex.Replace(link.Groups[3].Value, "<[^>]*>", "")).Trim();
                    if (!System.Uri.IsWellFormedUriString(href, UriKind.Absolute))
                    {
                        href = new System.Uri(new System.Uri(url), href).AbsoluteUri;
                    }
                    links.Add(new KeyValuePair<string, string>(text, href));
                }
                var title = titlePattern.Match(html);
                Url = url;
                Title = error != null ? "Webpage not available (" + error + ")" : title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : url;
                Links = links;
            });
        }
    }
}
