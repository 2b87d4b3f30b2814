/*
 * Registers this device for push notifications with the backend's "/api/nh" endpoint.
 * RegisterAsync first gets a registration id, either cached in App.Current.Properties under
 * "__NHRegistrationId" or requested by POST. It then PUTs a platform, handle and tags record to
 * that id. If the server answers Gone, the cached id is dropped, a new one is requested, and the
 * PUT is repeated once. Failures end as an empty id or a swallowed exception, so callers never see
 * an error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net;

namespace welviTec
{
    public class NotificationHubManager
    {
        /// <summary>
        /// Built from App.base_url when the manager is constructed, so a later change to base_url
        /// does not reach an existing instance.
        /// </summary>
        private string POST_URL = App.base_url + "/api/nh";

        /// <summary>
        /// handle and tags go into the request body unchanged; the method returns quietly on any
        /// failure.
        /// </summary>
        public async Task RegisterAsync(string handle, string[] tags)
        {
            string regId = await RetrieveRegistrationIdOrRequestNewOneAsync();

            // An empty id means the request for one failed, as in the retry below.
            if (regId == "")
                return;

            string platform;

            // iOS maps to "apns"; every other runtime platform, Android included, maps to "gcm".
            if (Device.RuntimePlatform == Device.iOS)
            {
                platform = "apns";
            }
            else
            {
                platform = "gcm";
            }

            var deviceRegistration = new DeviceRegistration
            {
                Platform = platform,
                Handle = handle,
                Tags = tags
            };

            try
            {
                var statusCode = await UpdateRegistrationAsync(regId, deviceRegistration);

                // Gone means the server no longer accepts this id. The cached id must be removed
                // first, or the retrieve call below would return the same stale value instead of
                // requesting a new one.
                if (statusCode == HttpStatusCode.Gone)
                {
                    if (App.Current.Properties.ContainsKey("__NHRegistrationId"))
                    {
                        App.Current.Properties.Remove("__NHRegistrationId");
                    }

                    regId = await RetrieveRegistrationIdOrRequestNewOneAsync();

                    // There is only one retry, and its status code is not acted on.
                    if(regId != "")
                    {
                        statusCode = await UpdateRegistrationAsync(regId, deviceRegistration);
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Sends a PUT to POST_URL/regId and returns only the status code, leaving the decision to
        /// the caller. Exceptions from SendAsync propagate to the catch in RegisterAsync.
        /// </summary>
        private async Task<HttpStatusCode> UpdateRegistrationAsync(string regId, DeviceRegistration deviceRegistration)
        {
            string uri = POST_URL + "/" + regId;

            var json = JsonConvert.SerializeObject(deviceRegistration);

            HttpClient client;

            // Android below build version 21 gets an explicit HttpClientHandler; all other cases
            // use the parameterless constructor.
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

            // Each call creates its own client, and it is disposed after this one request.
            using (client)
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, uri);
                // The current access token is used as it stands; nothing here renews it.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.Current.Token.access_token);

                request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.SendAsync(request);
                return response.StatusCode;
            }
        }

        /// <summary>
        /// Returns the cached id, or POSTs for a new one and caches it. If the POST gets a
        /// non-success status, nothing is stored, so the lookup below throws KeyNotFoundException,
        /// and the catch turns that into "".
        /// </summary>
        private async Task<string> RetrieveRegistrationIdOrRequestNewOneAsync()
        {
            
            try
            {
                if (!App.Current.Properties.ContainsKey("__NHRegistrationId"))
                {
                    HttpClient client;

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

                    using (client)
                    {
                        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, POST_URL);
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.Current.Token.access_token);
                        request.Content = new StringContent("", Encoding.UTF8);

                        var response = await client.SendAsync(request);
                        if (response.IsSuccessStatusCode)
                        {
                            string resultStr = await response.Content.ReadAsStringAsync();

                            // Drops the first and last character, which are the quotes of a JSON
                            // string body: "\"abc\"" becomes "abc". A body shorter than two
                            // characters makes Substring throw, and the method returns "".
                            resultStr = resultStr.Substring(1, resultStr.Length - 2);

                            // Add would throw on a duplicate key, but this branch only runs when
                            // the key is absent.
                            App.Current.Properties.Add("__NHRegistrationId", resultStr);
                        }
                    }

                }

                return (string)App.Current.Properties["__NHRegistrationId"];
            }
            catch (Exception ex)
            {
                return "";
            }            
        }

        /// <summary>
        /// Serialized with Newtonsoft's default naming, so the JSON keys are Platform, Handle and
        /// Tags.
        /// </summary>
        private class DeviceRegistration
        {
            public string Platform { get; set; }
            public string Handle { get; set; }
            public string[] Tags { get; set; }
        }
    }
}
