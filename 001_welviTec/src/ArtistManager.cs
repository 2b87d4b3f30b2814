/*
 * Sends the signed-in user's artist changes to the server: adding one artist, activating or
 * deactivating a list of artists by provider id, and asking for a sync. Every call first validates
 * and renews App.Current.Token and only then reads its access_token, so each request goes out with
 * the renewed token. Activate and deactivate share PostArtistIds and differ only in endpoint, and
 * the server's answer to them is dropped. Only AddArtist and SyncArtists hand a result back to the
 * caller.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using welviTec.Model;

namespace welviTec
{
    /// <summary>
    /// Adds, activates, deactivates and syncs the signed-in user's artists.
    /// </summary>
    public class ArtistManager
    {
        public async Task<HttpResponseMessage> AddArtist(SearchArtist artist)
        {
            // Renewal must finish before access_token is read on the next lines, or an expired
            // token could be sent.
            await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

            OAuthClient client = new OAuthClient();
            HttpResponseMessage response = await client.SendPostRequestJson(App.Current.Token.access_token, "/api/artists/add/", JsonConvert.SerializeObject(artist), true);

            // Offline gives null; the caller reads the status, so answer with a failed response instead.
            return response ?? new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
        }

        public async Task ActivateArtist(List<string> providerArtistIds)
        {
            await PostArtistIds("/api/artists/activate/", providerArtistIds);
        }

        public async Task DeactivateArtist(List<string> providerArtistIds)
        {
            await PostArtistIds("/api/artists/deactivate/", providerArtistIds);
        }

        public async Task<string> SyncArtists()
        {
            await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

            OAuthClient client = new OAuthClient();
            string json = await client.SendPostRequestJson(App.Current.Token.access_token, "/api/artists/sync/", "");

            // A missing body becomes an empty string, so callers never get null.
            return json ?? "";
        }

        async Task PostArtistIds(string endPoint, List<string> providerArtistIds)
        {
            await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

            OAuthClient client = new OAuthClient();
            // The ids go as a JSON array of strings, e.g. ["a","b"].
            await client.SendPostRequestJson(App.Current.Token.access_token, endPoint, JsonConvert.SerializeObject(providerArtistIds));
        }
    }
}
