/*
 * Shows the given url in a HybridWebView that fills a StackLayout, which becomes this page's
 * content.
 */
using System;
using Xamarin.Forms;

namespace welviTec
{
    public class WebViewPage : ContentPage
    {
        private string Url;

        public WebViewPage(string url)
        {
            var webView = new HybridWebView
            {
                Source = new UrlWebViewSource { Url = url },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            webView.Uri = new Uri(url);

            var layout = new StackLayout();
            layout.Children.Add(webView);

            Content = layout;
        }
    }
}
