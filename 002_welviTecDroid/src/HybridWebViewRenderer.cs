/*
 * Sets up the Android web view behind HybridWebView. When it is first attached, it clears every
 * cookie, turns on DOM storage and sends navigation through MyWebViewClient.
 */
using Android.Content;
using Android.Webkit;
using welviTec;
using welviTec.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace welviTec.Droid
{
    public class HybridWebViewRenderer : WebViewRenderer
    {
        public HybridWebViewRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            // This runs only when no earlier element exists, so swapping elements later does not
            // clear cookies or replace the client again.
            if (e.OldElement == null)
            {
                var webView = Control;
                CookieManager.Instance.RemoveAllCookies(null);
                webView.Settings.DomStorageEnabled = true;
                webView.SetWebViewClient(new MyWebViewClient());
            }
        }

    }
}
