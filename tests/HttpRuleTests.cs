/*
 * Checks how redirect parameters are read and how a stored registration id is reused or replaced.
 * State parses the JSON file that the test server writes; its name is built from the server's
 * port, as in the --state argument that Server passes.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using welviTec.Core;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class HttpRuleTests
    {
        const string RegIdKey = "__NHRegistrationId";

        // What the server holds, from its state file.
        internal static JObject State() =>
            JObject.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), "welvitec-state-" + new Uri(Server.Url).Port + ".json")));

        /// <summary>
        /// These cases cover parameters after either '#' or '?', a value containing '?', %20 and +
        /// both decoding to a space, %26 decoding to '&amp;', padding '=' kept, and a repeated key
        /// returning its last value.
        /// </summary>
        [Theory]
        [InlineData("signedin://authcomplete.html#external_access_token=a1&provider=Spotify", "external_access_token", "a1")]
        [InlineData("signedin://authupdatecomplete.html?provider=Spotify&haslocalaccount=True", "haslocalaccount", "True")]
        [InlineData("signedin://authcomplete.html#external_user_name=who?&provider=Spotify", "external_user_name", "who?")]
        [InlineData("signedin://authcomplete.html#external_user_name=Jo%20Ann+Lee%26Co", "external_user_name", "Jo Ann Lee&Co")]
        [InlineData("signedin://authcomplete.html#external_refresh_token=cGFk==", "external_refresh_token", "cGFk==")]
        [InlineData("signedin://authcomplete.html#provider=first&provider=last", "provider", "last")]
        public void RedirectParametersAreRead(string url, string key, string expected)
        {
            Assert.Equal(expected, HttpUtility.ParseQueryString(url)[key]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("held")]
        [InlineData("gone")]
        public async Task StoredRegistrationIdIsReusedOrRenewed(string stored)
        {
            var token = User.StartSignedIn();
            // The server's answer is a JSON string that holds the registration id issued for this
            // user.
            var held = JsonConvert.DeserializeObject<string>(User.Call(HttpMethod.Post, "/api/nh", token));
            // Covers three cases: null leaves no stored id, held stores the id the server issued,
            // and gone stores a random id.
            App.Current.Properties.Remove(RegIdKey);
            if (stored != null)
            {
                App.Current.Properties[RegIdKey] = stored == "held" ? held : Guid.NewGuid().ToString("N");
            }
            var handle = "fcm-" + Guid.NewGuid().ToString("N");
            await new NotificationHubManager().RegisterAsync(handle, new string[0]);
            var id = (string)App.Current.Properties[RegIdKey];
            // Only the held case may keep the server's id; in every case the new handle must be
            // recorded under the id that ends up stored.
            Assert.Equal(stored == "held", id == held);
            Assert.Equal(handle, (string)State()["Nh"][id]?["Handle"]);
        }
    }
}
