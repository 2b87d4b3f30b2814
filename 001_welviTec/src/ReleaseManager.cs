/*
 * Fetches the release list from "/api/releases/". It first renews the token, then GETs with
 * App.Current.Token and deserializes the JSON into Model.Release items.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace welviTec
{
    public class ReleaseManager
    {
        public async Task<List<Model.Release>> GetReleases()
        {
            // The return value is ignored; the access token is read from App.Current.Token, which
            // renewal updates through SaveToken.
            await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

            string endPoint = "/api/releases/";

            OAuthClient client = new OAuthClient();

            string responseJson = await client.SendGetRequest(App.Current.Token.access_token, endPoint);

            List<Model.Release> result = JsonConvert.DeserializeObject<List<Model.Release>>(responseJson);

            return result;
        }
    }
}
