using System;
using Xamarin.Forms;

namespace welviTec
{
    /// <summary>
    /// WebView whose platform renderer watches for the sign-in redirect.
    /// </summary>
    public class HybridWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(HybridWebView));

        public Uri Uri
        {
            get { return (Uri)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
