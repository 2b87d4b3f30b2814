/*
 * Keeps the app's Model.Token valid. It checks expiry against UTC now and, when expired, POSTs a
 * refresh request carrying the external refresh token. The new token keeps that refresh token, is
 * saved through App.Current.SaveToken, and is broadcast as JSON over MessagingCenter under
 * "Token". GetLocalAccessToken exchanges an external access token for a local token by GET. When
 * base_url contains "ngrok", dates are parsed with a fixed day-first format; otherwise
 * Newtonsoft's default parsing is used, with UTC handling in both cases.
 */
using System;
using System.Dynamic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace welviTec
{
    public class TokenManager
    {
        /// <summary>
        /// Returns the same token when it has not expired, a new token after a successful refresh,
        /// and null when the refresh fails. The unchanged token is saved too; on failure nothing is
        /// saved.
        /// </summary>
        public async Task<Model.Token> ValidateAndRenewToken(Model.Token token)
        {
            bool successfulResult = true;

            bool newToken = false;

            if (CheckIfExpired(token))
            {
                string externalRefreshToken = token.external_refresh_token;

                string result = await GetLocalTokenFromRefreshToken(externalRefreshToken, token.user_name);

                // GetLocalTokenFromRefreshToken maps both offline and failed requests to "", so
                // this branch covers both.
                if (result != "")
                {
                    JsonSerializerSettings serializerSettings;

                    // Day/month/year with 24-hour time and a UTC offset; DateTimeZoneHandling.Utc
                    // converts the parsed dates to UTC, which CheckIfExpired compares against.
                    if (App.base_url.Contains("ngrok"))
                    {
                        serializerSettings = new JsonSerializerSettings
                        {
                            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                            DateFormatString = "dd'/'MM'/'yyyy HH:mm:ss zzz"
                        };                      
                    }
                    else
                    {
                        serializerSettings = new JsonSerializerSettings
                        {
                            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                        };
                    }
                    
                    token = JsonConvert.DeserializeObject<Model.Token>(result, serializerSettings);

                    // Copied over so the next renewal still has it, whatever the response held for
                    // that field.
                    token.external_refresh_token = externalRefreshToken;

                    newToken = true;
                    successfulResult = true;
                }
                else
                {
                    successfulResult = false;
                }
            }

            if (successfulResult)
            {
                App.Current.SaveToken(token);

                if (newToken)
                {
                    // Only freshly obtained tokens are broadcast; saving happens in either case.
                    SendToken(token);
                }

                return token;
            }
            return null;         
        }

        

        /// <summary>
        /// provider and externalAccessToken are concatenated into the query string as given.
        /// Returns null on a non-success status; the deserialized token carries
        /// externalRefreshToken.
        /// </summary>
        public async Task<Model.Token> GetLocalAccessToken(string provider, string externalAccessToken, string externalRefreshToken)
        {
            string requestUri = App.base_url + "/api/account/ObtainLocalAccessToken/?provider=" + provider + "&externalaccesstoken=" + externalAccessToken;

            JsonSerializerSettings serializerSettings;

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

            var uri = new Uri(requestUri);

            // The client and its response are released once the token has been read.
            using (client)
            using (var response = await client.GetAsync(uri))
            {
                if (response.IsSuccessStatusCode)
                {
                    string resultStr = await response.Content.ReadAsStringAsync();

                    if (App.base_url.Contains("ngrok"))
                    {
                        serializerSettings = new JsonSerializerSettings
                        {
                            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                            DateFormatString = "dd'/'MM'/'yyyy HH:mm:ss zzz"
                        };
                    }
                    else
                    {
                        serializerSettings = new JsonSerializerSettings
                        {
                            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                        };
                    }

                    Model.Token token = JsonConvert.DeserializeObject<Model.Token>(resultStr, serializerSettings);

                    token.external_refresh_token = externalRefreshToken;

                    return token;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Passes an empty access token, so no Authorization header is sent, with fixed ClientId
        /// and Provider values. Returns the response body, or "" when offline (null) or on a failed
        /// request.
        /// </summary>
        public async Task<string> GetLocalTokenFromRefreshToken(string refreshToken, string userName)
        {
            string endPoint = "/api/account/ObtainLocalTokenFromRefreshToken/";

            Model.RefreshTokenRequest tokenReq = new Model.RefreshTokenRequest();
            tokenReq.ClientId = "welviTec";
            tokenReq.Provider = "Spotify";
            tokenReq.ExternalRefreshToken = refreshToken;
            tokenReq.UserName = userName;

            // Indented formatting only adds whitespace to the body.
            string postBody = Newtonsoft.Json.JsonConvert.SerializeObject(tokenReq, Newtonsoft.Json.Formatting.Indented);

            OAuthClient client = new OAuthClient();

            string responseStr = await client.SendPostRequestJson("", endPoint, postBody);

            if(responseStr != null && responseStr != "")
            {
                return responseStr;
            }
            else
            {
                return "";
            }
            
        }

        /// <summary>
        /// Subscribers to "Token" with sender type TokenManager receive the token as indented JSON.
        /// </summary>
        public void SendToken(Model.Token token)
        {
            string tokenStr = JsonConvert.SerializeObject(token, Formatting.Indented);
            MessagingCenter.Send<TokenManager, string>(this, "Token", tokenStr);
        }

        /// <summary>
        /// Uses default serializer settings, unlike the ngrok-aware parsing above.
        /// </summary>
        public Model.Token CreateTokenFromString(string tokenStr)
        {
            Model.Token token = JsonConvert.DeserializeObject<Model.Token>(tokenStr);

            return token;
        }

        /// <summary>
        /// Expired once now is at or past expires: an expiry exactly at the current instant gives a
        /// diff of 0 and returns true. expires must be UTC for this to hold.
        /// </summary>
        public bool CheckIfExpired(Model.Token token)
        {
            TimeSpan diff = DateTime.UtcNow - token.expires;

            if (diff.TotalSeconds < 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }       
    }
}
