/*
 * Catches each navigation in the web view and checks the target URL for an authentication result.
 * If the URL carries an access token or an access-denied error, the result goes to the app and
 * loading stops. Otherwise the view loads the URL itself. Both overloads share this path.
 */
using Android.Webkit;
using System;
using welviTec;
using welviTec.Droid;
using Android.Views;

namespace welviTec.Droid
{
    public class MyWebViewClient : WebViewClient
    {
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var uri = request.Url.ToString();

            Console.WriteLine("url: " + uri);
            if (!HandleUri(uri))
            {
                view.StopLoading();
                return true;
            }

            // The method returns true even here, because the load has just been started explicitly
            // rather than left to default handling.
            view.LoadUrl(uri);
            return true;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            Console.WriteLine("url: " + url);
            if (!HandleUri(url))
            {
                view.StopLoading();
                return true;
            }
            view.LoadUrl(url);
            return true;
        }

        /// <summary>
        /// Returns true when navigation should go on, and false once a login or auth-update outcome
        /// has been handed to App.Current.
        /// </summary>
        public bool HandleUri(string url)
        {
            if(url.Contains("external_access_token"))
            {
                Console.WriteLine("authcomplete found");
                App.Current.SaveLoginResponse(url);
                // The token marker is shared by both flows, so authupdatecomplete in the URL
                // chooses the auth-update callback over the login one.
                if (url.Contains("authupdatecomplete"))
                {
                    App.Current.SuccessfulAuthUpdateAction();
                }
                else
                {
                    App.Current.SuccessfulLoginAction();
                }
                return false;
            }
            else if (url.Contains("error=access_denied"))
            {
                Console.WriteLine("an error occurred");
                if (url.Contains("authupdatecomplete"))
                {
                    App.Current.FailedAuthUpdateAction();
                }
                else
                {
                    App.Current.FailedLoginAction();
                }
                return false;
            }

            return true;
        }
    }
}
