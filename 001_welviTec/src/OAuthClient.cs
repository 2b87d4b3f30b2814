/*
 * Sends HTTP requests to App.base_url plus an endpoint, usually with a Bearer token, through one
 * HttpClient per instance. Every method checks CrossConnectivity first; when offline it shows the
 * no-internet page and returns null. The string-returning methods give the body on success and ""
 * on a non-success status, so callers can tell offline (null) apart from a failed request ("").
 * ExecutePostRequestJson returns the raw response instead.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Net;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using System.Collections.Generic;

namespace welviTec
{
    public class OAuthClient
    {
        /// <summary>
        /// Shared by every request this instance sends, so the Accept header set in the constructor
        /// applies to all of them.
        /// </summary>
        HttpClient client;

        public OAuthClient()
        {
            // Same Android build-version rule as the other clients: below 21, an explicit
            // HttpClientHandler.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (App.AndroidBuildVersionCode < 21)
                {
                    client = new HttpClient(new HttpClientHandler());
                }
                else
                {
                    client = new HttpClient();
                }
            }
            else
            {
                client = new HttpClient();
            }

            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Sends postBody form-url-encoded. The Authorization header is always set here, even when
        /// accessToken is empty.
        /// </summary>
        public async Task<string> SendPostRequest(string accessToken ,string endPoint, List<KeyValuePair<string, string>> postBody)
        {
            string result = "";

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, App.base_url + endPoint);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Content = new FormUrlEncodedContent(postBody);

            // The request is built before this check and is simply discarded when offline.
            if (CrossConnectivity.Current.IsConnected)
            {
                HttpResponseMessage postResponse = await client.SendAsync(request);

                // The body is read before the status is checked, but it is only returned on
                // success.
                result = await postResponse.Content.ReadAsStringAsync();

                if (postResponse.IsSuccessStatusCode)
                {
                    return result;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                App.Current.DisplayNoInternetPage();
                return null;
            }
        }

        /// <summary>
        /// An empty accessToken leaves out the Authorization header, as the refresh call in
        /// TokenManager relies on; an empty postBody sends no content.
        /// </summary>
        public async Task<string> SendPostRequestJson(string accessToken, string endPoint, string postBody)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, App.base_url + endPoint);

            if(accessToken != "")
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            }

            if(postBody != "")
            {
                request.Content = new StringContent(postBody, Encoding.UTF8, "application/json");
            }

            if (CrossConnectivity.Current.IsConnected)
            {            
                HttpResponseMessage postResponse = await client.SendAsync(request);

                string result = await postResponse.Content.ReadAsStringAsync();

                if (postResponse.IsSuccessStatusCode)
                {
                    return result;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                App.Current.DisplayNoInternetPage();
                return null;
            }
        }

        /// <summary>
        /// returnResponseMessage is never read; it only selects this overload instead of the
        /// string-returning one.
        /// </summary>
        public async Task<HttpResponseMessage> SendPostRequestJson(string accessToken, string endPoint, string postBody, bool returnResponseMessage)
        {
            return await ExecutePostRequestJson(accessToken, endPoint, postBody);
        }

        /// <summary>
        /// Non-success responses are returned as they are, so the caller must check the status and
        /// owns the response; null means offline. Exceptions from SendAsync are not caught.
        /// </summary>
        public async Task<HttpResponseMessage> ExecutePostRequestJson(string accessToken, string endPoint, string postBody)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, App.base_url + endPoint);

            if (accessToken != "")
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }

            if (postBody != "")
            {
                request.Content = new StringContent(postBody, Encoding.UTF8, "application/json");
            }

            if (CrossConnectivity.Current.IsConnected)
            {
                var postResponse = await client.SendAsync(request);

                return postResponse;
            }
            else
            {
                App.Current.DisplayNoInternetPage();
                return null;
            }
        }

        /// <summary>
        /// Unlike the POST methods, this one catches transport failures.
        /// </summary>
        public async Task<string> SendGetRequest(string accessToken, string endPoint)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, App.base_url + endPoint);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            string result = "";

            if (CrossConnectivity.Current.IsConnected)
            {
                // Only HttpRequestException is caught. It returns null like the offline case but
                // shows the network-failure page. Other exceptions propagate.
                try
                {
                    HttpResponseMessage postResponse = await client.SendAsync(request);

                    if (postResponse.IsSuccessStatusCode)
                    {
                        result = await postResponse.Content.ReadAsStringAsync();
                        return result;
                    }
                    else
                    {
                        return "";
                    }
                }
                catch (HttpRequestException ex)
                {
                    App.Current.DisplayNetworkFailurePage();
                    return null;
                }
            }
            else
            {
                App.Current.DisplayNoInternetPage();
                return null;
            }
        }
    }
}
